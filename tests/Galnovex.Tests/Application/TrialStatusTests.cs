using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;

namespace Galnovex.Tests.Application;

public sealed class TrialStatusTests
{
    /// <summary>
    /// Keeps one session in memory and counts Save calls, so a test can tell a persisted session
    /// from one that was only read.
    /// </summary>
    private sealed class Store : ITrialSessionStore
    {
        public TrialSessionState? Session;
        public int Saves;
        public TrialSessionState? TryLoad() => Session;
        public void Save(TrialSessionState state) { Saves++; Session = state; }
        public int? TryGetDismissedJourneyDay() => null;
    }

    private sealed class Api : ITrialApiClient
    {
        /// <summary>
        /// Defaults to throwing HttpRequestException, so any test that leaves Status unset sees an
        /// unreachable server.
        /// </summary>
        public Func<TrialApiResponse> Status = () => throw new HttpRequestException("offline");
        public int StatusCalls;
        public List<string> Events = [];
        /// <summary>
        /// Throws if a refresh ever tries to start a trial.
        /// </summary>
        public Task<TrialApiResponse> StartAsync(string fullName, string email, string deviceId, string platform, CancellationToken ct = default)
            => throw new NotSupportedException();
        public Task<TrialApiResponse> GetStatusAsync(string email, CancellationToken ct = default)
        { StatusCalls++; return Task.FromResult(Status()); }
        /// <summary>
        /// Logs the event name before throwing. A test that still gets a result therefore shows
        /// that event failures do not break the refresh.
        /// </summary>
        public Task RecordEventAsync(string email, string eventName, CancellationToken ct = default)
        { Events.Add(eventName); throw new HttpRequestException("events down"); }
    }

    private const string Email = "ana@mail.co";
    private readonly Store _store = new();
    private readonly Api _api = new();

    private Task<TrialSessionState?> Refresh(string email = Email) => new RefreshTrialStatus(_api, _store).ExecuteAsync(email);

    /// <summary>
    /// A session as last synced with the server: active, day 2 of 5, carrying an envelope. The
    /// argument lets a test mark the cached copy's envelope.
    /// </summary>
    private static TrialSessionState ServerSession(string? envelope = "sig") => new()
    {
        Email = Email, FullName = "Ana", State = "TRIAL_ACTIVE", TrialDay = 2, TrialDurationDays = 5, HasAccess = true,
        TrialEndsAt = DateTimeOffset.UtcNow.AddDays(3), ServerNow = DateTimeOffset.UtcNow.AddDays(-1),
        LastSyncedUtc = DateTimeOffset.UtcNow.AddDays(-1), Envelope = envelope,
    };

    [Theory]
    [InlineData("")]
    [InlineData("ana.mail.co")]
    public async Task Invalid_email_returns_null_without_server_call(string email)
    {
        // Both inputs are rejected before the API is touched: one is empty, the other has no @.
        Assert.Null(await Refresh(email));
        Assert.Equal(0, _api.StatusCalls);
    }

