namespace Galnovex.Application.ReadModels;

/// <summary>Compact list card; Title, MetaLine and DetailBody are the row's Primary, Secondary and Tertiary.</summary>
public sealed class ModuleRowCardVm : ModuleListRow
{
    public string Title { get => Primary; init => Primary = value; }
    public string MetaLine { get => Secondary; init => Secondary = value; }
    public string? DetailBody { get => Tertiary; init => Tertiary = value ?? ""; }
    public string AmountLabel { get; init; } = "";
    public bool IsPositive { get; init; }
}

/// <summary>Habits board: habit rows, category rows and the texts around them.</summary>
public sealed record HabitBoardBlock(
    IReadOnlyList<ModuleListRow> Rows,
    IReadOnlyList<ModuleListRow> CategoryRows,
    IReadOnlyList<ModuleListRow> JournalRows,
    string StreakLabel,
    string CategoryPulse,
    string Notice,
    string SearchPlaceholder,
    IReadOnlyList<string> CategoryFilters);

public sealed class JournalCategoryRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string? Color { get; init; }
    public string? Icon { get; init; }
}

/// <summary>Journal section chip (all, recent, favorites) with its badge.</summary>
public sealed class JournalSectionFilterToken
{
    public string Id { get; init; } = "";
    public string Label { get; init; } = "";
    public int BadgeCount { get; init; }
    public bool Active { get; init; }
    public string BadgeVariant { get; init; } = "";
}

/// <summary>Journal mood chip.</summary>
public sealed class JournalMoodFilterToken
{
    public string Code { get; init; } = "";
    public string Label { get; init; } = "";
    public string Emoji { get; init; } = "";
    public string Variant { get; init; } = "";
    public bool Active { get; init; }
}
