/*
 * Builds the daily insight card shown during an active trial. ExecuteAsync normalizes the trial
 * day from the cached session and hides the card when the user dismissed it for that same day.
 * Otherwise it loads progress and combines the fixed text from DayCopy with a summary from
 * FormatProgressSummary. BuildTrialConversionContent also uses FormatProgressSummary.
 */
using System.Globalization;
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

public sealed class BuildTrialJourneyInsight
{
    private readonly ITrialSessionStore _trialStore;
    private readonly ITrialProgressStore _progress;

    public BuildTrialJourneyInsight(
        ITrialSessionStore trialStore,
        ITrialProgressStore progress)
    {
        _trialStore = trialStore;
        _progress = progress;
    }

    /// <summary>
    /// Returns null when there is no session, when State is not exactly TRIAL_ACTIVE (ordinal,
    /// case-sensitive) or when the session has no access. ignoreDismiss lets a caller show the card
    /// even after it was dismissed.
    /// </summary>
    public async Task<TrialJourneyInsight?> ExecuteAsync(
        long userId,
        bool ignoreDismiss = false,
        CancellationToken ct = default)
    {
        var trial = _trialStore.TryLoad();
        if (trial is null
            || !string.Equals(trial.State, "TRIAL_ACTIVE", StringComparison.Ordinal)
            || !trial.HasAccess)
            return null;

        // A zero or negative TrialDay counts as day 1, and the result is clamped to the trial
        // length. For example, TrialDay 7 in a 5-day trial gives 5, and a duration of 0 or less
        // caps the day at 1.
        var day = Math.Clamp(trial.TrialDay <= 0 ? 1 : trial.TrialDay, 1, Math.Max(1, trial.TrialDurationDays));

        if (!ignoreDismiss)
        {
            var dismissedDay = _trialStore.TryGetDismissedJourneyDay();
            // Dismissal applies only to the exact day stored, so a card dismissed on day 2 shows
            // again on day 3.
            if (dismissedDay == day)
                return null;
        }

        var progress = await _progress.LoadAsync(userId, ct).ConfigureAwait(false);
        var copy = DayCopy(day);
        // The closing-soon flag depends only on the day number, not on the trial length.
        var isClosingSoon = day >= 4;
        var isDayFiveSummary = day >= trial.TrialDurationDays;
        // Day 1 of a multi-day trial gets no summary. From day 2 on, or on the last day, a summary
        // is built, though it can still be null when nothing was recorded.
        var summary = isDayFiveSummary || day >= 2 ? FormatProgressSummary(progress) : null;

        return new TrialJourneyInsight
        {
            Visible = true,
            TrialDay = day,
            TrialDurationDays = trial.TrialDurationDays,
            Eyebrow = $"Día {day} de tu experiencia Finty365",
            Title = copy.Title,
            Message = copy.Message,
            ProgressSummary = summary,
            IsClosingSoon = isClosingSoon,
            IsDayFiveSummary = isDayFiveSummary,
            Progress = progress
        };
    }

    /// <summary>
    /// Days 1 to 4 have their own text; any other value, including 5 and above, falls to the
    /// closing text.
    /// </summary>
    public static (string Title, string Message) DayCopy(int day) => day switch
    {
        1 => (
            "Empecemos.",
            "Conoce dónde está tu dinero y comienza a construir una visión más clara de tus finanzas."),
        2 => (
            "Ya estás tomando el control.",
            "Cada dato que organizas te ayuda a entender mejor cómo se mueve tu dinero."),
        3 => (
            "Tu futuro también necesita un plan.",
            "Define lo que quieres alcanzar y convierte tus objetivos en un camino."),
        4 => (
            "Empiezas a ver el panorama completo.",
            "Cuando entiendes tus ingresos, gastos, fondos y patrimonio, tus decisiones pueden tener una dirección."),
        _ => (
            "Tu camino ya comenzó.",
            "Durante estos días no solo conociste Finty365. Empezaste a conocer mejor tus propias finanzas."),
    };

    /// <summary>
    /// Adds each positive count in a fixed order, singular for 1 and plural otherwise, joined with
    /// " · ". For example, 1 movement and 2 incomes totaling 1500000 in COP give "1 movimiento · 2
    /// ingresos · $1.500.000 COP en ingresos" inside the sentence.
    /// </summary>
    public static string? FormatProgressSummary(TrialProgressSnapshot progress)
    {
        if (!progress.HasAnyData)
            return null;

        var parts = new List<string>();
        if (progress.MovementCount > 0)
            parts.Add($"{progress.MovementCount} movimiento{(progress.MovementCount == 1 ? "" : "s")}");
        if (progress.IncomeCount > 0)
        {
            parts.Add($"{progress.IncomeCount} ingreso{(progress.IncomeCount == 1 ? "" : "s")}");
            if (progress.IncomeTotal > 0m)
                parts.Add($"{FormatMoney(progress.IncomeTotal, progress.Currency)} en ingresos");
        }
        if (progress.ExpenseCount > 0)
            parts.Add($"{progress.ExpenseCount} gasto{(progress.ExpenseCount == 1 ? "" : "s")}");
        if (progress.FundCount > 0)
            parts.Add($"{progress.FundCount} fondo{(progress.FundCount == 1 ? "" : "s")}");
        if (progress.GoalCount > 0)
            parts.Add($"{progress.GoalCount} objetivo{(progress.GoalCount == 1 ? "" : "s")}");
        if (progress.AssetCount > 0)
            parts.Add($"{progress.AssetCount} ítem{(progress.AssetCount == 1 ? "" : "s")} de patrimonio");

        // Even when HasAnyData is true, null comes back if every count is zero.
        return parts.Count == 0
            ? null
            : "Durante estos días registraste: " + string.Join(" · ", parts) + ".";
    }

    /// <summary>
    /// A null currency means COP, and the code is trimmed and upper-cased. COP, CLP and JPY get a
    /// "$" prefix and no decimals; others get two decimals and the code only, so 1234.5 USD gives
    /// "1.234,50 USD" in es-CO.
    /// </summary>
    private static string FormatMoney(decimal amount, string currency)
    {
        currency = (currency ?? "COP").Trim().ToUpperInvariant();
        var culture = new CultureInfo("es-CO");
        if (currency == "COP" || currency == "CLP" || currency == "JPY")
            return "$" + amount.ToString("N0", culture) + " " + currency;
        return amount.ToString("N2", culture) + " " + currency;
    }
}
