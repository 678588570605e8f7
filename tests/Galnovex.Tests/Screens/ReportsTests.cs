/*
 * Tests the reports, diagnosis, CEO advisor and mirror map screens against a fresh app per test
 * instance. Each test seeds this month's data straight through the financial engine, then loads
 * the module board or view model as the screen would. Exports are written into a temporary folder
 * that the constructor points GALNOVEX365_SAVE_DIR at; Dispose puts the variable back and removes
 * the folder, so each test finds only the files it made. Seed may be called more than once in a
 * test, and reuses the income source kept in _source.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Galnovex.Infrastructure.Reporting;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Views;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Executive reports, diagnosis, CEO advisor and mirror map, driven through their view models on the started app.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class ReportsTests : IDisposable
{
    private readonly ScreenHost _app = new();
    /// <summary>
    /// Created per instance, so the file counts in the export asserts see only this test's output.
    /// </summary>
    private readonly string _saveDir = Directory.CreateTempSubdirectory("galnovex-saved-").FullName;
    /// <summary>
    /// The value from before the test, restored in Dispose; a null value removes the variable
    /// again.
    /// </summary>
    private readonly string? _savedSaveDir = Environment.GetEnvironmentVariable("GALNOVEX365_SAVE_DIR");
    /// <summary>
    /// Null until the first seeded income; ??= registers the source once, and later incomes and
    /// later Seed calls reuse its id.
    /// </summary>
    private long? _source;

    public ReportsTests() => Environment.SetEnvironmentVariable("GALNOVEX365_SAVE_DIR", _saveDir);

    public void Dispose()
    {
        // The variable is restored before the folder is deleted and the app disposed.
        Environment.SetEnvironmentVariable("GALNOVEX365_SAVE_DIR", _savedSaveDir);
        Directory.Delete(_saveDir, true);
        _app.Dispose();
    }

    /// <summary>Records this month's incomes, expenses (paid unless marked) and debts as the forms do, through the engine.</summary>
    private void Seed(decimal[] incomes, (decimal Amount, bool Paid)[] expenses, decimal[] debts) => _app.Run(async () =>
    {
        var engine = _app.Get<IFinancialEngine>();
        var user = _app.UserId;
        // Every seeded row is dated today, so all of them fall in the current month.
        var today = DateOnly.FromDateTime(DateTime.Now);
        foreach (var amount in incomes)
        {
            _source ??= await engine.RegisterIncomeSourceAsync(user, new IncomeSourceWriteData("Salario", "", "#10B981", "briefcase", true));
            await engine.RegisterIncomeAsync(user, new IncomeWriteData(amount, "Pago", today, _source.Value, "COP", false));
        }
        foreach (var (amount, paid) in expenses)
            await engine.RegisterExpenseAsync(user, new ExpenseWriteData(amount, "Gasto", today, paid ? "paid" : "pending", true, Category: "Vivienda"));
        foreach (var amount in debts)
            await engine.RegisterDebtAsync(user, new DebtWriteData("Banco Norte", amount, amount));
        // Recalculates once, after all rows of this call are written.
        await engine.RecalculateAsync(user);
    });

    /// <summary>
    /// Loads the module board for a key on the UI thread and fails the test at once if loading set
    /// an error.
    /// </summary>
    private MobileModuleBoardViewModel Board(string key)
    {
        var vm = _app.Get<MobileModuleBoardViewModel>();
        vm.ModuleKey = key;
        _app.Run(() => vm.LoadCommand.ExecuteAsync(null));
        Assert.Null(vm.ErrorMessage);
        return vm;
    }

    [Fact]
    public void Executive_report_shows_the_period_totals_and_exports_them_as_pdf_and_xlsx()
    {
        // Before seeding, the reports board has no financial KPIs and reports itself empty.
        var empty = Board("reports");
        Assert.Empty(empty.ReportKpiFinancial);
        Assert.True(empty.IsEmpty);

        // Incomes 3,000,000 + 1,000,000 = 4,000,000 and paid expenses 800,000 + 200,000 =
        // 1,000,000 give a net flow of 3,000,000. The only debt, 5,000,000, appears as net worth
        // −5,000,000. The asserted 75% equals 3,000,000 / 4,000,000.
        Seed([3_000_000m, 1_000_000m], [(800_000m, true), (200_000m, true)], [5_000_000m]);
        var vm = Board("reports");
        // Financial and patrimonial tiles are merged into one label-to-value map; ToDictionary
        // throws if a label appears twice.
        var kpis = vm.ReportKpiFinancial.Concat(vm.ReportKpiPatrimonial).ToDictionary(k => k.Label, k => k.Value);
        Assert.Contains("4.000.000", kpis["Ingresos"]);
        Assert.Contains("1.000.000", kpis["Gastos"]);
        Assert.Contains("3.000.000", kpis["Flujo neto"]);
        Assert.Contains("-$ 5.000.000", kpis["Patrimonio neto"]);
        Assert.Equal("75%", vm.ReportKpiRentability?.Value);
        Assert.Equal(4, vm.Items.Count);

        // Export writes exactly one PDF and one XLSX into the save folder, and the flash message
        // names the PDF path.
        _app.Run(() => vm.ExportCommand.ExecuteAsync(null));
        Assert.Null(vm.ErrorMessage);
        var pdf = Assert.Single(Directory.GetFiles(_saveDir, "*.pdf"));
        var xlsx = Assert.Single(Directory.GetFiles(_saveDir, "*.xlsx"));
        Assert.Contains(pdf, vm.FlashMessage);
        // Reads the PDF text back and checks that each seeded total appears in it. The XLSX check
        // needs a row whose first cell is Ingresos and whose second cell holds 4,000,000.
        var text = new PdfPigTextExtractor().ExtractText(File.OpenRead(pdf));
        Assert.All(new[] { "4.000.000", "1.000.000", "3.000.000", "5.000.000" }, total => Assert.Contains(total, text));
        using var book = File.OpenRead(xlsx);
        Assert.Contains(new OpenXmlXlsxTableReader().ReadFirstSheet(book).Rows, r => r.Count > 1 && r[0] == "Ingresos" && r[1].Contains("4.000.000"));
    }

    [Fact]
    public void Diagnosis_finds_what_its_rules_decide_and_recalculates_and_exports()
    {
        var vm = _app.Get<MobileDiagnosisViewModel>();
        // Income of 3,000,000 less a paid 500,000 expense gives the 2,500,000 cash flow; with no
        // findings the board is empty and reports the system as intact.
        Seed([3_000_000m], [(500_000m, true)], []);
        _app.Run(vm.InitializeAsync);
        Assert.Equal("Sistema íntegro", vm.DiagnosisKpiWide?.Label);
        Assert.True(vm.IsEmpty);
        Assert.Contains(vm.DiagnosisKpiGrid, k => k.Label == "Flujo de caja" && k.Value.Contains("2.500.000"));

        // An unpaid expense that commits more liquidity than there is: the coverage rule raises a financial risk.
        Seed([], [(4_000_000m, false)], []);
        // The second seed adds no income, so _source is untouched. Recalculating yields exactly
        // one finding, badged as a warning, plus a flash message.
        _app.Run(vm.RecalculateAnalysisAsync);
        Assert.Null(vm.ErrorMessage);
        Assert.Equal("Riesgos financieros detectados", vm.DiagnosisKpiWide?.Label);
        var finding = Assert.Single(vm.Items);
        Assert.Equal(("Cobertura de liquidez", "Advertencia"), (finding.Title, finding.Badge));
        Assert.NotNull(vm.FlashMessage);

        // The diagnosis export is a single HTML file that contains the finding's title.
        _app.Run(vm.ExportActionAsync);
        Assert.Contains("Cobertura de liquidez", File.ReadAllText(Assert.Single(Directory.GetFiles(_saveDir, "*.html"))));
    }

    [Fact]
    public void Ceo_advisor_rates_health_from_the_data_and_a_dismissed_opportunity_leaves_the_board()
    {
        var onboarding = Board("ceo");
        // With no data, the health score label is a dash.
        Assert.Equal("—", onboarding.CeoHealthScoreLabel);

        // More spent than earned this month: negative cash flow is a critical opportunity and lowers the health.
        Seed([1_000_000m], [(1_500_000m, true)], []);
        // Income of 1,000,000 against a paid 1,500,000 expense leaves a cash flow of −500,000,
        // which rates the health as Regular.
        var vm = Board("ceo");
        Assert.Equal("Regular", vm.CeoHealthLabel);
        Assert.StartsWith("Tu flujo de caja es negativo", vm.CeoDisclaimer);
        var negative = Assert.Single(vm.Items, i => i.CeoCode == "alert.cashflow.negative");
        // The opportunity count label must equal the number of items; the dismissal below lowers
        // both by one.
        var count = vm.Items.Count;
        Assert.Equal(count.ToString(), vm.CeoOpportunityCount);

        _app.Run(() => vm.DismissCeoOpportunityAsync(negative));
        Assert.Equal("Oportunidad descartada.", vm.FlashMessage);
        Assert.DoesNotContain(vm.Items, i => i.CeoCode == "alert.cashflow.negative");
        Assert.Equal((count - 1).ToString(), vm.CeoOpportunityCount);

        // Re-running the analysis keeps the dismissed code off the board and reports one fewer
        // opportunity.
        _app.Run(() => vm.AnalyzeCeoCommand.ExecuteAsync(null));
        Assert.StartsWith($"{count - 1} oportunidad", vm.FlashMessage);
        Assert.DoesNotContain(vm.Items, i => i.CeoCode == "alert.cashflow.negative");
    }

    [Fact]
    public void Mirror_map_counts_every_module_and_filters_them_by_text()
    {
        // The page is resolved inside Run so it is built on the UI thread; its BindingContext must
        // be the mirror map view model.
        var page = _app.Run(() => Task.FromResult(_app.Get<MobileMirrorMapPage>()));
        var vm = Assert.IsType<MobileMirrorMapViewModel>(page.BindingContext);
        var total = vm.Sections.Sum(s => s.Items.Count);
        // The first KPI counts every item across all sections.
        Assert.Equal(total.ToString(), vm.Kpis[0].Value);

        // Setting FilterText filters at once, with no command. "deudas" leaves one navigable item
        // for the debts route, and "zzz" removes every section.
        vm.FilterText = "deudas";
        var item = Assert.Single(vm.Sections.SelectMany(s => s.Items));
        Assert.Equal(("Deudas", "debts", true), (item.Module, item.DesktopRoute, item.CanNavigate));
        vm.FilterText = "zzz";
        Assert.Empty(vm.Sections);
    }
}
