/*
 * Builds the executive finance report read model from the local SQLite database for one period and
 * for the window of equal length just before it. LoadAsync resolves the date window with
 * ResolvePeriod, checks that the database file exists, and opens one read-only connection. It
 * passes that connection in turn to each query helper; nearly every helper turns a query error
 * into zero or an empty list. Stored aggregates and the financial engine's snapshot are read
 * first, and direct SQL sums serve as fallbacks. The results feed BuildKpis, the expense
 * allocation, the sparklines, the monthly trend and BuildInsights. Any exception that escapes
 * reaches the outer catch and yields a model with DatabaseFound false and the exception message.
 */
using System.Globalization;
using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Holds no mutable state; every call to LoadAsync works only from its arguments, the injected
/// services and the database contents. Amounts and dates are turned into display strings here, so
/// the read model carries both raw values and labels.
/// </summary>
public sealed class SqliteExecutiveReportStore : IExecutiveReportStore
{
    /// <summary>
    /// Only the aggregate store and the engine receive this id; the SQL in this class reads whole
    /// tables with no user filter.
    /// </summary>
    private const long DefaultUserId = 1;

    /// <summary>
    /// Culture for all amount, date and percentage text: Spanish month names, and "C0" currency
    /// with no decimals and es-CO grouping.
    /// </summary>
    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");

    /// <summary>
    /// Keys are matched ordinally, so case matters: "Month" is not recognised and falls back to
    /// "month". "month" itself has no case in ResolvePeriod and is handled by its default branch.
    /// </summary>
    private static readonly string[] PeriodKeys = ["today", "week", "month", "quarter", "semester", "year", "custom"];

    /// <summary>
    /// Chart colour per category key. The lookup in ExpenseAllocationAsync falls back to the
    /// "other" grey; every key in CategoryOrder has an entry here.
    /// </summary>
    private static readonly Dictionary<string, string> CategoryColors = new(StringComparer.Ordinal)
    {
        ["necessary"] = "#6D5DF6",
        ["variable"] = "#3B82F6",
        ["investment"] = "#10B981",
        ["ahorro"] = "#14B8A6",
        ["emergency"] = "#F59E0B",
        ["luxury"] = "#EF4444",
        ["other"] = "#94A3B8",
    };

    /// <summary>
    /// Indexed directly with CategoryLabels[key], so each key in CategoryOrder must have an entry.
    /// Otherwise a KeyNotFoundException reaches the outer catch and the whole report becomes an
    /// error model.
    /// </summary>
    private static readonly Dictionary<string, string> CategoryLabels = new(StringComparer.Ordinal)
    {
        ["necessary"] = "Necesario",
        ["variable"] = "Variable",
        ["investment"] = "Inversión",
        ["ahorro"] = "Ahorro",
        ["emergency"] = "Emergencia",
        ["luxury"] = "Lujos",
        ["other"] = "Otros",
    };

    /// <summary>
    /// Fixes the order of the expense rows. "ahorro" is not read from the expenses table; its
    /// amount is the positive net cash flow. A new category needs entries in this array and in both
    /// dictionaries above.
    /// </summary>
    private static readonly string[] CategoryOrder =
        ["necessary", "variable", "investment", "ahorro", "emergency", "luxury", "other"];

    /// <summary>
    /// Supplies the read-only connection that every query in LoadAsync shares.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    /// <summary>
    /// Only DatabaseExists is read, to skip all database work when the file is missing.
    /// </summary>
    private readonly IAppDataPaths _paths;
    /// <summary>
    /// Stored net worth, assets and debts; when present they take precedence over the SQL sums in
    /// LoadAsync.
    /// </summary>
    private readonly ISnapshotAggregateStore _aggregates;
    /// <summary>
    /// Source of available capital. When SnapshotAsync throws, a direct query on capital_utilities
    /// replaces it.
    /// </summary>
    private readonly IFinancialEngine _engine;
    private readonly ILogger<SqliteExecutiveReportStore> _logger;

