/*
 * Holds the dashboard's data as plain objects whose properties are set only at construction: a
 * root model with a latest snapshot, period figures, lists of funds, goals, debts, recent
 * movements, upcoming payments, expense categories, projects and habits, a monthly trend, setup
 * progress and backup status. Every list defaults to empty and every nested object to a new
 * instance, so readers need null checks only on Snapshot, Status, ErrorMessage and the nullable
 * figures. Money is decimal, while chart values and percentages are double.
 */
using Galnovex.Application.Dashboard;

namespace Galnovex.Application.ReadModels;

/// <summary>Dashboard data read from the local database, with engine figures and status laid over it.</summary>
public sealed class LiveDashboardReadModel
{
    public bool DatabaseFound { get; init; }
    public string SourceLabel { get; init; } = "";
    public string DatabasePath { get; init; } = "";
    public string TodayLabel { get; init; } = "";
    public string? ErrorMessage { get; init; }
    public string PeriodHint { get; init; } = "";
    /// <summary>
    /// Defaults to the Spanish "Usuario", so the greeting still shows a name when none is set.
    /// </summary>
    public string UserDisplayName { get; init; } = "Usuario";
    /// <summary>
    /// The COP default matches the Currency defaults of the snapshot, goal and debt rows, so an
    /// unset row reads in the same currency as the board.
    /// </summary>
    public string BaseCurrency { get; init; } = "COP";
    /// <summary>
    /// Nullable rather than defaulted, so having no stored snapshot stays distinct from a snapshot
    /// whose figures are all missing.
    /// </summary>
    public SnapshotStrip? Snapshot { get; init; }
    public PeriodKpis Period { get; init; } = new();
    public IReadOnlyList<FundRow> Funds { get; init; } = [];
    public IReadOnlyList<GoalRow> Goals { get; init; } = [];
    public IReadOnlyList<DebtRow> Debts { get; init; } = [];
    public IReadOnlyList<CashEventRow> RecentCash { get; init; } = [];
    public IReadOnlyList<UpcomingDueRow> UpcomingDues { get; init; } = [];
    public TrendSeries Trend { get; init; } = new();
    public IReadOnlyList<ExpenseCategoryRow> ExpenseCategories { get; init; } = [];
    public IReadOnlyList<ProjectRow> Projects { get; init; } = [];
    public IReadOnlyList<HabitRow> Habits { get; init; } = [];
    public SetupProgress Setup { get; init; } = new();
    public BackupSyncInfo BackupSync { get; init; } = new();
    public DashboardStatusTeaser? Status { get; init; }
    public decimal SavingsRate { get; init; }
    /// <summary>
    /// The three engine values are nullable, so a null keeps "not supplied" apart from a real zero;
    /// they are separate from Snapshot.AvailableCapital and Period.
    /// </summary>
    public decimal? EngineAvailableCapital { get; init; }
    public decimal? EngineGrossLiquidity { get; init; }
    public bool? EngineIdentityOk { get; init; }
}

/// <summary>Latest stored financial snapshot; every figure may be missing.</summary>
public sealed class SnapshotStrip
{
    public string? SnapshotDate { get; init; }
    public decimal? NetWorth { get; init; }
    public decimal? CashFlow { get; init; }
    public decimal? TotalDebts { get; init; }
    public decimal? AvailableCapital { get; init; }
    public string Currency { get; init; } = "COP";
}

/// <summary>Figures of the selected period; CashFlow is income minus expenses.</summary>
public sealed class PeriodKpis
{
    public decimal MonthIncome { get; init; }
    public decimal YearIncome { get; init; }
    public decimal MonthExpenses { get; init; }
    public decimal PendingUtility { get; init; }
    public decimal TotalAssets { get; init; }
    public decimal ReservedVaults { get; init; }
    /// <summary>
    /// Computed on every read and never stored, so it always matches the two fields; e.g. income
    /// 5,000,000 and expenses 3,200,000 give 1,800,000, and it goes negative when expenses exceed
    /// income.
    /// </summary>
    public decimal CashFlow => MonthIncome - MonthExpenses;
}

