/*
 * A goal row for list screens. It holds formatted labels plus a raw progress percent, which is
 * clamped into a 0–1 fraction for the progress bar.
 */
namespace Galnovex.Mobile.Shared.Models;

/// <summary>A goal row with its progress summary.</summary>
public sealed class MobileGoalListItem
{
    public long Id { get; init; }
    public required string Title { get; init; }
    public required string ProgressLabel { get; init; }
    public required string AmountLabel { get; init; }
    public double ProgressPercent { get; init; }
    /// <summary>
    /// 62.5 gives 0.625, 120 gives 1 and a negative value gives 0. ProgressDisplay is a separate
    /// string and is not limited by this clamp.
    /// </summary>
    public double ProgressFraction => Math.Clamp(ProgressPercent / 100d, 0d, 1d);
    public bool IsArchived { get; init; }
    public string CurrentLabel { get; init; } = "";
    public string TargetLabel { get; init; } = "";
    public string ProgressDisplay { get; init; } = "0%";
    public string LucideIcon { get; init; } = "target";
    public string Color { get; init; } = "#65BA9A";
    public string DateLabel { get; init; } = "";
    public string StatusLabel { get; init; } = "";
    public string Glyph { get; init; } = "O";
}
