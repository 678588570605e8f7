/*
 * Holds a period's executive report as init-only objects: flags and labels for the period, KPI
 * cards, cash flow for the current and an optional previous period, and lists of rows for
 * allocation, sources, goals, funds, insights, movements and the monthly trend. Every amount also
 * has a text label beside it, and no total or percentage is recomputed here. As a result, the
 * figures and their labels stay consistent only if the builder keeps them so.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>Executive report for a period: KPIs, cash flow, expense allocation, sources, goals, funds, movements and trend.</summary>
public sealed class ExecutiveReportReadModel
{
    /// <summary>
    /// DatabaseFound and HasSufficientData default to false, and EmptyMessage and ErrorMessage to
    /// null.
    /// </summary>
    public bool DatabaseFound { get; init; }
    public bool HasSufficientData { get; init; }
    public string? EmptyMessage { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// Defaults to "month"; any string is accepted.
    /// </summary>
    public string Period { get; init; } = "month";
    /// <summary>
    /// From and To are DateOnly.MinValue unless set, and FromLabel, ToLabel and RangeLabel are
    /// separate text.
    /// </summary>
    public DateOnly From { get; init; }
    public DateOnly To { get; init; }
    public string PeriodLabel { get; init; } = "";
    public string FromLabel { get; init; } = "";
    public string ToLabel { get; init; } = "";
    public string RangeLabel { get; init; } = "";
    /// <summary>
    /// Defaults to false; it is stored apart from PreviousCashFlow.
    /// </summary>
    public bool Compare { get; init; }
    public string GeneratedAt { get; init; } = "";
    public string UserDisplayName { get; init; } = "";
    public string AppVersion { get; init; } = "";
    /// <summary>
    /// Defaults to the Spanish label "Vista Ejecutiva".
    /// </summary>
    public string ReportTypeLabel { get; init; } = "Vista Ejecutiva";
    public IReadOnlyList<ExecutiveKpiRow> Kpis { get; init; } = [];
    public IReadOnlyList<ExecutiveExpenseCategoryRow> ExpenseCategories { get; init; } = [];
    /// <summary>
    /// Stored on its own, not summed from ExpenseCategories.
    /// </summary>
    public decimal ExpenseTotal { get; init; }
    public string ExpenseTotalLabel { get; init; } = "";
    public ExecutiveCashFlowBlock CashFlow { get; init; } = new();
    /// <summary>
    /// Nullable, unlike CashFlow, which starts as a new instance.
    /// </summary>
    public ExecutiveCashFlowBlock? PreviousCashFlow { get; init; }
    public IReadOnlyList<ExecutiveNamedAmountRow> IncomeSources { get; init; } = [];
    public IReadOnlyList<ExecutiveGoalRow> Goals { get; init; } = [];
    public IReadOnlyList<ExecutiveFundRow> Funds { get; init; } = [];
    public IReadOnlyList<ExecutiveInsightRow> Insights { get; init; } = [];
    public IReadOnlyList<ExecutiveMovementRow> Movements { get; init; } = [];
    public IReadOnlyList<ExecutiveTrendPoint> Trend { get; init; } = [];
    /// <summary>
    /// A decimal with SavingsRateLabel as its text; the two are set separately.
    /// </summary>
    public decimal SavingsRate { get; init; }
    public string SavingsRateLabel { get; init; } = "";
    public string FinancialHealthLabel { get; init; } = "";
}

/// <summary>KPI card: formatted value, variation against the previous period and a sparkline.</summary>
public sealed class ExecutiveKpiRow
{
    public string Key { get; init; } = "";
    public string Title { get; init; } = "";
    public string Display { get; init; } = "";
    public string Tone { get; init; } = "";
    public string IconGlyph { get; init; } = "";
    public string VariationLabel { get; init; } = "";
    /// <summary>"up", "down" or "flat".</summary>
    public string Trend { get; init; } = "flat";
    /// <summary>
    /// Separate from Trend, so the direction of a change and whether it is good are set
    /// independently.
    /// </summary>
    public bool Positive { get; init; }
    public string? ScoreLabel { get; init; }
    /// <summary>
    /// Defaults to an empty list of doubles, while report amounts are decimal.
    /// </summary>
    public IReadOnlyList<double> Sparkline { get; init; } = [];
}

/// <summary>Expense (or savings) share of the period allocation.</summary>
public sealed class ExecutiveExpenseCategoryRow
{
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    public decimal Amount { get; init; }
    public string AmountLabel { get; init; } = "";
    /// <summary>
    /// Percentage is a double. Color defaults to the hex color "#94A3B8".
    /// </summary>
    public double Percentage { get; init; }
    public string Color { get; init; } = "#94A3B8";
}

/// <summary>Income, expenses and net flow of a period.</summary>
public sealed class ExecutiveCashFlowBlock
{
    public decimal Income { get; init; }
    public decimal Expenses { get; init; }
    /// <summary>
    /// Stored, not computed from Income minus Expenses.
    /// </summary>
    public decimal Net { get; init; }
    public string IncomeLabel { get; init; } = "";
    public string ExpensesLabel { get; init; } = "";
    public string NetLabel { get; init; } = "";
}

/// <summary>Named amount with its share, such as an income source.</summary>
public sealed class ExecutiveNamedAmountRow
{
    public string Label { get; init; } = "";
    public decimal Amount { get; init; }
    public string AmountLabel { get; init; } = "";
    public double Percentage { get; init; }
}

/// <summary>Goal progress line.</summary>
public sealed class ExecutiveGoalRow
{
    public string Title { get; init; } = "";
    public string TargetLabel { get; init; } = "";
    public string AccumulatedLabel { get; init; } = "";
    /// <summary>
    /// A double percentage with StatusLabel as separate text.
    /// </summary>
    public double ProgressPercent { get; init; }
    public string StatusLabel { get; init; } = "";
}

/// <summary>Capital fund line.</summary>
public sealed class ExecutiveFundRow
{
    public string Name { get; init; } = "";
    public string BalanceLabel { get; init; } = "";
    public string AssignedLabel { get; init; } = "";
    public string AvailableLabel { get; init; } = "";
    public string RentabilityLabel { get; init; } = "";
}

/// <summary>Observation about the period; Tone is "good", "info" or "warn".</summary>
public sealed class ExecutiveInsightRow
{
    /// <summary>
    /// Defaults to "info".
    /// </summary>
    public string Tone { get; init; } = "info";
    public string Title { get; init; } = "";
    public string Body { get; init; } = "";
}

/// <summary>Income or expense movement of the period.</summary>
public sealed class ExecutiveMovementRow
{
    /// <summary>
    /// Nullable, while DateLabel defaults to an empty string.
    /// </summary>
    public DateOnly? Date { get; init; }
    public decimal Amount { get; init; }
    /// <summary>
    /// Defaults to the ISO 4217 code COP.
    /// </summary>
    public string Currency { get; init; } = "COP";
    public string Extra { get; init; } = "";
    public string DateLabel { get; init; } = "";
    public string TypeLabel { get; init; } = "";
    public string Category { get; init; } = "";
    public string Description { get; init; } = "";
    public string AmountLabel { get; init; } = "";
    /// <summary>
    /// Defaults to false, so a row without it is treated as not income; TypeLabel is set
    /// separately.
    /// </summary>
    public bool IsIncome { get; init; }
}

/// <summary>Monthly income, expenses and flow.</summary>
public sealed class ExecutiveTrendPoint
{
    public string Label { get; init; } = "";
    public decimal Income { get; init; }
    public decimal Expenses { get; init; }
    /// <summary>
    /// Stored on its own, not computed from Income and Expenses.
    /// </summary>
    public decimal Flow { get; init; }
}
