/*
 * Builds a ranked list of advisory cards for one user. Inputs are SQLite tables (expenses, vaults,
 * debts, goals, capital funds), a precomputed FinancialSnapshot, and the month's income, expenses
 * and cash flow. DetectAsync first loads the shared aggregates: six-month category averages,
 * current and previous month sums, the budget and active goals. It then runs every rule in a fixed
 * order, and each rule contributes zero or one card. Every query catches SqliteException and
 * yields an empty or zero result, so one failing table silences only the rules that depend on it.
 * Each card is built by Opp, which fingerprints the code and rounded amounts with SHA-256, and the
 * list is sorted by priority and then by money impact.
 */
using System.Security.Cryptography;
using System.Text;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Auditor CEO — reglas financieras reales sobre datos del usuario.
/// No depende de IA generativa.
/// </summary>
internal static class CeoRecommendationEngine
{
    /// <summary>
    /// Used for every Convert call on values read from SQLite, so decimal and date text parses the
    /// same way whatever the machine's locale is.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// All queries run one after another on the caller's connection; none opens or closes it, so
    /// the connection must already be open. The returned list is new on every call and holds at
    /// most 20 cards.
    /// </summary>
    public static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        decimal monthIncome,
        decimal monthExpenses,
        decimal cashFlow,
        CancellationToken ct)
    {
        // Covers the first day of the month five months back through the last day of the current
        // month, and divides by 6 even when the user has less history. This makes averages for new
        // users look lower.
        var avgByGroup = await AvgExpenseByGroupAsync(c, userId, months: 6, ct).ConfigureAwait(false);
        // Whole current calendar month and whole previous month; these feed only the
        // month-over-month entertainment comparison.
        var monthByGroup = await SumExpenseByGroupAsync(c, userId, MonthsAgoStart(0), MonthEnd(0), ct).ConfigureAwait(false);
        var prevByGroup = await SumExpenseByGroupAsync(c, userId, MonthsAgoStart(1), MonthEnd(1), ct).ConfigureAwait(false);
        // Vault reserves from the snapshot stand in as the emergency-fund balance compared against
        // three months of basic spending.
        var reservedVaults = snap.ReservedInVaults;
        var budget = await ReadMonthlyBudgetAsync(c, userId, ct).ConfigureAwait(false);
        var goals = await LoadGoalMetricsAsync(c, userId, ct).ConfigureAwait(false);

        // The order in which rules are added matters for ties: OrderBy and ThenByDescending are
        // stable, so cards with the same rank and the same amount keep this insertion order.
        var items = new List<CeoOpportunityCardRow>();

        items.AddRange(DetectTransport(avgByGroup));
        items.AddRange(DetectConnectivity(avgByGroup));
        items.AddRange(DetectFoodDelivery(avgByGroup));
        items.AddRange(await DetectEmergencyFundAsync(c, userId, monthExpenses, reservedVaults, ct).ConfigureAwait(false));
        items.AddRange(await DetectFixedExpenseRatioAsync(c, userId, monthIncome, ct).ConfigureAwait(false));
        items.AddRange(DetectLiquidityCoverage(snap));
        items.AddRange(DetectIdleCapital(snap));
        items.AddRange(await DetectIdleVaultsAsync(c, userId, ct).ConfigureAwait(false));
        items.AddRange(DetectEntertainmentSpike(monthByGroup, prevByGroup));
        items.AddRange(DetectBudgetOverrun(budget, monthExpenses));
        items.AddRange(await DetectUpcomingRentAsync(c, userId, ct).ConfigureAwait(false));
        items.AddRange(await DetectTradingIdleAsync(c, userId, ct).ConfigureAwait(false));
        items.AddRange(await DetectHighInterestDebtAsync(c, userId, snap, ct).ConfigureAwait(false));
        items.AddRange(await DetectWeekendHabitAsync(c, userId, ct).ConfigureAwait(false));
        items.AddRange(DetectGoalPlanning(goals, cashFlow));
        items.AddRange(DetectNegativeCashFlow(cashFlow));

        // The 0.009 threshold means any pending amount of at least one cent produces a card. The
        // rounded amount after '|' is cut from Code by Opp but stays in the fingerprint input.
        if (snap.PendingUtility > 0.009m)
        {
            items.Add(Opp(
                code: $"capital.pending_utility|{Round(snap.PendingUtility)}",
                category: "Optimización financiera",
                priorityLabel: "Alta",
                emoji: "🟠",
                tone: "warn",
                title: "Utilidades pendientes por asignar",
                detection: $"Hay {Cop(snap.PendingUtility)} de utilidad sin distribuir.",
                rationale: "Distribuirlas hoy fortalece tu arquitectura de capital.",
                benefit: "Asigna a fondos según tu regla de distribución.",
                monthly: null,
                annual: null,
                wealth: snap.PendingUtility,
                route: "capital",
                canApply: true,
                cta: "Asignar ahora"));
        }

        // Ranks ascend from Crítica to Info. Within a rank, a card is sorted by its annual saving,
        // falling back to wealth impact and then 0, largest first. Example: an Alta emergency card
        // with wealth 3,000,000 and no annual value comes before an Alta entertainment card with
        // annual 1,200,000.
        return items
            .OrderBy(o => PriorityRank(o.PriorityLabel))
            .ThenByDescending(o => o.AnnualSaving is { } a ? a : o.WealthImpact ?? 0m)
            .Take(20)
            .ToList();
    }

    /// <summary>
    /// Fires when average monthly transport spend is at least 400,000. The saving is the excess
    /// over a 450,000 mobility cost, replaced by 15% of spend when that excess is below 50,000.
    /// Example: 420,000 gives excess 0, so the saving is 63,000. 480,000 gives excess 30,000, so
    /// the saving is 72,000. 600,000 gives 150,000.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectTransport(IReadOnlyDictionary<string, decimal> avgByGroup)
    {
        // Missing groups read as 0 through GetValueOrDefault, which drops the card. The
        // dictionaries passed in are case-insensitive, so stored casing of the group name does not
        // matter.
        var t = avgByGroup.GetValueOrDefault("transport");
        if (t < 400_000m) yield break;

        var mobilityCost = 450_000m;
        var savingMonthly = Math.Max(0m, t - mobilityCost);
        // The 15% fallback keeps the card from reporting a zero or tiny saving when spend sits
        // between the 400,000 trigger and the 450,000 reference cost.
        if (savingMonthly < 50_000m) savingMonthly = Math.Round(t * 0.15m, MidpointRounding.AwayFromZero);

        yield return Opp(
            code: "expense.transport.mobility_asset",
            category: "Optimización de gastos",
            priorityLabel: "Oportunidad",
            emoji: "🟢",
            tone: "ok",
            title: "Evalúa movilidad propia frente a pasajes/apps",
            detection: $"En los últimos 6 meses gastaste en promedio {Cop(t)} mensuales en transporte.",
            rationale: "Con ese presupuesto podrías evaluar una motocicleta o vehículo usado con financiación, reduciendo el gasto recurrente y construyendo un activo.",
            benefit: $"Ahorro potencial estimado {Cop(savingMonthly)}/mes ({Cop(savingMonthly * 12m)}/año) y aumento patrimonial al capitalizar el bien.",
            monthly: savingMonthly,
            annual: savingMonthly * 12m,
            wealth: savingMonthly * 12m,
            route: "expenses",
            canApply: false,
            cta: "Ver gastos de transporte",
            payback: t > 0 ? Math.Round(8_000_000m / Math.Max(savingMonthly, 1m), 0) : null);
    }

    /// <summary>
    /// Technology counts in full, but only a quarter of services is attributed to connectivity.
    /// Example: technology 100,000 and services 200,000 give combined 150,000, which passes
    /// 140,000. The saving against the 110,000 target is then 40,000 per month and 480,000 per
    /// year.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectConnectivity(IReadOnlyDictionary<string, decimal> avgByGroup)
    {
        var tech = avgByGroup.GetValueOrDefault("technology");
        var svc = avgByGroup.GetValueOrDefault("services");
        var combined = tech + svc * 0.25m;
        if (combined < 140_000m) yield break;

        var targetTotal = 110_000m;
        var saving = Math.Max(0m, combined - targetTotal);
        if (saving < 20_000m) yield break;

        yield return Opp(
            code: "expense.connectivity.home_plan",
            category: "Optimización de gastos",
            priorityLabel: "Media",
            emoji: "🟣",
            tone: "accent",
            title: "Consolida paquetes de datos en un plan hogar",
            detection: $"Detecto un gasto promedio de ~{Cop(combined)}/mes en tecnología/conectividad (datos, planes, servicios).",
            rationale: $"Un plan hogar con internet WiFi y telefonía (~{Cop(targetTotal)}) suele ser más eficiente que múltiples paquetes móviles.",
            benefit: $"Ahorro estimado {Cop(saving)} mensuales / {Cop(saving * 12)} al año.",
            monthly: saving,
            annual: saving * 12,
            wealth: null,
            route: "expenses",
            canApply: false,
            cta: "Revisar categoría tecnología");
    }

    /// <summary>
    /// Fires at an average food spend of 250,000 or more and assumes a 25% cut, rounded half away
    /// from zero. Example: 300,000 gives 75,000 per month and 900,000 per year.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectFoodDelivery(IReadOnlyDictionary<string, decimal> avgByGroup)
    {
        var food = avgByGroup.GetValueOrDefault("food");
        if (food < 250_000m) yield break;

        var saving = Math.Round(food * 0.25m, MidpointRounding.AwayFromZero);
        yield return Opp(
            code: "expense.food.home_cooking",
            category: "Optimización de gastos",
            priorityLabel: "Oportunidad",
            emoji: "🟢",
            tone: "ok",
            title: "Reduce domicilios con comidas en casa",
            detection: $"Tu gasto promedio en alimentación es {Cop(food)}/mes; suele incluir compras frecuentes en apps de domicilio.",
            rationale: "Preparar comidas en casa algunos días de la semana suele recortar ~25% el gasto en delivery sin sacrificar nutrición.",
            benefit: $"Ahorro estimado {Cop(saving)}/mes ({Cop(saving * 12)}/año).",
            monthly: saving,
            annual: saving * 12,
            wealth: null,
            route: "expenses",
            canApply: false,
            cta: "Ver alimentación");
    }

    /// <summary>
    /// The baseline is this month's liquidity-committing expenses. When that is under 100,000, it
    /// falls back to 60% of the month's expenses. The target is three times the baseline, and the
    /// card is suppressed once reserves reach 90% of it. Example: baseline 50,000 with expenses
    /// 500,000 gives a baseline of 300,000 and a target of 900,000. Reserves of 700,000 are below
    /// 810,000, so the gap is 200,000.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectEmergencyFundAsync(
        SqliteConnection c,
        long userId,
        decimal monthExpenses,
        decimal reserved,
        CancellationToken ct)
    {
        var baseline = await BasicCommittedMonthlyAsync(c, userId, ct).ConfigureAwait(false);
        // Leaves early when neither source reaches 100,000, so users with very little spending get
        // no emergency-fund card.
        if (baseline < 100_000m && monthExpenses < 100_000m) return Array.Empty<CeoOpportunityCardRow>();
        if (baseline < 100_000m) baseline = monthExpenses * 0.6m;
        // The fallback can still land under 100,000; for example, expenses of 150,000 give 90,000,
        // and the rule stops there.
        if (baseline < 100_000m) return Array.Empty<CeoOpportunityCardRow>();

        var target = baseline * 3m;
        if (reserved >= target * 0.9m) return Array.Empty<CeoOpportunityCardRow>();

        var gap = Math.Max(0m, target - reserved);
        return new[]
        {
            Opp(
                code: "financial.emergency_fund.under_3m",
                category: "Optimización financiera",
                priorityLabel: "Alta",
                emoji: "🟠",
                tone: "warn",
                title: "Fortalece el fondo de emergencia",
                detection: $"Tu reserva en bóvedas ({Cop(reserved)}) está por debajo de 3 meses de gastos básicos (~{Cop(target)}).",
                rationale: "Un colchón de 3 meses reduce riesgo de endeudamiento ante imprevistos y debe priorizarse antes de inversiones de mayor riesgo.",
                benefit: $"Falta acumular ~{Cop(gap)} para alcanzar la meta de liquidez defensiva.",
                monthly: null,
                annual: null,
                wealth: gap,
                route: "money-vaults",
                canApply: true,
                cta: "Ir a bóvedas")
        };
    }

    /// <summary>
    /// Runs the same committed-expense query as the emergency-fund rule and divides it by the
    /// month's income. An income below 1 disables the rule, which also prevents dividing by zero.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectFixedExpenseRatioAsync(
        SqliteConnection c,
        long userId,
        decimal income,
        CancellationToken ct)
    {
        if (income < 1m) return Array.Empty<CeoOpportunityCardRow>();
        var committed = await BasicCommittedMonthlyAsync(c, userId, ct).ConfigureAwait(false);
        if (committed <= 0m) return Array.Empty<CeoOpportunityCardRow>();

        // The ratio is a percentage rounded to one decimal. Example: committed 2,250,000 over
        // income 3,000,000 gives 75.0. That is at least 72, so the card is Crítica, and the excess
        // is 3,000,000 × 15 / 100 = 450,000 per month.
        var ratio = Math.Round(committed / income * 100m, 1, MidpointRounding.AwayFromZero);
        if (ratio < 60m) return Array.Empty<CeoOpportunityCardRow>();

        // Excess is the income share above the 60% line, expressed in money, and it becomes both
        // the monthly and (×12) the annual saving.
        var excess = income * Math.Max(0m, ratio - 60m) / 100m;
        var severe = ratio >= 72m;
        return new[]
        {
            Opp(
                code: "financial.fixed_ratio.high",
                category: "Optimización financiera",
                priorityLabel: severe ? "Crítica" : "Alta",
                emoji: severe ? "🔴" : "🟠",
                tone: severe ? "danger" : "warn",
                title: "Gastos fijos demasiado altos vs ingresos",
                detection: $"Tus compromisos/gastos fijos representan ~{ratio:0}% de tus ingresos del mes.",
                rationale: "Lo recomendable es mantener gastos fijos por debajo del 60% para preservar flexibilidad y capacidad de ahorro.",
                benefit: $"Liberar {Math.Max(0m, ratio - 60m):0} puntos porcentuales equivaldría a ~{Cop(excess)}/mes de margen.",
                monthly: excess,
                annual: excess * 12,
                wealth: null,
                route: "expenses",
                canApply: false,
                cta: "Revisar gastos que comprometen liquidez")
        };
    }

    /// <summary>
    /// Demand is the sum of assigned capital, vault reserves and committed obligations, each total
    /// normalised through SnapshotIdentity.Round2. The card appears only when demand exceeds gross
    /// liquidity by more than half a cent. Example: liquidity 1,000,000 and demand 1,200,000 give a
    /// gap of 200,000, which is reported as the wealth impact.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectLiquidityCoverage(FinancialSnapshot snap)
    {
        var liquidity = SnapshotIdentity.Round2(snap.GrossLiquidity);
        var demand = SnapshotIdentity.Round2(
            snap.AssignedCapital + snap.ReservedInVaults + snap.CommittedObligations);
        var gap = SnapshotIdentity.Round2(Math.Max(0m, demand - liquidity));
        if (gap <= 0.005m) yield break;

        yield return Opp(
            code: "financial.liquidity.coverage",
            category: "Alerta",
            priorityLabel: "Crítica",
            emoji: "🔴",
            tone: "danger",
            title: "Compromisos superiores a tu liquidez",
            detection: $"Fondos, bóvedas y compromisos reclaman {Cop(gap)} más que tu liquidez actual ({Cop(demand)} vs {Cop(liquidity)}).",
            rationale: "Esto no es un error del sistema: es una señal de flujo de caja apretado. Los datos pueden estar correctos y aun así conviene reequilibrar.",
            benefit: "Reducir compromisos, liberar bóvedas no urgentes o aumentar ingresos cierra la brecha y protege tu capital disponible.",
            monthly: null,
            annual: null,
            wealth: gap,
            route: "dashboard",
            canApply: false,
            cta: "Revisar flujo");
    }

    /// <summary>
    /// A plain threshold on the snapshot's available capital: 150,000 or more produces a Media card
    /// whose wealth impact is the whole amount.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectIdleCapital(FinancialSnapshot snap)
    {
        var available = snap.AvailableCapital;
        if (available < 150_000m) yield break;

        yield return Opp(
            code: "wealth.idle_available_capital",
            category: "Riqueza",
            priorityLabel: "Media",
            emoji: "🟣",
            tone: "accent",
            title: "Capital disponible sin destinar",
            detection: $"Hay {Cop(available)} de capital disponible sin asignación productiva.",
            rationale: "El dinero inmovilizado en liquidez ociosa pierde poder adquisitivo. Asígnalo a un objetivo, fondo o pago de deuda de alto interés.",
            benefit: "Poner a trabajar ese capital puede acelerar patrimonio u objetivos en el corto plazo.",
            monthly: null,
            annual: null,
            wealth: available,
            route: "capital",
            canApply: true,
            cta: "Asignar capital");
    }

    /// <summary>
    /// Each active vault's balance is the sum of its movements, and a null status counts as active.
    /// Rows come largest balance first, and the first vault with at least 100,000 that lacks either
    /// a positive target or a non-blank description yields the card. Only that single vault is
    /// reported.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectIdleVaultsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT v.id, v.name,
       COALESCE((SELECT SUM(m.amount) FROM money_vault_movements m WHERE m.money_vault_id = v.id), 0) AS bal,
       COALESCE(v.target_amount, 0),
       COALESCE(v.description, '')
