namespace Galnovex.Domain.Finance;

/// <summary>
/// Immutable data bundle that describes create/update operations for habits.
/// </summary>
public sealed record HabitWriteData(
    string Name,
    string? Description,
    long? CategoryId,
    string? Icon,
    string? Color,
    decimal? TargetValue,
    string? Unit,
    long? GoalId,
    decimal ProgressContribution,
    HabitPlanningData Planning,
    bool IsArchived = false);
