/*
 * Trial state as it moves between the trial server, this device and the screen. A TrialApiResponse
 * becomes a stored TrialSessionState through ToSessionState, which copies the server's fields and
 * stamps the local sync times. TrialProgressSnapshot holds counts of what the user recorded. The
 * other classes are init-only shapes for the trial message, countdown badge and end-of-trial
 * offer.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>A trial session as last known on this device. Envelope is server-signed and carried unchanged.</summary>
public sealed class TrialSessionState
{
    public string Email { get; init; } = "";
    public string? FullName { get; init; }
    public string? State { get; init; }
    public DateTimeOffset? TrialStartedAt { get; init; }
    public DateTimeOffset? TrialEndsAt { get; init; }
    public int TrialDay { get; init; }
    public int TrialDurationDays { get; init; }
    public bool HasAccess { get; init; }
    /// <summary>
    /// Server clock as reported at the last sync, kept next to LocalUtcAtSync so both clocks from
    /// that moment are stored together.
    /// </summary>
    public DateTimeOffset? ServerNow { get; init; }
    /// <summary>
    /// ToSessionState fills this and LocalUtcAtSync from two separate reads of
    /// DateTimeOffset.UtcNow, so they can differ by a few ticks.
    /// </summary>
    public DateTimeOffset LastSyncedUtc { get; init; }
    public DateTimeOffset? LocalUtcAtSync { get; init; }
    public string? Envelope { get; init; }
}

/// <summary>Answer of the trial server; on success it carries the trial state.</summary>
public sealed class TrialApiResponse
{
    /// <summary>
    /// When false, the trial fields keep their defaults: empty Email, null dates and zero day
    /// counts.
    /// </summary>
    public bool Ok { get; init; }
    public string? ErrorCode { get; init; }
    public string? Message { get; init; }
    public string Email { get; init; } = "";
    public string? State { get; init; }
    public DateTimeOffset? TrialStartedAt { get; init; }
    public DateTimeOffset? TrialEndsAt { get; init; }
    public int TrialDay { get; init; }
    public int TrialDurationDays { get; init; }
    public bool HasAccess { get; init; }
    public DateTimeOffset? ServerNow { get; init; }
    /// <summary>
    /// ToSessionState passes this value to the stored session without reading or changing it.
    /// </summary>
    public string? Envelope { get; init; }

    /// <summary>The session to store, synced now.</summary>
    public TrialSessionState ToSessionState(string? fullName) => new()
    {
        Email = Email,
        FullName = fullName,
        State = State,
        TrialStartedAt = TrialStartedAt,
        TrialEndsAt = TrialEndsAt,
        TrialDay = TrialDay,
        TrialDurationDays = TrialDurationDays,
        HasAccess = HasAccess,
        ServerNow = ServerNow,
        LastSyncedUtc = DateTimeOffset.UtcNow,
        LocalUtcAtSync = DateTimeOffset.UtcNow,
        Envelope = Envelope,
    };
}

/// <summary>What the user recorded during the trial.</summary>
public sealed class TrialProgressSnapshot
{
    /// <summary>
    /// Every count is 0 unless the loader sets it.
    /// </summary>
    public int IncomeCount { get; init; }
    public int ExpenseCount { get; init; }
    public int FundCount { get; init; }
    public int GoalCount { get; init; }
    public int AssetCount { get; init; }
    public int MovementCount { get; init; }
    public decimal IncomeTotal { get; init; }
    /// <summary>
    /// "COP" stays the currency when the loader sets none.
    /// </summary>
    public string Currency { get; init; } = "COP";
    /// <summary>
    /// Sums the six counts and leaves IncomeTotal out. For example, one fund and nothing else gives
    /// 1 &gt; 0, so this is true, while income of 500 with IncomeCount 0 gives false.
    /// </summary>
    public bool HasAnyData => IncomeCount + ExpenseCount + FundCount + GoalCount + AssetCount + MovementCount > 0;
}

/// <summary>The day-by-day trial message shown to the user.</summary>
public sealed class TrialJourneyInsight
{
    public bool Visible { get; init; }
    public int TrialDay { get; init; }
    public int TrialDurationDays { get; init; }
    public string Eyebrow { get; init; } = "";
    public string Title { get; init; } = "";
    public string Message { get; init; } = "";
    public string? ProgressSummary { get; init; }
    public bool IsClosingSoon { get; init; }
    public bool IsDayFiveSummary { get; init; }
    public TrialProgressSnapshot? Progress { get; init; }
}

/// <summary>The trial countdown badge; hidden by default.</summary>
public sealed class TrialStatusDisplay
{
    public bool Visible { get; init; }
    public string Title { get; init; } = "";
    public string Countdown { get; init; } = "";
}

/// <summary>The product offer shown at the end of the trial.</summary>
public sealed class ProductOfferInfo
{
    public bool PriceReady { get; init; }
    public string? PriceLabel { get; init; }
    public string PurchaseUrl { get; init; } = "";
}