FROM money_vaults v
WHERE v.user_id = $u AND COALESCE(v.status, 'active') = 'active'
ORDER BY bal DESC;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                var vaultId = Convert.ToInt64(r.GetValue(0));
                var name = r.IsDBNull(1) ? "Bóveda" : r.GetString(1);
                // The SUM can come back from SQLite as an integer or a real, and Convert.ToDecimal
                // with the invariant culture accepts either.
                var balance = Convert.ToDecimal(r.GetValue(2), Inv);
                var target = Convert.ToDecimal(r.GetValue(3), Inv);
                var desc = r.IsDBNull(4) ? "" : r.GetString(4);

                if (balance < 100_000m) continue;
                // A vault is skipped only when it has both a positive target and a description;
                // having only one of the two still flags it.
                if (target > 0m && !string.IsNullOrWhiteSpace(desc)) continue;

                return new[]
                {
                    Opp(
                        code: $"financial.vault.unpurposed.{vaultId}",
                        category: "Optimización financiera",
                        priorityLabel: "Media",
                        emoji: "🟣",
                        tone: "accent",
                        title: "Bóveda sin objetivo asociado",
                        detection: $"La bóveda «{name}» tiene {Cop(balance)} reservados sin meta/descripción clara.",
                        rationale: "Asignar esa reserva a un objetivo financiero le da propósito y facilita el seguimiento del progreso.",
                        benefit: "Mejor disciplina y alineación patrimonio ↔ metas.",
                        monthly: null,
                        annual: null,
                        wealth: balance,
                        route: "goals",
                        canApply: true,
                        cta: "Vincular a un objetivo")
                };
            }
        }
        catch (SqliteException)
        {
        }

        return Array.Empty<CeoOpportunityCardRow>();
    }

    /// <summary>
    /// Compares only the full current month with the full previous month for the entertainment
    /// group. The previous month must be at least 50,000, which also keeps the percentage divisor
    /// away from zero. The current month must be higher.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectEntertainmentSpike(
        IReadOnlyDictionary<string, decimal> monthByGroup,
        IReadOnlyDictionary<string, decimal> prevByGroup)
    {
        var current = monthByGroup.GetValueOrDefault("entertainment");
        var previous = prevByGroup.GetValueOrDefault("entertainment");
        if (previous < 50_000m || current <= previous) yield break;

        // The growth percentage is rounded to a whole number and needs at least 25. Example:
        // previous 100,000 and current 130,000 give 30%, a saving of 30,000 this month and an
        // annual figure of 360,000.
        var deltaPct = Math.Round((current - previous) / previous * 100m, 0, MidpointRounding.AwayFromZero);
        if (deltaPct < 25m) yield break;

        var saving = Math.Max(0m, current - previous);
        yield return Opp(
            code: "alert.entertainment.mom_spike",
            category: "Alerta",
            priorityLabel: "Alta",
            emoji: "🟠",
            tone: "warn",
            title: "Gasto en entretenimiento en alza",
            detection: $"Tus gastos en entretenimiento crecieron ~{deltaPct:0}% vs el mes anterior.",
            rationale: "Un alza sostenida en ocio suele erosionar el ahorro sin que se note semana a semana.",
            benefit: $"Volver al nivel anterior liberaría ~{Cop(saving)} este mes.",
            monthly: saving,
            annual: saving * 12,
            wealth: null,
            route: "expenses",
            canApply: false,
            cta: "Ver entretenimiento");
    }

    /// <summary>
    /// A budget of 0, which is what ReadMonthlyBudgetAsync returns when the value is absent or
    /// unreadable, disables the rule. Example: budget 2,000,000 and spent 2,400,000 give an overrun
    /// of 400,000, which is 20% and at least 15, so the card is Crítica. With no annual or wealth
    /// value, this card sorts at 0 within its rank.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectBudgetOverrun(decimal budget, decimal spent)
    {
        if (budget <= 0m || spent <= budget) yield break;

        var over = spent - budget;
        var pct = Math.Round(over / budget * 100m, 0, MidpointRounding.AwayFromZero);
        yield return Opp(
            code: "alert.budget.overrun",
            category: "Alerta",
            priorityLabel: pct >= 15m ? "Crítica" : "Alta",
            emoji: pct >= 15m ? "🔴" : "🟠",
            tone: pct >= 15m ? "danger" : "warn",
            title: "Presupuesto mensual superado",
            detection: $"El presupuesto ({Cop(budget)}) fue superado en ~{pct:0}% ({Cop(over)}).",
            rationale: "Exceder el tope de gasto reduce capital disponible y puede forzar uso de reservas o deuda.",
            benefit: "Recortar el exceso restaura el plan de flujo del mes.",
            monthly: over,
            annual: null,
            wealth: null,
            route: "expenses",
            canApply: false,
            cta: "Ajustar gastos");
    }

    /// <summary>
    /// Picks the earliest pending or scheduled expense that looks like rent, matching by group,
    /// subcategory or the word in its lowercased description. Its date must fall no later than
    /// seven days ahead. There is no lower bound, so dates already past also qualify.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectUpcomingRentAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, COALESCE(description, 'Arriendo'), amount, spent_at
