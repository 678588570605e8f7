/*
 * Maps a supplier's status key to a Spanish label and picks an icon from keywords in its name.
 */
namespace Galnovex.Mobile.Shared.Presentation;

public static class MobileSupplierPresentation
{
    /// <summary>
    /// Matching is case-insensitive, and null or any other key reads as "Activa".
    /// </summary>
    public static string StatusLabel(string statusKey)
        => string.Equals(statusKey, "archived", StringComparison.OrdinalIgnoreCase)
            ? "Archivada"
            : string.Equals(statusKey, "inactive", StringComparison.OrdinalIgnoreCase)
                ? "Inactiva"
                : "Activa";

    public static string ResolveIcon(string name)
    {
        var normalized = (name ?? "").ToLowerInvariant();
        // The first match wins, so "Banco Market" gives landmark.
        if (normalized.Contains("banco") || normalized.Contains("bank") || normalized.Contains("financ")) return "landmark";
        if (normalized.Contains("tienda") || normalized.Contains("store") || normalized.Contains("market")) return "store";
        return "building-2";
    }
}