    [Theory]
    [InlineData(2.5, 3, "TRIAL_ACTIVE", true)]
    [InlineData(6.0, 5, "TRIAL_EXPIRED", false)]
    public async Task Local_trial_is_recomputed_offline_keeping_its_end_date(double startedDaysAgo, int day, string state, bool access)
    {
        var start = DateTimeOffset.UtcNow.AddDays(-startedDaysAgo);
        // A MinValue LastSyncedUtc marks a session never synced with the server. The refresh
        // recomputes it on the device instead of calling the API.
        _store.Session = new TrialSessionState
        {
            Email = Email, FullName = "Ana", State = "TRIAL_ACTIVE", HasAccess = true, TrialDay = 1, TrialDurationDays = 5,
            TrialStartedAt = start, TrialEndsAt = start.AddDays(5), LastSyncedUtc = DateTimeOffset.MinValue,
        };

        // Surrounding spaces and a different letter case in the email still find the stored
        // session.
        var result = await Refresh("  ANA@mail.co ");

        Assert.NotNull(result);
        // After 2.5 days the trial is on day 3 and still active. After 6 days the 5-day trial is
        // exceeded, so the day stops at 5 and the state turns expired without access. The end date
        // stays at start + 5 days, and the recomputed session is stored.
        Assert.Equal((day, state, access, start.AddDays(5)), (result.TrialDay, result.State, result.HasAccess, result.TrialEndsAt));
        Assert.Same(result, _store.Session);
        Assert.Equal(0, _api.StatusCalls);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Unreachable_or_failing_server_keeps_cached_session_untouched(bool throws)
    {
        var cached = ServerSession();
        _store.Session = cached;
        // Covers both a network exception and an answer with Ok false. Either way the same cached
        // instance comes back and nothing is saved.
        _api.Status = throws ? () => throw new HttpRequestException("offline") : () => new TrialApiResponse { Ok = false, ErrorCode = "server_error" };

        Assert.Same(cached, await Refresh());
        Assert.Equal(0, _store.Saves);
    }

    [Fact]
    public async Task Unreachable_server_without_cache_does_not_invent_a_local_trial()
    {
        // With no cache and an unreachable server, the result is null and nothing is stored.
        Assert.Null(await Refresh());
        Assert.Equal(0, _store.Saves);
        Assert.Null(_store.Session);
    }

    [Theory]
    [InlineData(3, "trial_day_3")]
    [InlineData(9, "trial_day_5")]
    public async Task Active_server_trial_is_saved_and_day_event_recorded_best_effort(int serverDay, string expectedEvent)
    {
        // Server day 9 exceeds the 5-day duration, so the event is clamped to trial_day_5. The
        // event call throws, yet the session is still returned and saved.
        _api.Status = () => new TrialApiResponse
        {
            Ok = true, Email = Email, State = "TRIAL_ACTIVE", HasAccess = true, TrialDay = serverDay, TrialDurationDays = 5,
            TrialEndsAt = DateTimeOffset.UtcNow.AddDays(2), Envelope = "new-sig",
        };

        var result = await Refresh();

        Assert.Equal(("TRIAL_ACTIVE", "new-sig"), (result!.State, result.Envelope));
        Assert.Same(result, _store.Session);
        Assert.Equal([expectedEvent], _api.Events);
    }

    [Fact]
    public async Task Expired_server_trial_is_saved_without_access_and_without_event()
    {
        _store.Session = ServerSession();
        // The expired answer replaces the cache in exactly one save and records no day event.
        _api.Status = () => new TrialApiResponse { Ok = true, Email = Email, State = "TRIAL_EXPIRED", HasAccess = false, Envelope = "x" };

        var result = await Refresh();

        Assert.Equal(("TRIAL_EXPIRED", false), (result!.State, result.HasAccess));
        Assert.Equal(1, _store.Saves);
        Assert.Empty(_api.Events);
    }

    [Fact]
    public async Task Server_answer_without_state_or_end_keeps_cached_session()
    {
        var cached = ServerSession();
        _store.Session = cached;
        // An Ok answer with neither state nor end date is not used, so the cached instance comes
        // back unsaved.
        _api.Status = () => new TrialApiResponse { Ok = true, Email = Email };

        Assert.Same(cached, await Refresh());
        Assert.Equal(0, _store.Saves);
    }

    [Fact]
    public async Task Server_answer_without_envelope_merges_missing_fields_from_cache()
    {
        var cached = ServerSession("signed-envelope");
        _store.Session = cached;
        // Without an envelope, state and access come from the server. Envelope, name, end date,
        // day and duration are carried over from the cached session.
        _api.Status = () => new TrialApiResponse { Ok = true, Email = Email, State = "TRIAL_EXPIRED", HasAccess = false };

        var result = await Refresh();

        Assert.Equal(("TRIAL_EXPIRED", false, "signed-envelope", "Ana"), (result!.State, result.HasAccess, result.Envelope, result.FullName));
        Assert.Equal((cached.TrialEndsAt, cached.TrialDay, cached.TrialDurationDays), (result.TrialEndsAt, result.TrialDay, result.TrialDurationDays));
        Assert.Same(result, _store.Session);
    }

    /// <summary>
    /// Seeds the store, possibly with null, then builds the badge from it.
    /// </summary>
    private TrialStatusDisplay Display(TrialSessionState? s)
    {
        _store.Session = s;
        return new BuildTrialStatusDisplay(_store).Execute();
    }

    /// <summary>
    /// A null remaining time leaves TrialEndsAt empty; otherwise the end lies that far from now.
    /// </summary>
    private static TrialSessionState Badge(bool access = true, string state = "TRIAL_ACTIVE", TimeSpan? remaining = null,
        int day = 2, int duration = 5) => new()
    {
        Email = Email, HasAccess = access, State = state, TrialDay = day, TrialDurationDays = duration,
        TrialEndsAt = remaining is null ? null : DateTimeOffset.UtcNow + remaining.Value,
    };

    [Fact]
    public void Badge_is_hidden_without_an_active_trial_with_access_and_end_date()
    {
        // Each case breaks one condition (no session, no access, an expired state or a missing end
        // date), and each alone hides the badge.
        var oneDay = TimeSpan.FromDays(1);
        Assert.False(Display(null).Visible);
        Assert.False(Display(Badge(access: false, remaining: oneDay)).Visible);
        Assert.False(Display(Badge(state: "TRIAL_EXPIRED", remaining: oneDay)).Visible);
        Assert.False(Display(Badge(remaining: null)).Visible);
    }

    [Fact]
    public void Badge_shows_finished_when_end_date_has_passed()
    {
        // An end one minute in the past still shows the badge, with the finished text instead of a
        // countdown.
        var d = Display(Badge(remaining: TimeSpan.FromMinutes(-1)));
        Assert.Equal((true, "Versión de prueba", "Tu prueba ha finalizado"), (d.Visible, d.Title, d.Countdown));
    }

    [Theory]
    [InlineData(2 * 86400 + 5 * 3600 + 1800, 3, 5, "Día 3 de 5 · Quedan 2 d 5 h")]
    [InlineData(2 * 86400 + 1800, 0, 5, "Día 1 de 5 · Quedan 2 d")]
    [InlineData(3 * 3600 + 20 * 60 + 30, 9, 5, "Día 5 de 5 · Quedan 3 h 20 min")]
    [InlineData(90, 5, 5, "Día 5 de 5 · Quedan 2 min")]
    [InlineData(30, 5, 0, "Día 1 de 1 · Queda 1 min")]
    public void Badge_countdown_formats_remaining_time_and_clamps_day(int seconds, int day, int duration, string expected)
    {
        // With days left, minutes are dropped and a zero hour part is omitted (2 d 30 min shows as
        // 2 d). Under a day, hours and minutes show and 30 spare seconds are not counted. Under an
        // hour, 90 s shows as 2 min. The day is clamped to 1..duration (0 becomes 1, 9 becomes 5),
        // a zero duration shows as 1, and a single minute uses Queda instead of Quedan.
        var d = Display(Badge(remaining: TimeSpan.FromSeconds(seconds), day: day, duration: duration));
        Assert.True(d.Visible);
        Assert.Equal(expected, d.Countdown);
    }
}