FROM expenses
WHERE user_id = $u
  AND payment_status IN ('pending', 'scheduled')
  AND (
    category_group = 'housing'
    OR subcategory = 'rent'
    OR LOWER(COALESCE(description,'')) LIKE '%arriendo%'
  )
  AND date(spent_at) <= date('now', '+7 day')
ORDER BY spent_at
LIMIT 1;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            // No qualifying row means no card.
            if (!await r.ReadAsync(ct).ConfigureAwait(false)) return Array.Empty<CeoOpportunityCardRow>();

            var id = Convert.ToInt64(r.GetValue(0));
            // The query's COALESCE keeps column 1 non-null, which is why no IsDBNull check
            // precedes GetString here.
            var title = r.GetString(1);
            var amount = Convert.ToDecimal(r.GetValue(2), Inv);
            // The due date is shown as the raw stored spent_at text, with a generic word when the
            // column is null.
            var due = r.IsDBNull(3) ? "próxima" : Convert.ToString(r.GetValue(3), Inv) ?? "próxima";

            return new[]
            {
                Opp(
                    code: $"alert.housing.rent_due.{id}",
                    category: "Alerta",
                    priorityLabel: "Alta",
                    emoji: "🟠",
                    tone: "warn",
                    title: "Se aproxima el vencimiento del arriendo",
                    detection: $"Detecté «{title}» por {Cop(amount)} con fecha {due}.",
                    rationale: "Anticipar la liquidez evita cargos, estrés y uso de tarjeta/crédito de corto plazo.",
                    benefit: "Mantén el pago al día y protege tu score operativo.",
                    monthly: null,
                    annual: null,
                    wealth: null,
                    route: "expenses",
                    canApply: false,
                    cta: "Ver obligaciones")
            };
        }
        catch (SqliteException)
        {
            return Array.Empty<CeoOpportunityCardRow>();
        }
    }

    /// <summary>
    /// Uses the first non-deleted capital fund whose lowercased name contains "trading". With no
    /// ORDER BY, SQLite decides which fund that is when several match. Idle time is measured from
    /// the latest capital movement targeting that fund, falling back to the fund's updated_at.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectTradingIdleAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var find = c.CreateCommand();
            find.CommandText = """
SELECT id, name, updated_at FROM capital_funds
WHERE user_id = $u AND deleted_at IS NULL
  AND (LOWER(name) LIKE '%trading%')
LIMIT 1;
""";
            find.Parameters.AddWithValue("$u", userId);
            await using var fr = await find.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await fr.ReadAsync(ct).ConfigureAwait(false)) return Array.Empty<CeoOpportunityCardRow>();

            var fundId = Convert.ToInt64(fr.GetValue(0));
            var name = fr.IsDBNull(1) ? "Trading" : fr.GetString(1);
            // An unparseable updated_at becomes null rather than an error, so it simply drops out
            // of the fallback chain.
            var updated = fr.IsDBNull(2) ? (DateTime?)null : DateTime.TryParse(Convert.ToString(fr.GetValue(2), Inv), out var du) ? du : null;

            // Closes the first reader here, ahead of the second command on the same connection,
            // instead of at the end of the scope.
            await fr.DisposeAsync();

            DateTime? lastMove = null;
            // A separate try keeps a failing movements query from discarding the whole rule; in
            // that case lastMove stays null and updated_at is used.
            try
            {
                await using var mv = c.CreateCommand();
                mv.CommandText = """
SELECT MAX(occurred_at) FROM capital_movements
WHERE user_id = $u AND target_id = $fid
  AND (target_type LIKE '%CapitalFund%' OR target_type LIKE '%capital_fund%');
""";
                mv.Parameters.AddWithValue("$u", userId);
                mv.Parameters.AddWithValue("$fid", fundId);
                var raw = await mv.ExecuteScalarAsync(ct).ConfigureAwait(false);
                // MAX over no matching rows returns NULL, which arrives as DBNull and leaves
                // lastMove unset.
                if (raw is not null and not DBNull && DateTime.TryParse(Convert.ToString(raw, Inv), out var mdt))
                    lastMove = mdt;
            }
            catch (SqliteException)
            {
            }

            // With no movement and no update date, the fund is treated as idle for 999 days, so it
            // is flagged. Future dates clamp to 0 idle days. Example: a last movement 45 days ago
            // gives 45, which reaches the 30-day threshold.
            var compare = lastMove ?? updated ?? DateTime.Today.AddDays(-999);
            var idleDays = Math.Max(0, (int)(DateTime.Today - compare.Date).TotalDays);
            if (idleDays < 30) return Array.Empty<CeoOpportunityCardRow>();

            return new[]
            {
                Opp(
                    code: $"trading.fund.idle.{fundId}",
                    category: "Trading",
                    priorityLabel: "Media",
                    emoji: "🟣",
                    tone: "accent",
                    title: "Fondo Trading sin movimiento",
                    detection: $"El fondo «{name}» permanece sin movimientos desde hace {idleDays} días.",
                    rationale: "Capital de trading ocioso puede redistribuirse temporalmente a objetivos o liquidez si ya no es prioridad.",
                    benefit: "Evitas capital atrapado sin tesis activa.",
                    monthly: null,
                    annual: null,
                    wealth: null,
                    route: "funds",
                    canApply: false,
                    cta: "Revisar fondos")
            };
        }
        catch (SqliteException)
        {
            return Array.Empty<CeoOpportunityCardRow>();
        }
    }

    /// <summary>
    /// Takes the debt with the highest interest_rate among those with a positive balance. SQLite
    /// sorts NULL rates last in descending order, and those are read as 0. The rate is applied as a
    /// monthly percentage of the balance.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectHighInterestDebtAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, creditor, remaining_balance, COALESCE(interest_rate, 0)
