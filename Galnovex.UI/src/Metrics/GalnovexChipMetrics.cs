namespace Galnovex.UI.Metrics;

/// <summary>
/// Chip/numeric-badge measurements kept in one place so chips and badges stay consistent.
/// </summary>
public static class GalnovexChipMetrics
{
    /// <summary>
    /// Shared by chips and numeric badges, so changing it changes both.
    /// </summary>
    public const double LabelCornerRadius = 8;
}
