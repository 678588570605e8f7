/*
 * Picks an icon name, an icon background and a tint colour for each settings menu entry from its
 * route. Every lookup first trims and lower-cases the route, so null, blank and unknown routes all
 * reach the default arm. Only the icon lookup then falls back to keywords in the entry's title,
 * while the two colour lookups return fixed neutral hex values.
 */
namespace Galnovex.Mobile.Shared.Presentation;

public static class MobileSettingsPresentation
{
    /// <summary>
    /// Several routes share an icon: "debts" and "payment-methods" both give credit-card, and "
    /// Funds " normalizes to "funds" and gives wallet.
    /// </summary>
    public static string ResolveIcon(string route, string title)
    {
        return (route ?? "").Trim().ToLowerInvariant() switch
        {
            "income-sources" => "coins",
            "financial-origins" => "landmark",
            "capital-funds" or "funds" => "wallet",
            "financial-purposes" => "flag",
            "capital" => "pie-chart",
            "goals" => "target",
            "assets" => "home",
            "asset-types" => "layers",
            "debts" => "credit-card",
            "habits" => "check-circle",
            "journal" => "book-open",
            "decisions" => "scale",
            "expense-categories" or "categories" => "folder",
            "money-vaults" => "shield",
            "payment-methods" => "credit-card",
            "suppliers" => "briefcase",
            "appearance-settings" => "sun",
            "currency-settings" => "coins",
            "backups" => "shield",
            _ => IconFromTitle(title)
        };
    }

    /// <summary>
    /// Groups routes more coarsely than ResolveIcon and uses the same groups as ResolveIconTint, so
    /// each route's background and tint come as a matched pair.
    /// </summary>
    public static string ResolveIconBackground(string route)
    {
        return (route ?? "").Trim().ToLowerInvariant() switch
        {
            "income-sources" => "#E7F6F0",
            "financial-origins" => "#F3EEFF",
            "capital-funds" or "funds" or "capital" => "#E8F0FE",
            "financial-purposes" => "#FFE9D2",
            "goals" => "#F3EEFF",
            "assets" or "asset-types" => "#E8F0FE",
            "debts" => "#FEE2E2",
            "habits" => "#E7F6F0",
            "journal" or "decisions" => "#FFE9D2",
            "expense-categories" or "categories" => "#E7F6F0",
            "money-vaults" => "#FFE9D2",
            "payment-methods" => "#E8F0FE",
            "suppliers" => "#E7F6F0",
            "appearance-settings" => "#F3EEFF",
            "currency-settings" => "#E8F0FE",
            "backups" => "#FEE2E2",
            _ => "#F3F4F6"
        };
    }

    public static string ResolveIconTint(string route)
    {
        return (route ?? "").Trim().ToLowerInvariant() switch
        {
            "income-sources" => "#159A91",
            "financial-origins" => "#7C3AED",
            "capital-funds" or "funds" or "capital" => "#4B83E5",
            "financial-purposes" => "#ED7E03",
            "goals" => "#7C3AED",
            "assets" or "asset-types" => "#4B83E5",
            "debts" => "#EF4444",
            "habits" => "#159A91",
            "journal" or "decisions" => "#ED7E03",
            "expense-categories" or "categories" => "#159A91",
            "money-vaults" => "#ED7E03",
            "payment-methods" => "#4B83E5",
            "suppliers" => "#159A91",
            "appearance-settings" => "#7C3AED",
            "currency-settings" => "#4B83E5",
            "backups" => "#EF4444",
            _ => "#6B7280"
        };
    }

    /// <summary>
    /// Checks Spanish keywords in a fixed order and returns on the first hit, so a title holding
    /// both "fondo" and "objetivo" gives wallet. Accented and unaccented spellings are both
    /// matched, and a title matching nothing gives settings.
    /// </summary>
    private static string IconFromTitle(string title)
    {
        // The title is only lower-cased, not trimmed, because Contains finds the keyword anywhere
        // in the text.
        var normalized = (title ?? "").ToLowerInvariant();
        if (normalized.Contains("fuente")) return "coins";
        if (normalized.Contains("origen")) return "landmark";
        if (normalized.Contains("fondo")) return "wallet";
        if (normalized.Contains("objetivo")) return "target";
        if (normalized.Contains("bóveda") || normalized.Contains("boveda")) return "shield";
        if (normalized.Contains("categoría") || normalized.Contains("categoria")) return "folder";
        if (normalized.Contains("backup") || normalized.Contains("copia")) return "shield";
        return "settings";
    }
}
