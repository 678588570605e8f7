using Galnovex.Application.Abstractions;

namespace Galnovex.Application.Licensing;

/// <summary>Trial kept on this device when the trial server cannot be reached; it never synced with the server.</summary>
public static class LocalTrialSession
{
    /// <summary>Length of the trial, in days.</summary>
    public const int DurationDays = 5;

    /// <summary>Starts a trial now that ends after <see cref="DurationDays"/> days.</summary>
    public static TrialSessionState Create(string fullName, string email)
    {
        var now = DateTimeOffset.UtcNow;
        return Build(email, fullName, now, now.AddDays(DurationDays), DurationDays, now);
    }

    /// <summary>True for a session that never synced with the server and carries no server envelope.</summary>
    public static bool IsLocal(TrialSessionState session) =>
        session.LastSyncedUtc == DateTimeOffset.MinValue
        && session.ServerNow is null
        && string.IsNullOrEmpty(session.Envelope);

    /// <summary>Recomputes day, state and access from the stored start and end; the end date is never moved.</summary>
    public static TrialSessionState Refresh(TrialSessionState session)
    {
        var duration = session.TrialDurationDays > 0 ? session.TrialDurationDays : DurationDays;
        var start = session.TrialStartedAt ?? DateTimeOffset.UtcNow;
        var ends = session.TrialEndsAt ?? start.AddDays(duration);
        return Build(session.Email, session.FullName, start, ends, duration, DateTimeOffset.UtcNow);
    }

    private static TrialSessionState Build(
        string email, string? fullName, DateTimeOffset start, DateTimeOffset ends, int duration, DateTimeOffset now)
    {
        var active = now < ends;
        return new TrialSessionState
        {
            Email = email,
            FullName = fullName,
            State = active ? "TRIAL_ACTIVE" : "TRIAL_EXPIRED",
            TrialStartedAt = start,
            TrialEndsAt = ends,
            TrialDay = Math.Clamp((int)Math.Floor((now - start).TotalDays) + 1, 1, duration),
            TrialDurationDays = duration,
            HasAccess = active,
            LastSyncedUtc = DateTimeOffset.MinValue,
        };
    }
}

/// <summary>Rules for merging a trial status answer from the server with the cached session.</summary>
public static class TrialSessionRefreshPolicy
{
    /// <summary>True when the server answered without a trial state or end date while the same user's cached session has one.</summary>
    public static bool ShouldKeepCachedOverEmptyServerResponse(TrialSessionState? previous, TrialSessionState updated, string email) =>
        previous is not null
        && string.Equals(previous.Email, email, StringComparison.Ordinal)
        && !string.IsNullOrWhiteSpace(previous.State)
        && string.IsNullOrWhiteSpace(updated.State)
        && updated.TrialEndsAt is null;
}
