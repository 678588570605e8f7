/*
 * Records that set each module's desktop summary beside its mobile summary. They include KPI tiles
 * with a tone, per-module rows with status, summaries and a gap note, and titled sections grouping
 * those rows.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileMirrorMapKpi
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    public required string Tone { get; init; }
}

public sealed class MobileMirrorMapItem
{
    public required string Module { get; init; }
    public required string DesktopRoute { get; init; }
    public required string StatusLabel { get; init; }
    public required string StatusTone { get; init; }
    public required string DesktopSummary { get; init; }
    public required string MobileSummary { get; init; }
    public required string GapNote { get; init; }
    /// <summary>
    /// CanNavigate is the only optional member of the row and defaults to false. A row built
    /// without it reports false.
    /// </summary>
    public bool CanNavigate { get; init; }
}

public sealed class MobileMirrorMapSection
{
    public required string Title { get; init; }
    public required IReadOnlyList<MobileMirrorMapItem> Items { get; init; }
}
