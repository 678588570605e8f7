/*
 * Checks rules in application use cases: the product access decision between a licence and a
 * trial, validation before saving goals and capital funds, and routing a financial history file to
 * CSV parsing or the spreadsheet reader. Interfaces with many members are replaced by a
 * DispatchProxy that logs each call with its arguments. The stores and sheet reader are small
 * classes that throw when a path they should not reach is taken.
 */
using System.Reflection;
using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;

namespace Galnovex.Tests.Application;

public sealed class UseCaseRulesTests
{
    /// <summary>Records calls on the interface it stands for; answers <see cref="Answer"/>, else 41 for Task&lt;long&gt;.</summary>
    public class Recorder : DispatchProxy
    {
        /// <summary>
        /// Each call in order with its raw argument array, so a test can inspect exactly what the
        /// use case passed.
        /// </summary>
        public List<(string Name, object?[] Args)> Calls { get; } = [];
        /// <summary>
        /// Returning null selects the fallback below; set it to give every call one fixed answer.
        /// </summary>
        public Func<object?> Answer { get; set; } = () => null;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Calls.Add((method!.Name, args!));
            // Falling back to a completed task lets awaited calls finish. A Task<long> result gets
            // 41, so an id coming from the engine is recognisable.
            return Answer() ?? (method.ReturnType == typeof(Task<long>) ? Task.FromResult(41L) : Task.CompletedTask);
        }
    }

    private sealed class Licences(LicenseSessionState? session) : ILicenseSessionStore
    {
        public LicenseSessionState? TryLoad() => session;
        /// <summary>
        /// Any stored session comes with a fixed key; no session means no key.
        /// </summary>
        public string? TryGetLicenseKey() => session is null ? null : "GALNOVEX-AAAA-BBBB-CCCC";
        /// <summary>
        /// Save and TouchValidated throw, so a test passes only if the gate never persists licence
        /// state through them.
        /// </summary>
        public void Save(string licenseKey, string fullName, string email, string deviceId, string platform, string displayName,
            int deviceLimit, int devicesActive, string status, int? serverDeviceId = null) => throw new NotSupportedException();
        public void TouchValidated(int deviceLimit, int devicesActive, string status) => throw new NotSupportedException();
        public void Clear() => session = null;
    }

    private sealed class Trials(TrialSessionState? session) : ITrialSessionStore
    {
        public TrialSessionState? TryLoad() => session;
        /// <summary>
        /// Checking access must not save a trial; a Save call fails the test.
        /// </summary>
        public void Save(TrialSessionState state) => throw new NotSupportedException();
        public int? TryGetDismissedJourneyDay() => null;
    }

    private sealed class Sheet(XlsxSheetReadResult result) : IXlsxTableReader
    {
        /// <summary>
        /// Only ReadFirstSheet answers, returning the preset rows, sheet count and first sheet
        /// name.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<string>> ReadSheetRows(Stream xlsxStream) => throw new NotSupportedException();
        public XlsxSheetReadResult ReadFirstSheet(Stream xlsxStream) => result;
    }

    private static (T Proxy, Recorder Recorder) Fake<T>() where T : class
    {
        // The returned object is both T and a Recorder. The cast goes through object because the
        // compiler sees no relation between T and Recorder.
        var proxy = DispatchProxy.Create<T, Recorder>();
        return (proxy, (Recorder)(object)proxy);
    }

    /// <summary>
    /// A licence validated an hour ago wins even with an expired trial and a rejecting API. A trial
    /// made on the device, or an active one without access, grants nothing. An expired state, or an
    /// end date already passed, gives TrialExpired.
    /// </summary>
    [Theory]
    [InlineData("validated", "expired", true, ProductAccessMode.Licensed)]
    [InlineData("none", null, false, ProductAccessMode.None)]
    [InlineData("rejected", null, false, ProductAccessMode.None)] // activated but the server refuses the key
    [InlineData("none", "local", false, ProductAccessMode.None)] // trial kept on the device, never granted by the server
    [InlineData("none", "local-ended", false, ProductAccessMode.TrialExpired)]
    [InlineData("none", "active", true, ProductAccessMode.TrialActive)]
    [InlineData("none", "noaccess", false, ProductAccessMode.None)]
    [InlineData("rejected", "expired", false, ProductAccessMode.TrialExpired)]
    [InlineData("none", "ended", false, ProductAccessMode.TrialExpired)]
    public async Task Access_comes_only_from_a_validated_licence_or_a_server_trial(string licence, string? trial, bool allowed, ProductAccessMode mode)
    {
        var (api, calls) = Fake<ILicensingApiClient>();
        // Every licensing API call answers license_not_found, so only stored state can grant a
        // licence.
        calls.Answer = () => Task.FromResult(new LicensingValidateResponse { Ok = false, ErrorCode = "license_not_found" });
        var now = DateTimeOffset.UtcNow;
        // An activated licence has a LastValidatedUtc only in the validated case, set one hour
        // ago.
        var licences = new Licences(licence == "none" ? null
            : new() { IsActivated = true, LastValidatedUtc = licence == "validated" ? now.AddHours(-1) : null });
        // The default arm builds server-synced sessions. Only active and ended have access, and
        // only ended has its end date in the past, so ended checks expiry by date while noaccess
        // checks an active state without access.
        var session = trial switch
        {
            null => null,
            "local" => LocalTrialSession.Create("Ana", "ana@mail.co"),
            "local-ended" => new TrialSessionState { Email = "ana@mail.co", State = "TRIAL_EXPIRED", LastSyncedUtc = DateTimeOffset.MinValue },
            _ => new TrialSessionState
            {
                Email = "ana@mail.co", State = trial == "expired" ? "TRIAL_EXPIRED" : "TRIAL_ACTIVE", HasAccess = trial is "active" or "ended",
                TrialEndsAt = now.AddDays(trial == "ended" ? -1 : 2), ServerNow = now, LastSyncedUtc = now, Envelope = "sig",
            },
        };

        var access = await new EnsureProductAccess(new EnsureLicenseGate(api, licences, null!), new Trials(session)).ExecuteAsync();

        Assert.Equal((allowed, mode), (access.Allowed, access.Mode));
    }

    [Fact]
    public async Task Goal_and_fund_are_validated_before_the_engine_is_called()
    {
        var (engine, rec) = Fake<IFinancialEngine>();
        // The title and name carry surrounding spaces to show they are trimmed before reaching the
        // engine.
        var goal = new GoalWriteData(" Casa ", null, 1000m, 0m, "COP", null, "active", null, 0m, null, null);
        var fund = new CapitalFundWriteData(" Reserva ", "", "shield", "#10B981", "active", "high", 30m, null, null, 0, "", true);
        var (saveGoal, saveFund) = (new SaveGoal(engine), new SaveCapitalFund(engine));
        var errors = new List<string>();
        // Each invalid copy must throw, and the messages are collected in order for the single
        // comparison below.
        foreach (var bad in new[] { goal with { Title = " " }, goal with { TargetAmount = 0m }, goal with { FundSharePercentage = 100.5m } })
            errors.Add((await Assert.ThrowsAsync<InvalidOperationException>(() => saveGoal.ExecuteAsync(null, bad))).Message);
        foreach (var bad in new[] { fund with { Name = "" }, fund with { DefaultPercentage = -1m } })
            errors.Add((await Assert.ThrowsAsync<InvalidOperationException>(() => saveFund.ExecuteAsync(null, bad))).Message);

        Assert.Equal(
        [
            "El nombre es obligatorio.", "La meta económica debe ser mayor a 0.", "El porcentaje del fondo debe estar entre 0 y 100.",
            "Indica el nombre del fondo.", "El porcentaje debe estar entre 0 y 100.",
        ], errors);
        // No recorded call proves validation happens before any engine call.
        Assert.Empty(rec.Calls);

        // A new goal (null id) is registered under user 7 and returns the recorder's 41. Updating
        // fund 5 returns the id that was passed in.
        Assert.Equal(41L, await saveGoal.ExecuteAsync(null, goal, userId: 7));
        Assert.Equal(5L, await saveFund.ExecuteAsync(5, fund));
        Assert.Equal(("RegisterGoalAsync", 7L, "Casa"), (rec.Calls[0].Name, rec.Calls[0].Args[0], ((GoalWriteData)rec.Calls[0].Args[1]!).Title));
        Assert.Equal(("UpdateCapitalFundAsync", 5L, "Reserva"), (rec.Calls[1].Name, rec.Calls[1].Args[0], ((CapitalFundWriteData)rec.Calls[1].Args[1]!).Name));
    }

    [Fact]
    public async Task Financial_history_file_is_read_as_csv_or_through_the_xlsx_reader()
    {
        // The sheet reader returns two rows, a count of two sheets and the name Marzo for any
        // stream.
        var analyze = new AnalyzeFinancialHistoryFile(new Sheet(new([["Fecha", "Monto"], ["2024-03-01", "10"]], 2, "Marzo")));
        static Stream Text(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

        // Semicolon-separated with CRLF line ends: a title line, a blank line, the header, one
        // movement with a quoted semicolon, and a Total line. The trailing line break adds no row,
        // giving 5 raw rows.
        var csv = await analyze.ExecuteAsync("/tmp/extracto.csv",
            Text("Extracto marzo\r\n\r\nFecha;Descripción;Monto\r\n01/03/2024;\"Hotel; Lima\";\"1.234,50\"\r\nTotal;;1.234,50\r\n"));
        var xlsx = await analyze.ExecuteAsync("libro.xlsx", Text(""));

        // Only the file name is kept from the path.
        Assert.Equal("extracto.csv", csv.Table.SourceFileName);
        Assert.Equal(["fecha", "descripcion", "monto"], csv.Table.Headers);
        Assert.Equal(["01/03/2024", "Hotel; Lima", "1.234,50"], csv.Table.Rows.Single());
        Assert.Equal((5, 1, 1, 1), (csv.Prep.RawRowCount, csv.Prep.SkippedEmptyRows, csv.Prep.SkippedTitleRows, csv.Prep.SkippedTotalRows));
        Assert.Equal((2, "Marzo", 1), (xlsx.Prep.ExcelSheetCount, xlsx.Prep.ExcelFirstSheetName, xlsx.Table.Rows.Count));
        Assert.Contains(xlsx.Prep.Warnings, w => w.Contains("2 hojas"));
        // An extension that is neither CSV nor a spreadsheet throws instead of returning a result.
        await Assert.ThrowsAsync<InvalidOperationException>(() => analyze.ExecuteAsync("foto.png", Text("")));
    }
}
