/*
 * Converts vault progress to 0–1 fractions and supplies count text and badge colours for the vault
 * screens.
 */
using System.Globalization;

namespace Galnovex.Mobile.Shared.Presentation;

public static class MobileVaultPresentation
{
    public static double ToProgressFraction(double progressPct)
        => Math.Clamp(progressPct / 100d, 0d, 1d);

    /// <summary>
    /// Accepts labels like "45,5 %": the percent sign is dropped and the comma becomes a point,
    /// giving 0.455. Blank or unparsable text gives 0, and results are clamped, so "150%" gives 1.
    /// </summary>
    public static double ParseLabelToFraction(string label)
    {
        if (string.IsNullOrWhiteSpace(label)) return 0d;
        var raw = label.Trim().TrimEnd('%').Trim().Replace(',', '.');
        return !double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var pct)
            ? 0d
            : Math.Clamp(pct / 100d, 0d, 1d);
    }

    public static string FormatActiveCount(int activeCount)
        => activeCount == 1 ? "1 activa" : $"{activeCount} activas";

    public static string ResolveBadgeBackground(string status)
        => string.Equals(status, "archived", StringComparison.OrdinalIgnoreCase) ? "#F3F4F6" : "#E7F6F0";

    public static string ResolveBadgeForeground(string status)
        => string.Equals(status, "archived", StringComparison.OrdinalIgnoreCase) ? "#6B7280" : "#159A91";

    public static string SoftBackgroundFromColor(string colorHex)
    {
        var raw = (colorHex ?? "").Trim();
        // Only a seven-character #RRGGBB string gets two hex digits appended; any other input
        // falls back to #E7F6F0.
        return raw.Length == 7 && raw[0] == '#' ? raw + "22" : "#E7F6F0";
    }
}