FROM debts
WHERE user_id = $u AND remaining_balance > 0
ORDER BY interest_rate DESC
LIMIT 1;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await r.ReadAsync(ct).ConfigureAwait(false)) return Array.Empty<CeoOpportunityCardRow>();

            var debtId = Convert.ToInt64(r.GetValue(0));
            var creditor = r.IsDBNull(1) ? "Acreedor" : r.GetString(1);
            var balance = Convert.ToDecimal(r.GetValue(2), Inv);
            var rate = Convert.ToDecimal(r.GetValue(3), Inv);
            // Rates under 1.5 produce no card.
            if (rate < 1.5m) return Array.Empty<CeoOpportunityCardRow>();

            var available = snap.AvailableCapital;
            // The capital needed is the smaller of 200,000 and 10% of the balance. Example: a
            // balance of 1,000,000 at 2.5% needs 100,000. With 300,000 available, that gives
            // 25,000 per month, 300,000 per year, and a wealth impact of min(300,000, 1,000,000) =
            // 300,000.
            var minCapital = Math.Min(200_000m, balance * 0.1m);
            if (available < minCapital) return Array.Empty<CeoOpportunityCardRow>();

            var monthlyInterestSaved = balance * (rate / 100m);
            return new[]
            {
                Opp(
                    code: $"opportunity.debt.prepay.{debtId}",
                    category: "Oportunidad",
                    priorityLabel: "Alta",
                    emoji: "🟠",
                    tone: "warn",
                    title: "Adelanta deuda de alto interés",
                    detection: $"Tienes liquidez y una deuda con «{creditor}» al {rate:0.00}% con saldo {Cop(balance)}.",
                    rationale: "Adelantar capital sobre la deuda más cara suele ser el retorno libre de riesgo más alto disponible.",
                    benefit: $"Reducir intereses estimados ~{Cop(monthlyInterestSaved)}/mes mejora flujo y patrimonio neto.",
                    monthly: monthlyInterestSaved,
                    annual: monthlyInterestSaved * 12,
                    wealth: Math.Min(available, balance),
                    route: "debts",
                    canApply: true,
                    cta: "Ver deudas")
            };
        }
        catch (SqliteException)
        {
            return Array.Empty<CeoOpportunityCardRow>();
        }
    }

    /// <summary>
    /// Looks at paid expenses from the last 60 days by SQLite's clock. The day counters actually
    /// count expense rows, so both averages are per transaction rather than per calendar day.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> DetectWeekendHabitAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT amount, spent_at FROM expenses
