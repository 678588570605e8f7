/*
 * Defines shared row shapes for list and chart views: per-source income totals, donut slices,
 * action buttons and a generic list row. All values are set at construction through init
 * accessors, and none of these types computes anything.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>
/// This is a record, so two rows with equal property values compare equal, unlike the classes
/// below.
/// </summary>
public sealed record IncomeSourceDetailRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public string Icon { get; init; } = "wallet";
    public bool IsActive { get; init; } = true;
    public int SortOrder { get; init; }
    public decimal Total { get; init; }
    public decimal Month { get; init; }
    public int Count { get; init; }
    public double Share { get; init; }
    /// <summary>
    /// TrendPercent is nullable, so an unset trend stays distinct from 0.
    /// </summary>
    public float? TrendPercent { get; init; }
    public string LastLabel { get; init; } = "—";
    public long LastTimestamp { get; init; }
}

public sealed class DonutSlice
{
    public decimal Amount { get; init; }
    public double Percent { get; init; }
    public string Label { get; init; } = "";
    public string Color { get; init; } = "";
}

public sealed class ModuleAction
{
    public string Id { get; init; } = "";
    public string Label { get; init; } = "";
    public string Icon { get; init; } = "";
    public bool IsPrimary { get; init; }
    public bool IsDestructive { get; init; }
}

/// <summary>
/// Unlike the other rows here, this class is not sealed. The Journal-prefixed fields share the row
/// type with the generic Primary, Secondary and Tertiary slots.
/// </summary>
public class ModuleListRow
{
    public long Id { get; init; }
    public string Primary { get; init; } = "";
    public string Secondary { get; init; } = "";
    public string Tertiary { get; init; } = "";
    public decimal Amount { get; init; }
    public DateTime? Date { get; init; }
    public string Status { get; init; } = "";
    public string Color { get; init; } = "";
    public string Icon { get; init; } = "";
    public string Label { get; init; } = "";
    public string Meta { get; init; } = "";
    public string JournalMoodLabel { get; init; } = "";
    public string JournalMoodEmoji { get; init; } = "";
    public string JournalMoodColor { get; init; } = "";
    public int JournalWords { get; init; }
    public string JournalTags { get; init; } = "";
    public bool JournalIsFavorite { get; init; }
}
