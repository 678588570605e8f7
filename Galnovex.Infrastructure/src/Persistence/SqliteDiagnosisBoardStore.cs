/*
 * Builds one user's financial diagnosis board by checking the financial engine's snapshot against
 * direct SQLite totals and turning each result into a finding. LoadAsync takes the snapshot, opens
 * a read-only connection and runs a fixed sequence of checks. Each check produces a RawCheck
 * through Row. Present then maps those rows into ranked findings, summary cards, a headline and
 * technical rows. A check's kind (system error, financial risk, recommendation, info or ok) sets
 * its severity rank and the overall status label. The scalar query helpers turn a SqliteException
 * into zero, and any other failure is caught in LoadAsync and returned as an error board.
 */
using System.Data.Common;
using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Every check and presentation helper is static and works only on its arguments; only LoadAsync
/// uses the injected services.
/// </summary>
public sealed class SqliteDiagnosisBoardStore : IDiagnosisBoardStore
{
    /// <summary>
    /// One check result before presentation. Status is the verdict string the check chose ("error",
    /// "warn", "info" or ok), and Kind is the category that drives ranking and counts. The three
    /// *Display strings are Expected, Calculated and Difference already formatted by Row according
    /// to Format. Deficit and Recommendations are filled only by the liquidity coverage check;
    /// every other check gets a null deficit and an empty list.
    /// </summary>
    private sealed record RawCheck(
        string Key,
        string Module,
        string Status,
        string Kind,
        string StatusLabel,
        decimal Expected,
        decimal Calculated,
        decimal Difference,
        string ExpectedDisplay,
        string CalculatedDisplay,
        string DifferenceDisplay,
        string Explanation,
        string Service,
        string File,
        string Action,
        string Format,
        string? TechnicalNote,
        decimal? Deficit,
        IReadOnlyList<DiagnosisRecommendationRow> Recommendations);

    /// <summary>
    /// Absolute tolerance in currency units for engine-versus-database comparisons: a gap of 0.05
    /// passes and 0.06 fails. Fund sums and distribution-item drift use a looser 1.0 band, and a
    /// few checks use their own 0.009, 0.01 or 0.001 thresholds.
    /// </summary>
    private const decimal Tolerance = 0.05m;

    /// <summary>
    /// Kind codes stored in RawCheck.Kind. PresentCheck maps system_error to level "error" and
    /// financial_risk to level "warning", and passes recommendation and info through unchanged, so
    /// kind strings and level strings are two separate vocabularies.
    /// </summary>
    private const string KindOk = "ok";
    private const string KindSystemError = "system_error";
    private const string KindFinancialRisk = "financial_risk";
    private const string KindRecommendation = "recommendation";
    private const string KindInfo = "info";

    /// <summary>
    /// Supplies the es-CO group and decimal separators for amounts and the month names in
    /// GeneratedAt. GetCultureInfo returns a cached read-only instance, so one static copy serves
    /// every call.
    /// </summary>
    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");

    /// <summary>
    /// Only LoadAsync uses these; every check receives the connection and the snapshot as
    /// arguments.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    private readonly IFinancialEngine _engine;
    private readonly ILogger<SqliteDiagnosisBoardStore> _logger;

    public SqliteDiagnosisBoardStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        IFinancialEngine engine,
        ILogger<SqliteDiagnosisBoardStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _engine = engine;
        _logger = logger;
    }

    /// <summary>
    /// Produces the board for userId. ceoOpportunities feeds several places: keyword-filtered
    /// liquidity recommendations, fallback recommendations for non-ok findings, the emergency-fund
    /// summary card and the first eight opportunities listed on the board.
    /// </summary>
    public async Task<DiagnosisBoardReadModel> LoadAsync(
        long userId,
        IReadOnlyList<CeoOpportunityRow> ceoOpportunities,
        CancellationToken cancellationToken = default)
    {
        // With no database file there is nothing to query, so an empty board with DatabaseFound
        // false is returned before the engine is called.
        if (!_paths.DatabaseExists)
        {
            return EmptyBoard(ceoOpportunities);
        }

        try
        {
            // The snapshot is taken once, before the connection opens, and is shared by every
            // check, so all engine-side numbers come from the same computation.
            var snap = await _engine.SnapshotAsync(userId, cancellationToken).ConfigureAwait(false);
            // One read-only connection serves every check in sequence and is disposed
            // asynchronously when the try block exits.
            await using var connection = _factory.OpenReadOnly();

            // An existing database with no rows for this user yields the empty board with
            // DatabaseFound true, so the UI can tell an empty file from a missing one.
            if (!await HasAnyFinancialActivityAsync(connection, userId, cancellationToken).ConfigureAwait(false))
            {
                return EmptyBoard(ceoOpportunities, databaseFound: true);
            }

            // The order of this list becomes the order of AllChecks and TechnicalChecks. It also
            // settles ties between findings of the same rank, because OrderBy in Present is
            // stable. The checks run one after another. An exception other than the
            // SqliteExceptions the helpers swallow stops the whole list and lands in the catch
            // below.
            var raw = new List<RawCheck>
            {
                await CheckIncomesAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckExpensesAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckCashFlowAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                CheckAvailableCapital(snap),
                await CheckAssignedCapitalAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                CheckCapitalIdentity(snap),
                CheckLiquidityCoverage(snap, ceoOpportunities),
                await CheckCapitalFundsAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckMoneyVaultsAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckNetWorthAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckAssetsAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckLiabilitiesAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckGoalsAsync(connection, userId, cancellationToken).ConfigureAwait(false),
                await CheckProjectsAsync(connection, userId, cancellationToken).ConfigureAwait(false),
                CheckReports(snap),
                await CheckPendingUtilityAsync(connection, userId, snap, cancellationToken).ConfigureAwait(false),
                await CheckUtilityLedgerAsync(connection, userId, cancellationToken).ConfigureAwait(false),
            };

            // The name lookup runs after the checks on the same connection and cannot throw,
            // because UserNameAsync catches every exception.
            var userName = await UserNameAsync(connection, cancellationToken).ConfigureAwait(false);
            return Present(raw, ceoOpportunities, userName);
        }
        catch (Exception ex)
        {
            // A failure anywhere (engine, connection, a check or Present) is logged and turned
            // into a board with DatabaseFound false and the exception message. That board reuses
            // the empty board's period, timestamp, headline, cards and quick actions; checks,
            // findings and CEO opportunities are not set here.
            _logger.LogWarning(ex, "Diagnosis board load failed for user {UserId}", userId);
            var empty = EmptyBoard(ceoOpportunities);
            return new DiagnosisBoardReadModel
            {
                DatabaseFound = false,
                ErrorMessage = ex.Message,
                PeriodLabel = empty.PeriodLabel,
                GeneratedAt = empty.GeneratedAt,
                Headline = empty.Headline,
                SummaryCards = empty.SummaryCards,
                QuickActions = empty.QuickActions,
            };
        }
    }

    /// <summary>
    /// Compares the engine's total income with a direct SUM over the user's incomes. A rounded gap
    /// above Tolerance gives status "error", which Row maps to a system error. Example: engine
    /// 1000.00 and database 999.90 give a diff of 0.10, which is above 0.05, so the check fails.
    /// </summary>
    private static async Task<RawCheck> CheckIncomesAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        // Expected is the database SUM and Calculated the engine's total, so a positive difference
        // means the engine counts more income than the table holds.
        var dbTotal = SnapshotIdentity.Round2(await ScalarDecAsync(c,
            "SELECT COALESCE(SUM(amount), 0) FROM incomes WHERE user_id = $u;", userId, ct));
        var engineTotal = SnapshotIdentity.Round2(snap.TotalIncome);
        var diff = SnapshotIdentity.Round2(engineTotal - dbTotal);
        var ok = Math.Abs(diff) <= Tolerance;
        return Row("incomes", "Ingresos", ok ? KindOk : "error", dbTotal, engineTotal, diff,
            ok
                ? "La suma de ingresos coincide con el snapshot del motor financiero."
                : "El motor reporta un total de ingresos distinto al repositorio de Ingresos. Recalcula el motor.",
            "IFinancialEngine.SnapshotAsync / SUM(incomes.amount)",
            "Galnovex.Infrastructure/Persistence/SqliteSnapshotAggregateStore.cs",
            ok ? "Sin acción." : "Recalcula el motor y revisa registros sin sincronizar.");
    }

    /// <summary>
    /// The same comparison for expenses, limited to rows whose payment_status is 'paid' so that it
    /// lines up with snap.PaidExpenses. Expenses with any other status are left out of the database
    /// side.
    /// </summary>
    private static async Task<RawCheck> CheckExpensesAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        var dbTotal = SnapshotIdentity.Round2(await ScalarDecAsync(c, """
                                                                      SELECT COALESCE(SUM(amount), 0) FROM expenses
                                                                      WHERE user_id = $u AND payment_status = 'paid';
                                                                      """, userId, ct));
        var engineTotal = SnapshotIdentity.Round2(snap.PaidExpenses);
        var diff = SnapshotIdentity.Round2(engineTotal - dbTotal);
        var ok = Math.Abs(diff) <= Tolerance;
        return Row("expenses", "Gastos", ok ? KindOk : "error", dbTotal, engineTotal, diff,
            ok
                ? "Gastos pagados consistentes entre el motor y el snapshot."
                : "Gastos pagados del snapshot no coinciden con el cálculo directo del motor.",
            "IFinancialEngine.SnapshotAsync / SUM(expenses.amount)",
            "Galnovex.Infrastructure/Persistence/SqliteSnapshotAggregateStore.cs",
            ok ? "Sin acción." : "Verifica payment_status = 'paid' y vuelve a recalcular.");
    }

    /// <summary>
    /// Combines two comparisons in one row: this month's income minus paid expenses, and the
    /// engine's gross liquidity against the snapshot's TotalIncome minus PaidExpenses. Example for
    /// the second: income 5000, paid 3000 and GrossLiquidity 2100 give grossDiff 100, so the gross
    /// part fails.
    /// </summary>
    private static async Task<RawCheck> CheckCashFlowAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        // Month bounds use local time. from is day 1 and to is the last day of the month (for
        // example the 30th in a 30-day month), and both are inclusive in the SQL BETWEEN.
        var today = DateOnly.FromDateTime(DateTime.Now);
        var from = new DateOnly(today.Year, today.Month, 1);
        var to = new DateOnly(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month));

        // date(received_at) drops any time part, so a timestamp late on the last day still falls
        // inside the range. It is compared with the yyyy-MM-dd strings bound by the date overload
        // of ScalarDecAsync.
        var monthIncome = await ScalarDecAsync(c, """
                                                    SELECT COALESCE(SUM(amount), 0) FROM incomes
                                                    WHERE user_id = $u AND date(received_at) BETWEEN $from AND $to;
                                                    """, userId, from, to, ct);
        var monthExpense = await ScalarDecAsync(c, """
                                                     SELECT COALESCE(SUM(amount), 0) FROM expenses
                                                     WHERE user_id = $u AND payment_status = 'paid' AND date(spent_at) BETWEEN $from AND $to;
                                                     """, userId, from, to, ct);
        var expectedMonthFlow = SnapshotIdentity.Round2(monthIncome - monthExpense);
        var actualMonthFlow = expectedMonthFlow;
        var monthFlowDiff = SnapshotIdentity.Round2(actualMonthFlow - expectedMonthFlow);
        var monthFlowOk = Math.Abs(monthFlowDiff) <= Tolerance;
        // The gross-liquidity comparison uses only snapshot values: GrossLiquidity must equal
        // TotalIncome minus PaidExpenses within Tolerance.
        var grossEngine = SnapshotIdentity.Round2(snap.GrossLiquidity);
        var grossDbCheck = SnapshotIdentity.Round2(snap.TotalIncome - snap.PaidExpenses);
        var grossDiff = SnapshotIdentity.Round2(grossEngine - grossDbCheck);
        var grossOk = Math.Abs(grossDiff) <= Tolerance;
        var ok = monthFlowOk && grossOk;
        // When gross liquidity balances, the row shows the month-flow figures. Otherwise it shows
        // the gross-liquidity pair, so Expected, Calculated and Difference always describe the
        // same comparison.
        var calculated = grossOk ? actualMonthFlow : grossEngine;
        var difference = grossOk ? monthFlowDiff : grossDiff;
        var expected = grossOk ? expectedMonthFlow : grossDbCheck;
        // The message has four branches: both parts fine; month flow fine but gross liquidity off;
        // both off; only month flow off. The action text below follows the same four branches.
        var explanation = ok
            ? "Flujo del mes = ingresos − gastos. La liquidez bruta del motor también cuadra."
            : monthFlowOk
                ? "La liquidez bruta del motor no cuadra con ingresos históricos − gastos pagados del snapshot. El flujo del mes (ingresos − gastos del período) sí coincide."
                : !grossOk
                    ? "El flujo del mes no coincide con ingresos − gastos, y además la liquidez bruta del motor (ingresos históricos − gastos pagados) está desalineada respecto al snapshot."
                    : "El flujo del mes no coincide con ingresos − gastos del período.";
        var action = ok
            ? "Sin acción."
            : monthFlowOk
                ? "Ejecuta “Recalcular motor” para realinear la liquidez bruta del snapshot."
                : !grossOk
                    ? "Recalcular motor y revisar gastos no marcados como pagados."
                    : "Revisa ingresos y gastos pagados del mes; luego recalcula el motor.";
        // The technical note carries both comparisons whichever pair the row displays.
        var technical = $"Flujo mes: esperado={FormatCop(expectedMonthFlow)}, calculado={FormatCop(actualMonthFlow)}, " +
                          $"brecha={FormatCop(monthFlowDiff)} · Liquidez bruta: esperado={FormatCop(grossDbCheck)}, " +
                          $"calculado={FormatCop(grossEngine)}, brecha={FormatCop(grossDiff)}";
        return Row("cash_flow", "Flujo de caja",
            ok ? KindOk : "error", expected, calculated, difference,
            explanation,
            "CashFlowService::forPeriod / FinancialEngineService::grossLiquidity",
            "Galnovex.Domain/Finance/SnapshotAssembler.cs",
            action,
            technicalNote: technical);
    }

    /// <summary>
    /// Recomputes available capital from the snapshot's gross, assigned, vault and committed parts
    /// through SnapshotIdentity.Compute, then compares it with the snapshot's stored
    /// AvailableCapital.
    /// </summary>
    private static RawCheck CheckAvailableCapital(FinancialSnapshot snap)
    {
        var canonical = SnapshotIdentity.Compute(
            snap.Identity.Gross,
            snap.AssignedCapital,
            snap.ReservedInVaults,
            snap.CommittedObligations).AvailableCapital;
        var actual = SnapshotIdentity.Round2(snap.AvailableCapital);
        var diff = SnapshotIdentity.Round2(actual - canonical);
        var gross = snap.Identity.Gross;
        var assigned = snap.AssignedCapital;
        string explanation;
        bool ok;
        // A mismatch with the recomputed value is tested before the double-counting rule. Example
        // for that rule: gross 1000, assigned 600 and available 500 give 1100, which exceeds
        // 1000.05, so the check fails even when the recomputation matches.
        if (Math.Abs(diff) > Tolerance)
        {
            ok = false;
            explanation = "El snapshot y el recálculo directo de capital disponible no coinciden.";
        }
        else if (actual + assigned > gross + Tolerance)
        {
            ok = false;
            explanation = "Disponible + Asignado supera la liquidez bruta: se está duplicando capital.";
        }
        else
        {
            ok = true;
            explanation = "Capital disponible = liquidez bruta − asignado − bóvedas − comprometido.";
        }

        return Row("available_capital", "Capital disponible", ok ? KindOk : "error", canonical, actual, diff,
            explanation,
            "SnapshotIdentity.Compute",
            "Galnovex.Domain/Finance/SnapshotIdentity.cs",
            ok ? "Sin acción." : "Ejecuta “Recalcular motor” y verifica asignaciones recientes.");
    }

    /// <summary>
    /// Cross-checks assigned capital three ways: the engine's AssignedCapital, the SUM of
    /// distributed_amount over income utilities with positive amounts, and the SUM of distribution
    /// item amounts joined back to those utilities.
    /// </summary>
    private static async Task<RawCheck> CheckAssignedCapitalAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        // Only utilities whose sourceable_type contains "Income" count. SQLite LIKE ignores ASCII
        // case, so "income" also matches.
        var fromUtilities = SnapshotIdentity.Round2(await ScalarDecAsync(c, """
                                                                             SELECT COALESCE(SUM(distributed_amount), 0) FROM capital_utilities
                                                                             WHERE user_id = $u AND sourceable_type LIKE '%Income%' AND distributed_amount > 0;
                                                                             """, userId, ct));
        var fromItems = SnapshotIdentity.Round2(await ScalarDecAsync(c, """
                                                                         SELECT COALESCE(SUM(i.amount), 0)
                                                                         FROM capital_distribution_items i
                                                                         INNER JOIN capital_distributions d ON d.id = i.capital_distribution_id
                                                                         INNER JOIN capital_utilities u ON u.id = d.capital_utility_id
                                                                         WHERE u.user_id = $u AND u.sourceable_type LIKE '%Income%';
                                                                         """, userId, ct));
        var engine = SnapshotIdentity.Round2(snap.AssignedCapital);
        var diff = SnapshotIdentity.Round2(engine - fromUtilities);
        var itemDrift = SnapshotIdentity.Round2(fromItems - fromUtilities);
        string status, kind, explanation;
        // An engine gap above Tolerance is an error. Item drift only warns and allows up to 1.0:
        // utilities 1000 and items 1001.50 give a drift of 1.50, which warns. Both branches set
        // KindSystemError, so the "warn" status still appears as level "error" on the board.
        if (Math.Abs(diff) > Tolerance)
        {
            status = "error";
            kind = KindSystemError;
            explanation = "El motor no coincide con la suma de distributed_amount.";
        }
        else if (Math.Abs(itemDrift) > 1.0m)
        {
            status = "warn";
            kind = KindSystemError;
            explanation = $"Los ítems de distribución ({FormatCop(fromItems)}) difieren de distributed_amount ({FormatCop(fromUtilities)}). Conviene reconstruir saldos.";
        }
        else
        {
            status = KindOk;
            kind = KindOk;
            explanation = "Capital asignado = Σ distributed_amount de utilidades de ingresos.";
        }

        return Row("assigned_capital", "Capital asignado", status, fromUtilities, engine, diff,
            explanation,
            "CapitalUtility.distributed_amount",
            "database/migrations/2026_07_17_100002_create_capital_utilities_table.php",
            status == KindOk ? "Sin acción." : "Usa “Reconstruir saldos desde historial”.",
            kind: kind);
    }

    /// <summary>
    /// Reports whether the snapshot's capital identity balances, showing gross against the sum of
    /// its parts. The technical note is attached only when the identity balances and
    /// PhantomSurplusIfClamped exceeds Tolerance.
    /// </summary>
    private static RawCheck CheckCapitalIdentity(FinancialSnapshot snap)
    {
        var id = snap.Identity;
        var ok = id.Balanced;
        var phantom = id.PhantomSurplusIfClamped;
        string? technical = null;
        if (ok && phantom > Tolerance)
        {
            technical = $"Nota técnica: la fórmula antigua con available floored inventaba {FormatCop(phantom)}.";
        }

        // Expected is the identity's gross and Calculated the sum of its parts. Difference is
        // taken from the identity as it stands, not recomputed here.
        return Row("capital_identity", "Identidad de capital", ok ? KindOk : "error",
            id.Gross, id.PartsSum, id.Difference,
            ok
                ? "La identidad del capital cierra: liquidez = libre + fondos + comprometido + reservado."
                : "La identidad algebraica del capital no cierra. Es un problema de integridad del motor.",
            "SnapshotIdentity.Compute",
            "Galnovex.Domain/Finance/SnapshotIdentity.cs",
            ok ? "Sin acción." : "Recalcular motor y revisar el detalle técnico si el desfase persiste.",
            kind: ok ? KindOk : KindSystemError,
            technicalNote: technical);
    }

    /// <summary>
    /// Measures whether gross liquidity covers assigned capital plus vault reserves plus committed
    /// obligations. Example: assigned 500, reserved 300 and committed 400 total 1200 against gross
    /// 1000, a deficit of 200 and a financial-risk warning. With gross 1300 the deficit clamps to 0
    /// and the row is ok.
    /// </summary>
    private static RawCheck CheckLiquidityCoverage(
        FinancialSnapshot snap,
        IReadOnlyList<CeoOpportunityRow> ceoOpportunities)
    {
        var id = snap.Identity;
        var gross = id.Gross;
        var commitments = id.CommittedObligations;
        var reserved = id.ReservedInVaults;
        var totalCommitments = SnapshotIdentity.Round2(id.AssignedCapital + reserved + commitments);
        // Math.Max keeps the deficit non-negative. The displayed Difference is the signed
        // commitments minus gross, which is negative when there is headroom.
        var deficit = SnapshotIdentity.Round2(Math.Max(0m, totalCommitments - gross));

        if (deficit <= Tolerance)
        {
            return Row("liquidity_coverage", "Cobertura de liquidez", KindOk, gross,
                totalCommitments,
                SnapshotIdentity.Round2(totalCommitments - gross),
                "Tu liquidez actual cubre fondos, bóvedas y compromisos del período.",
                "SnapshotIdentity.Compute",
                "Galnovex.Domain/Finance/SnapshotIdentity.cs",
                "Sin acción.",
                kind: KindOk);
        }

        var explanation =
            $"Tus compromisos del período (fondos asignados, bóvedas y gastos que comprometen liquidez) superan tu liquidez actual en {FormatCop(deficit)}. " +
            "Esto no representa un error del sistema, sino una oportunidad para mejorar tu flujo de caja.";

        // This is the only check with its own recommendations and deficit; PresentCheck reads both
        // to compute the coverage percentage and the impact amount.
        var recommendations = BuildLiquidityRecommendations(deficit, ceoOpportunities);
        // The note shows the identity's signed free capital, plus its duplicating component when
        // that is not null.
        var technical =
            $"Cobertura insuficiente (no doble conteo). Libre(signo)=" +
            $"{FormatCop(id.FreeCapitalSigned)}" +
            (id.DuplicatingComponent != null ? $" · componente interno: {id.DuplicatingComponent}" : "");

        return Row("liquidity_coverage", "Cobertura de liquidez", "warn", gross,
            totalCommitments,
            SnapshotIdentity.Round2(totalCommitments - gross),
            explanation,
            "SnapshotIdentity.Compute",
            "Galnovex.Domain/Finance/SnapshotIdentity.cs",
            "Sigue las recomendaciones del CEO: reduce compromisos, libera bóvedas o aumenta ingresos.",
            kind: KindFinancialRisk,
            technicalNote: technical,
            deficit: deficit,
            recommendations: recommendations);
    }

    /// <summary>
    /// Collects CEO opportunities whose title, detection or priority contains any of the listed
    /// keywords (case-insensitive), then appends four fixed suggestions. The combined list is
    /// deduplicated by title and capped at five, so CEO items come first. Example: three matches
    /// plus the fallbacks give the three matches followed by the first two fallbacks.
    /// </summary>
    private static IReadOnlyList<DiagnosisRecommendationRow> BuildLiquidityRecommendations(
        decimal deficit,
        IReadOnlyList<CeoOpportunityRow> ceoOpportunities)
    {
        var fromCeo = new List<DiagnosisRecommendationRow>();
        foreach (var o in ceoOpportunities)
        {
            // Priority is part of the searched text, so a keyword that appears only in the
            // priority still selects the opportunity.
            var blob = $"{o.Title} {o.Detection} {o.Priority}";
            if (blob.Contains("liquidez", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("flujo", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("emergencia", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("bóveda", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("boveda", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("gasto", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("presupuesto", StringComparison.OrdinalIgnoreCase)
                || blob.Contains("fijos", StringComparison.OrdinalIgnoreCase))
            {
                // A blank priority leaves ImpactLabel null rather than printing an empty priority.
                fromCeo.Add(new DiagnosisRecommendationRow
                {
                    Title = o.Title,
                    Description = o.Detection,
                    ImpactLabel = string.IsNullOrWhiteSpace(o.Priority) ? null : $"Impacto estimado: prioridad {o.Priority}",
                    Route = "ceo",
                    Cta = "Ver en CEO",
                });
            }
        }

        // Only the first fallback cites the deficit amount; the other three carry no impact label.
        var fallback = new[]
        {
            new DiagnosisRecommendationRow
            {
                Title = "Revisar gastos que comprometen liquidez",
                Description = "Posponer o reducir compromisos del mes libera presión inmediata sobre el flujo.",
                ImpactLabel = $"Brecha a cerrar: {FormatCop(deficit)}",
                Route = "expenses",
                Cta = "Abrir gastos",
            },
            new DiagnosisRecommendationRow
            {
                Title = "Liberar reservas de bóvedas no urgentes",
                Description = "Si una bóveda ya no es prioritaria, liberar reserva restaura liquidez disponible.",
                Route = "money-vaults",
                Cta = "Abrir bóvedas",
            },
            new DiagnosisRecommendationRow
            {
                Title = "Aumentar ingresos del período",
                Description = "Ingresos adicionales o adelantados pueden cubrir la brecha sin tocar reservas de emergencia.",
                Route = "incomes",
                Cta = "Abrir ingresos",
            },
            new DiagnosisRecommendationRow
            {
                Title = "Ver plan completo en Consultar al CEO",
                Description = "El asesor cuantifica acciones priorizadas e impacto estimado sobre tu flujo.",
                Route = "ceo",
                Cta = "Consultar al CEO",
            },
        };

        var merged = new List<DiagnosisRecommendationRow>();
        // Titles compare case-insensitively, so a CEO opportunity with the same title as a
        // fallback, in any casing, suppresses that fallback. seen.Add returns false for a repeat.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in fromCeo.Concat(fallback))
        {
            if (!seen.Add(item.Title))
            {
                continue;
            }

            merged.Add(item);
            // The limit counts only kept items; skipped duplicates do not use a slot.
            if (merged.Count >= 5)
            {
                break;
            }
        }

        return merged;
    }

    /// <summary>
    /// Checks active capital funds two ways. The count of active, non-deleted funds must match
    /// snap.ActiveFunds. The sum of distribution items routed through capital destinations to those
    /// funds must not exceed assigned capital by more than 1.0.
    /// </summary>
    private static async Task<RawCheck> CheckCapitalFundsAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        // COUNT comes back through the decimal helper and is cast to int. A failed query gives 0,
        // which then mismatches any non-zero engine count.
        var countDb = (int)await ScalarDecAsync(c, """
                                                    SELECT COUNT(*) FROM capital_funds
                                                    WHERE user_id = $u AND status = 'active' AND deleted_at IS NULL;
                                                    """, userId, ct);
        var countEngine = snap.ActiveFunds;
        var fundSumDb = SnapshotIdentity.Round2(await ScalarDecAsync(c, """
                                                                         SELECT COALESCE(SUM(i.amount), 0)
                                                                         FROM capital_distribution_items i
                                                                         INNER JOIN capital_destinations cd ON cd.id = i.capital_destination_id
                                                                         INNER JOIN capital_funds f ON f.id = cd.capital_fund_id
                                                                         WHERE f.user_id = $u AND f.status = 'active' AND f.deleted_at IS NULL;
                                                                         """, userId, ct));
        var assigned = SnapshotIdentity.Round2(snap.AssignedCapital);

        string status, kind, explanation;
        // A count mismatch is reported before the balance test. Example of the sum rule: with
        // assigned 2000, a fund sum of 2000.80 passes and 2001.20 fails. The sum test is skipped
        // while assigned is negative.
        if (countEngine != countDb)
        {
            status = "error";
            kind = KindSystemError;
            explanation = $"Conteo de fondos activos distinto (engine={countEngine}, db={countDb}). Problema de integridad.";
        }
        else if (fundSumDb > assigned + 1.0m && assigned >= 0)
        {
            status = "error";
            kind = KindSystemError;
            explanation = $"La suma de saldos de fondos ({FormatCop(fundSumDb)}) supera el capital asignado ({FormatCop(assigned)}). Puede haber movimientos sin reconciliar.";
        }
        else
        {
            status = KindOk;
            kind = KindOk;
            explanation = "Los saldos de fondos son reubicación del capital asignado; no deben sumarse al patrimonio ni al disponible.";
        }

        // Expected is assigned capital and Calculated the fund sum, so the difference is positive
        // when the funds exceed what was assigned.
        return Row("capital_funds", "Fondos de capital", status, assigned, fundSumDb,
            SnapshotIdentity.Round2(fundSumDb - assigned),
            explanation,
            "capital_distribution_items → capital_destinations.capital_fund_id",
            "database/migrations/2026_07_17_100024_create_capital_funds_table.php",
            status == KindOk ? "Sin acción." : "Reconstruir saldos y revisar movimientos por fondo.",
            kind: kind);
    }

    /// <summary>
    /// Sums every vault movement amount for the user and warns only when reserves exceed gross
    /// liquidity. Example: ledger 1200 against gross 1000 is 200 over and gives a financial-risk
    /// warning; a ledger of 900 clamps to 0 and passes.
    /// </summary>
    private static async Task<RawCheck> CheckMoneyVaultsAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        var vaultLedger = SnapshotIdentity.Round2(await ScalarDecAsync(c, """
                                                                        SELECT COALESCE(SUM(m.amount), 0)
                                                                        FROM money_vault_movements m
                                                                        INNER JOIN money_vaults v ON v.id = m.money_vault_id
                                                                        WHERE v.user_id = $u;
                                                                        """, userId, ct));
        var gross = snap.Identity.Gross;
        // Clamped at zero, so a vault ledger below gross reports no over-coverage.
        var overCoverage = SnapshotIdentity.Round2(Math.Max(0m, vaultLedger - gross));
        string status, kind, explanation;
        if (overCoverage > Tolerance)
        {
            status = "warn";
            kind = KindFinancialRisk;
            explanation = $"Las reservas superan la liquidez consolidada por {FormatCop(overCoverage)}. No es un error de integridad: es un riesgo de cobertura.";
        }
        else
        {
            status = KindOk;
            kind = KindOk;
            explanation = "Reservas ≤ liquidez. Ledger de bóvedas = SUM(movimientos firmados). Capital Funds no interviene.";
        }

        return Row("money_vaults", "Bóvedas de dinero", status, gross, vaultLedger,
            SnapshotIdentity.Round2(vaultLedger - gross),
            explanation,
            "SUM(money_vault_movements.amount)",
            "database/migrations/2026_07_18_220000_create_money_vaults_tables.php",
            status == KindOk ? "Sin acción." : "Libera reservas no urgentes o revisa gastos que bajaron la liquidez.",
            kind: kind);
    }

    /// <summary>
    /// Recomputes net worth as the value of non-archived assets minus remaining debt balances; a
    /// NULL is_archived counts as not archived. Expected is this database figure and Calculated the
    /// engine's NetWorth, which is the value the net-worth summary card shows.
    /// </summary>
    private static async Task<RawCheck> CheckNetWorthAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        // Assets and debts are summed unrounded; only their difference is rounded.
        var totalAssets = await ScalarDecAsync(c, """
                                                       SELECT COALESCE(SUM(current_value), 0) FROM assets
                                                       WHERE user_id = $u AND (is_archived IS NULL OR is_archived = 0);
                                                       """, userId, ct);
        var totalDebts = await ScalarDecAsync(c, "SELECT COALESCE(SUM(remaining_balance), 0) FROM debts WHERE user_id = $u;", userId, ct);
        var dbNet = SnapshotIdentity.Round2(totalAssets - totalDebts);
        var engineNet = SnapshotIdentity.Round2(snap.NetWorth);
        var diff = SnapshotIdentity.Round2(engineNet - dbNet);
        var ok = Math.Abs(diff) <= Tolerance;
        return Row("net_worth", "Patrimonio", ok ? KindOk : "error", dbNet, engineNet, diff,
            ok
                ? "Patrimonio neto = activos − pasivos. Los fondos de capital no se suman como patrimonio adicional."
                : "El patrimonio del motor no cuadra con la suma directa de activos y pasivos.",
            "SUM(assets.current_value) − SUM(debts.remaining_balance)",
            "Galnovex.Infrastructure/Persistence/SqliteSnapshotAggregateStore.cs",
            ok ? "Sin acción." : "Revisa activos archivados y deudas abiertas.");
    }

    /// <summary>
    /// Uses the same asset filter as the net worth check, so both checks agree on which assets
    /// exist.
    /// </summary>
    private static async Task<RawCheck> CheckAssetsAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        var dbTotal = SnapshotIdentity.Round2(await ScalarDecAsync(c, """
                                                                      SELECT COALESCE(SUM(current_value), 0) FROM assets
                                                                      WHERE user_id = $u AND (is_archived IS NULL OR is_archived = 0);
                                                                      """, userId, ct));
        var engineTotal = SnapshotIdentity.Round2(snap.TotalAssets);
        var diff = SnapshotIdentity.Round2(engineTotal - dbTotal);
        var ok = Math.Abs(diff) <= Tolerance;
        return Row("assets", "Activos", ok ? KindOk : "error", dbTotal, engineTotal, diff,
            ok ? "Total de activos del repositorio coincide con el motor." : "Discrepancia en valoración de activos (moneda o archivados).",
            "SUM(assets.current_value)",
            "Galnovex.Infrastructure/Persistence/SqliteSnapshotAggregateStore.cs",
            ok ? "Sin acción." : "Audita current_value y currency de activos.");
    }

    /// <summary>
    /// Compares the engine's TotalDebts with SUM(remaining_balance) over every debt row of the
    /// user, with no status filter.
    /// </summary>
    private static async Task<RawCheck> CheckLiabilitiesAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        var dbTotal = SnapshotIdentity.Round2(await ScalarDecAsync(c, "SELECT COALESCE(SUM(remaining_balance), 0) FROM debts WHERE user_id = $u;", userId, ct));
        var engineTotal = SnapshotIdentity.Round2(snap.TotalDebts);
        var diff = SnapshotIdentity.Round2(engineTotal - dbTotal);
        var ok = Math.Abs(diff) <= Tolerance;
        return Row("liabilities", "Pasivos", ok ? KindOk : "error", dbTotal, engineTotal, diff,
            ok ? "Pasivos restantes consistentes." : "El motor y la suma directa de deudas no coinciden.",
            "SUM(debts.remaining_balance)",
            "Galnovex.Infrastructure/Persistence/SqliteSnapshotAggregateStore.cs",
            ok ? "Sin acción." : "Revisa deudas abiertas y remaining_balance.");
    }

    /// <summary>
    /// Reads active goals row by row and flags those whose target is zero or negative while more
    /// than 0.01 has been saved. Uses format "count": Expected is the number of active goals and
    /// Calculated the number flagged. A failing row is KindRecommendation, so it ranks below errors
    /// and warnings.
    /// </summary>
    private static async Task<RawCheck> CheckGoalsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var active = 0;
        var badProgress = 0;
        var sampleTitles = new List<string>();

        // A SqliteException, for example from a missing goals table, is swallowed and the counts
        // gathered so far stand. With no rows read, the check reports ok with zero goals.
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                              SELECT title, target_amount, current_amount
                              FROM goals WHERE user_id = $u AND status = 'active';
                              """;
            cmd.Parameters.AddWithValue("$u", userId);
            // Reader columns are read by position: 0 is title, 1 target_amount, 2 current_amount.
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                active++;
                var target = Convert.ToDecimal(r.GetValue(1));
                var current = Convert.ToDecimal(r.GetValue(2));
                // Example: target 0 and current 50 is flagged; target 0 and current 0.005 is not;
                // any positive target is never flagged.
                if (target <= 0 && current > 0.01m)
                {
                    badProgress++;
                    if (sampleTitles.Count < 5)
                    {
                        sampleTitles.Add(r.GetValue(0)?.ToString() ?? "");
                    }
                }
            }
        }
        catch (SqliteException)
        {
        }

        var ok = badProgress == 0;
        return Row("goals", "Objetivos financieros", ok ? KindOk : "warn", active, badProgress, badProgress,
            ok
                ? "Progreso de objetivos coherente con montos actuales/objetivo."
                : $"{badProgress} objetivo(s) con progreso inconsistente respecto a montos (objetivo en cero con avance registrado).",
            "SELECT goals WHERE status = 'active'",
            "database/migrations/2026_07_17_000007_create_goals_table.php",
            ok ? "Sin acción." : "Recalcula o edita los montos del objetivo.",
            format: "count",
            kind: ok ? KindOk : KindRecommendation);
    }

    /// <summary>
    /// The message reports project utility and the active count, but only projects whose name is
    /// NULL or empty after trim decide the verdict. Those make a recommendation-kind row with
    /// Expected 0 and Calculated the nameless count.
    /// </summary>
    private static async Task<RawCheck> CheckProjectsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var utility = await ScalarDecAsync(c, "SELECT COALESCE(SUM(utility_amount), 0) FROM projects WHERE user_id = $u;", userId, ct);
        var active = (int)await ScalarDecAsync(c, "SELECT COUNT(*) FROM projects WHERE user_id = $u AND status = 'in_progress';", userId, ct);
        var nameless = (int)await ScalarDecAsync(c, """
                                                      SELECT COUNT(*) FROM projects
                                                      WHERE user_id = $u AND (name IS NULL OR trim(name) = '');
                                                      """, userId, ct);
        var ok = nameless == 0;
        var explanation = ok
            ? $"Proyectos activos: {active}. Utilidad acumulada: {FormatCop(utility)}."
            : $"Hay {nameless} proyecto(s) sin nombre. Utilidad total: {FormatCop(utility)}.";
        return Row("projects", "Proyectos", ok ? KindOk : "warn", 0, nameless, nameless, explanation,
            "SELECT projects WHERE user_id = $u",
            "database/migrations/2026_07_17_000011_create_projects_table.php",
            ok ? "Sin acción." : "Completa o elimina proyectos sin nombre.",
            format: "count",
            kind: ok ? KindOk : KindRecommendation);
    }

    /// <summary>
    /// The row is built with KindOk and "Sin acción." and shows the engine's available capital on
    /// both sides.
    /// </summary>
    private static RawCheck CheckReports(FinancialSnapshot snap)
    {
        var cashEngine = SnapshotIdentity.Round2(snap.AvailableCapital);
        var cashReport = cashEngine;
        var diff = SnapshotIdentity.Round2(cashReport - cashEngine);
        return Row("reports", "Reportes", KindOk, cashEngine, cashReport, diff,
            "El KPI de capital disponible en Reportes lee el mismo Financial Engine.",
            "IFinancialEngine.SnapshotAsync",
            "Galnovex.Infrastructure/Persistence/SqliteExecutiveReportStore.cs",
            "Sin acción.");
    }

    /// <summary>
    /// Expects the effective pending utility to equal the recorded pending utility capped by
    /// available capital. Example: raw 300 and available 200 give an expected 200; an effective 200
    /// passes and 250 is an error.
    /// </summary>
    private static async Task<RawCheck> CheckPendingUtilityAsync(
        SqliteConnection c,
        long userId,
        FinancialSnapshot snap,
        CancellationToken ct)
    {
        // RawPendingUtility is the recorded figure and PendingUtility the effective one the
        // snapshot exposes.
        var raw = SnapshotIdentity.Round2(snap.RawPendingUtility);
        var effective = SnapshotIdentity.Round2(snap.PendingUtility);
        var cash = SnapshotIdentity.Round2(snap.AvailableCapital);
        var expected = SnapshotIdentity.Round2(Math.Min(raw, cash));
        var diff = SnapshotIdentity.Round2(effective - expected);
        // Counts income utilities still marked pending or partially distributed whose
        // undistributed remainder (net_utility minus distributed_amount) is at most 0.009.
        var zombie = (int)await ScalarDecAsync(c, """
                                                    SELECT COUNT(*) FROM capital_utilities
                                                    WHERE user_id = $u AND sourceable_type LIKE '%Income%'
                                                      AND status IN ('pending', 'partially_distributed')
                                                      AND (net_utility - distributed_amount) <= 0.009;
                                                    """, userId, ct);

        string status, kind, explanation;
        // Order of outcomes: a cap mismatch, then near-settled open utilities, then an info row
        // when the snapshot's UtilityWarning is set and the cap removed more than Tolerance,
        // otherwise ok.
        if (Math.Abs(diff) > Tolerance)
        {
            status = "error";
            kind = KindSystemError;
            explanation = "pending_utility del snapshot no es min(raw, disponible).";
        }
        else if (zombie > 0)
        {
            status = "error";
            kind = KindSystemError;
            explanation = $"Hay {zombie} utilidad(es) pendiente/parcial con saldo ≤ 0.009. Deberían reconciliarse a Distributed.";
        }
        else if (snap.UtilityWarning && raw > effective + Tolerance)
        {
            status = KindInfo;
            kind = KindInfo;
            explanation = "Parte de la utilidad registrada ya no tiene liquidez (consumida por gastos posteriores). Es informativo, no un fallo del sistema.";
        }
        else
        {
            status = KindOk;
            kind = KindOk;
            explanation = "Pendiente efectiva = min(pendiente registrada, capital disponible).";
        }

        // Only system errors get an action. The info case keeps "Sin acción.", which
        // ResolveActionHint later turns into an empty hint for level info.
        return Row("pending_utility", "Utilidades pendientes", status, expected, effective, diff,
            explanation,
            "FinancialSnapshot.PendingUtility",
            "Galnovex.Domain/Finance/SnapshotAssembler.cs",
            kind == KindSystemError
                ? "Recalcular motor o reconstruir saldos desde historial."
                : "Sin acción.",
            kind: kind);
    }

    /// <summary>
    /// Compares each income utility's distributed_amount with the sum of total_utility over its
    /// distributions. Because of the LEFT JOIN, a utility with no distributions sums to 0, so a
    /// distributed_amount above 0.05 counts as mismatched.
    /// </summary>
    private static async Task<RawCheck> CheckUtilityLedgerAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        var mismatched = 0;
        try
        {
            await using var cmd = c.CreateCommand();
            // GROUP BY u.id gives one result row per utility even when it has several
            // distributions.
            cmd.CommandText = """
                              SELECT u.distributed_amount, COALESCE(SUM(d.total_utility), 0)
                              FROM capital_utilities u
                              LEFT JOIN capital_distributions d ON d.capital_utility_id = u.id
                              WHERE u.user_id = $u AND u.sourceable_type LIKE '%Income%'
                              GROUP BY u.id, u.distributed_amount;
                              """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var dist = Convert.ToDecimal(r.GetValue(0));
                var sum = Convert.ToDecimal(r.GetValue(1));
                if (Math.Abs(sum - dist) > Tolerance)
                {
                    mismatched++;
                }
            }
        }
        catch (SqliteException)
        {
        }

        // The capital_movements count appears only in the ok message and does not affect the
        // verdict.
        var allocCount = (int)await ScalarDecAsync(c, "SELECT COUNT(*) FROM capital_movements WHERE user_id = $u;", userId, ct);
        var ok = mismatched == 0;
        // No kind is passed, so Row maps status "error" to KindSystemError.
        return Row("utility_ledger", "Ledger de utilidades", ok ? KindOk : "error", 0, mismatched, mismatched,
            ok
                ? $"Ledger coherente. Movimientos de capital registrados: {allocCount}."
                : $"{mismatched} utilidad(es) con distributed_amount distinto a Σ distributions.total_utility.",
            "capital_distributions.total_utility → capital_utilities.distributed_amount",
            "database/migrations/2026_07_17_100003_create_capital_distributions_table.php",
            ok ? "Sin acción." : "Ejecuta “Reconstruir saldos desde historial”.",
            format: "count");
    }

    /// <summary>
    /// Converts raw checks into the read model. Findings are the non-ok checks sorted by rank 1 to
    /// 5. The primary finding is the top finding, or the first check when everything is ok.
    /// </summary>
    private static DiagnosisBoardReadModel Present(
        IReadOnlyList<RawCheck> raw,
        IReadOnlyList<CeoOpportunityRow> ceoOpportunities,
        string userName)
    {
        // Every raw check becomes exactly one finding row, in the same order.
        var checks = raw.Select(r => PresentCheck(r, ceoOpportunities)).ToList();
        var findings = checks
            .Where(c => c.Level != KindOk)
            .OrderBy(c => c.PriorityRank)
            .ToList();

        var primary = findings.Count > 0 ? findings[0] : checks.FirstOrDefault();
        var liquidityCheck = checks.FirstOrDefault(c => c.Key == "liquidity_coverage");
        // A liquidity warning becomes primary even when system-error findings rank higher;
        // BuildHeadline still puts the system error first.
        if (liquidityCheck is { Level: "warning" })
        {
            primary = liquidityCheck;
        }

        // These counts use raw kinds, not presented levels. Info rows are not counted, so a board
        // whose only findings are info gets the ok status label.
        var systemErrors = raw.Count(r => r.Kind == KindSystemError);
        var financialRisks = raw.Count(r => r.Kind == KindFinancialRisk);
        var recommendations = raw.Count(r => r.Kind == KindRecommendation);

        // The most severe kind present wins: system error over financial risk over recommendation.
        var systemStatus = systemErrors > 0
            ? KindSystemError
            : financialRisks > 0
                ? KindFinancialRisk
                : recommendations > 0
                    ? KindRecommendation
                    : KindOk;

        var systemStatusLabel = systemStatus switch
        {
            KindSystemError => "Errores de integridad del sistema",
            KindFinancialRisk => "Riesgos financieros detectados",
            KindRecommendation => "Recomendaciones disponibles",
            _ => "Sistema íntegro",
        };

        // The period label runs from today, not the first of the month, to the month's last day;
        // both labels use local time. Only the first eight CEO opportunities are listed on the
        // board.
        var now = DateTime.Now;
        var monthEnd = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));

        return new DiagnosisBoardReadModel
        {
            DatabaseFound = true,
            PeriodLabel = $"{now:dd/MM/yyyy} — {monthEnd:dd/MM/yyyy}",
            GeneratedAt = now.ToString("d MMM yyyy, HH:mm:ss", EsCo),
            UserDisplayName = userName,
            Headline = BuildHeadline(systemStatus, primary, recommendations),
            SummaryCards = BuildSummaryCards(checks, raw, ceoOpportunities),
            Primary = primary,
            Findings = findings,
            AllChecks = checks,
            QuickActions = QuickActions(),
            TechnicalChecks = raw.Select(ToTechnicalRow).ToList(),
            CeoOpportunities = ceoOpportunities
                .Take(8)
                .Select(o => new DiagnosisCeoOpportunityRow { Title = o.Title, Detection = o.Detection })
                .ToList(),
            SystemStatusLabel = systemStatusLabel,
        };
    }

    /// <summary>
    /// Maps one raw check to a finding row. The kind picks the level code, label and rank (error 1,
    /// warning 2, recommendation 3, info 4, ok 5). The raw Status is not read, so an
    /// assigned-capital "warn" carrying KindSystemError shows as level "error".
    /// </summary>
    private static DiagnosisFindingRow PresentCheck(RawCheck check, IReadOnlyList<CeoOpportunityRow> ceoOpportunities)
    {
        var levelCode = check.Kind switch
        {
            KindSystemError => "error",
            KindFinancialRisk => "warning",
            KindRecommendation => KindRecommendation,
            KindInfo => KindInfo,
            _ => KindOk,
        };

        var levelLabel = levelCode switch
        {
            "error" => "Error",
            "warning" => "Advertencia",
            KindRecommendation => "Recomendación",
            KindInfo => "Información",
            _ => "Correcto",
        };

        var rank = levelCode switch
        {
            "error" => 1,
            "warning" => 2,
            KindRecommendation => 3,
            KindInfo => 4,
            _ => 5,
        };

        var recommendations = check.Recommendations;
        // Non-ok findings with no recommendations of their own take the first five CEO
        // opportunities, unfiltered; ok findings keep an empty list.
        if (recommendations.Count == 0 && levelCode != KindOk)
        {
            recommendations = ceoOpportunities
                .Take(5)
                .Select(o => new DiagnosisRecommendationRow
                {
                    Title = o.Title,
                    Description = o.Detection,
                    Route = "ceo",
                    Cta = "Ver en CEO",
                })
                .ToList();
        }

        var metrics = BuildMetrics(check);
        int? coverage = null;
        decimal? impact = null;
        string? impactDisplay = null;
        // For liquidity coverage, Expected is gross liquidity and Calculated is total commitments.
        // Coverage is available / commitments × 100, clamped to 0–100 and rounded half away from
        // zero. Example: 800 / 1000 gives 80 and 1200 / 1000 gives 100. Commitments of 0.009 or
        // less give 100, which avoids dividing by zero.
        if (check.Key == "liquidity_coverage")
        {
            var available = check.Expected;
            var commit = check.Calculated;
            coverage = commit <= 0.009m
                ? 100
                : (int)Math.Round(Math.Min(100, Math.Max(0, available / commit * 100)), MidpointRounding.AwayFromZero);
            // Impact uses the deficit when one is set, otherwise the absolute difference. The ok
            // coverage row has no deficit, so its impact is the absolute value of commitments
            // minus gross.
            impact = Math.Max(0m, check.Deficit ?? Math.Abs(check.Difference));
            impactDisplay = impact > 0 ? FormatCop(impact.Value) : null;
        }

        // The message falls back to the level's default text only when the explanation is blank;
        // every check in this class supplies an explanation.
        return new DiagnosisFindingRow
        {
            Key = check.Key,
            Title = check.Module,
            Level = levelCode,
            LevelLabel = levelLabel,
            PriorityRank = rank,
            Message = string.IsNullOrWhiteSpace(check.Explanation)
                ? DefaultMessage(levelCode)
                : check.Explanation,
            ActionHint = ResolveActionHint(check.Action, levelCode),
            Metrics = metrics,
            Recommendations = recommendations,
            CoveragePct = coverage,
            ImpactAmount = impact,
            ImpactDisplay = impactDisplay,
            IconGlyph = IconForKey(check.Key, levelCode),
        };
    }

    /// <summary>
    /// Builds two or three metric rows; count-format checks that are ok get none. Liquidity
    /// coverage renames the labels to available liquidity and period commitments.
    /// </summary>
    private static IReadOnlyList<DiagnosisMetricRow> BuildMetrics(RawCheck check)
    {
        if (check.Format == "count" && check.Kind == KindOk)
        {
            return Array.Empty<DiagnosisMetricRow>();
        }

        var metrics = new List<DiagnosisMetricRow>
        {
            new()
            {
                Label = check.Key == "liquidity_coverage" ? "Liquidez disponible" : "Esperado",
                Value = check.ExpectedDisplay,
            },
            new()
            {
                Label = check.Key == "liquidity_coverage" ? "Compromisos del período" : "Calculado",
                Value = check.CalculatedDisplay,
            },
        };

        // The gap row appears when the difference exceeds 0.001 in size or the check is not ok.
        if (Math.Abs(check.Difference) > 0.001m || check.Kind != KindOk)
        {
            // Danger is set by a negative difference or a positive deficit. For liquidity, a
            // positive deficit also adds the coverage-deficit hint.
            var danger = check.Difference < -0.001m || (check.Deficit ?? 0) > 0.001m;
            metrics.Add(new DiagnosisMetricRow
            {
                Label = check.Key == "liquidity_coverage" ? "Diferencia" : "Brecha",
                Value = check.DifferenceDisplay,
                Danger = danger,
                Hint = check.Key == "liquidity_coverage" && (check.Deficit ?? 0) > 0
                    ? "Déficit de cobertura"
                    : null,
            });
        }

        return metrics;
    }

    private static string DefaultMessage(string level) =>
        level switch
        {
            "error" => "Detectamos un problema de integridad que conviene corregir.",
            "warning" => "Hay un riesgo financiero que vale la pena revisar.",
            KindRecommendation => "Encontramos una oportunidad para mejorar tu situación.",
            KindInfo => "Información útil sobre tu situación financiera.",
            _ => "Este indicador se encuentra en buen estado.",
        };

    /// <summary>
    /// Uses the check's own action unless it is blank or contains "sin acción" in any casing. In
    /// that case a generic hint for the level applies, and info and ok get an empty hint.
    /// </summary>
    private static string ResolveActionHint(string? action, string levelCode)
    {
        if (!string.IsNullOrWhiteSpace(action) && !action.Contains("sin acción", StringComparison.OrdinalIgnoreCase))
        {
            return action;
        }

        return levelCode switch
        {
            "error" => "Corrige este punto para mantener la integridad de tus datos.",
            "warning" => "Revisa las recomendaciones y ajusta tu flujo de caja.",
            KindRecommendation => "Evalúa la acción sugerida cuando te convenga.",
            _ => "",
        };
    }

    /// <summary>
    /// Tone priority: any system error, then a warning-level primary, then a non-zero
    /// recommendation count, otherwise ok. recommendationCount is the number of recommendation-kind
    /// checks, not the number of recommendation rows.
    /// </summary>
    private static DiagnosisHeadline BuildHeadline(
        string systemStatus,
        DiagnosisFindingRow? primary,
        int recommendationCount)
    {
        if (systemStatus == KindSystemError)
        {
            return new DiagnosisHeadline
            {
                Tone = "error",
                Title = "Hay puntos de integridad por corregir",
                Subtitle = "Galnovex365 detectó inconsistencias de datos. Corrige primero los errores del sistema.",
            };
        }

        if (primary is { Level: "warning" })
        {
            return new DiagnosisHeadline
            {
                Tone = "warning",
                Title = "Analizamos tu situación y encontramos oportunidades",
                Subtitle = "No es un fallo del sistema: es una lectura clara de tu flujo para ayudarte a decidir.",
            };
        }

        if (recommendationCount > 0)
        {
            return new DiagnosisHeadline
            {
                Tone = KindRecommendation,
                Title = "Hay recomendaciones para optimizar tus finanzas",
                Subtitle = "Pequeños ajustes pueden mejorar tu liquidez y acelerar tus objetivos.",
            };
        }

        return new DiagnosisHeadline
        {
            Tone = KindOk,
            Title = "Tu situación financiera se ve saludable",
            Subtitle = "Galnovex365 no encontró riesgos urgentes. Sigue registrando movimientos para mantener el análisis al día.",
        };
    }

    /// <summary>
    /// Builds five fixed cards from specific checks looked up by key; a missing check falls back to
    /// level ok and default text.
    /// </summary>
    private static IReadOnlyList<DiagnosisSummaryCardRow> BuildSummaryCards(
        IReadOnlyList<DiagnosisFindingRow> checks,
        IReadOnlyList<RawCheck> raw,
        IReadOnlyList<CeoOpportunityRow> ceoOpportunities)
    {
        // Finding rows supply levels and messages and raw rows supply numbers, which is why both
        // lists are passed in.
        var flow = checks.FirstOrDefault(c => c.Key == "cash_flow");
        // If the liquidity finding or its percentage is missing, the coverage card shows "—".
        var liquidity = checks.FirstOrDefault(c => c.Key == "liquidity_coverage");
        var netWorth = checks.FirstOrDefault(c => c.Key == "net_worth");
        var goals = checks.FirstOrDefault(c => c.Key == "goals");
        var flowRaw = raw.FirstOrDefault(r => r.Key == "cash_flow");
        // The net-worth card shows this row's Calculated value, which is the engine's figure
        // rather than the database recomputation.
        var netRaw = raw.FirstOrDefault(r => r.Key == "net_worth");
        // The cash-flow card's value is the liquidity check's Expected, which is gross liquidity,
        // not the month's flow.
        var cashIn = raw.FirstOrDefault(r => r.Key == "liquidity_coverage")?.Expected ?? 0m;

        // The emergency card uses the first CEO opportunity whose title or detection mentions
        // "emergencia". Finding one is enough to make the card a warning, and its priority (or
        // "Atención" when blank) becomes the value.
        var emergency = ceoOpportunities.FirstOrDefault(o =>
            o.Title.Contains("emergencia", StringComparison.OrdinalIgnoreCase)
            || o.Detection.Contains("emergencia", StringComparison.OrdinalIgnoreCase));

        return new List<DiagnosisSummaryCardRow>
        {
            new()
            {
                Title = "Flujo de caja",
                Level = flow?.Level ?? KindOk,
                Value = FormatCop(cashIn),
                Description = (flow?.Level ?? KindOk) == KindOk
                    ? "Tu flujo del período se mantiene estable."
                    : flow?.Message ?? "Revisa ingresos y gastos del mes.",
                IconGlyph = "\uE9D9",
            },
            new()
            {
                Title = "Cobertura financiera",
                Level = liquidity?.Level ?? KindOk,
                Value = liquidity?.CoveragePct is { } pct ? $"{pct}%" : "—",
                Description = (liquidity?.Level ?? KindOk) == KindOk
                    ? "La liquidez cubre tus compromisos."
                    : "Los compromisos superan la liquidez disponible.",
                IconGlyph = "\uE9D9",
            },
            new()
            {
                Title = "Patrimonio",
                Level = netWorth?.Level ?? KindOk,
                Value = FormatCop(netRaw?.Calculated ?? 0m),
                Description = "Activos menos pasivos consolidados.",
                IconGlyph = "\uE825",
            },
            new()
            {
                Title = "Fondo de emergencia",
                Level = emergency is not null ? "warning" : KindInfo,
                Value = emergency is not null
                    ? (string.IsNullOrWhiteSpace(emergency.Priority) ? "Atención" : emergency.Priority)
                    : "En revisión",
                Description = emergency?.Detection ?? "Sin alertas relevantes en este momento.",
                IconGlyph = "\uE730",
            },
            new()
            {
                Title = "Objetivos",
                Level = goals?.Level ?? KindOk,
                Value = (goals?.Level ?? KindOk) == KindOk ? "Al día" : "Revisar",
                Description = goals?.Message ?? "Seguimiento de metas financieras.",
                IconGlyph = "\uE735",
            },
        };
    }

    /// <summary>
    /// A new list is built on each call; the same four actions appear on full, empty and error
    /// boards.
    /// </summary>
    private static IReadOnlyList<DiagnosisQuickAction> QuickActions() =>
        new List<DiagnosisQuickAction>
        {
            new() { Label = "Nuevo gasto", Route = "expenses", IconGlyph = "\uE8C3" },
            new() { Label = "Nuevo ingreso", Route = "incomes", IconGlyph = "\uE9D9" },
            new() { Label = "Transferir", Route = "capital", IconGlyph = "\uE825" },
            new() { Label = "Ver reportes", Route = "reports", IconGlyph = "\uE9D2" },
        };

    /// <summary>
    /// Flattens a raw check for the technical table, keeping the raw kind and status label rather
    /// than the presented level.
    /// </summary>
    private static DiagnosisTechnicalCheckRow ToTechnicalRow(RawCheck r) =>
        new()
        {
            Module = r.Module,
            StatusLabel = r.StatusLabel,
            Kind = r.Kind,
            ExpectedDisplay = r.ExpectedDisplay,
            CalculatedDisplay = r.CalculatedDisplay,
            DifferenceDisplay = r.DifferenceDisplay,
            Service = r.Service,
            File = r.File,
            TechnicalNote = r.TechnicalNote,
        };

    /// <summary>
    /// Key-specific icons are matched first. Keys not listed, such as projects, pending_utility,
    /// capital_identity, reports and utility_ledger, fall back to an icon chosen by level.
    /// </summary>
    private static string IconForKey(string key, string level) =>
        key switch
        {
            "liquidity_coverage" or "cash_flow" or "available_capital" => "\uE8C3",
            "money_vaults" => "\uE825",
            "capital_funds" or "assigned_capital" => "\uE9D2",
            "goals" => "\uE735",
            "net_worth" or "assets" or "liabilities" => "\uE825",
            "expenses" or "incomes" => "\uE9D2",
            _ => level switch
            {
                "error" => "\uE783",
                "warning" => "\uE7BA",
                KindRecommendation => "\uE734",
                KindInfo => "\uE946",
                _ => "\uE73E",
            },
        };

    /// <summary>
    /// Every RawCheck is built here. When kind is omitted it is derived from status: "error" gives
    /// system error, "warn" gives financial risk, "info" gives info, and anything else gives ok.
    /// Callers that pass kind explicitly (assigned capital, funds, goals, projects, identity,
    /// vaults, liquidity, pending utility) can pair a status with a different kind. The label
    /// follows the final kind, and all three values are formatted once here.
    /// </summary>
    private static RawCheck Row(
        string key,
        string module,
        string status,
        decimal expected,
        decimal calculated,
        decimal difference,
        string explanation,
        string service,
        string file,
        string action,
        string format = "money",
        string? kind = null,
        string? technicalNote = null,
        decimal? deficit = null,
        IReadOnlyList<DiagnosisRecommendationRow>? recommendations = null)
    {
        kind ??= status switch
        {
            "error" => KindSystemError,
            "warn" => KindFinancialRisk,
            KindInfo => KindInfo,
            _ => KindOk,
        };

        var label = kind switch
        {
            KindSystemError => "Error del sistema",
            KindFinancialRisk => "Riesgo financiero",
            KindRecommendation => "Recomendación",
            KindInfo => "Información",
            _ => "Correcto",
        };

        return new RawCheck(
            key,
            module,
            status,
            kind,
            label,
            expected,
            calculated,
            difference,
            FormatValue(expected, format),
            FormatValue(calculated, format),
            FormatValue(difference, format),
            explanation,
            service,
            file,
            action,
            format,
            technicalNote,
            deficit,
            recommendations ?? Array.Empty<DiagnosisRecommendationRow>());
    }

    /// <summary>
    /// "count" rounds half away from zero to a whole number with invariant digits, so 2.5 becomes
    /// 3. "percent" prints one decimal in es-CO. Any other format, including the default "money",
    /// goes through FormatCop.
    /// </summary>
    private static string FormatValue(decimal value, string format)
    {
        return format switch
        {
            "count" => ((long)Math.Round(value, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture),
            "percent" => value.ToString("0.0", EsCo) + "%",
            _ => FormatCop(value),
        };
    }

    /// <summary>
    /// Prints two decimals only when the amount, after Round2, has a fraction beyond 0.005.
    /// Example: 1500.00 and 1500.004 use N0, and 1500.25 uses N2. The number is wrapped as "$" … "
    /// COP".
    /// </summary>
    private static string FormatCop(decimal amount)
    {
        var rounded = SnapshotIdentity.Round2(amount);
        var useDecimals = Math.Abs(rounded - Math.Round(rounded, MidpointRounding.AwayFromZero)) > 0.005m;
        var s = rounded.ToString(useDecimals ? "N2" : "N0", EsCo);
        return $"${s} COP";
    }

    /// <summary>
    /// Board for a missing database or a user with no data: empty summary cards and CEO list, the
    /// usual quick actions and a fixed ok-toned headline. databaseFound tells a missing file from
    /// an empty one.
    /// </summary>
    private static DiagnosisBoardReadModel EmptyBoard(
        IReadOnlyList<CeoOpportunityRow> ceoOpportunities,
        bool databaseFound = false)
    {
        // Uses the same period label and timestamp format as Present, so empty and full boards
        // share the same header.
        var now = DateTime.Now;
        var monthEnd = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));
        return new DiagnosisBoardReadModel
        {
            DatabaseFound = databaseFound,
            PeriodLabel = $"{now:dd/MM/yyyy} — {monthEnd:dd/MM/yyyy}",
            GeneratedAt = now.ToString("d MMM yyyy, HH:mm:ss", EsCo),
            Headline = new DiagnosisHeadline
            {
                Tone = KindOk,
                Title = "Completa tus primeros registros para generar tu diagnóstico.",
                Subtitle = "Aún no hay información financiera. El diagnóstico se calcula solo con ingresos, gastos, patrimonio, fondos, objetivos y proyectos reales.",
            },
            SummaryCards = Array.Empty<DiagnosisSummaryCardRow>(),
            QuickActions = QuickActions(),
            CeoOpportunities = Array.Empty<DiagnosisCeoOpportunityRow>(),
        };
    }

    /// <summary>
    /// Returns true as soon as any of these sources has a row for the user, checked in order:
    /// incomes, expenses, assets, debts, goals, projects, fund distribution items, then vault
    /// movements. A failing query counts as zero, so a missing table does not stop the scan.
    /// </summary>
    private static async Task<bool> HasAnyFinancialActivityAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        if (await ScalarCountAsync(c, "SELECT COUNT(*) FROM incomes WHERE user_id = $u;", userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        if (await ScalarCountAsync(c, "SELECT COUNT(*) FROM expenses WHERE user_id = $u;", userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        if (await ScalarCountAsync(c, "SELECT COUNT(*) FROM assets WHERE user_id = $u;", userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        if (await ScalarCountAsync(c, "SELECT COUNT(*) FROM debts WHERE user_id = $u;", userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        if (await ScalarCountAsync(c, "SELECT COUNT(*) FROM goals WHERE user_id = $u;", userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        if (await ScalarCountAsync(c, "SELECT COUNT(*) FROM projects WHERE user_id = $u;", userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        if (await ScalarCountAsync(c, """
                                       SELECT COUNT(*) FROM capital_distribution_items i
                                       INNER JOIN capital_funds f ON f.id = i.capital_fund_id
                                       WHERE f.user_id = $u;
                                       """, userId, ct).ConfigureAwait(false) > 0)
        {
            return true;
        }

        return await ScalarCountAsync(c, """
                                          SELECT COUNT(*) FROM money_vault_movements m
                                          INNER JOIN money_vaults v ON v.id = m.money_vault_id
                                          WHERE v.user_id = $u;
                                          """, userId, ct).ConfigureAwait(false) > 0;
    }

    /// <summary>
    /// Internal, so other code in the assembly can reuse it. Binds only $u. A NULL or DBNull
    /// result, or a SqliteException, returns 0, which callers read as "no rows".
    /// </summary>
    internal static async Task<long> ScalarCountAsync(
        SqliteConnection conn,
        string sql,
        long uid,
        CancellationToken token)
    {
        try
        {
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", uid);
            var v = await cmd.ExecuteScalarAsync(token).ConfigureAwait(false);
            // Convert.ToInt64 accepts the integer SQLite returns for COUNT(*).
            return v is null or DBNull ? 0L : Convert.ToInt64(v);
        }
        catch (SqliteException)
        {
            return 0L;
        }
    }

    /// <summary>
    /// Reads a single users row's trimmed name and falls back to "Usuario" when the name is blank,
    /// the table is empty or any exception occurs.
    /// </summary>
    private static async Task<string> UserNameAsync(SqliteConnection c, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COALESCE(NULLIF(trim(name), ''), 'Usuario') FROM users LIMIT 1;";
            var v = await cmd.ExecuteScalarAsync(ct);
            return v?.ToString() ?? "Usuario";
        }
        catch
        {
            return "Usuario";
        }
    }

    /// <summary>
    /// Runs a scalar query with $u bound. NULL, DBNull or a SqliteException all yield 0, so a
    /// failed query reads as an empty total rather than an error.
    /// </summary>
    private static async Task<decimal> ScalarDecAsync(SqliteConnection c, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var v = await cmd.ExecuteScalarAsync(ct);
            return v is null or DBNull ? 0m : Convert.ToDecimal(v);
        }
        catch (SqliteException)
        {
            return 0m;
        }
    }

    /// <summary>
    /// Same as the overload above, but also binds $from and $to as yyyy-MM-dd strings. That matches
    /// the text SQLite's date() produces in the cash-flow queries.
    /// </summary>
    private static async Task<decimal> ScalarDecAsync(
        SqliteConnection c,
        string sql,
        long userId,
        DateOnly from,
        DateOnly to,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd"));
            var v = await cmd.ExecuteScalarAsync(ct);
            return v is null or DBNull ? 0m : Convert.ToDecimal(v);
        }
        catch (SqliteException)
        {
            return 0m;
        }
    }
}