/// <summary>Monthly series for the trend chart, one value per label.</summary>
public sealed class TrendSeries
{
    public IReadOnlyList<string> Labels { get; init; } = [];
    /// <summary>
    /// Income, Expenses, CashFlow and Savings are read by index against Labels; the type itself
    /// does not check that their lengths match.
    /// </summary>
    public IReadOnlyList<double> Income { get; init; } = [];
    public IReadOnlyList<double> Expenses { get; init; } = [];
    public IReadOnlyList<double> CashFlow { get; init; } = [];
    public IReadOnlyList<double> Savings { get; init; } = [];
}

/// <summary>Recent income (positive) or expense (negative) movement.</summary>
public sealed class CashEventRow
{
    public string Fecha { get; init; } = "";
    public string Concepto { get; init; } = "";
    /// <summary>
    /// The sign carries the direction, so a sum of Monto over the list gives the net of the shown
    /// movements.
    /// </summary>
    public decimal Monto { get; init; }
    public string Tipo { get; init; } = "";
}

/// <summary>Expense category with its share of the period's paid expenses.</summary>
public sealed class ExpenseCategoryRow
{
    public string Label { get; init; } = "";
    public decimal Amount { get; init; }
    /// <summary>
    /// Percent is a double kept apart from the decimal Amount; it is not recomputed from Amount
    /// here.
    /// </summary>
    public double Percent { get; init; }
}

/// <summary>Capital fund with its latest balance.</summary>
public sealed class FundRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string? Color { get; init; }
    public decimal? BalanceAfter { get; init; }
}

/// <summary>Goal progress.</summary>
public sealed class GoalRow
{
    public long Id { get; init; }
    public string Title { get; init; } = "";
    public decimal CurrentAmount { get; init; }
    public decimal TargetAmount { get; init; }
    public string Status { get; init; } = "";
    public string Currency { get; init; } = "COP";
    /// <summary>
    /// Held as text, not as a date, so it is shown as given and must be parsed before any date
    /// arithmetic.
    /// </summary>
    public string? TargetDate { get; init; }
}

/// <summary>Debt with its remaining balance.</summary>
public sealed class DebtRow
{
    public long Id { get; init; }
    public string Creditor { get; init; } = "";
    public decimal RemainingBalance { get; init; }
    public string Status { get; init; } = "";
    public int Priority { get; init; }
    public string Currency { get; init; } = "COP";
}

/// <summary>In-progress project with quote, costs and margin.</summary>
public sealed class ProjectRow
{
    public string Name { get; init; } = "";
    public string Client { get; init; } = "";
    public string Status { get; init; } = "";
    public decimal Quote { get; init; }
    public decimal Costs { get; init; }
    public decimal Utility { get; init; }
    public double MarginPercent { get; init; }
}

/// <summary>Upcoming payment: kind is "expense", "debt" or "goal"; DueAt is yyyy-MM-dd.</summary>
public sealed class UpcomingDueRow
{
    public string Kind { get; init; } = "";
    public string KindLabel { get; init; } = "";
    public string Description { get; init; } = "";
    public decimal Amount { get; init; }
    /// <summary>
    /// Because the text is fixed-width yyyy-MM-dd, an ordinal string sort gives date order, e.g.
    /// "2024-03-09" before "2024-10-01".
    /// </summary>
    public string DueAt { get; init; } = "";
}

/// <summary>Habit with its target text.</summary>
public sealed class HabitRow
{
    public string Name { get; init; } = "";
    public string Meta { get; init; } = "";
}

/// <summary>Initial setup checklist progress on the dashboard.</summary>
public sealed class SetupProgress
{
    public bool Complete { get; init; }
    /// <summary>
    /// Configured, Total and Percentage are stored independently rather than derived, unlike
    /// PeriodKpis.CashFlow.
    /// </summary>
    public int Configured { get; init; }
    public int Total { get; init; }
    public int Percentage { get; init; }
    public IReadOnlyList<SettingsReadinessItem> Items { get; init; } = [];
}

/// <summary>Backup and cloud sync line on the dashboard.</summary>
public sealed class BackupSyncInfo
{
    /// <summary>
    /// The defaults "idle", "Solo local", "Sin copias todavía" and Ok false together describe a
    /// device with no backup made yet.
    /// </summary>
    public string Status { get; init; } = "idle";
    public string StatusLabel { get; init; } = "Solo local";
    public string? LastBackupAt { get; init; }
    public string? LastCloudAt { get; init; }
    public string? Provider { get; init; }
    public string MetaLine { get; init; } = "Sin copias todavía";
    public bool Ok { get; init; }
}
