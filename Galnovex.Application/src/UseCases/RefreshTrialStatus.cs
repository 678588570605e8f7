/*
 * Re-syncs the cached trial session for one email. A local session for the same email is refreshed
 * and saved without any network call. Otherwise the server status is fetched, and a thrown call or
 * a non-Ok response returns whatever is cached. A successful response becomes the new session
 * after filling in a missing email, letting TrialSessionRefreshPolicy keep the cache and carrying
 * over the previous Envelope when the server sent none. The session is then saved and a trial-day
 * event is recorded.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;

namespace Galnovex.Application.UseCases;

public sealed class RefreshTrialStatus
{
    private readonly ITrialApiClient _api;
    private readonly ITrialSessionStore _store;

    public RefreshTrialStatus(ITrialApiClient api, ITrialSessionStore store)
    {
        _api = api;
        _store = store;
    }

    /// <summary>
    /// Pull explícito del estado de la prueba desde el servidor.
    /// Si la consulta falla (sin red, 5xx, JSON corrupto), conserva la sesión en caché para
    /// que el caller decida cómo seguir en lugar de perder el acceso de pronto.
    /// </summary>
    public async Task<TrialSessionState?> ExecuteAsync(string email, CancellationToken ct = default)
    {
        // The cache check below compares emails ordinally, so it matches only a cached email
        // stored in the same trimmed, lower-case form.
        email = (email ?? "").Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
            return null;

        var cached = _store.TryLoad();
        if (cached is not null
            && string.Equals(cached.Email, email, StringComparison.Ordinal)
            && LocalTrialSession.IsLocal(cached))
        {
            var localRefreshed = LocalTrialSession.Refresh(cached);
            _store.Save(localRefreshed);
            return localRefreshed;
        }

        TrialApiResponse response;
        try
        {
            response = await _api.GetStatusAsync(email, ct).ConfigureAwait(false);
        }
        catch
        {
            // Returns the cached session as it is, without checking its email, or null when
            // nothing is cached.
            return _store.TryLoad();
        }

        if (!response.Ok)
            return _store.TryLoad();

        var previous = _store.TryLoad();
        var updated = response.ToSessionState(null);
        // A response without an email is rebuilt with the requested email and a fresh
        // LastSyncedUtc; Envelope and LocalUtcAtSync are not copied here.
        if (string.IsNullOrWhiteSpace(updated.Email))
        {
            updated = new TrialSessionState
            {
                Email = email,
                FullName = updated.FullName,
                State = updated.State,
                TrialStartedAt = updated.TrialStartedAt,
                TrialEndsAt = updated.TrialEndsAt,
                TrialDay = updated.TrialDay,
                TrialDurationDays = updated.TrialDurationDays,
                HasAccess = updated.HasAccess,
                ServerNow = updated.ServerNow,
                LastSyncedUtc = DateTimeOffset.UtcNow,
            };
        }

        // When the policy keeps the cache, previous is returned without saving or recording an
        // event.
        if (TrialSessionRefreshPolicy.ShouldKeepCachedOverEmptyServerResponse(previous, updated, email))
            return previous;

        // State and HasAccess always come from the server. Missing dates, names and non-positive
        // day counts fall back to the previous session, and the previous Envelope is kept.
        if (previous is not null
            && string.Equals(previous.Email, email, StringComparison.Ordinal)
            && string.IsNullOrWhiteSpace(updated.Envelope)
            && !string.IsNullOrWhiteSpace(previous.Envelope))
        {
            updated = new TrialSessionState
            {
                Email = updated.Email,
                FullName = updated.FullName ?? previous.FullName,
                State = updated.State,
                TrialStartedAt = updated.TrialStartedAt ?? previous.TrialStartedAt,
                TrialEndsAt = updated.TrialEndsAt ?? previous.TrialEndsAt,
                TrialDay = updated.TrialDay > 0 ? updated.TrialDay : previous.TrialDay,
                TrialDurationDays = updated.TrialDurationDays > 0 ? updated.TrialDurationDays : previous.TrialDurationDays,
                HasAccess = updated.HasAccess,
                ServerNow = updated.ServerNow ?? previous.ServerNow,
                LastSyncedUtc = updated.LastSyncedUtc,
                LocalUtcAtSync = DateTimeOffset.UtcNow,
                Envelope = previous.Envelope,
            };
        }

        // Saving before the event means a failed event never changes the stored session.
        _store.Save(updated);
        await TryRecordTrialDayEventAsync(updated, ct).ConfigureAwait(false);
        return updated;
    }

    /// <summary>
    /// Only TRIAL_ACTIVE sessions log an event. TrialDay is clamped to 1..max(1, duration), so
    /// TrialDay 9 in a 5-day trial logs trial_day_5 and 0 logs trial_day_1. Every arm yields
    /// trial_day_ followed by the day.
    /// </summary>
    private async Task TryRecordTrialDayEventAsync(TrialSessionState session, CancellationToken ct)
    {
        if (!string.Equals(session.State, "TRIAL_ACTIVE", StringComparison.Ordinal))
            return;

        var day = Math.Clamp(session.TrialDay, 1, Math.Max(1, session.TrialDurationDays));
        var eventName = day switch
        {
            1 => "trial_day_1",
            2 => "trial_day_2",
            3 => "trial_day_3",
            4 => "trial_day_4",
            5 => "trial_day_5",
            _ => $"trial_day_{day}",
        };

        try
        {
            await _api.RecordEventAsync(session.Email, eventName, ct).ConfigureAwait(false);
        }
        catch
        {
            /* best-effort: no bloqueamos el estado local por un evento fallido */
        }
    }
}
