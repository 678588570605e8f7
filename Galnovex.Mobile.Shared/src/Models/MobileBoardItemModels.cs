/*
 * Immutable view models for dashboard board cards: KPI tiles with an optional sparkline, labelled
 * metric rows and diagnosis insight lines. Each one carries text that is already formatted, plus
 * hex color and icon strings, so a view can bind it directly without computing anything.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileBoardKpiItem
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    public string Key { get; init; } = "";
    public string Hint { get; init; } = "";
    public string Icon { get; init; } = "";
    public string IconBackground { get; init; } = "#E7F6F0";
    public string IconTint { get; init; } = "#159A91";
    public string ValueColor { get; init; } = "#111827";
    public string HintColor { get; init; } = "#6B7280";
    public IReadOnlyList<double> Sparkline { get; init; } = Array.Empty<double>();
    /// <summary>
    /// A line needs at least two points, so a series of zero or one value reports no sparkline. For
    /// example, [5] gives false and [5, 8] gives true.
    /// </summary>
    public bool HasSparkline => Sparkline.Count >= 2;
}

public sealed class MobileBoardMetricItem
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    public bool Danger { get; init; }
    public string ValueColor { get; init; } = "#111827";
}

public sealed class MobileDiagnosisInsightItem
{
    public required string Text { get; init; }
    public string Level { get; init; } = "info";
    public string Icon { get; init; } = "alert-circle";
    public string IconBackground { get; init; } = "#E8F0FE";
    public string IconTint { get; init; } = "#4B83E5";
}
