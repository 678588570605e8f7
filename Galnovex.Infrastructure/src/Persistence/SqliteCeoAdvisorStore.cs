/*
 * Builds a financial diagnosis board for one user from the local SQLite database and records the
 * user's feedback on the suggested opportunities. AnalyzeAsync opens one read-only connection,
 * settles which user to analyze and checks that the user has any data. It then combines an engine
 * snapshot with this month's and last month's sums, goal progress, habit logs and days since the
 * last movement. Those figures feed a score, recommendations, warnings, achievements, habits and a
 * three-step plan. Opportunities come from a separate detector and are filtered against the
 * feedback rows that RememberFeedbackAsync writes, so dismissing or accepting a card hides it on
 * the next analysis.
 */
using System.Security.Cryptography;
using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Motor CEO Advisor — diagnóstico financiero local a partir de datos reales (SQLite).
/// </summary>
public sealed class SqliteCeoAdvisorStore : ICeoAdvisorStore
{
    /// <summary>
    /// Colombian Spanish culture, used for the analysis timestamp and for percent text, where the
    /// decimal separator is a comma.
    /// </summary>
    private static readonly System.Globalization.CultureInfo EsCo = System.Globalization.CultureInfo.GetCultureInfo("es-CO");

    /// <summary>
    /// Daily tip pool. AnalyzeAsync picks one entry from a hash of the user id, a fixed quote and
    /// today's date, so the tip stays put within a day and changes between days.
    /// </summary>
    private static readonly (string Quote, string Author)[] Tips =
    [
        ("No es importante cuánto ganas, sino cuánto eres capaz de conservar e invertir.", "Principio Galnovex365"),
        ("Cada peso sin asignar es una decisión pospuesta.", "Arquitectura de capital"),
        ("La deuda cara es el impuesto silencioso de tu futuro.", "Disciplina financiera"),
        ("El patrimonio crece cuando el registro es diario y la asignación es semanal.", "Hábitos"),
        ("Pequeñas decisiones diarias crean grandes resultados a largo plazo.", "Consistencia"),
        ("No se trata de cuánto ganas, sino de cómo administras lo que ganas.", "Robert Kiyosaki"),
        ("Primero paga tu libertad: ahorra e invierte antes de consumir.", "Flujo consciente"),
    ];

    /// <summary>
    /// Footer lines picked by a hash of the user id and the day of the year.
    /// </summary>
    private static readonly string[] FooterQuotes =
    [
        "El control financiero no es austeridad: es libertad con datos.",
        "Registra hoy. Asigna esta semana. Crece este año.",
        "Tu futuro patrimonio se construye con decisiones pequeñas y constantes.",
    ];

    /// <summary>
    /// Opens the read-only connection for analysis and the read-write connection for feedback.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    /// <summary>
    /// Only DatabaseExists is read; when it is false, both public methods stop before opening a
    /// connection.
    /// </summary>
    private readonly IAppDataPaths _paths;
    /// <summary>
    /// Supplies the net worth, debts, assets, available capital and pending utility snapshot that
    /// the board reuses instead of querying those totals itself.
    /// </summary>
    private readonly IFinancialEngine _engine;
    private readonly ILogger<SqliteCeoAdvisorStore> _logger;

    public SqliteCeoAdvisorStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        IFinancialEngine engine,
        ILogger<SqliteCeoAdvisorStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _engine = engine;
        _logger = logger;
    }

    /// <summary>
    /// Returns an onboarding board when there is no database or no income and no expense row for
    /// the user. Any exception during the analysis yields a fallback board with score 0 instead of
    /// propagating. The default userId of 1 is only a request: the active user resolved from the
    /// database wins unless the requested id exists in the users table.
    /// </summary>
    public async Task<CeoAdvisorBoardReadModel> AnalyzeAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
        {
            return OnboardingBoard(emptyDb: true);
        }

        try
        {
            // One connection serves every query below; the helpers take it as a parameter and
            // never open their own.
            await using var connection = _factory.OpenReadOnly();
            var resolvedUserId = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, cancellationToken).ConfigureAwait(false);

            // A positive userId that differs from the active user is honored only if a users row
            // with that id exists. A failing probe leaves the active user in place.
            if (userId > 0 && userId != resolvedUserId)
            {
                try
                {
                    await using var probe = connection.CreateCommand();
                    probe.CommandText = "SELECT 1 FROM users WHERE id = $id LIMIT 1;";
                    probe.Parameters.AddWithValue("$id", userId);
                    var exists = await probe.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                    if (exists is not null and not DBNull)
                    {
                        resolvedUserId = userId;
                    }
                }
                catch (SqliteException)
                {
                    // Keep the resolved active user id.
                }
            }

            // Readiness is checked before any snapshot work, so a user with neither income nor
            // expense rows gets the onboarding board with DatabaseFound set to true.
            var ready = await ReadinessAsync(connection, resolvedUserId, cancellationToken).ConfigureAwait(false);
            if (!ready.Ready)
            {
                return OnboardingBoard(emptyDb: false);
            }

            var snap = await _engine.SnapshotAsync(resolvedUserId, cancellationToken).ConfigureAwait(false);
            // Local time drives the month window, the timestamp text and the daily tip and footer
            // choice.
            var now = DateTime.Now;
            var monthStart = new DateTime(now.Year, now.Month, 1);
            // Last tick of the current month. SumAsync sends only the yyyy-MM-dd part and the SQL
            // compares date() values, so the window covers the first to the last calendar day
            // inclusive.
            var monthEnd = monthStart.AddMonths(1).AddTicks(-1);
            var prevStart = monthStart.AddMonths(-1);
            // Last tick of the day before this month started, so the previous-month window ends on
            // the last day of last month.
            var prevEnd = monthStart.AddTicks(-1);

            // Month income counts every incomes row, while the two expense sums below count only
            // rows with payment_status 'paid'. Unpaid expenses therefore do not lower the cash
            // flow.
            var income = await SumAsync(connection,
                """
                SELECT COALESCE(SUM(amount), 0) FROM incomes
                WHERE user_id = $u
                  AND date(received_at) BETWEEN date($a) AND date($b);
                """, resolvedUserId, monthStart, monthEnd, cancellationToken).ConfigureAwait(false);

            var expenses = await SumAsync(connection,
                """
                SELECT COALESCE(SUM(amount), 0) FROM expenses
                WHERE user_id = $u AND payment_status = 'paid'
                  AND date(spent_at) BETWEEN date($a) AND date($b);
                """, resolvedUserId, monthStart, monthEnd, cancellationToken).ConfigureAwait(false);

            var prevExpenses = await SumAsync(connection,
                """
                SELECT COALESCE(SUM(amount), 0) FROM expenses
                WHERE user_id = $u AND payment_status = 'paid'
                  AND date(spent_at) BETWEEN date($a) AND date($b);
                """, resolvedUserId, prevStart, prevEnd, cancellationToken).ConfigureAwait(false);

            // Monthly cash flow. For example, 2,000,000 income minus 1,500,000 paid expenses gives
            // 500,000.
            var cashFlow = SnapshotIdentity.Round2(income - expenses);
            var netWorth = snap.NetWorth;
            var totalDebts = snap.TotalDebts;
            var totalAssets = snap.TotalAssets;
            var available = snap.AvailableCapital;
            var pendingUtility = snap.PendingUtility;
            // Savings rate as a percent of income with one decimal, never below 0. With the
            // numbers above, 500,000 / 2,000,000 gives 25.0. A negative cash flow gives 0, and
            // income of 0.001 or less also gives 0 to avoid dividing by zero.
            var savingsRate = income > 0.001m
                ? Math.Round(Math.Max(0m, cashFlow) / income * 100m, 1, MidpointRounding.AwayFromZero)
                : 0m;
            // Debts as a percent of assets. Without assets the ratio is 100 if any debt exists and
            // 0 otherwise. For example, 3,000,000 debt over 10,000,000 assets gives 30.0.
            var debtRatio = totalAssets > 0.001m
                ? Math.Round(totalDebts / totalAssets * 100m, 1, MidpointRounding.AwayFromZero)
                : (totalDebts > 0 ? 100m : 0m);

            // Average progress over the same active goals (at most six) that LoadGoalsAsync
            // returns.
            var goalProgress = await AvgGoalProgressAsync(connection, resolvedUserId, cancellationToken).ConfigureAwait(false);
            var habitCompletion = await HabitCompletionAsync(connection, resolvedUserId, cancellationToken).ConfigureAwait(false);

            var score = ComputeScore(savingsRate, debtRatio, cashFlow, netWorth, goalProgress);
            var health = BuildHealth(score, cashFlow, debtRatio, savingsRate, netWorth, goalProgress);

            // Days since the latest expense and the latest income date, used by warnings, habits
            // and the action plan.
            var daysWithoutExpense = await DaysSinceAsync(connection,
                "SELECT MAX(date(spent_at)) FROM expenses WHERE user_id = $u;", resolvedUserId, cancellationToken).ConfigureAwait(false);
            var daysWithoutIncome = await DaysSinceAsync(connection,
                "SELECT MAX(date(received_at)) FROM incomes WHERE user_id = $u;", resolvedUserId, cancellationToken).ConfigureAwait(false);
            // Pending utility is reduced to a 0 or 1 flag, so the downstream count checks only see
            // whether any amount is pending.
            var pendingUtilityCount = pendingUtility > 0.001m ? 1 : 0;

            var goals = await LoadGoalsAsync(connection, resolvedUserId, cancellationToken).ConfigureAwait(false);

            // Rule-based recommendations are built first, so MergeRecommendations keeps them ahead
            // of detected opportunities.
            var recommendations = BuildRecommendations(totalDebts, pendingUtility, savingsRate, cashFlow, available, goals);
            var opportunities = await CeoRecommendationEngine.DetectAsync(connection, resolvedUserId, snap, income, expenses, cashFlow, cancellationToken).ConfigureAwait(false);
            // Opportunities the user already dismissed or accepted are removed before they reach
            // the board, the merged list and the savings total.
            opportunities = await FilterSuppressedAsync(connection, resolvedUserId, opportunities, cancellationToken).ConfigureAwait(false);
            var mergedRec = MergeRecommendations(recommendations, opportunities);

            // HashCode.Combine is seeded per process in .NET, so the chosen tip is stable within a
            // running process for a given user and day but can differ after a restart.
            var tipIndex = Math.Abs(HashCode.Combine(resolvedUserId, Tips[0].Quote, now.ToString("yyyy-MM-dd"))) % Tips.Length;
            var footerIndex = Math.Abs(HashCode.Combine(resolvedUserId, now.DayOfYear)) % FooterQuotes.Length;

            // DatabaseFound is not set on this path, so it keeps whatever default the read model
            // declares.
            return new CeoAdvisorBoardReadModel
            {
                NeedsOnboarding = false,
                AnalyzedAtDisplay = now.ToString("d MMM yyyy · HH:mm", EsCo),
                Health = health,
                Summary = new CeoSummaryMetrics
                {
                    CashFlow = cashFlow,
                    NetWorth = netWorth,
                    SavingsRate = savingsRate,
                    DebtRatio = debtRatio,
                    CashFlowDisplay = FormatCop(cashFlow),
                    NetWorthDisplay = FormatCop(netWorth),
                    SavingsRateDisplay = FormatPct(savingsRate)
                },
                Recommendations = mergedRec,
                Opportunities = opportunities,
                OpportunityBoard = new CeoOpportunityBoard
                {
                    Count = opportunities.Count,
                    TotalMonthlySaving = opportunities.Sum(o => o.MonthlySaving ?? 0),
                    TotalMonthlySavingDisplay = FormatCop(opportunities.Sum(o => o.MonthlySaving ?? 0))
                },
                Insights = BuildInsights(expenses, prevExpenses, netWorth, cashFlow, goalProgress),
                Warnings = BuildWarnings(daysWithoutExpense, habitCompletion, cashFlow, pendingUtilityCount, totalDebts, totalAssets),
                Achievements = BuildAchievements(cashFlow, expenses, prevExpenses, netWorth, goals, habitCompletion),
                Habits = BuildHabits(daysWithoutIncome, daysWithoutExpense, pendingUtilityCount, goalProgress),
                TipOfDay = new CeoTipOfDay { Quote = Tips[tipIndex].Quote, Author = Tips[tipIndex].Author },
                Goals = goals,
                ActionPlan = BuildActionPlan(cashFlow, pendingUtilityCount, totalDebts, daysWithoutExpense),
                FooterQuote = FooterQuotes[footerIndex]
            };
        }
        catch (Exception ex)
        {
            // Any failure, whether from SQL, the engine or the detector, is logged as a warning,
            // and the user sees an incomplete-analysis card instead of an error.
            _logger.LogWarning(ex, "CEO analyze failed");
            return new CeoAdvisorBoardReadModel
            {
                DatabaseFound = true,
                NeedsOnboarding = false,
                AnalyzedAtDisplay = DateTime.Now.ToString("d MMM yyyy · HH:mm", EsCo),
                Health = new CeoHealthCard
                {
                    Score = 0,
                    Label = "Análisis incompleto",
                    Tone = "warn",
                    Explanation = "No se pudo completar el análisis con los datos actuales. Revisa el registro e inténtalo de nuevo."
                },
                Recommendations = [],
                Opportunities = [],
                OpportunityBoard = new CeoOpportunityBoard()
            };
        }
    }

    /// <summary>
    /// Saves one status row per user, code and fingerprint in advisor_opportunity_feedback, later
    /// read by FilterSuppressedAsync. It does nothing when there is no database, when the code is
    /// blank or when the table does not exist. Every failure is logged at debug level and
    /// swallowed, so callers never see an exception.
    /// </summary>
    public async Task RememberFeedbackAsync(long userId, string code, string fingerprint, string action, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists || string.IsNullOrWhiteSpace(code))
        {
            return;
        }

        try
        {
            await using var connection = _factory.OpenReadWrite();
            // The table is never created here; only the unique index below is added on demand.
            if (!await TableExistsAsync(connection, "advisor_opportunity_feedback", cancellationToken).ConfigureAwait(false))
            {
                return;
            }

            // A blank fingerprint is replaced by the lowercase hex SHA-256 of the code (64
            // characters). Repeated feedback on the same code without a fingerprint therefore
            // lands on the same row.
            var fp = string.IsNullOrWhiteSpace(fingerprint)
                ? Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))).ToLowerInvariant()
                : fingerprint;
            // Any action other than accepted, dismissed or snoozed is stored as dismissed.
            var status = NormalizeFeedbackStatus(action);

            try
            {
                await using var idx = connection.CreateCommand();
                // ON CONFLICT in the upsert needs a unique index over exactly these three columns.
                // Creating it can fail, for example if duplicate rows already exist, and that
                // failure is ignored so the fallback below can still run.
                idx.CommandText = """
                    CREATE UNIQUE INDEX IF NOT EXISTS advisor_opportunity_feedback_user_id_code_fingerprint_unique
                        ON advisor_opportunity_feedback(user_id, code, fingerprint);
                    """;
                await idx.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
            }

            // Insert-or-update keeps created_at from the first feedback and refreshes status and
            // updated_at on later calls.
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = """
                INSERT INTO advisor_opportunity_feedback (user_id, code, fingerprint, status, created_at, updated_at)
                VALUES ($u, $c, $f, $s, datetime('now'), datetime('now'))
                ON CONFLICT(user_id, code, fingerprint) DO UPDATE SET
                    status = excluded.status,
                    updated_at = datetime('now');
                """;
            try
            {
                cmd.Parameters.AddWithValue("$u", userId);
                cmd.Parameters.AddWithValue("$c", code);
                cmd.Parameters.AddWithValue("$f", fp);
                cmd.Parameters.AddWithValue("$s", status);
                await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // When the upsert fails, typically because the conflict target has no matching
                // unique index, every row for the key is deleted and one fresh row is inserted.
                // That leaves a single row, with created_at reset to now.
                await using var idx = connection.CreateCommand();
                idx.CommandText =
                    """
                    DELETE FROM advisor_opportunity_feedback
                    WHERE user_id = $u AND code = $c AND fingerprint = $f;
                    """;
                idx.Parameters.AddWithValue("$u", userId);
                idx.Parameters.AddWithValue("$c", code);
                idx.Parameters.AddWithValue("$f", fp);
                await idx.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                await using var insert = connection.CreateCommand();
                insert.CommandText = """
                    INSERT INTO advisor_opportunity_feedback (user_id, code, fingerprint, status, created_at, updated_at)
                    VALUES ($u, $c, $f, $s, datetime('now'), datetime('now'));
                    """;
                insert.Parameters.AddWithValue("$u", userId);
                insert.Parameters.AddWithValue("$c", code);
                insert.Parameters.AddWithValue("$f", fp);
                insert.Parameters.AddWithValue("$s", status);
                await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Feedback is best-effort: the debug log is the only trace of a failed write.
            _logger.LogDebug(ex, "CEO feedback persist skipped");
        }
    }

    /// <summary>
    /// Board shown when analysis cannot start yet. emptyDb true means the database file is missing,
    /// so DatabaseFound is false. The four actions route to income, vault, fund and expense entry.
    /// </summary>
    private static CeoAdvisorBoardReadModel OnboardingBoard(bool emptyDb)
    {
        return new CeoAdvisorBoardReadModel
        {
            DatabaseFound = !emptyDb,
            NeedsOnboarding = true,
            AnalyzedAtDisplay = DateTime.Now.ToString("d MMM yyyy · HH:mm", EsCo),
            Onboarding = new CeoOnboardingPanel
            {
                Title = "Aún no hay suficiente información para analizar tus finanzas.",
                Description = "Registra tus primeros movimientos para que el CEO pueda generar recomendaciones personalizadas.",
                Actions =
                [
                    new CeoOnboardingAction { Label = "Registrar primer ingreso", Route = "incomes", IconGlyph = "trending-up" },
                    new CeoOnboardingAction { Label = "Crear una bóveda", Route = "money-vaults", IconGlyph = "piggy-bank" },
                    new CeoOnboardingAction { Label = "Configurar fondos", Route = "funds", IconGlyph = "coins" },
                    new CeoOnboardingAction { Label = "Registrar gasto mensual", Route = "expenses", IconGlyph = "credit-card" }
                ]
            }
        };
    }

    /// <summary>
    /// Starts at 55 and adds or subtracts fixed points for cash flow, savings rate, debt ratio, net
    /// worth and goal progress. The unclamped result ranges from 25 to 105. For example, positive
    /// flow (+10), a 25% savings rate (+15), a 20% debt ratio (+10), positive net worth (+8) and
    /// 60% goals (+7) reach 105, which is capped at 98.
    /// </summary>
    private static int ComputeScore(decimal savingsRate, decimal debtRatio, decimal cashFlow, decimal netWorth, double goalProgress)
    {
        var score = 55;
        // A negative cash flow costs more (-15) than a positive one earns (+10).
        if (cashFlow >= 0) score += 10; else score -= 15;
        if (savingsRate >= 20m) score += 15;
        else if (savingsRate >= 10m) score += 8;
        // Debt ratios between 30 and 50 percent neither add nor subtract points.
        if (debtRatio <= 30m) score += 10;
        else if (debtRatio > 50m) score -= 15;
        if (netWorth > 0) score += 8;
        if (goalProgress >= 50) score += 7;
        return Math.Clamp(score, 5, 98);
    }

    /// <summary>
    /// Maps the score to a label and tone at 80, 60 and 40. The explanation text is picked by the
    /// first matching condition, in this order: negative cash flow, debt ratio above 40, savings
    /// below 15% with positive flow, then positive net worth with goals under 40%, then a default.
    /// </summary>
    private static CeoHealthCard BuildHealth(int score, decimal cashFlow, decimal debtRatio, decimal savingsRate, decimal netWorth, double goalProgress)
    {
        var (label, tone) = score switch
        {
            >= 80 => ("Excelente", "good"),
            >= 60 => ("Buena", "ok"),
            >= 40 => ("Regular", "warn"),
            _ => ("Crítica", "critical")
        };

        // Because the checks are chained, a user with negative flow and high debt sees only the
        // cash-flow message. A zero cash flow skips both the first and the low-savings branches.
        var explanation = cashFlow < 0
            ? "Tu flujo de caja es negativo este mes. Prioriza equilibrar ingresos y gastos antes de expandir patrimonio."
            : debtRatio > 40
                ? $"El ratio de deuda ({debtRatio:0}%) es alto. Ataca primero los pasivos de mayor interés para liberar flujo."
                : savingsRate < 15 && cashFlow > 0
                    ? "Tu flujo de caja es positivo, pero el porcentaje destinado al patrimonio aún es bajo."
                    : netWorth > 0 && goalProgress < 40
                        ? "El patrimonio es sólido, pero tus objetivos avanzan lento. Programa aportes constantes."
                        : "Tu operación financiera está en buen ritmo. Mantén el registro y despliega capital con intención.";

        return new CeoHealthCard { Score = score, Label = label, Tone = tone, Explanation = explanation };
    }

    /// <summary>
    /// Adds up to five rule-based cards in a fixed order: debts, pending utility, low savings, idle
    /// capital over 100,000 and a slow lead goal. A maintain-the-pace card is added only when none
    /// apply. Only the first four are kept, so the goal card is dropped whenever all four earlier
    /// cards apply.
    /// </summary>
    private static IReadOnlyList<CeoRecommendationRow> BuildRecommendations(
        decimal totalDebts,
        decimal pendingUtility,
        decimal savingsRate,
        decimal cashFlow,
        decimal available,
        IReadOnlyList<CeoGoalProgressRow> goals)
    {
        var list = new List<CeoRecommendationRow>();
        if (totalDebts > 0.001m)
        {
            list.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE8C7",
                Tone = "danger",
                Title = "Reduce primero las deudas de mayor interés",
                Description = $"Tienes {FormatCop(totalDebts)} en pasivos. Concentra el excedente en el pasivo más caro; cada punto de interés que eliminas es patrimonio que dejas de perder.",
                Impact = 5,
                Difficulty = "Media",
                Time = "2–3 meses",
                Route = "debts"
            });
        }

        if (pendingUtility > 0.001m)
        {
            list.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE9D2",
                Tone = "accent",
                Title = "Asigna las utilidades pendientes",
                Description = $"Tienes {FormatCop(pendingUtility)} sin distribuir. Cada día sin asignar es capital sin dirección.",
                Impact = 5,
                Difficulty = "Baja",
                Time = "15 min",
                Route = "capital"
            });
        }

        // Only suggested when the month is actually positive; a negative flow is handled by the
        // health text and warnings instead.
        if (savingsRate < 20m && cashFlow > 0)
        {
            list.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE9D9",
                Tone = "ok",
                Title = "Sube tu tasa de ahorro al 20%",
                Description = $"Hoy ahorras ~{savingsRate:0.#}% del ingreso (flujo {FormatCop(cashFlow)}). Automatiza un aporte fijo a patrimonio o fondos productivos apenas entre el ingreso.",
                Impact = 4,
                Difficulty = "Media",
                Time = "1 mes",
                Route = "assets"
            });
        }

        // Threshold is in the same currency units as the snapshot's available capital, formatted
        // as COP.
        if (available > 100000m)
        {
            list.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE8C8",
                Tone = "info",
                Title = "Pon a trabajar el capital disponible",
                Description = $"Hay {FormatCop(available)} disponibles. Muévelos a un fondo o activo productivo para que generen retorno.",
                Impact = 4,
                Difficulty = "Media",
                Time = "1 semana",
                Route = "funds"
            });
        }

        // goals[0] is the most recently updated active goal, because LoadGoalsAsync orders by
        // updated_at descending.
        if (goals.Count > 0 && goals[0].Progress < 50)
        {
            list.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE735",
                Tone = "warn",
                Title = $"Acelera el objetivo: {goals[0].Title}",
                Description = "Un aporte semanal pequeño y constante supera los impulsos esporádicos.",
                Impact = 3,
                Difficulty = "Baja",
                Time = "4 semanas",
                Route = "goals"
            });
        }

        if (list.Count == 0)
        {
            list.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE734",
                Tone = "good",
                Title = "Mantén el ritmo y revisa semanalmente",
                Description = "Tu base está sólida. Dedica 20 minutos cada domingo a revisar flujo, deudas y patrimonio.",
                Impact = 3,
                Difficulty = "Baja",
                Time = "20 min / semana",
                Route = "dashboard",
                Cta = "Ir al Dashboard"
            });
        }

        // Caps the rule-based list at four before merging.
        return list.Take(4).ToList();
    }

    /// <summary>
    /// Appends detected opportunities (at most the first six) after the rule-based cards and skips
    /// any whose title matches an existing card, ignoring case. The combined list is cut to six, so
    /// rule cards always survive and opportunities fill the remaining slots.
    /// </summary>
    private static IReadOnlyList<CeoRecommendationRow> MergeRecommendations(
        IReadOnlyList<CeoRecommendationRow> baseRecs,
        IReadOnlyList<CeoOpportunityCardRow> opps)
    {
        var merged = baseRecs.ToList();
        foreach (var opp in opps.Take(6))
        {
            if (merged.Any(r => r.Title.Equals(opp.Title, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // Impact is 6 minus the priority rank, never below 1: Crítica gives 5, Alta 4,
            // Oportunidad 3, Media 2 and any other label 1. Tones other than danger or warn become
            // info.
            merged.Add(new CeoRecommendationRow
            {
                IconGlyph = "\uE734",
                Tone = opp.Tone == "danger" ? "danger" : opp.Tone == "warn" ? "warn" : "info",
                Title = opp.Title,
                Description = opp.Detection,
                Impact = Math.Max(1, 6 - PriorityRank(opp.PriorityLabel)),
                Difficulty = opp.PriorityLabel == "Crítica" ? "Alta" : "Media",
                Time = "Revisión",
                Cta = opp.Cta,
                Route = opp.Route ?? "ceo"
            });
        }

        return merged.Take(6).ToList();
    }

    /// <summary>
    /// Lower rank means higher priority; unknown or null labels get the lowest rank, 5.
    /// </summary>
    private static int PriorityRank(string? label) => label switch
    {
        "Crítica" => 1,
        "Alta" => 2,
        "Oportunidad" => 3,
        "Media" => 4,
        _ => 5
    };

    /// <summary>
    /// Returns three or four insights. The month-over-month expense line appears only when last
    /// month had paid expenses; net worth, cash flow and average goal progress lines always follow.
    /// </summary>
    private static IReadOnlyList<CeoInsightRow> BuildInsights(decimal expenses, decimal prevExpenses, decimal netWorth, decimal cashFlow, double goalProgress)
    {
        var list = new List<CeoInsightRow>();
        if (prevExpenses > 0)
        {
            // Percent change rounded to a whole number. For example, 1,000,000 last month and
            // 1,150,000 now gives 15, shown as growth. A change of 0 falls into the "bajaron"
            // branch with a good tone.
            var pct = (int)Math.Round(((expenses - prevExpenses) / prevExpenses) * 100m, MidpointRounding.AwayFromZero);
            list.Add(new CeoInsightRow
            {
                IconGlyph = pct > 0 ? "\uE9D9" : "\uE96E",
                Tone = pct > 0 ? "warn" : "good",
                Text = pct > 0 ? $"Tus gastos crecieron un {Math.Abs(pct)}% vs. el mes anterior." : $"Tus gastos bajaron un {Math.Abs(pct)}% vs. el mes anterior."
            });
        }

        list.Add(new CeoInsightRow
        {
            IconGlyph = "\uE825",
            Tone = netWorth >= 0 ? "good" : "critical",
            Text = netWorth >= 0 ? "Tu patrimonio neto se mantiene en terreno positivo." : "Tu patrimonio neto está en negativo: toca corregir con urgencia."
        });
        list.Add(new CeoInsightRow
        {
            IconGlyph = "\uE8C7",
            Tone = cashFlow >= 0 ? "good" : "warn",
            Text = cashFlow >= 0 ? "Tu flujo de caja del mes es positivo." : "Tu flujo de caja del mes es negativo."
        });
        list.Add(new CeoInsightRow
        {
            IconGlyph = "\uE735",
            Tone = goalProgress >= 50 ? "good" : "info",
            Text = $"Progreso promedio de objetivos: {goalProgress:0}%."
        });

        return list;
    }

    /// <summary>
    /// Conditions are checked in a fixed order and at most four messages are kept. When all five
    /// conditions hold, the debts-over-assets warning is the one dropped.
    /// </summary>
    private static IReadOnlyList<string> BuildWarnings(int daysWithoutExpense, double habitCompletion, decimal cashFlow, int pendingUtilityCount, decimal totalDebts, decimal totalAssets)
    {
        var list = new List<string>();
        // Seven or more days since the last expense date triggers this warning. With no expenses
        // at all, DaysSinceAsync returns 30, so it fires.
        if (daysWithoutExpense >= 7) list.Add($"Llevas {daysWithoutExpense} días sin registrar gastos.");
        // habitCompletion is a percent of today's logged habits, and it defaults to 50 when there
        // are no habits. Users without habits therefore also see this warning.
        if (habitCompletion < 40) list.Add("Tu consistencia de hábitos financieros está baja este mes.");
        if (cashFlow < 0) list.Add("Gastaste más de lo que ingresaste en el periodo actual.");
        if (pendingUtilityCount >= 1) list.Add("Tienes utilidades pendientes sin asignar.");
        if (totalDebts > totalAssets && totalDebts > 0) list.Add("Tus pasivos superan a tus activos registrados.");
        return list.Take(4).ToList();
    }

    /// <summary>
    /// Lists up to four positive facts in a fixed order. When none apply, a single encouragement
    /// line is used, so the list is never empty.
    /// </summary>
    private static IReadOnlyList<string> BuildAchievements(decimal cashFlow, decimal expenses, decimal prevExpenses, decimal netWorth, IReadOnlyList<CeoGoalProgressRow> goals, double habitCompletion)
    {
        var list = new List<string>();
        if (cashFlow > 0) list.Add("Tu flujo de caja del mes es positivo.");
        if (prevExpenses > 0 && expenses < prevExpenses) list.Add("Redujiste gastos respecto al mes anterior.");
        if (netWorth > 0) list.Add("Mantienes patrimonio neto positivo.");
        // Picks the most recently updated goal with at least 30% progress, not the one with the
        // highest progress.
        var top = goals.FirstOrDefault(g => g.Progress >= 30);
        if (top is not null) list.Add($"Alcanzaste al menos 30% en “{top.Title}”.");
        if (habitCompletion >= 80) list.Add("Excelente consistencia de hábitos este mes.");
        if (list.Count == 0) list.Add("Estás construyendo la base: cada registro cuenta.");
        return list.Take(4).ToList();
    }

    /// <summary>
    /// Turns recency and goal data into four 0–100 bars. For income, up to 7 days scores 100, then
    /// 4 points are lost per day down to 20; for example, 10 days gives 60. For expenses, up to 3
    /// days scores 100, then 5 points per day down to 15; for example, 5 days gives 75.
    /// </summary>
    private static IReadOnlyList<CeoHabitRow> BuildHabits(int daysWithoutIncome, int daysWithoutExpense, int pendingUtilityCount, double goalProgress)
    {
        var incomeScore = daysWithoutIncome <= 7 ? 100 : Math.Max(20, 100 - daysWithoutIncome * 4);
        var expenseScore = daysWithoutExpense <= 3 ? 100 : Math.Max(15, 100 - daysWithoutExpense * 5);
        // pendingUtilityCount is only 0 or 1 here, so this bar is either 100 or 85.
        var capitalScore = pendingUtilityCount == 0 ? 100 : Math.Max(25, 100 - pendingUtilityCount * 15);
        // Average goal progress rounded and clamped to 10–100, so no active goals shows 10 instead
        // of 0.
        var assetScore = Math.Clamp((int)Math.Round(goalProgress), 10, 100);

        return
        [
            new CeoHabitRow { Label = "Registrar ingresos", Value = incomeScore },
            new CeoHabitRow { Label = "Registrar gastos", Value = expenseScore },
            new CeoHabitRow { Label = "Asignar capital", Value = capitalScore },
            new CeoHabitRow { Label = "Actualizar patrimonio", Value = assetScore }
        ];
    }

    /// <summary>
    /// Always returns exactly three steps. Conditional steps come first, one of the debt, flow or
    /// patrimony steps is always added, and the loop pads with two generic steps. For example,
    /// positive flow, no debts and nothing pending yields the patrimony step followed by both
    /// fillers.
    /// </summary>
    private static IReadOnlyList<string> BuildActionPlan(decimal cashFlow, int pendingUtilityCount, decimal totalDebts, int daysWithoutExpense)
    {
        var steps = new List<string>();
        // The threshold is five days, lower than the seven-day warning, so the plan can ask for
        // expense entries before a warning appears.
        if (daysWithoutExpense >= 5) steps.Add("Registrar o cerrar los gastos pendientes.");
        if (pendingUtilityCount > 0) steps.Add("Asignar las utilidades pendientes a tus fondos.");
        if (cashFlow < 0) steps.Add("Recortar gastos variables hasta recuperar flujo positivo.");
        else if (totalDebts > 0) steps.Add("Abonar extra a la deuda de mayor interés.");
        else steps.Add("Aumentar el aporte al patrimonio o a tu objetivo principal.");

        // Adds fillers alternately until there are three; with two real steps only the first
        // filler is added.
        while (steps.Count < 3)
        {
            steps.Add("Revisa el Dashboard 10 minutos y actualiza un KPI crítico.");
            if (steps.Count < 3) steps.Add("Marca un hábito financiero y cierra la semana al 100%.");
        }

        return steps.Take(3).ToList();
    }

    private sealed record ReadyFlags(bool Ready);

    /// <summary>
    /// Ready is true when the user has at least one income row or one expense row. Because
    /// ExistsAsync returns false on errors, a missing incomes or expenses table counts as having no
    /// rows.
    /// </summary>
    private static async Task<ReadyFlags> ReadinessAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var hasIncome = await ExistsAsync(c, "SELECT 1 FROM incomes WHERE user_id = $u LIMIT 1;", userId, ct);
        var hasExpenses = await ExistsAsync(c, "SELECT 1 FROM expenses WHERE user_id = $u LIMIT 1;", userId, ct);
        var hasVaults = await ExistsAsync(c, "SELECT 1 FROM money_vaults WHERE user_id = $u AND COALESCE(status,'active') <> 'archived' LIMIT 1;", userId, ct);
        var hasFunds = await ExistsAsync(c, "SELECT 1 FROM capital_funds WHERE user_id = $u AND deleted_at IS NULL LIMIT 1;", userId, ct);
        if (!hasFunds)
        {
            hasFunds = await ExistsAsync(c, "SELECT 1 FROM capital_funds WHERE user_id = $u LIMIT 1;", userId, ct);
        }

        var hasAssets = await ExistsAsync(c, "SELECT 1 FROM assets WHERE user_id = $u AND COALESCE(is_archived,0)=0 LIMIT 1;", userId, ct);

        return new ReadyFlags(hasIncome || hasExpenses);
    }

    /// <summary>
    /// Removes opportunities whose code, or code plus fingerprint, appears in feedback marked
    /// dismissed or accepted. Snoozed feedback never suppresses. Without the feedback table the
    /// list is returned unchanged.
    /// </summary>
    private static async Task<IReadOnlyList<CeoOpportunityCardRow>> FilterSuppressedAsync(
        SqliteConnection c,
        long userId,
        IReadOnlyList<CeoOpportunityCardRow> opps,
        CancellationToken ct)
    {
        if (!await TableExistsAsync(c, "advisor_opportunity_feedback", ct).ConfigureAwait(false))
        {
            return opps;
        }

        // Case-insensitive, so stored codes and fingerprints match regardless of letter case.
        var suppressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT code, fingerprint FROM advisor_opportunity_feedback
            WHERE user_id = $u AND status IN ('dismissed','accepted');
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            // Both the code-plus-fingerprint key and the bare code are stored. Feedback on one
            // fingerprint therefore hides every opportunity with that code, whatever its
            // fingerprint.
            suppressed.Add(reader.GetString(0) + "|" + reader.GetString(1));
            suppressed.Add(reader.GetString(0));
        }

        return opps
            .Where(o => !suppressed.Contains(o.Code) && !suppressed.Contains(o.Code + "|" + o.Fingerprint))
            .ToList();
    }

    /// <summary>
    /// Reads up to six active, non-deleted goals, most recently updated first. Progress is computed
    /// in SQL as current over target, clamped to 0–100, and is 0 when the target is missing or not
    /// positive. A read failure returns whatever rows were read before it, which is an empty list
    /// when the table is missing.
    /// </summary>
    private static async Task<IReadOnlyList<CeoGoalProgressRow>> LoadGoalsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var list = new List<CeoGoalProgressRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT title,
                       CASE WHEN target_amount IS NULL OR target_amount <= 0 THEN 0
                            ELSE MIN(100.0, MAX(0.0, COALESCE(current_amount,0) * 100.0 / target_amount)) END
                FROM goals
                WHERE user_id = $u AND deleted_at IS NULL AND status = 'active'
                ORDER BY updated_at DESC LIMIT 6;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await reader.ReadAsync(ct).ConfigureAwait(false))
            {
                // A null title is shown as "Objetivo" and a null progress as 0.
                list.Add(new CeoGoalProgressRow
                {
                    Title = reader.IsDBNull(0) ? "Objetivo" : reader.GetString(0),
                    Progress = reader.IsDBNull(1) ? 0 : reader.GetDouble(1)
                });
            }
        }
        catch
        {
            // Goals table may be missing.
        }

        return list;
    }

    /// <summary>
    /// Average progress of the listed goals, or 0 with no goals. For example, goals at 20 and 80
    /// average 50, which meets the +7 score threshold.
    /// </summary>
    private static async Task<double> AvgGoalProgressAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var goals = await LoadGoalsAsync(c, userId, ct).ConfigureAwait(false);
        return goals.Count == 0 ? 0 : goals.Average(g => g.Progress);
    }

    /// <summary>
    /// Percent of the user's non-archived habits that have at least one log dated today, by
    /// SQLite's date('now'), which is UTC. For example, 3 of 4 habits logged gives 75. Having no
    /// habits, a null result or any error gives the neutral value 50.
    /// </summary>
    private static async Task<double> HabitCompletionAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT
                  CASE WHEN COUNT(*) = 0 THEN 50.0
                       ELSE AVG(CASE WHEN logged > 0 THEN 100.0 ELSE 0.0 END) END
                FROM (
                  SELECT h.id,
                         (SELECT COUNT(*) FROM habit_logs l
                          WHERE l.habit_id = h.id
                            AND date(l.logged_date) = date('now')) AS logged
                  FROM habits h
                  WHERE h.user_id = $u AND COALESCE(h.is_archived, 0) = 0
                );
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            var val = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return val is null or DBNull ? 50 : Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            return 50;
        }
    }

    /// <summary>
    /// Whole days from the latest date returned by the query to today, never negative, so a
    /// future-dated row gives 0. With no rows the result is 30, and with an unparsable value or a
    /// query error it is 14.
    /// </summary>
    private static async Task<int> DaysSinceAsync(SqliteConnection c, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var val = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            if (val is null or DBNull) return 30;
            if (!DateTime.TryParse(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture), out var d)) return 14;
            return Math.Max(0, (int)(DateTime.Today - d.Date).TotalDays);
        }
        catch
        {
            return 14;
        }
    }

    /// <summary>
    /// Runs a sum query with the user id and the two dates as yyyy-MM-dd strings. A null result or
    /// any error returns 0, so a failing table reads as no income or expenses instead of aborting
    /// the analysis.
    /// </summary>
    private static async Task<decimal> SumAsync(SqliteConnection c, string sql, long userId, DateTime a, DateTime b, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$a", a.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$b", b.ToString("yyyy-MM-dd"));
            var val = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return val is null or DBNull ? 0m : Convert.ToDecimal(val, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            return 0m;
        }
    }

    /// <summary>
    /// True when the query returns a non-null first value. Errors, such as a missing table or
    /// column, count as false.
    /// </summary>
    private static async Task<bool> ExistsAsync(SqliteConnection c, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var val = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return val is not null and not DBNull;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Trims and lowercases the action. For example, " Accepted " becomes "accepted", while null,
    /// empty or unknown actions become "dismissed".
    /// </summary>
    private static string NormalizeFeedbackStatus(string? action)
    {
        var a = (action ?? "").Trim().ToLowerInvariant();
        return a is "accepted" or "dismissed" or "snoozed" ? a : "dismissed";
    }

    /// <summary>
    /// Looks up the table name in sqlite_master. Unlike the other helpers it does not catch errors,
    /// so a failure here reaches the caller's handler.
    /// </summary>
    private static async Task<bool> TableExistsAsync(SqliteConnection c, string name, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name=$n LIMIT 1;";
        cmd.Parameters.AddWithValue("$n", name);
        var val = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return val is not null and not DBNull;
    }

    private static string FormatCop(decimal amount)
    {
        return GalnovexMoneyFormatter.FormatKpi(amount, "COP");
    }

    private static string FormatPct(decimal value)
    {
        // One decimal in es-CO, then trailing zeros and a bare comma are trimmed. For example,
        // 12.5 becomes "12,5%", while 20.0 becomes "20,0", then "20,", then "20%".
        return value.ToString("0.0", EsCo).TrimEnd('0').TrimEnd(',') + "%";
    }
}
