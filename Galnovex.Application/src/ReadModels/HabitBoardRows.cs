/*
 * Declares the read-only rows for habit cards, journal summary figures, weekly statistics and
 * achievements; each is an init-only container with defaults and no logic.
 */
namespace Galnovex.Application.ReadModels;
public sealed class HabitCardRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Icon { get; init; } = "check-circle";
    public string Color { get; init; } = "#6D5DF6";
    public long? CategoryId { get; init; }
    public string CategoryName { get; init; } = "Sin categoría";
    public string CategoryColor { get; init; } = "#6D5DF6";
    public int Streak { get; init; }
    public bool TodayCompleted { get; init; }
    public double ProgressPct { get; init; }
    public bool IsArchived { get; init; }
    /// <summary>
    /// The type sets no length on WeekDone, and an unset row has an empty list, so readers must not
    /// assume a fixed count of entries.
    /// </summary>
    public IReadOnlyList<bool> WeekDone { get; init; } = Array.Empty<bool>();
    public string Unit { get; init; } = "hours";
    /// <summary>
    /// Planning starts from HabitPlanningData.Defaults rather than null, so readers can use it
    /// without a null check when the initializer leaves it out.
    /// </summary>
    public Domain.Finance.HabitPlanningData Planning { get; init; } = Domain.Finance.HabitPlanningData.Defaults;
    public long? GoalId { get; init; }
    public string? GoalTitle { get; init; }
    public decimal ProgressContribution { get; init; }
    public decimal? TargetValue { get; init; }
}
public sealed class HabitJournalSummaryRow
{
    public int CurrentStreak { get; init; }
    public double WeeklyCompletion { get; init; }
    public int BestStreak { get; init; }
    public int ActiveHabits { get; init; }
}
public sealed class HabitStatsWeekPoint
{
    /// <summary>
    /// WeekStart and WeekEnd are plain strings defaulting to empty, so no date format or ordering
    /// is checked here.
    /// </summary>
    public string WeekStart { get; init; } = "";
    public string WeekEnd { get; init; } = "";
    public double CompletionPct { get; init; }
}
public sealed class HabitStatsRow
{
    public int TotalCompletedLogs { get; init; }
    public int LongestStreak { get; init; }
    public double SuccessRate { get; init; }
    public double EstimatedHours { get; init; }
    public IReadOnlyList<HabitStatsWeekPoint> WeeklySeries { get; init; } = Array.Empty<HabitStatsWeekPoint>();
}
public sealed class HabitAchievementRow
{
    public string Title { get; init; } = "";
    /// <summary>
    /// Unlocked is stored apart from Progress and Target, and this class does not compare them.
    /// </summary>
    public bool Unlocked { get; init; }
    public int Progress { get; init; }
    public int Target { get; init; }
}