WHERE user_id = $u AND payment_status = 'paid'
  AND date(spent_at) >= date('now', '-60 day');
""";
            cmd.Parameters.AddWithValue("$u", userId);
            decimal weekend = 0m, weekday = 0m;
            int weekendDays = 0, weekdayDays = 0, rows = 0;
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                rows++;
                var amt = Convert.ToDecimal(r.GetValue(0), Inv);
                // Rows whose date text fails to parse still count toward the 12-row minimum but
                // fall on neither side.
                if (!DateTime.TryParse(Convert.ToString(r.GetValue(1), Inv), out var d)) continue;
                var isWeekend = d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
                if (isWeekend)
                {
                    weekend += amt;
                    weekendDays++;
                }
                else
                {
                    weekday += amt;
                    weekdayDays++;
                }
            }

            // Requires at least 12 rows, at least one on each side, and positive weekday spend,
            // which also keeps the divisor below non-zero.
            if (rows < 12 || weekdayDays < 1 || weekendDays < 1 || weekday <= 0m)
                return Array.Empty<CeoOpportunityCardRow>();

            var avgWeekend = weekend / weekendDays;
            var avgWeekday = weekday / weekdayDays;
            // Example: an average of 80,000 per weekend row against 50,000 per weekday row is a
            // 60% premium. The saving is 30,000 × 4 weekends × 30% = 36,000 per month.
            var premiumPct = Math.Round((avgWeekend - avgWeekday) / avgWeekday * 100m, 0, MidpointRounding.AwayFromZero);
            if (premiumPct < 30m) return Array.Empty<CeoOpportunityCardRow>();

            var saving = Math.Round((avgWeekend - avgWeekday) * 4m * 0.3m, MidpointRounding.AwayFromZero);
            return new[]
            {
                Opp(
                    code: "habit.weekend.spend_spike",
                    category: "Hábitos",
                    priorityLabel: "Info",
                    emoji: "🔵",
                    tone: "info",
                    title: "Fines de semana más caros",
                    detection: $"Durante los fines de semana tu gasto promedio aumenta ~{premiumPct:0}% vs días hábiles.",
                    rationale: "Los picos de fin de semana suelen ser impulsivos (ocio, delivery, salidas).",
                    benefit: $"Moderar un 30% de ese diferencial podría ahorrar ~{Cop(saving)}/mes.",
                    monthly: saving,
                    annual: saving * 12,
                    wealth: null,
                    route: "expenses",
                    canApply: false,
                    cta: "Ver historial de gastos")
            };
        }
        catch (SqliteException)
        {
            return Array.Empty<CeoOpportunityCardRow>();
        }
    }

    /// <summary>
    /// Uses the first goal, in most-recently-updated order, that is below 95% progress and still
    /// short of its target. The projection divides the remaining amount by this month's positive
    /// cash flow, which must be at least 50,000.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectGoalPlanning(
        IReadOnlyList<(long Id, string Title, decimal Target, decimal Current, double ProgressPct)> goals,
        decimal cashFlow)
    {
        var g = goals.FirstOrDefault(x => x.ProgressPct < 95 && x.Target > x.Current);
        // When no goal matches, FirstOrDefault returns a default tuple whose Id is 0, and the
        // method stops on that Id.
        if (g.Id == 0) yield break;

        var remaining = Math.Max(0m, g.Target - g.Current);
        var monthlyPace = Math.Max(0m, cashFlow);
        if (monthlyPace < 50_000m || remaining < 1m) yield break;

        // Example: 1,200,000 remaining at 100,000 per month takes 12 months. With 10% more,
        // 110,000 per month takes ceil(10.9) = 11 months, one month sooner. Both counts are
        // rounded up.
        var monthsLeft = (int)Math.Ceiling(remaining / monthlyPace);
        var accelerated = Math.Max(1m, monthlyPace * 1.1m);
        var monthsAccelerated = (int)Math.Ceiling(remaining / accelerated);
        yield return Opp(
            code: $"planning.goal.eta.{g.Id}",
            category: "Planificación",
            priorityLabel: "Info",
            emoji: "🔵",
            tone: "info",
            title: $"Ritmo hacia: {g.Title}",
            detection: $"Si mantienes el flujo actual (~{Cop(monthlyPace)}/mes), alcanzarías «{g.Title}» en ~{monthsLeft} meses.",
            rationale: "Aumentar el ahorro mensual un 10% acelera la meta sin cambiar el objetivo.",
            benefit: $"Con +10% de aporte podrías llegar en ~{monthsAccelerated} meses (≈ {Math.Max(0, monthsLeft - monthsAccelerated)} meses antes).",
            monthly: null,
            annual: null,
            wealth: remaining,
            route: "goals",
            canApply: true,
            cta: "Ver objetivos",
            payback: null);
    }

    /// <summary>
    /// Any negative net flow is Crítica, and its absolute value is reported as the monthly amount
    /// to recover.
    /// </summary>
    private static IEnumerable<CeoOpportunityCardRow> DetectNegativeCashFlow(decimal flow)
    {
        if (flow >= 0m) yield break;

        yield return Opp(
            code: "alert.cashflow.negative",
            category: "Alerta",
            priorityLabel: "Crítica",
            emoji: "🔴",
            tone: "danger",
            title: "Flujo de caja negativo este mes",
            detection: $"Tu flujo neto del mes es {Cop(flow)}.",
            rationale: "Gastar más de lo que entra reduce liquidez y fuerza uso de reservas o deuda.",
            benefit: "Equilibrar ingresos/gastos es la prioridad #1 antes de nuevas inversiones.",
            monthly: Math.Abs(flow),
            annual: null,
            wealth: null,
            route: "dashboard",
            canApply: false,
            cta: "Abrir dashboard");
    }

    /// <summary>
    /// Sums this calendar month's expenses flagged commits_liquidity that are pending, scheduled or
    /// paid. The month bounds come from SQLite's 'now', which is UTC, not from DateTime.Today as in
    /// SumExpenseByGroupAsync. Any SqliteException reads as 0, which the two calling rules treat as
    /// no data.
    /// </summary>
    private static async Task<decimal> BasicCommittedMonthlyAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT COALESCE(SUM(amount), 0) FROM expenses
WHERE user_id = $u
  AND commits_liquidity = 1
  AND payment_status IN ('pending', 'scheduled', 'paid')
  AND date(spent_at) BETWEEN date('now', 'start of month') AND date('now', 'start of month', '+1 month', '-1 day');
""";
            cmd.Parameters.AddWithValue("$u", userId);
            var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return raw is null or DBNull ? 0m : Convert.ToDecimal(raw, Inv);
        }
        catch (SqliteException)
        {
            return 0m;
        }
    }

    /// <summary>
    /// Returns 0 when the user row is missing, the column is null or the query fails; the overrun
    /// rule treats 0 as no budget.
    /// </summary>
    private static async Task<decimal> ReadMonthlyBudgetAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT COALESCE(monthly_expense_budget, 0) FROM users WHERE id = $u LIMIT 1;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return raw is null or DBNull ? 0m : Convert.ToDecimal(raw, Inv);
        }
        catch (SqliteException)
        {
            return 0m;
        }
    }

    /// <summary>
    /// Loads up to 12 active, non-deleted goals, most recently updated first, and that order
    /// decides which goal the planning rule picks. Progress is computed in SQL, clamped to 0–100,
    /// and is 0 whenever the target is missing or not positive.
    /// </summary>
    private static async Task<IReadOnlyList<(long Id, string Title, decimal Target, decimal Current, double ProgressPct)>> LoadGoalMetricsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        var list = new List<(long, string, decimal, decimal, double)>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, title, COALESCE(target_amount, 0), COALESCE(current_amount, 0),
       CASE WHEN target_amount IS NULL OR target_amount <= 0 THEN 0
            ELSE MIN(100.0, MAX(0.0, COALESCE(current_amount,0) * 100.0 / target_amount)) END
