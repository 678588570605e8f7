/*
 * Turns the cached trial session into the trial badge. The badge is a default, hidden
 * TrialStatusDisplay unless the session is active, has access and has an end date. Once that date
 * passes it shows an ended message; otherwise it shows the day and the time left.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

public sealed class BuildTrialStatusDisplay
{
    private readonly ITrialSessionStore _trialStore;

    public BuildTrialStatusDisplay(ITrialSessionStore trialStore) => _trialStore = trialStore;

    public TrialStatusDisplay Execute()
    {
        var session = _trialStore.TryLoad();
        if (session is null
            || !session.HasAccess
            || !string.Equals(session.State, "TRIAL_ACTIVE", StringComparison.Ordinal)
            || !session.TrialEndsAt.HasValue)
            return new TrialStatusDisplay();

        // Time left is measured against this machine's UTC clock.
        var remaining = session.TrialEndsAt.Value - DateTimeOffset.UtcNow;
        if (remaining <= TimeSpan.Zero)
        {
            return new TrialStatusDisplay
            {
                Visible = true,
                Title = "Versión de prueba",
                Countdown = "Tu prueba ha finalizado"
            };
        }

        // Same day normalization as the journey card: zero or negative counts as 1, clamped to the
        // trial length.
        var day = Math.Clamp(session.TrialDay <= 0 ? 1 : session.TrialDay, 1, Math.Max(1, session.TrialDurationDays));
        var totalDays = Math.Max(1, session.TrialDurationDays);
        var remainingText = FormatRemaining(remaining);
        return new TrialStatusDisplay
        {
            Visible = true,
            Title = "Versión de prueba",
            Countdown = $"Día {day} de {totalDays} · {remainingText}"
        };
    }

    /// <summary>
    /// Picks the largest whole unit. 2 d 5 h 30 min gives "Quedan 2 d 5 h", with hours dropped when
    /// 0. 3 h 0 min gives "Quedan 3 h 0 min". Under an hour, minutes round up with a floor of 1, so
    /// 30 s gives "Queda 1 min".
    /// </summary>
    internal static string FormatRemaining(TimeSpan remaining)
    {
        if (remaining.TotalDays >= 1)
        {
            var days = (int)Math.Floor(remaining.TotalDays);
            var hours = remaining.Hours;
            return $"Quedan {days} d{(hours > 0 ? $" {hours} h" : "")}";
        }

        if (remaining.TotalHours >= 1)
        {
            var hours = (int)Math.Floor(remaining.TotalHours);
            var minutes = remaining.Minutes;
            return $"Quedan {hours} h {minutes} min";
        }

        var rem = Math.Max(1, (int)Math.Ceiling(remaining.TotalMinutes));
        return rem == 1 ? "Queda 1 min" : $"Quedan {rem} min";
    }
}
