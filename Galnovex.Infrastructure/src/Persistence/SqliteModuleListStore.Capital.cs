/*
 * Builds the capital-allocation screen model for one user. Engine-derived balances come from a
 * snapshot taken from _engine. Monthly and lifetime totals come from scalar SQLite aggregates run
 * over the same connection, and the utility list, fund templates, history and fund cards come from
 * sibling query helpers of this partial class. Every query is awaited in turn on that one
 * connection, so none of them overlap. Month filters compare strftime('%Y-%m', ...) against
 * SQLite's 'now', which is UTC, so the query months roll over at UTC midnight. Percentages,
 * insight sentences and formatted labels are then derived from these values and packed into a
 * single ModuleListReadModel.
 */
using System.Linq;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Assembles the capital module read model for userId using an already open connection; ct is
    /// passed to the snapshot and to every query.
    /// </summary>
    private async Task<ModuleListReadModel> LoadCapitalAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        // The snapshot supplies the figures the engine computes itself, such as available,
        // assigned and pending capital, net worth and the consistency and warning flags;
        // everything else in this method is read straight from the tables.
        var snap = await _engine.SnapshotAsync(userId, ct).ConfigureAwait(false);

        // COALESCE turns an empty month into 0 instead of NULL, so the later "> 0" checks and
        // divisions get a real number.
        var monthGenerated = await ScalarAsync(
            c,
            """
            SELECT COALESCE(SUM(net_utility),0) FROM capital_utilities
            WHERE user_id = $u AND strftime('%Y-%m', occurred_at) = strftime('%Y-%m', 'now');
            """,
            ct,
            userId);

        // date('now','start of month','-1 month') steps back from the first of the current month,
        // so in January it yields December of the previous year rather than an invalid month.
        var prevMonthGenerated = await ScalarAsync(
            c,
            """
            SELECT COALESCE(SUM(net_utility),0) FROM capital_utilities
            WHERE user_id = $u AND strftime('%Y-%m', occurred_at) = strftime('%Y-%m', date('now','start of month','-1 month'));
            """,
            ct,
            userId);

        // A distribution counts in the month it was last updated, falling back to occurred_at when
        // updated_at is NULL; rows with no or zero distributed amount are excluded.
        var monthDistributed = await ScalarAsync(
            c,
            """
            SELECT COALESCE(SUM(distributed_amount),0) FROM capital_utilities
            WHERE user_id = $u AND strftime('%Y-%m', COALESCE(updated_at, occurred_at)) = strftime('%Y-%m', 'now')
              AND COALESCE(distributed_amount,0) > 0;
            """,
            ct,
            userId);

        // Sums current values of assets tied to a capital fund; a NULL is_archived is treated as
        // not archived.
        var capitalGenerated = await ScalarAsync(
            c,
            """
            SELECT COALESCE(SUM(current_value),0) FROM assets
            WHERE user_id = $u AND COALESCE(is_archived,0) = 0 AND capital_fund_id IS NOT NULL;
            """,
            ct,
            userId);

        // Each side is wrapped in its own COALESCE so that a month with expenses but no debt
        // payments, or the reverse, still adds up instead of becoming NULL.
        var outflowsMonth = await ScalarAsync(
            c,
            """
            SELECT COALESCE((
                SELECT SUM(amount) FROM expenses
                WHERE user_id = $u AND payment_status = 'paid'
                  AND strftime('%Y-%m', spent_at) = strftime('%Y-%m', 'now')
            ),0) + COALESCE((
                SELECT SUM(amount) FROM capital_movements
                WHERE user_id = $u AND movement_type = 'debt_payment'
                  AND strftime('%Y-%m', occurred_at) = strftime('%Y-%m', 'now')
            ),0);
            """,
            ct,
            userId);

        var distinctDists = await ScalarAsync(
            c,
            """
            SELECT COUNT(DISTINCT capital_distribution_id) FROM capital_distribution_items
            WHERE capital_distribution_id IN (SELECT id FROM capital_distributions WHERE user_id = $u);
            """,
            ct,
            userId);

        // DISTINCT counts a distribution once even if several of its items were created this
        // month; ownership is checked through the parent capital_distributions row.
        var distinctDistsMonth = await ScalarAsync(
            c,
            """
            SELECT COUNT(DISTINCT capital_distribution_id) FROM capital_distribution_items i
            WHERE strftime('%Y-%m', i.created_at) = strftime('%Y-%m', 'now')
              AND i.capital_distribution_id IN (SELECT id FROM capital_distributions WHERE user_id = $u);
            """,
            ct,
            userId);

        // Negative net worth is clamped to 0 and the result capped at 100, rounded to one decimal:
        // NetWorth 450 over AssignedCapital 1200 gives 37.5. With nothing assigned the ratio is 0
        // instead of dividing by zero.
        var capitalPercentBuilt = snap.AssignedCapital > 0
            ? Math.Min(100m, Math.Round(Math.Max(0m, snap.NetWorth) / snap.AssignedCapital * 100m, 1))
            : 0m;
        // Distributed 300 of 800 generated gives 37.5. Because distributions are dated by
        // updated_at, this month's distributions can exceed this month's generation, which the cap
        // at 100 absorbs.
        var monthAssignPercent = monthGenerated > 0
            ? Math.Min(100m, Math.Round(monthDistributed / monthGenerated * 100m, 1))
            : 0m;
        // The comparison against the previous month feeds both the KPI 1 delta and its sign.
        var utilityGainPercent = Pct(monthGenerated, prevMonthGenerated);

        // Rows with CanAssign drive the "distribute" shortcut: the first one's Id, or null when
        // there is none, and how many there are.
        var utilities = await QueryCapitalUtilitiesAsync(c, userId, snap.AvailableCapital, ct);
        var pendingFirst = utilities.FirstOrDefault(u => u.CanAssign);
        var pendingCount = utilities.Count(u => u.CanAssign);
        var fundTemplates = await QueryCapitalFundTemplatesAsync(c, userId, ct);
        var history = await QueryCapitalHistoryAsync(c, userId, ct);
        var fundCards = await QueryCapitalFundCardsAsync(c, userId, ct);

        // A label prefers the non-blank fund_name stored on the item, then the joined fund's
        // current name, then "Sin fondo", so items whose fund no longer exists still group. Totals
        // of 0.009 or less are dropped, and only the eight largest are kept.
        var donut = (await QueryDonutAsync(
            c,
            """
            SELECT COALESCE(NULLIF(fund_name,''), f.name, 'Sin fondo') AS label,
                   COALESCE(SUM(i.amount),0) AS total
            FROM capital_distribution_items i
            LEFT JOIN capital_funds f ON f.id = i.capital_fund_id
            WHERE i.capital_distribution_id IN (SELECT id FROM capital_distributions WHERE user_id = $u)
            GROUP BY label
            HAVING total > 0.009
            ORDER BY total DESC LIMIT 8;
            """,
            ct,
            userId)).ToList();

        var donutPercentSum = donut.Sum(d => d.Percent);

        // Only active templates count toward the total; Evaluate classifies it as Over, Partial,
        // Complete or another status, which the label switch below maps to "Sin plantilla".
        var templateTotal = DistributionPercentageRules.RoundTotal(
            fundTemplates.Where(f => f.IsActive).Select(f => f.DefaultPercentage));
        var templateEval = DistributionPercentageRules.Evaluate(templateTotal);

        var insights = new List<string>();
        // At most one template message is added, and Insert(0) keeps it first. "Complete" is
        // reported only when at least one active template exists.
        if (templateEval.Status == DistributionTotalStatus.Over)
            insights.Insert(0, $"La plantilla de fondos suma {DistributionPercentageRules.FormatPercentPlain(templateEval.Total)}% — corrige antes de registrar ingresos.");
        else if (templateEval.Status == DistributionTotalStatus.Partial)
            insights.Insert(0, $"Distribución {DistributionPercentageRules.FormatPercentPlain(templateEval.Total)}% — faltan {DistributionPercentageRules.FormatPercentPlain(templateEval.Remaining)}% por asignar.");
        else if (templateEval.Status == DistributionTotalStatus.Complete && fundTemplates.Any(f => f.IsActive))
            insights.Insert(0, "Distribución 100% — plantilla correcta.");

        if (monthGenerated > 0)
            insights.Add($"Este mes has asignado el {monthAssignPercent:0.#}% de las utilidades generadas.");

        // Pending money takes precedence; the "all distributed" message appears only when nothing
        // is pending but something has been assigned.
        if (snap.PendingUtility > 0)
            insights.Add($"Aún tienes {FormatKpiMoney(snap.PendingUtility)} disponible para distribuir entre fondos.");
        else if (snap.AssignedCapital > 0)
            insights.Add("Todo tu capital está distribuido entre fondos. Mantén el ritmo para construir riqueza sostenible.");

        if (donut.Count > 0)
        {
            // Orders by Percent, not by the SQL total order, so the headline names the largest
            // share.
            var top = donut.OrderByDescending(d => d.Percent).First();
            insights.Add($"Tu principal fondo es {top.Label} ({top.Percent:0.#}%).");
        }

        if (outflowsMonth > 0)
            insights.Add($"Han salido {FormatKpiMoney(outflowsMonth)} del sistema (gastos + pagos de deuda).");

        // 0.009 treats anything under one cent of a percent as zero; the hint needs assigned
        // capital to be meaningful.
        if (capitalPercentBuilt <= 0.009m && snap.AssignedCapital > 0)
            insights.Add("El patrimonio construido aún es 0% de lo distribuido: prioriza fondos con objetivos activos.");

        // Fallback so the insight list is never empty.
        if (insights.Count == 0)
            insights.Add("Genera utilidad desde proyectos o ingresos para activar la asignación de capital.");

        // Uses a 0.009 threshold, so a pending amount below one cent shows the "all distributed"
        // text here even though the insight above uses > 0.
        var dayInsight = snap.PendingUtility > 0.009m
            ? $"Tienes {FormatKpiMoney(snap.PendingUtility)} pendiente por asignar. Distribúyelo hoy para convertir utilidad en patrimonio."
            : "Todo tu capital está distribuido entre fondos. Mantén el ritmo para construir riqueza sostenible.";
        // The month name follows the EsCo culture, not the thread culture, so it matches the
        // currency text.
        var monthSummary = DateTime.Today.ToString("MMMM yyyy", EsCo).ToUpperInvariant();
        // KPI 2 falls back to lifetime AssignedCapital when UtilityAssignedToFunds is zero or
        // less. Count labels use the "0" format. The timeline takes only the first six history
        // entries. UtilityWarningDetail stays empty unless the snapshot flags a warning.
        // MonthEfficiencyLabel swaps a dot for a comma after formatting, so 37.5 shows as "37,5%";
        // a culture already using a comma is left unchanged.
        var model = new ModuleListReadModel
        {
            Title = "Gestión de Utilidades",
            Subtitle = "Convierte cada utilidad en patrimonio mediante una distribución inteligente del capital.",
            Eyebrow = "Centro de Asignación de Capital",
            Kpi1Label = "Capital disponible",
            Kpi1 = FormatKpiMoney(snap.AvailableCapital),
            Kpi1Hint = "Utilidad neta sin asignar",
            Kpi1DeltaSign = Sign(utilityGainPercent),
            Kpi1Delta = utilityGainPercent,
            Kpi2Label = "Capital asignado a fondos",
            Kpi2 = FormatKpiMoney(snap.UtilityAssignedToFunds > 0 ? snap.UtilityAssignedToFunds : snap.AssignedCapital),
            Kpi2Hint = $"Saldo vigente · Histórico {FormatKpiMoney(snap.AssignedCapital)}",
            Kpi3Label = "Generado este mes",
            Kpi3 = FormatKpiMoney(monthGenerated),
            Kpi3Hint = "Utilidad neta del período",
            Kpi4Label = "Asignado histórico",
            Kpi4 = FormatKpiMoney(snap.AssignedCapital),
            Kpi4Hint = "Capital distribuido a fondos",
            Kpi5Label = "Asignaciones del período",
            Kpi5 = $"{distinctDistsMonth:0}",
            Kpi5Hint = "Este mes",
            DonutTitle = "Distribución sugerida",
            SuggestedTotalLabel = templateEval.Status switch
            {
                DistributionTotalStatus.Complete => "100% · Distribución correcta",
                DistributionTotalStatus.Over => $"{DistributionPercentageRules.FormatPercentPlain(templateEval.Total)}% · Error",
                DistributionTotalStatus.Partial => $"{DistributionPercentageRules.FormatPercentPlain(templateEval.Total)}% · Faltan {DistributionPercentageRules.FormatPercentPlain(templateEval.Remaining)}%",
                _ => "0% · Sin plantilla",
            },
            TemplateDistributionTotal = templateTotal,
            TemplateDistributionStatus = templateEval.Status,
            TemplateDistributionHeadline = DistributionPercentageRules.GetHeadline(templateEval),
            TemplateDistributionDetail = DistributionPercentageRules.GetDetailMessage(templateEval),
            Insights = insights,
            Donut = donut,
            Rows = utilities.Select(u => new ModuleListRow
            {
                Id = u.Id,
                Primary = u.Origin,
                Secondary = u.StatusLabel,
                Tertiary = u.DateLabel,
                Amount = u.Pending,
                Status = u.StatusKey,
            }).ToList(),
            CapitalUtilities = utilities,
            CapitalFundTemplates = fundTemplates,
            CapitalHistory = history,
            CapitalFundCards = fundCards,
            CapitalTimeline = history.Take(6).Select(BuildTimelineItem).ToList(),
            IsEngineConsistent = snap.IsConsistent,
            ShowUtilityWarning = snap.UtilityWarning,
            UtilityWarningDetail = snap.UtilityWarning
                ? $"Utilidad registrada: {FormatKpiMoney(snap.RegisteredUtility)} · Gastos y pagos reales: {FormatKpiMoney(snap.ConsumedUtility)} · Capital asignado a fondos: {FormatKpiMoney(snap.UtilityAssignedToFunds)} · Disponible para asignar hoy: {FormatKpiMoney(snap.PendingUtility)}."
                : "",
            AvailableCapitalAmount = snap.AvailableCapital,
            PendingUtilityAmount = snap.PendingUtility,
            RawPendingUtilityAmount = snap.RawPendingUtility,
            FirstPendingUtilityId = pendingFirst?.Id,
            PendingUtilityCount = pendingCount,
            MonthSummaryLabel = monthSummary,
            MonthGeneratedLabel = FormatKpiMoney(monthGenerated),
            MonthDistributedLabel = FormatKpiMoney(monthDistributed),
            MonthPendingLabel = FormatKpiMoney(snap.PendingUtility),
            MonthAllocationsLabel = $"{distinctDistsMonth:0}",
            MonthEfficiencyLabel = $"{monthAssignPercent:0.#}%".Replace(".", ",", StringComparison.Ordinal),
            DayInsight = dayInsight,
            Quicks =
            [
                ("Generado este mes", FormatKpiMoney(monthGenerated), ""),
                ("Asignado histórico", FormatKpiMoney(snap.AssignedCapital), ""),
                ("Asignaciones del período", $"{distinctDistsMonth:0} (este mes)", ""),
            ],
            Intelligence =
            [
                ("Regla", "Σ fondos = 100%", "Los porcentajes de fondos suman 100% del ingreso neto."),
                ("Engine", "distributeToFunds", "Única vía de asignación de capital (FinancialEngine)."),
                ("Invariante", "No inventa dinero", "Distribuir solo mueve utilidad pendiente existente."),
            ],
            Actions =
            [
                new() { Id = "distribute", Label = "+ Distribución del capital", IsPrimary = true },
                new() { Id = "auto", Label = "Distribución automática" },
                new() { Id = "templates", Label = "Plantillas" },
                new() { Id = "history", Label = "Historial" },
                new() { Id = "export", Label = "Exportar" },
                new() { Id = "funds", Label = "Fondos de capital" },
            ],
        };

        // CapitalUtilities, CapitalFundTemplates and CapitalHistory hold the same collections
        // loaded above, while Rows, Donut and the timeline are separate lists built from them.
        return model;
    }
}
