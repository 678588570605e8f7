/*
 * Bundles a habit's time, duration, weekday, reminder, priority, difficulty and motivation
 * settings into one immutable record, with a shared default instance.
 */
using System.Collections.Generic;
using Galnovex.Domain.Finance;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Immutable payload bundling planning/reminder configuration for a habit.
/// </summary>
public sealed record HabitPlanningData(
    string? TimeOfDay,
    string? Time,
    decimal DurationValue,
    string DurationUnit,
    IReadOnlyList<int> Weekdays,
    bool ReminderEnabled,
    string? ReminderOffset,
    string Priority,
    string Difficulty,
    string? Motivation)
{
    /// <summary>
    /// This one instance is created once and returned on every read. Its Weekdays array sits behind
    /// IReadOnlyList, so callers cannot add or remove days.
    /// </summary>
    public static HabitPlanningData Defaults { get; } = new(
        TimeOfDay: "morning",
        Time: "07:00",
        DurationValue: 30m,
        DurationUnit: "minutes",
        Weekdays: new[] { 1, 2, 3, 4, 5 },
        ReminderEnabled: false,
        ReminderOffset: "at_time",
        Priority: "medium",
        Difficulty: "easy",
        Motivation: null);
}