FROM goals
WHERE user_id = $u AND deleted_at IS NULL AND status = 'active'
ORDER BY updated_at DESC LIMIT 12;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                list.Add((
                    Convert.ToInt64(r.GetValue(0)),
                    r.IsDBNull(1) ? "Objetivo" : r.GetString(1),
                    Convert.ToDecimal(r.GetValue(2), Inv),
                    Convert.ToDecimal(r.GetValue(3), Inv),
                    r.IsDBNull(4) ? 0d : Convert.ToDouble(r.GetValue(4), Inv)));
            }
        }
        catch (SqliteException)
        {
        }

        return list;
    }

    /// <summary>
    /// Sums the window from the start of the month (months − 1) back through the end of the current
    /// month. Each total is divided by months, floored at 1, and rounded to cents. Example: six
    /// months and a transport total of 2,700,000 give an average of 450,000.
    /// </summary>
    private static async Task<Dictionary<string, decimal>> AvgExpenseByGroupAsync(
        SqliteConnection c,
        long userId,
        int months,
        CancellationToken ct)
    {
        var totals = await SumExpenseByGroupAsync(c, userId, MonthsAgoStart(months - 1), MonthEnd(0), ct).ConfigureAwait(false);
        var dict = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        foreach (var (group, sum) in totals)
            dict[group] = Math.Round(sum / Math.Max(1, months), 2, MidpointRounding.AwayFromZero);
        return dict;
    }

    /// <summary>
    /// Only paid expenses with a non-blank category group count, summed per group over an inclusive
    /// date range. The bounds are passed as yyyy-MM-dd text and compared through SQLite date(). The
    /// result is empty when the query fails.
    /// </summary>
    private static async Task<Dictionary<string, decimal>> SumExpenseByGroupAsync(
        SqliteConnection c,
        long userId,
        DateTime from,
        DateTime to,
        CancellationToken ct)
    {
        var dict = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT category_group, COALESCE(SUM(amount), 0)
FROM expenses
WHERE user_id = $u AND payment_status = 'paid'
  AND category_group IS NOT NULL AND TRIM(category_group) <> ''
  AND date(spent_at) BETWEEN date($a) AND date($b)
GROUP BY category_group;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$a", from.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$b", to.ToString("yyyy-MM-dd"));
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            // The dictionary is case-insensitive, so rules can look up lowercase keys whatever
            // casing is stored.
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                var g = r.IsDBNull(0) ? "" : r.GetString(0);
                if (!string.IsNullOrWhiteSpace(g))
                    dict[g] = Math.Round(Convert.ToDecimal(r.GetValue(1), Inv), 2, MidpointRounding.AwayFromZero);
            }
        }
        catch (SqliteException)
        {
        }

        return dict;
    }

    /// <summary>
    /// Returns midnight on the first day of the month that lies monthsAgo months before today; 0
    /// gives the current month's first day.
    /// </summary>
    private static DateTime MonthsAgoStart(int monthsAgo)
    {
        var anchor = DateTime.Today.AddMonths(-monthsAgo);
        return new DateTime(anchor.Year, anchor.Month, 1);
    }

    /// <summary>
    /// Returns the last day of that month at midnight. The SQL compares with date(), so expenses
    /// timed later on that day are still inside the range.
    /// </summary>
    private static DateTime MonthEnd(int monthsAgo)
    {
        var start = MonthsAgoStart(monthsAgo);
        return start.AddMonths(1).AddDays(-1);
    }

    /// <summary>
    /// Builds a card and derives a stable fingerprint. The hash input is the full code, including
    /// any '|' suffix, plus the monthly, annual and wealth amounts rounded to whole units. Null
    /// amounts become empty segments, as in "alert.cashflow.negative|250000||". The same rule with
    /// the same rounded figures therefore hashes the same, while any changed figure gives a new
    /// fingerprint.
    /// </summary>
    private static CeoOpportunityCardRow Opp(
        string code,
        string category,
        string priorityLabel,
        string emoji,
        string tone,
        string title,
        string detection,
        string rationale,
        string benefit,
        decimal? monthly,
        decimal? annual,
        decimal? wealth,
        string route,
        bool canApply,
        string cta,
        decimal? payback = null)
    {
        var fp = $"{code}|{Round(monthly)}|{Round(annual)}|{Round(wealth)}";
        // The fingerprint is the SHA-256 of the UTF-8 text, written as 64 lowercase hex
        // characters.
        var fpHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fp))).ToLowerInvariant();
        return new CeoOpportunityCardRow
        {
            Code = code.Contains('|', StringComparison.Ordinal) ? code.Split('|')[0] : code,
            Fingerprint = fpHash,
            Title = title,
            Detection = detection,
            Rationale = rationale,
            Benefit = benefit,
            Tone = tone,
            PriorityEmoji = emoji,
            PriorityLabel = priorityLabel,
            CategoryLabel = category,
            MonthlySaving = monthly,
            AnnualSaving = annual,
            WealthImpact = wealth,
            MonthlySavingDisplay = monthly is { } m ? Cop(m) : null,
            AnnualSavingDisplay = annual is { } a ? Cop(a) : null,
            WealthImpactDisplay = wealth is { } w ? Cop(w) : null,
            PaybackMonths = payback is { } p ? (double?)p : null,
            Route = route,
            CanApply = canApply,
            Cta = cta,
        };
    }

    /// <summary>
    /// A lower rank sorts first. Info and any unknown label share the last rank, 5.
    /// </summary>
    private static int PriorityRank(string? label) => label switch
    {
        "Crítica" => 1,
        "Alta" => 2,
        "Oportunidad" => 3,
        "Media" => 4,
        _ => 5,
    };

    /// <summary>
    /// Rounds to whole units with midpoints away from zero (1,234.5 becomes 1,235) and passes null
    /// through unchanged.
    /// </summary>
    private static decimal? Round(decimal? v) => v is { } x ? Math.Round(x, 0, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// All money text is produced by GalnovexMoneyFormatter.FormatKpi with the COP currency code.
    /// </summary>
    private static string Cop(decimal amount) => GalnovexMoneyFormatter.FormatKpi(amount, "COP");
}