    /// <summary>
    /// Stores the dependencies as given; none is checked here.
    /// </summary>
    public SqliteExecutiveReportStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        ISnapshotAggregateStore aggregates,
        IFinancialEngine engine,
        ILogger<SqliteExecutiveReportStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _aggregates = aggregates;
        _engine = engine;
        _logger = logger;
    }

    /// <summary>
    /// Returns one of four shapes: the empty model when there is no file, a no-data model, the full
    /// report, or an error model. The previous window is always queried and scored; compare only
    /// decides whether PreviousCashFlow and the KPI variation labels are filled.
    /// </summary>
    public async Task<ExecutiveReportReadModel> LoadAsync(
        string period,
        DateOnly? from,
        DateOnly? to,
        bool compare,
        CancellationToken cancellationToken = default)
    {
        // An unknown or null period key falls back to "month". The resolved key is the one echoed
        // in the model.
        if (!PeriodKeys.Contains(period, StringComparer.Ordinal))
            period = "month";

        // Local wall-clock date. The period windows depend on the machine's time zone.
        var now = DateOnly.FromDateTime(DateTime.Now);
        // Resolved before the existence check, so even the empty model carries the window dates
        // and labels.
        var window = ResolvePeriod(period, from, to, now);

        // With no database file, the empty model is returned without opening a connection.
        // DatabaseFound stays false.
        if (!_paths.DatabaseExists)
            return EmptyModel(window, period, compare);

        // Covers opening the connection, loading the aggregates and building the model. An
        // exception here is logged only at Debug level and yields DatabaseFound = false with
        // ErrorMessage set.
        try
        {
            // All helpers below run one after another on this connection. It is disposed when the
            // method leaves the try, including the early no-data return.
            await using var c = _factory.OpenReadOnly();

            // Income and paid expenses for the current window, then for the window of the same
            // length that ends the day before it starts.
            var current = await CashFlowAsync(c, window.From, window.To, cancellationToken);
            var previous = await CashFlowAsync(c, window.PreviousFrom, window.PreviousTo, cancellationToken);

            // These all-time totals have no date filter. Unlike CashFlowAsync, the expense total
            // also counts unpaid expenses, so unpaid history alone is enough to produce a full
            // report.
            var historicalIncome = await ScalarAsync(
                c,
                "SELECT COALESCE(SUM(amount),0) FROM incomes;",
                cancellationToken);

            var historicalExpenses = await ScalarAsync(
                c,
                "SELECT COALESCE(SUM(amount),0) FROM expenses;",
                cancellationToken);

            // The 0.009 threshold treats amounts under one hundredth as zero. It is used
            // throughout this class, so 0.005 behaves like 0 here.
            if (historicalIncome <= 0.009m
                && historicalExpenses <= 0.009m
                && current.Income <= 0.009m
                && current.Expenses <= 0.009m)
            {
                // Both the all-time totals and the current period must be at most 0.009 to count
                // as "no data"; a period with no movements in a database that has history still
                // gets a full report.
                return new ExecutiveReportReadModel
                {
                    DatabaseFound = true,
                    HasSufficientData = false,
                    EmptyMessage = "Registra movimientos para comenzar a generar reportes.",
                    Period = period,
                    From = window.From,
                    To = window.To,
                    PeriodLabel = window.Label,
                    FromLabel = FormatDateLabel(window.From),
                    ToLabel = FormatDateLabel(window.To),
                    RangeLabel = $"{FormatDateLabel(window.From)} – {FormatDateLabel(window.To)}",
                    Compare = compare,
                    GeneratedAt = DateTime.Now.ToString("d MMM yyyy, HH:mm", EsCo),
                    ExpenseTotalLabel = FormatCop(0m),
                    UserDisplayName = await UserNameAsync(c, cancellationToken),
                };
            }

            // Only AvailableCapital is read from the snapshot.
            FinancialSnapshot? snapshot = null;
            // This call is outside the inner try, so an exception from the aggregate store reaches
            // the outer catch and aborts the report.
            SnapshotAggregates? aggregates = await _aggregates.LoadAsync(DefaultUserId, cancellationToken);

            decimal netWorth = 0m;
            decimal totalAssets = 0m;
            decimal totalDebts = 0m;

            // Stored aggregates take precedence. Only when none exist are assets and debts
            // recomputed, counting unarchived assets and debts whose status is active, overdue,
            // empty or null.
            if (aggregates is not null)
            {
                // The stored net worth is used as-is; it is not recomputed from the stored assets
                // and debts.
                netWorth = aggregates.NetWorth;
                totalAssets = aggregates.TotalAssets;
                totalDebts = aggregates.TotalDebts;
            }
            else
            {
                // An asset counts unless is_archived is set to a non-zero value; NULL counts as
                // not archived.
                totalAssets = await ScalarAsync(c,
                    "SELECT COALESCE(SUM(current_value),0) FROM assets\nWHERE (is_archived IS NULL OR is_archived = 0);",
                    cancellationToken);
                // The status comparison ignores case because of lower(); a NULL status becomes
                // 'active' and is counted.
                totalDebts = await ScalarAsync(c,
                    "SELECT COALESCE(SUM(remaining_balance),0) FROM debts\nWHERE lower(COALESCE(status,'active')) IN ('active','overdue','');",
                    cancellationToken);
                // Example: assets 10,000,000 and debts 4,000,000 give a net worth of 6,000,000;
                // the value is negative when debts exceed assets.
                netWorth = totalAssets - totalDebts;
            }

            // Stays 0 only when the fallback query also fails, because ScalarAsync returns 0 on
            // error.
            var available = 0m;
            // The engine's snapshot is preferred. Any exception from it falls back to summing
            // undistributed utilities directly, so the engine's failure never aborts the report.
            try
            {
                snapshot = await _engine.SnapshotAsync(DefaultUserId, cancellationToken);
                available = snapshot.AvailableCapital;
            }
            catch
            {
                // A row counts when it has a pending amount or an undistributed utility above
                // 0.009. The outer COALESCE turns an empty match into 0. Example: net 500,000 with
                // 200,000 distributed adds 300,000.
                available = await ScalarAsync(c,
                    "SELECT COALESCE((\n  SELECT SUM(net_utility - COALESCE(distributed_amount,0)) FROM capital_utilities\n  WHERE (COALESCE(pending_amount,0) > 0.009\n         OR (net_utility - COALESCE(distributed_amount,0)) > 0.009)\n), 0);",
                    cancellationToken);
            }

            // An all-time sum over projects, not limited to the period window.
            var projectUtility = await ScalarAsync(c,
                "SELECT COALESCE(SUM(utility_amount),0) FROM projects;",
                cancellationToken);

            // Savings rate for scoring and insights, with 2 decimals. Example: income 1,000,000
            // and expenses 750,000 give 25.00. Zero income gives 0, not a division by zero.
            var savingsRateCurrent = current.Income > 0.009m
                ? Math.Round((current.Income - current.Expenses) / current.Income * 100m, 2)
                : 0m;

            // Uses the 2-decimal savings rate. Goal progress is not period-dependent, so only the
            // savings rate and the habit window can differ from the previous score.
            var score = await ScoreAsync(c, window.From, window.To, savingsRateCurrent, totalAssets, totalDebts, cancellationToken);
            // The previous score reuses today's assets and debts and the current goal progress.
            // Only the savings rate and the habit window change between the two scores.
            var previousScore = await ScoreAsync(c, window.PreviousFrom, window.PreviousTo,
                previous.Income > 0.009m ? Math.Round((previous.Income - previous.Expenses) / previous.Income * 100m, 2) : 0m,
                totalAssets, totalDebts, cancellationToken);

            // Receives the current net flow so the "ahorro" row can be derived. The returned total
            // covers spending only, and the rows also feed the insights.
            var (expenseTotal, expenseRows) = await ExpenseAllocationAsync(c, window.From, window.To, current.CashFlow, cancellationToken);

            // Both series use the same clipped window of 5 to 14 days ending at window.To, not the
            // whole period.
            var sparkIncome = await SparklineAsync(c, window.From, window.To, "income", cancellationToken);
            var sparkExpense = await SparklineAsync(c, window.From, window.To, "expense", cancellationToken);
            // Zip pairs income and expense per day. Both series come from identical windows, so
            // the lengths match.
            var sparkFlow = sparkIncome.Zip(sparkExpense, (i, e) => Math.Round(i - e, 2)).ToList();

            // Same ratio rounded to 1 decimal. It feeds only the "Rentabilidad" KPI. This is a
            // separate value from savingsRateCurrent, with different rounding.
            var savingsRateCurrentPct = current.Income > 0.009m
                ? Math.Round(current.CashFlow / current.Income * 100m, 1)
                : 0m;
            // Becomes prevRentability, the previous value of the "Rentabilidad" KPI. A previous
            // income of 0.009 or less yields 0, and the KPI then shows the point difference as
            // money.
            var savingsRatePrev = previous.Income > 0.009m
                ? Math.Round(previous.CashFlow / previous.Income * 100m, 1)
                : 0m;

            // The previous values are passed even when compare is false; they still set each KPI's
            // trend arrow and Positive flag.
            var kpis = BuildKpis(
                current,
                previous,
                available,
                netWorth,
                projectUtility,
                savingsRateCurrentPct,
                savingsRatePrev,
                score,
                previousScore,
                sparkIncome,
                sparkExpense,
                sparkFlow,
                compare);

            // Shares are computed against current.Income, the same paid-agnostic income sum used
            // in the cash flow.
            var incomeSources = await IncomeSourcesAsync(c, window.From, window.To, current.Income, cancellationToken);
            // Goals and funds reflect current state and ignore the period window.
            var goals = await GoalsAsync(c, cancellationToken);
            var funds = await FundsAsync(c, cancellationToken);
            // Up to 30 rows drawn from both incomes and expenses in the window.
            var movements = await MovementsAsync(c, window.From, window.To, 30, cancellationToken);
            // One point per calendar month of the window, so a week or a single day gives a single
            // point.
            var trend = await TrendAsync(c, window.From, window.To, cancellationToken);

            // The expense rows passed here include the synthesized "ahorro" slice, which takes
            // part in the share-based insights.
            var insights = BuildInsights(current, previous, expenseRows, netWorth, goals, savingsRateCurrent, score, incomeSources);
            var userName = await UserNameAsync(c, cancellationToken);

            // Full report. SavingsRate keeps 2 decimals, while SavingsRateLabel shows at most one,
            // with an es-CO comma.
            return new ExecutiveReportReadModel
            {
                DatabaseFound = true,
                HasSufficientData = true,
                Period = period,
                From = window.From,
                To = window.To,
                PeriodLabel = window.Label,
                FromLabel = FormatDateLabel(window.From),
                ToLabel = FormatDateLabel(window.To),
                RangeLabel = $"{FormatDateLabel(window.From)} – {FormatDateLabel(window.To)}",
                Compare = compare,
                GeneratedAt = DateTime.Now.ToString("d MMM yyyy, HH:mm", EsCo),
                UserDisplayName = userName,
                AppVersion = "2.0.0",
                ReportTypeLabel = "Vista Ejecutiva",
                Kpis = kpis,
                ExpenseCategories = expenseRows,
                ExpenseTotal = expenseTotal,
                ExpenseTotalLabel = FormatCop(expenseTotal),
                CashFlow = new ExecutiveCashFlowBlock
                {
                    Income = current.Income,
                    Expenses = current.Expenses,
                    Net = current.CashFlow,
                    IncomeLabel = FormatCop(current.Income),
                    ExpensesLabel = FormatCop(current.Expenses),
                    NetLabel = FormatCop(current.CashFlow),
                },
                PreviousCashFlow = compare
                    ? new ExecutiveCashFlowBlock
                    {
                        Income = previous.Income,
                        Expenses = previous.Expenses,
                        Net = previous.CashFlow,
                        IncomeLabel = FormatCop(previous.Income),
                        ExpensesLabel = FormatCop(previous.Expenses),
                        NetLabel = FormatCop(previous.CashFlow),
                    }
                    : null,
                IncomeSources = incomeSources,
                Goals = goals,
                Funds = funds,
                Insights = insights,
                Movements = movements,
                Trend = trend,
                SavingsRate = savingsRateCurrent,
                SavingsRateLabel = $"{savingsRateCurrent.ToString("0.#", EsCo)}%",
                FinancialHealthLabel = ScoreLabel(score),
            };
        }
        catch (Exception ex)
        {
            // The error goes to the log only at Debug level; the caller sees it through
            // ErrorMessage.
            _logger.LogDebug(ex, "Executive report load failed");
            // Unlike the empty and no-data models, this one sets no EmptyMessage or user name.
            return new ExecutiveReportReadModel
            {
                DatabaseFound = false,
                Period = period,
                From = window.From,
                To = window.To,
                PeriodLabel = window.Label,
                FromLabel = FormatDateLabel(window.From),
                ToLabel = FormatDateLabel(window.To),
                RangeLabel = $"{FormatDateLabel(window.From)} – {FormatDateLabel(window.To)}",
                Compare = compare,
                GeneratedAt = DateTime.Now.ToString("d MMM yyyy, HH:mm", EsCo),
                ErrorMessage = ex.Message,
                ExpenseTotalLabel = FormatCop(0m),
            };
        }
    }

    /// <summary>
    /// CashFlow is derived on each access and is negative when paid expenses exceed income.
    /// </summary>
    private readonly record struct CashFlowSlice(decimal Income, decimal Expenses)
    {
        public decimal CashFlow => Income - Expenses;
    }

    /// <summary>
    /// Days is the inclusive length of From..To. PreviousFrom..PreviousTo has the same length and
    /// ends the day before From. The type is internal, so code in the same assembly can call
    /// ResolvePeriod directly.
    /// </summary>
    internal readonly record struct PeriodWindow(
        DateOnly From,
        DateOnly To,
        string Label,
        DateOnly PreviousFrom,
        DateOnly PreviousTo,
        int Days);

    /// <summary>
    /// A pure function: the result depends only on its arguments, with reference standing in for
    /// today. fromDate and toDate are read only for "custom". Every window except "today" and
    /// "custom" covers the whole calendar unit, so its end may lie after the reference date.
    /// </summary>
    internal static PeriodWindow ResolvePeriod(
        string period,
        DateOnly? fromDate,
        DateOnly? toDate,
        DateOnly reference)
    {
        DateOnly from;
        DateOnly to;
        string label;

        switch (period)
        {
            case "today":
                from = reference;
                to = reference;
                label = "Hoy";
                break;
            case "week":
                // Casting DayOfWeek gives 0 for Sunday through 6 for Saturday.
                var dow = (int)reference.ToDateTime(TimeOnly.MinValue).DayOfWeek;
                // DayOfWeek has Sunday = 0, so weeks run Monday to Sunday. On Sunday the offset is
                // −6, back to the Monday before. On Wednesday (3) it is 1 − 3 = −2.
                var offset = dow == 0 ? -6 : 1 - dow;
                from = reference.AddDays(offset);
                // The week always spans seven days, Monday to Sunday, even when the reference day
                // is mid-week.
                to = from.AddDays(6);
                label = "Esta semana";
                break;
            case "quarter":
                // Maps a month to its quarter start. Month 5 gives ((4) / 3) * 3 + 1 = 4, which is
                // April.
                var qm = ((reference.Month - 1) / 3) * 3 + 1;
                from = new DateOnly(reference.Year, qm, 1);
                // Example: April 1 plus three months is July 1; minus one day gives June 30.
                to = from.AddMonths(3).AddDays(-1);
                label = "Este trimestre";
                break;
            case "semester":
                // Months 1–6 fall in the first half-year and 7–12 in the second; the fixed end
                // dates need no leap-year handling.
                if (reference.Month <= 6)
                {
                    from = new DateOnly(reference.Year, 1, 1);
                    to = new DateOnly(reference.Year, 6, 30);
                    label = "1.er semestre";
                }
                else
                {
                    from = new DateOnly(reference.Year, 7, 1);
                    to = new DateOnly(reference.Year, 12, 31);
                    label = "2.º semestre";
                }

                break;
            case "year":
                from = new DateOnly(reference.Year, 1, 1);
                to = new DateOnly(reference.Year, 12, 31);
                label = "Este año";
                break;
            case "custom":
                // A missing bound in a custom range falls back to the first or last day of the
                // reference month, independently of the other bound.
                from = fromDate ?? new DateOnly(reference.Year, reference.Month, 1);
                // DaysInMonth gives 29 for February in a leap year, so the fallback end is always
                // the true last day of the month.
                to = toDate ?? new DateOnly(
                    reference.Year,
                    reference.Month,
                    DateTime.DaysInMonth(reference.Year, reference.Month));
                label = "Personalizado";
                break;
            // Handles "month" and any other key. LoadAsync has already normalised unknown keys, so
            // in practice this is "month".
            default:
                from = new DateOnly(reference.Year, reference.Month, 1);
                to = new DateOnly(
                    reference.Year,
                    reference.Month,
                    DateTime.DaysInMonth(reference.Year, reference.Month));
                label = "Este mes";
                break;
        }

        // A custom range given backwards is swapped rather than rejected, so days is always at
        // least 1.
        if (from > to)
            (from, to) = (to, from);

        // The previous window has the same length and ends the day before From. Example: March
        // 1–31 gives days = 31, previousTo = Feb 29 (leap year) or Feb 28, and previousFrom =
        // previousTo − 30 days, which lands in late January. The window is 31 days, not the
        // previous calendar month.
        var days = Math.Max(1, to.DayNumber - from.DayNumber + 1);
        // The previous window ends immediately before From, with no gap and no overlap with the
        // current window.
        var previousTo = from.AddDays(-1);
        var previousFrom = previousTo.AddDays(-(days - 1));

        return new PeriodWindow(from, to, label, previousFrom, previousTo, days);
    }

    /// <summary>
    /// Used only when the database file is missing. It matches the no-data model except that
    /// DatabaseFound is false and no user name is read.
    /// </summary>
    private static ExecutiveReportReadModel EmptyModel(PeriodWindow window, string period, bool compare) =>
        new()
        {
            DatabaseFound = false,
            HasSufficientData = false,
            EmptyMessage = "Registra movimientos para comenzar a generar reportes.",
            Period = period,
            From = window.From,
            To = window.To,
            PeriodLabel = window.Label,
            FromLabel = FormatDateLabel(window.From),
            ToLabel = FormatDateLabel(window.To),
            RangeLabel = $"{FormatDateLabel(window.From)} – {FormatDateLabel(window.To)}",
            Compare = compare,
            GeneratedAt = DateTime.Now.ToString("d MMM yyyy, HH:mm", EsCo),
            ExpenseTotalLabel = FormatCop(0m),
        };

    /// <summary>
    /// Always returns eight rows in a fixed order: income, expenses, flow, available capital, net
    /// worth, project utility, rentability and score.
    /// </summary>
    private static IReadOnlyList<ExecutiveKpiRow> BuildKpis(
        CashFlowSlice current,
        CashFlowSlice previous,
        decimal available,
        decimal netWorth,
        decimal projectUtility,
        decimal rentability,
        decimal prevRentability,
        int score,
        int prevScore,
        IReadOnlyList<double> sparkIncome,
        IReadOnlyList<double> sparkExpense,
        IReadOnlyList<double> sparkFlow,
        bool compare)
    {
        var rows = new List<ExecutiveKpiRow>();

        rows.Add(BuildKpi("income", "Ingresos", current.Income, previous.Income, "green", "\uE771", sparkIncome, "money", compare));
        // invertGood makes a falling expense total count as positive.
        rows.Add(BuildKpi("expenses", "Gastos", current.Expenses, previous.Expenses, "orange", "\uE8A1", sparkExpense, "money", compare, invertGood: true));
        rows.Add(BuildKpi("cash_flow", "Flujo neto", current.CashFlow, previous.CashFlow, "blue", "\uE9D9", sparkFlow, "money", compare));
        // The capital, net worth and project KPIs have no history. They pass the same value as
        // current and previous, are forced flat, and borrow the flow or income sparkline for
        // display.
        rows.Add(BuildKpi("available_capital", "Capital disponible", available, available, "teal", "\uEB42", sparkFlow, "money", compare, absoluteOnly: true));
        rows.Add(BuildKpi("net_worth", "Patrimonio neto", netWorth, netWorth, "purple", "\uE9B2", sparkFlow, "money", compare, absoluteOnly: true));
        rows.Add(BuildKpi("project_utility", "Utilidad de proyectos", projectUtility, projectUtility, "amber", "\uE821", sparkIncome, "money", compare, absoluteOnly: true));
        // "Rentabilidad" is the 1-decimal savings rate, not fund rentability. Its sparkline has
        // just two points, previous then current.
        rows.Add(BuildKpi("rentability", "Rentabilidad", rentability, prevRentability, "indigo", "\uE8CB",
            [(double)prevRentability, (double)rentability], "percent", compare));

        // The score row is added last; its Display is rebuilt in BuildScoreKpi.
        rows.Add(BuildScoreKpi(score, prevScore, compare));

        return rows;
    }

    /// <summary>
    /// The score is passed as a decimal value, so BuildKpi's generic delta, percentage and trend
    /// rules apply to it as well.
    /// </summary>
    private static ExecutiveKpiRow BuildScoreKpi(int score, int prevScore, bool compare)
    {
        // The score sparkline is synthesized from the two scores, not read from history. For
        // example, prev 50 and score 62 give [50, 48, 61, 62].
        var scoreRow = BuildKpi("score", "Score financiero", score, prevScore, "violet", "\uE72E",
            [prevScore, Math.Max(0, prevScore - 2), score - 1, score], "score", compare, suffix: "/100", scoreLabel: ScoreLabel(score));

        // Rebuilds the row only to override Display. The copied properties must be kept in sync
        // with those set in BuildKpi.
        return new ExecutiveKpiRow
        {
            Key = scoreRow.Key,
            Title = scoreRow.Title,
            Display = $"{score}/100",
            Tone = scoreRow.Tone,
            IconGlyph = scoreRow.IconGlyph,
            VariationLabel = scoreRow.VariationLabel,
            Trend = scoreRow.Trend,
            Positive = scoreRow.Positive,
            ScoreLabel = scoreRow.ScoreLabel,
            Sparkline = scoreRow.Sparkline,
        };
    }

    /// <summary>
    /// Delta, percentage and trend are always computed. compare only decides whether VariationLabel
    /// is filled, so Trend and Positive still reflect the previous value when compare is false.
    /// </summary>
    private static ExecutiveKpiRow BuildKpi(
        string key,
        string title,
        decimal value,
        decimal previous,
        string tone,
        string glyph,
        IReadOnlyList<double> sparkline,
        string format,
        bool compare,
        bool invertGood = false,
        bool absoluteOnly = false,
        string suffix = "",
        string? scoreLabel = null)
    {
        // Example: income 1,200,000 against 1,000,000 gives a delta of 200,000 and a percentage of
        // 20.0.
        var delta = value - previous;
        decimal? pct = null;
        // The percentage is omitted when the previous value is effectively zero. VariationLabel
        // then shows the absolute difference instead. Dividing by |previous| keeps the sign
        // meaningful when previous is negative: −100 to −50 gives +50%.
        if (!absoluteOnly && Math.Abs(previous) > 0.009m)
            pct = Math.Round(delta / Math.Abs(previous) * 100m, 1);

        // Differences within ±0.009 count as flat, and absoluteOnly rows are always flat.
        var trend = absoluteOnly
            ? "flat"
            : delta > 0.009m ? "up"
            : delta < -0.009m ? "down"
            : "flat";

        // For expenses, a falling value counts as good. A flat trend is never positive.
        var positive = invertGood ? trend == "down" : trend == "up";

        // Interpolation formats with the current culture. The replace makes the decimal separator
        // a comma, for example 12.5 becomes "12,5%". The score format truncates toward zero, and
        // everything else is shown as COP money.
        var display = format switch
        {
            "percent" => $"{value:0.#}%".Replace(".", ",", StringComparison.Ordinal),
            "score" => $"{(int)value}{suffix}",
            _ => FormatCop(value),
        };

        // When compare is false the label is an empty string, not null.
        var variation = compare
            ? VariationLabel(pct, delta, format, absoluteOnly)
            : "";

        return new ExecutiveKpiRow
        {
            Key = key,
            Title = title,
            Display = display,
            Tone = tone,
            IconGlyph = glyph,
            VariationLabel = variation,
            Trend = trend,
            Positive = positive,
            ScoreLabel = scoreLabel,
            Sparkline = sparkline,
        };
    }

    /// <summary>
    /// Builds the comparison text for one KPI row. absoluteOnly rows get a fixed text with no
    /// number, because their previous value equals the current one.
    /// </summary>
    private static string VariationLabel(decimal? pct, decimal delta, string format, bool absoluteOnly)
    {
        if (absoluteOnly)
            return "vs período anterior";

        // Without a percentage, a non-trivial delta is shown as money or points. "+" is added only
        // for gains; negatives carry their own minus sign.
        if (pct is null)
        {
            if (Math.Abs(delta) < 0.009m)
                return "= 0% vs período anterior";
            // Example: a previous value of 0 and a current value of 50,000 give "+" followed by
            // the COP text for 50,000.
            var sign = delta > 0m ? "+" : "";
            return format == "score"
                ? $"{sign}{(int)delta} pts vs período anterior"
                : $"{sign}{FormatCop(delta)} vs período anterior";
        }

        // A percentage of exactly 0 gets no sign. A negative percentage such as −5.2 prints its
        // own minus and becomes "-5,2%".
        var pfx = pct > 0m ? "+" : "";
        // Score deltas always show whole points, even when a percentage exists.
        return format == "score"
            ? $"{pfx}{(int)delta} pts vs período anterior"
            : $"{pfx}{pct:0.#}% vs período anterior".Replace(".", ",", StringComparison.Ordinal);
    }

    /// <summary>
    /// Bands are inclusive lower bounds: 80–100 Excelente, 60–79 Buena, 40–59 Regular, 20–39 Baja,
    /// below 20 Crítica.
    /// </summary>
    private static string ScoreLabel(int score) =>
        score >= 80 ? "Excelente"
        : score >= 60 ? "Buena"
        : score >= 40 ? "Regular"
        : score >= 20 ? "Baja"
        : "Crítica";

    /// <summary>
    /// Shares are taken of spent plus saved. Example: necessary 600,000, luxury 200,000 and a net
    /// flow of 200,000 give 60%, 20% and 20% for ahorro, and the returned total is 800,000.
    /// </summary>
    private async Task<(decimal Total, IReadOnlyList<ExecutiveExpenseCategoryRow> Rows)> ExpenseAllocationAsync(
        SqliteConnection c,
        DateOnly from,
        DateOnly to,
        decimal cashFlow,
        CancellationToken ct)
    {
        // SQLite's date() yields YYYY-MM-DD text, so comparing it with these strings in BETWEEN
        // follows date order.
        var fromStr = from.ToString("yyyy-MM-dd");
        var toStr = to.ToString("yyyy-MM-dd");

        var byCategory = new Dictionary<string, decimal>(StringComparer.Ordinal);

        // A failed query leaves the map empty, and the rows then show only savings.
        try
        {
            await using var cmd = c.CreateCommand();
            // Only paid expenses are counted. A NULL category and a stored 'other' fall into the
            // same group, and grouping is case-sensitive, so 'Luxury' and 'luxury' form separate
            // groups.
            cmd.CommandText = """
                SELECT COALESCE(category, 'other'), COALESCE(SUM(amount),0)
                FROM expenses
                WHERE payment_status = 'paid'
                  AND date(spent_at) BETWEEN $from AND $to
                GROUP BY COALESCE(category, 'other');
                """;
            cmd.Parameters.AddWithValue("$from", fromStr);
            cmd.Parameters.AddWithValue("$to", toStr);

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Category keys are matched ordinally. Stored values outside CategoryOrder are
                // summed into spentTotal but get no row, so the shown rows may sum to less than
                // 100%.
                var key = r.GetValue(0)?.ToString() ?? "other";
                byCategory[key] = Convert.ToDecimal(r.GetValue(1));
            }
        }
        catch
        {
        }

        // The "ahorro" slice is the positive net cash flow, not a stored category. The percentages
        // are shares of spent plus saved, so a negative flow adds 0. The returned total excludes
        // savings.
        var spentTotal = byCategory.Values.Sum();
        // Rounded to 2 decimals before the shares are computed; a zero or negative flow leaves the
        // ahorro row at 0.
        var savings = Math.Max(0m, Math.Round(cashFlow, 2));
        var grand = spentTotal + savings;
        var rows = new List<ExecutiveExpenseCategoryRow>();

        foreach (var key in CategoryOrder)
        {
            // If the table itself holds an "ahorro" category, its amount counts in spentTotal but
            // its row shows only the derived savings.
            var amount = key == "ahorro"
                ? savings
                : byCategory.GetValueOrDefault(key, 0m);

            rows.Add(new ExecutiveExpenseCategoryRow
            {
                Key = key,
                Label = CategoryLabels[key],
                Amount = amount,
                AmountLabel = FormatCop(amount),
                Percentage = grand > 0.009m
                    ? Math.Round((double)(amount / grand * 100m), 1)
                    : 0,
                Color = CategoryColors.GetValueOrDefault(key, "#94A3B8"),
            });
        }

        // Rounded to 2 decimals; this is the total that ExpenseTotal and ExpenseTotalLabel show.
        return (Math.Round(spentTotal, 2), rows);
    }

    /// <summary>
    /// Both bounds are inclusive. Income counts every row in range; expenses count only rows whose
    /// payment_status is exactly 'paid'. A failed query gives 0 for that side.
    /// </summary>
    private static async Task<CashFlowSlice> CashFlowAsync(SqliteConnection c, DateOnly from, DateOnly to, CancellationToken ct)
    {
        var fromStr = from.ToString("yyyy-MM-dd");
        var toStr = to.ToString("yyyy-MM-dd");

        var income = await ScalarAsync(c,
            """
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE date(received_at) BETWEEN $from AND $to;
            """,
            fromStr, toStr, ct);

        var expenses = await ScalarAsync(c,
            """
            SELECT COALESCE(SUM(amount),0) FROM expenses
            WHERE payment_status = 'paid'
              AND date(spent_at) BETWEEN $from AND $to;
            """,
            fromStr, toStr, ct);

        return new CashFlowSlice(income, expenses);
    }

    /// <summary>
    /// Returns an integer from 0 to 100 built from four parts. Only savingsRate and the habit
    /// window depend on the period; goal progress and the debt ratio are the same for both scores
    /// in LoadAsync.
    /// </summary>
    private async Task<int> ScoreAsync(
        SqliteConnection c,
        DateOnly from,
        DateOnly to,
        decimal savingsRate,
        decimal totalAssets,
        decimal totalDebts,
        CancellationToken ct)
    {
        // Debt ratio as a percentage of assets. With no assets, any debt counts as 100% and no
        // debt as 0%.
        var debtRatio = totalAssets > 0.009m
            ? Math.Round(totalDebts / totalAssets * 100m, 2)
            : totalDebts > 0m ? 100m : 0m;

        // Goal progress is read with no date filter, so the current and previous scores share it.
        var goalProgress = await AverageGoalProgressAsync(c, ct);
        var habits = await HabitCompletionRateAsync(c, from, to, ct);

        // Weights: savings up to 30 points, debt up to 30, goals up to 25, habits up to 15.
        // Example: rate 18 gives 18, ratio 30 gives 18, goals 60% give 15, habits 40% give 6, for
        // a total of 57.
        var s1 = savingsRate >= 40 ? 30
            : savingsRate >= 25 ? 24
            : savingsRate >= 15 ? 18
            : savingsRate >= 5 ? 10
            : savingsRate > 0 ? 5
            : 0;

        // Each band's upper bound is inclusive: a ratio of exactly 10 still earns 30, while 10.01
        // drops to 24.
        var s2 = debtRatio <= 10 ? 30
            : debtRatio <= 25 ? 24
            : debtRatio <= 40 ? 18
            : debtRatio <= 60 ? 10
            : debtRatio <= 80 ? 5
            : 0;

        // Math.Round on decimal rounds halves to even by default: goals at 50% give 12.5, which
        // rounds to 12, while habits at 50% give 7.5, which rounds to 8.
        var s3 = (int)Math.Round(goalProgress / 100m * 25m);
        var s4 = (int)Math.Round(habits / 100m * 15m);

        // The clamp guards against goal or habit percentages above 100 pushing the total past 100.
        return Math.Clamp(s1 + s2 + s3 + s4, 0, 100);
    }

    /// <summary>
    /// Averages progress over active goals, where a NULL status counts as active and the status
    /// check ignores case. With no such goals, AVG returns NULL and the method returns 0.
    /// </summary>
    private static async Task<decimal> AverageGoalProgressAsync(SqliteConnection c, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT AVG(COALESCE(progress_percentage, 0))
                FROM goals
                WHERE lower(COALESCE(status,'active')) = 'active';
                """;

            var obj = await cmd.ExecuteScalarAsync(ct);
            if (obj is null or DBNull)
                return 0m;

            return Convert.ToDecimal(obj);
        }
        catch
        {
            return 0m;
        }
    }

    /// <summary>
    /// Returns the percentage of habit logs in the window marked completed, with 2 decimals.
    /// Example: 3 completed out of 4 logs gives 75.00, and no logs give 0.
    /// </summary>
    private static async Task<decimal> HabitCompletionRateAsync(SqliteConnection c, DateOnly from, DateOnly to, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT
                  CASE WHEN COUNT(*) = 0 THEN 0
                  ELSE ROUND(SUM(CASE WHEN COALESCE(completed,0)=1 THEN 1 ELSE 0 END) * 100.0 / COUNT(*), 2)
                  END
                FROM habit_logs
                WHERE date(logged_date) BETWEEN $from AND $to;
                """;
            cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd"));

            var obj = await cmd.ExecuteScalarAsync(ct);
            if (obj is null or DBNull)
                return 0m;

            return Convert.ToDecimal(obj);
        }
        catch
        {
            return 0m;
        }
    }

    /// <summary>
    /// Builds one value per day, oldest first, summing the amounts on each day. Example: a window
    /// of March 1–31 gives 14 days, from March 18 to March 31; "today" gives 5 days ending today.
    /// </summary>
    private static async Task<IReadOnlyList<double>> SparklineAsync(
        SqliteConnection c,
        DateOnly from,
        DateOnly to,
        string kind,
        CancellationToken ct)
    {
        // The sparkline always spans 5 to 14 days, ending at To. A one-day period still shows 5
        // days reaching back before From, and a month shows only its last 14 days.
        var days = Math.Min(14, Math.Max(5, to.DayNumber - from.DayNumber + 1));
        var start = to.AddDays(-(days - 1));
        var fromStr = start.ToString("yyyy-MM-dd");
        var toStr = to.ToString("yyyy-MM-dd");

        var table = kind == "expense" ? "expenses" : "incomes";
        var dateCol = kind == "expense" ? "spent_at" : "received_at";
        // Expense sparklines count only paid rows, matching the cash-flow totals; income has no
        // such filter.
        var payClause = kind == "expense" ? "AND payment_status = 'paid'" : "";

        var map = new Dictionary<string, decimal>(StringComparer.Ordinal);

        try
        {
            await using var cmd = c.CreateCommand();
            // Table and column names are interpolated only from the fixed choices above. The dates
            // stay parameters.
            cmd.CommandText = $"""
                SELECT date({dateCol}) AS d, COALESCE(SUM(amount),0)
                FROM {table}
                WHERE date({dateCol}) BETWEEN $from AND $to {payClause}
                GROUP BY date({dateCol});
                """;
            cmd.Parameters.AddWithValue("$from", fromStr);
            cmd.Parameters.AddWithValue("$to", toStr);

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // date() already yields 10-character text, and [..10] keeps that part as the
                // lookup key.
                var key = r.GetValue(0)?.ToString() ?? "";
                // Rows whose date text is shorter than yyyy-MM-dd are ignored, and days with no
                // row stay 0.
                if (key.Length >= 10)
                    map[key[..10]] = Convert.ToDecimal(r.GetValue(1));
            }
        }
        catch
        {
        }

        // The capacity equals the loop count, so the list always holds exactly days entries,
        // whether or not the query succeeded.
        var series = new List<double>(days);

        for (var i = 0; i < days; i++)
        {
            var day = start.AddDays(i);
            var k = day.ToString("yyyy-MM-dd");
            // Missing days stay 0 and values are rounded to 2 decimals before conversion to
            // double.
            series.Add(map.TryGetValue(k, out var v) ? (double)Math.Round(v, 2) : 0d);
        }

        return series;
    }

    /// <summary>
    /// All scalar helpers turn any error or NULL into 0. A missing table or column therefore reads
    /// as no data rather than failing.
    /// </summary>
    private static async Task<decimal> ScalarAsync(SqliteConnection c, string sql, CancellationToken ct)
    {
        // SQLite returns sums as integers or reals, and Convert.ToDecimal accepts both. The catch
        // also absorbs cancellation, so a cancelled token yields 0 rather than an exception.
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            var obj = await cmd.ExecuteScalarAsync(ct);
            if (obj is null || obj is DBNull)
                return 0m;

            return Convert.ToDecimal(obj);
        }
        catch
        {
            return 0m;
        }
    }

    /// <summary>
    /// Callers pass the bounds as yyyy-MM-dd text; they are bound to $from and $to, so the SQL must
    /// use those parameter names.
    /// </summary>
    private static async Task<decimal> ScalarAsync(
        SqliteConnection c,
        string sql,
        string from,
        string to,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$from", from);
            cmd.Parameters.AddWithValue("$to", to);
            var obj = await cmd.ExecuteScalarAsync(ct);
            if (obj is null || obj is DBNull)
                return 0m;

            return Convert.ToDecimal(obj);
        }
        catch
        {
            return 0m;
        }
    }

    /// <summary>
    /// Reads one row from users with no ORDER BY. A blank or missing name, an empty table or an
    /// error all give "Usuario".
    /// </summary>
    private static async Task<string> UserNameAsync(SqliteConnection c, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COALESCE(NULLIF(trim(name), ''), 'Usuario') FROM users LIMIT 1;";
            var obj = await cmd.ExecuteScalarAsync(ct);
            return obj?.ToString() ?? "Usuario";
        }
        catch
        {
            return "Usuario";
        }
    }

    /// <summary>
    /// Each label prefers the linked source's name, then the income's own source text, then
    /// "Ingreso". Grouping is by that label, so same-named sources merge, and the 8 largest are
    /// returned. Example: 300,000 out of 1,200,000 gives 25.0%.
    /// </summary>
    private static async Task<IReadOnlyList<ExecutiveNamedAmountRow>> IncomeSourcesAsync(
        SqliteConnection c,
        DateOnly from,
        DateOnly to,
        decimal totalIncome,
        CancellationToken ct)
    {
        var rows = new List<ExecutiveNamedAmountRow>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT COALESCE(s.name, i.source, 'Ingreso') AS label, COALESCE(SUM(i.amount),0)
                FROM incomes i
                LEFT JOIN income_sources s ON s.id = i.income_source_id
                WHERE date(i.received_at) BETWEEN $from AND $to
                GROUP BY label
                ORDER BY 2 DESC
                LIMIT 8;
                """;
            cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd"));

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Percentages are doubles with one decimal; at most 0.009 of total income makes
                // every share 0.
                var amount = Convert.ToDecimal(r.GetValue(1));
                // The share is taken of the period's total income, so the top 8 sources may sum to
                // less than 100%.
                var pct = totalIncome > 0.009m
                    ? Math.Round((double)(amount / totalIncome * 100m), 1)
                    : 0d;

                rows.Add(new ExecutiveNamedAmountRow
                {
                    Label = r.IsDBNull(0) ? "Ingreso" : r.GetString(0),
                    Amount = amount,
                    AmountLabel = FormatCop(amount),
                    Percentage = pct,
                });
            }
        }
        catch
        {
        }

        return rows;
    }

    /// <summary>
    /// Returns up to 8 active, completed or paused goals, active first and then by progress
    /// descending. The accumulated amount prefers current_amount, then accumulated_amount.
    /// </summary>
    private static async Task<IReadOnlyList<ExecutiveGoalRow>> GoalsAsync(SqliteConnection c, CancellationToken ct)
    {
        var rows = new List<ExecutiveGoalRow>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT title,
                       COALESCE(target_amount, 0),
                       COALESCE(current_amount, accumulated_amount, 0),
                       COALESCE(progress_percentage, 0),
                       COALESCE(status, 'active')
                FROM goals
                WHERE lower(COALESCE(status,'active')) IN ('active','completed','paused')
                ORDER BY CASE WHEN lower(COALESCE(status,'active'))='active' THEN 0 ELSE 1 END,
                         COALESCE(progress_percentage,0) DESC
                LIMIT 8;
                """;

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var progress = Convert.ToDouble(r.GetValue(3));
                // The switch compares the stored text exactly, so only lowercase "completed" and
                // "paused" get their own labels; other spellings show "En curso".
                var status = r.IsDBNull(4) ? "active" : r.GetString(4);

                rows.Add(new ExecutiveGoalRow
                {
                    Title = r.IsDBNull(0) ? "Objetivo" : r.GetString(0),
                    TargetLabel = FormatCop(Convert.ToDecimal(r.GetValue(1))),
                    AccumulatedLabel = FormatCop(Convert.ToDecimal(r.GetValue(2))),
                    ProgressPercent = progress,
                    StatusLabel = status switch
                    {
                        "completed" => "Completado",
                        "paused" => "Pausado",
                        _ => "En curso",
                    },
                });
            }
        }
        catch
        {
            // Fallback for schemas lacking accumulated_amount or a usable status. It reads any 8
            // goals, unfiltered, all labelled in progress.
            try
            {
                // The second query omits accumulated_amount and the status filter, so it reads
                // from any schema that has the remaining columns.
                await using var cmd2 = c.CreateCommand();
                cmd2.CommandText = """
                    SELECT title, COALESCE(target_amount,0), COALESCE(current_amount,0),
                           COALESCE(progress_percentage,0), COALESCE(status,'active')
                    FROM goals LIMIT 8;
                    """;

                await using var r2 = await cmd2.ExecuteReaderAsync(ct);
                while (await r2.ReadAsync(ct))
                    rows.Add(new ExecutiveGoalRow
                    {
                        Title = r2.IsDBNull(0) ? "Objetivo" : r2.GetString(0),
                        TargetLabel = FormatCop(Convert.ToDecimal(r2.GetValue(1))),
                        AccumulatedLabel = FormatCop(Convert.ToDecimal(r2.GetValue(2))),
                        ProgressPercent = Convert.ToDouble(r2.GetValue(3)),
                        StatusLabel = "En curso",
                    });
            }
            catch
            {
            }
        }

        return rows;
    }

    /// <summary>
    /// Lists up to 10 unarchived funds by balance, largest first. The balance prefers balance, then
    /// current_balance. Available prefers available_amount, then balance minus assigned: for
    /// example 5,000,000 minus 2,000,000 gives 3,000,000.
    /// </summary>
    private static async Task<IReadOnlyList<ExecutiveFundRow>> FundsAsync(SqliteConnection c, CancellationToken ct)
    {
        var rows = new List<ExecutiveFundRow>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT name,
                       COALESCE(balance, current_balance, 0),
                       COALESCE(assigned_amount, 0),
                       COALESCE(available_amount, balance - COALESCE(assigned_amount,0), 0),
                       COALESCE(rentability_percentage, 0)
                FROM capital_funds
                WHERE (is_archived IS NULL OR is_archived = 0)
                ORDER BY COALESCE(balance, current_balance, 0) DESC
                LIMIT 10;
                """;

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Formatted with es-CO, so 4.5 becomes "4,5%".
                var rent = Convert.ToDecimal(r.GetValue(4));
                rows.Add(new ExecutiveFundRow
                {
                    Name = r.IsDBNull(0) ? "Fondo" : r.GetString(0),
                    BalanceLabel = FormatCop(Convert.ToDecimal(r.GetValue(1))),
                    AssignedLabel = FormatCop(Convert.ToDecimal(r.GetValue(2))),
                    AvailableLabel = FormatCop(Convert.ToDecimal(r.GetValue(3))),
                    RentabilityLabel = rent.ToString("0.#", EsCo) + "%",
                });
            }
        }
        catch
        {
        }

        return rows;
    }

    /// <summary>
    /// Reads up to limit incomes and up to limit expenses in the window, newest first, then merges
    /// them and keeps the limit newest overall. Both queries select date() text, so rows carry no
    /// time of day.
    /// </summary>
    private static async Task<IReadOnlyList<ExecutiveMovementRow>> MovementsAsync(
        SqliteConnection c,
        DateOnly from,
        DateOnly to,
        int limit,
        CancellationToken ct)
    {
        var merged = new List<(DateTime When, ExecutiveMovementRow Row)>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT date(received_at), COALESCE(description, source, 'Ingreso'), COALESCE(amount,0)
                FROM incomes
                WHERE date(received_at) BETWEEN $from AND $to
                ORDER BY received_at DESC
                LIMIT $lim;
                """;
            cmd.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$lim", limit);

            // The using block closes the income reader before the expense command runs on the same
            // connection.
            await using (var r = await cmd.ExecuteReaderAsync(ct))
            {
                while (await r.ReadAsync(ct))
                {
                    var raw = r.GetValue(0)?.ToString();
                    // The text is parsed with the current culture. When parsing fails the row
                    // keeps MinValue, a null Date and a "—" label.
                    var when = DateTime.TryParse(raw, out var parsed) ? parsed : DateTime.MinValue;
                    var amount = Convert.ToDecimal(r.GetValue(2));

                    merged.Add((when, new ExecutiveMovementRow
                    {
                        Date = when == DateTime.MinValue ? null : DateOnly.FromDateTime(when.Date),
                        Amount = amount,
                        Currency = "COP",
                        Extra = "Único",
                        DateLabel = when == DateTime.MinValue ? "—" : when.ToString("dd/MM/yyyy", EsCo),
                        TypeLabel = "Ingreso",
                        Category = "Ingreso",
                        Description = r.IsDBNull(1) ? "Ingreso" : r.GetString(1),
                        AmountLabel = FormatCop(amount),
                        IsIncome = true,
                    }));
                }
            }

            // Expenses are listed regardless of payment status, unlike the cash-flow totals. An
            // unpaid expense can appear here without counting in the totals.
            await using var cmd2 = c.CreateCommand();
            cmd2.CommandText = """
                SELECT date(spent_at), COALESCE(description, category, 'Gasto'), COALESCE(amount,0)
                FROM expenses
                WHERE date(spent_at) BETWEEN $from AND $to
                ORDER BY spent_at DESC
                LIMIT $lim;
                """;
            cmd2.Parameters.AddWithValue("$from", from.ToString("yyyy-MM-dd"));
            cmd2.Parameters.AddWithValue("$to", to.ToString("yyyy-MM-dd"));
            cmd2.Parameters.AddWithValue("$lim", limit);

            await using var r2 = await cmd2.ExecuteReaderAsync(ct);
            while (await r2.ReadAsync(ct))
            {
                var raw = r2.GetValue(0)?.ToString();
                // Same parsing rule as the income rows: an unparsable date sorts last and shows a
                // dash.
                var when = DateTime.TryParse(raw, out var parsed) ? parsed : DateTime.MinValue;
                var amount = Convert.ToDecimal(r2.GetValue(2));

                merged.Add((when, new ExecutiveMovementRow
                {
                    Date = when == DateTime.MinValue ? null : DateOnly.FromDateTime(when.Date),
                    Amount = amount,
                    Currency = "COP",
                    Extra = "Único",
                    DateLabel = when == DateTime.MinValue ? "—" : when.ToString("dd/MM/yyyy", EsCo),
                    TypeLabel = "Gasto",
                    Category = "Gasto",
                    Description = r2.IsDBNull(1) ? "Gasto" : r2.GetString(1),
                    AmountLabel = FormatCop(amount),
                    IsIncome = false,
                }));
            }
        }
        catch
        {
        }

        // Each query is capped at the limit, then merged, sorted by date and capped again. Rows
        // that fail to parse sort last as MinValue. A failure in the expense query keeps the
        // incomes already read.
        return merged
            .OrderByDescending(x => x.When)
            .Take(limit)
            .Select(x => x.Row)
            .ToList();
    }

    /// <summary>
    /// Sums income and paid expenses per calendar month with two queries per month. Example:
    /// January 15 to March 10 gives a January point for the 15th–31st, a full February point and a
    /// March point for the 1st–10th.
    /// </summary>
    private static async Task<IReadOnlyList<ExecutiveTrendPoint>> TrendAsync(
        SqliteConnection c,
        DateOnly from,
        DateOnly to,
        CancellationToken ct)
    {
        var points = new List<ExecutiveTrendPoint>();
        var cursor = new DateOnly(from.Year, from.Month, 1);
        var end = new DateOnly(to.Year, to.Month, 1);
        // guard counts loop passes, so a custom range longer than 24 months shows only its first
        // 24 months.
        var guard = 0;

        // One point per calendar month touched by the range, capped at 24 points. The first and
        // last months are clipped to the range, so partial months show only in-range amounts.
        while (cursor <= end && guard++ < 24)
        {
            var monthStart = cursor;
            var monthEnd = monthStart.AddMonths(1).AddDays(-1);

            if (monthStart < from) monthStart = from;
            if (monthEnd > to) monthEnd = to;

            var income = await ScalarAsync(c,
                """
                SELECT COALESCE(SUM(amount),0) FROM incomes
                WHERE date(received_at) BETWEEN $from AND $to;
                """,
                monthStart.ToString("yyyy-MM-dd"),
                monthEnd.ToString("yyyy-MM-dd"),
                ct);

            var expenses = await ScalarAsync(c,
                """
                SELECT COALESCE(SUM(amount),0) FROM expenses
                WHERE payment_status = 'paid' AND date(spent_at) BETWEEN $from AND $to;
                """,
                monthStart.ToString("yyyy-MM-dd"),
                monthEnd.ToString("yyyy-MM-dd"),
                ct);

            points.Add(new ExecutiveTrendPoint
            {
                Label = cursor.ToString("MMM yy", EsCo),
                Income = income,
                Expenses = expenses,
                Flow = income - expenses,
            });

            cursor = cursor.AddMonths(1);
        }

        return points;
    }

    /// <summary>
    /// Turns the computed figures into short advice rows in a fixed order. Each note depends only
    /// on the arguments, and none queries the database.
    /// </summary>
    private static IReadOnlyList<ExecutiveInsightRow> BuildInsights(
        CashFlowSlice current,
        CashFlowSlice previous,
        IReadOnlyList<ExecutiveExpenseCategoryRow> categories,
        decimal netWorth,
        IReadOnlyList<ExecutiveGoalRow> goals,
        decimal savingsRate,
        int score,
        IReadOnlyList<ExecutiveNamedAmountRow> incomeSources)
    {
        // At most ten rows can be produced here, so the final cap of 8 drops up to two.
        var out_ = new List<ExecutiveInsightRow>();

        var fixedExp = categories.FirstOrDefault(c => c.Key == "necessary");
        // The percentage is the share of spent plus saved, so it falls as savings grow. 70% or
        // more is flagged as a warning.
        if (fixedExp is not null && fixedExp.Percentage > 0)
        {
            out_.Add(new ExecutiveInsightRow
            {
                Tone = fixedExp.Percentage >= 70 ? "warn" : "info",
                Title = "Gastos fijos / necesarios",
                Body = $"Tus gastos necesarios representan el {fixedExp.Percentage.ToString("0.#", EsCo)}% de la asignación del período.",
            });
        }

        // A percentage change in flow is reported only when the previous flow is non-zero. Its
        // sign uses |previous|, as in the KPIs.
        if (Math.Abs(previous.CashFlow) > 0.009m)
        {
            // Example: a previous flow of 100,000 and a current flow of 150,000 give +50.0%;
            // 100,000 to −50,000 gives −150.0%.
            var delta = Math.Round((current.CashFlow - previous.CashFlow) / Math.Abs(previous.CashFlow) * 100m, 1);
            out_.Add(new ExecutiveInsightRow
            {
                Tone = delta >= 0 ? "good" : "warn",
                Title = "Flujo de caja",
                Body = delta >= 0
                    ? $"El flujo de caja aumentó un {delta.ToString("0.#", EsCo)}% vs el período anterior."
                    : $"El flujo de caja cayó un {Math.Abs(delta).ToString("0.#", EsCo)}% vs el período anterior.",
            });
        }

        // Low-savings advice needs positive income. Rates from 10 to under 20 produce neither
        // message.
        if (savingsRate < 10 && current.Income > 0)
        {
            out_.Add(new ExecutiveInsightRow
            {
                Tone = "warn",
                Title = "Ahorro bajo",
                Body = $"La tasa de ahorro del período es {savingsRate.ToString("0.#", EsCo)}%. Idealmente apunta a ≥ 15%.",
            });
        }
        else if (savingsRate >= 20)
        {
            out_.Add(new ExecutiveInsightRow
            {
                Tone = "good",
                Title = "Ahorro saludable",
                Body = $"Estás ahorrando el {savingsRate.ToString("0.#", EsCo)}% de tus ingresos en este período.",
            });
        }

        var luxury = categories.FirstOrDefault(c => c.Key == "luxury");
        if (luxury is not null && luxury.Amount > 0 && current.Expenses > 0)
        {
            // Rounded to whole units before the 1,000 threshold check.
            var savingsIfTrimmed = Math.Round(luxury.Amount * 0.35m, 0);
            // Suggested only when a 35% cut is worth at least 1,000. For example, 4,000 in
            // luxuries gives 1,400.
            if (savingsIfTrimmed >= 1000m)
            {
                out_.Add(new ExecutiveInsightRow
                {
                    Tone = "info",
                    Title = "Oportunidad en lujos",
                    Body = $"Puedes liberar aproximadamente {FormatCop(savingsIfTrimmed)} reduciendo un 35% en Lujos.",
                });
            }
        }

        // This can pick the savings slice itself, so the advice may suggest trimming "Ahorro".
        var top = categories.OrderByDescending(c => c.Percentage).FirstOrDefault();
        if (top is not null && top.Percentage >= 25)
        {
            // Example: a top category of 400,000 gives a 20% trim of 80,000.
            var trim = Math.Round(top.Amount * 0.2m, 0);
            out_.Add(new ExecutiveInsightRow
            {
                Tone = "info",
                Title = "Concentración de gasto",
                Body = $"{top.Label} concentra el {top.Percentage.ToString("0.#", EsCo)}%. Recortar 20% liberaría cerca de {FormatCop(trim)}.",
            });
        }

        // Always added, whatever the net worth value, including 0 or negative.
        out_.Add(new ExecutiveInsightRow
        {
            Tone = "info",
            Title = "Patrimonio neto",
            Body = $"Tu patrimonio neto actual es {FormatCop(netWorth)}.",
        });

        // The first two goals in GoalsAsync order, so active goals come first; 70% or more is
        // marked good.
        foreach (var goal in goals.Take(2))
        {
            out_.Add(new ExecutiveInsightRow
            {
                Tone = goal.ProgressPercent >= 70 ? "good" : "info",
                Title = $"Objetivo: {goal.Title}",
                Body = $"Has cumplido el {Math.Round(goal.ProgressPercent, 0)}% de la meta.",
            });
        }

        if (incomeSources.Count > 0)
        {
            // The first source is the largest by amount because of the ORDER BY in
            // IncomeSourcesAsync.
            var top2 = incomeSources[0];
            out_.Add(new ExecutiveInsightRow
            {
                Tone = "info",
                Title = "Fuente principal de ingreso",
                Body = $"{top2.Label} aporta el {top2.Percentage.ToString("0.#", EsCo)}% de los ingresos del período ({top2.AmountLabel}).",
            });
        }

        // Always added last, so it is the first note the cap of 8 drops.
        out_.Add(new ExecutiveInsightRow
        {
            Tone = score >= 60 ? "good" : "warn",
            Title = "Score financiero",
            Body = $"Tu score del período es {score}/100 ({ScoreLabel(score)}).",
        });

        // Insights are added in priority order and capped at 8. With many earlier entries, the
        // goal, income-source or score notes are dropped first from the end.
        return out_.Take(8).ToList();
    }

    /// <summary>
    /// "C0" shows whole units with es-CO grouping. The generic currency sign "¤" is replaced with
    /// "$", and " COP" is appended to every amount, including negative ones.
    /// </summary>
    private static string FormatCop(decimal amount) =>
        amount.ToString("C0", EsCo).Replace("¤", "$", StringComparison.Ordinal) + " COP";

    /// <summary>
    /// Shows the day, the abbreviated Spanish month name and the four-digit year, with no time of
    /// day.
    /// </summary>
    private static string FormatDateLabel(DateOnly d) =>
        d.ToDateTime(TimeOnly.MinValue).ToString("d MMM yyyy", EsCo);
}
