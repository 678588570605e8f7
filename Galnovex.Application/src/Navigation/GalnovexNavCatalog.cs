/*
 * Builds the menus that the app shells share: the main drawer, the "more" menu and the account
 * menu. Each property read builds a fresh list, so every title is looked up in the locale active
 * at that moment. The same route id can appear in several lists, sometimes under a different
 * group. Find combines the three lists to map a route back to its entry. LucideFor uses that
 * lookup and falls back to "circle" when no entry matches.
 */
using Galnovex.Application.Localization;

namespace Galnovex.Application.Navigation;

/// <summary>One menu entry: desktop route id, title, Lucide icon, menu group and optional subtitle.</summary>
public sealed record GalnovexNavEntry(string Id, string Title, string LucideIcon, string Group, string? Subtitle = null);

/// <summary>Menus shared by the shells: drawer, "more" menu and account menu. Titles are read in the active locale.</summary>
public static class GalnovexNavCatalog
{
    /// <summary>Main drawer entries.</summary>
    public static IReadOnlyList<GalnovexNavEntry> MobileDrawer =>
    [
        E("dashboard", "Inicio", "layout-dashboard", "Principal"),
        E("movements", "Movimientos", "arrow-left-right", "Principal"),
        E("funds", "Fondos", "wallet", "Principal"),
        E("capital", "Capital", "coins", "Finanzas"),
        E("money-vaults", "Bóvedas", "piggy-bank", "Finanzas"),
        E("goals", "Objetivos", "target", "Patrimonio"),
        E("debts", "Deudas", "credit-card", "Finanzas"),
        E("projects", "Proyectos", "folder-kanban", "Desarrollo"),
        E("reports", "Reportes", "bar-chart-3", "Análisis"),
        E("ceo", "Consultar al CEO", "sparkles", "Análisis"),
        E("more", "Más", "more-horizontal", "Principal"),
    ];

    /// <summary>"More" menu entries, in display order, grouped by section.</summary>
    public static IReadOnlyList<GalnovexNavEntry> MoreMenu =>
    [
        E("goals", "Objetivos", "target", "Patrimonio"),
        E("assets", "Patrimonio", "landmark", "Patrimonio"),
        E("asset-items", "Activos", "package", "Patrimonio"),
        E("asset-types", "Tipos de activos", "layers", "Patrimonio"),
        E("liabilities", "Pasivos", "file-minus", "Patrimonio"),
        E("incomes", "Ingresos", "trending-up", "Finanzas"),
        E("expenses", "Gastos", "trending-down", "Finanzas"),
        E("funds", "Fondos", "wallet", "Finanzas"),
        E("debts", "Deudas", "credit-card", "Finanzas"),
        E("capital", "Capital", "coins", "Finanzas"),
        E("income-sources", "Fuentes de ingreso", "briefcase", "Finanzas"),
        E("financial-origins", "Orígenes", "git-branch", "Finanzas"),
        E("payment-methods", "Métodos de pago", "credit-card", "Finanzas"),
        E("expense-categories", "Categorías", "tags", "Finanzas"),
        E("suppliers", "Proveedores", "truck", "Finanzas"),
        E("financial-purposes", "Finalidades", "flag", "Finanzas"),
        E("habits", "Hábitos", "check-circle", "Desarrollo"),
        E("journal", "Diario financiero", "book-open", "Desarrollo"),
        E("projects", "Proyectos", "folder-kanban", "Desarrollo"),
        E("reports", "Reportes", "bar-chart-3", "Análisis"),
        E("diagnosis", "Diagnóstico", "activity", "Análisis"),
        E("ceo", "Consultar al CEO", "sparkles", "Análisis"),
        E("account", "Mi perfil", "user", "Sistema"),
        E("play-desktop-license", "Activar Finty365", "key-round", "Sistema"),
        E("backups", "Backup y sincronización", "cloud", "Sistema"),
        E("settings", "Configuración", "settings", "Sistema"),
        E("help", "Centro de ayuda", "life-buoy", "Sistema"),
        E("mirror-map", "Mapa espejo", "map", "Sistema"),
        E("money-vaults", "Bóvedas", "piggy-bank", "Sistema"),
        E("currency-settings", "Moneda", "dollar-sign", "Sistema"),
        E("appearance-settings", "Apariencia", "palette", "Sistema"),
    ];

    /// <summary>Account (profile) menu entries.</summary>
    public static IReadOnlyList<GalnovexNavEntry> AccountMenu =>
    [
        E("account", "Mi perfil", "user", "Sistema"),
        E("settings", "Configuración", "settings", "Sistema"),
        E("backups", "Backup y sincronización", "cloud", "Sistema"),
        E("play-desktop-license", "Activar Finty365", "key-round", "Sistema"),
        E("help", "Centro de ayuda", "life-buoy", "Sistema"),
    ];

    /// <summary>Entry for a route ("mobile-" prefix and query string ignored), or null when unknown.</summary>
    public static GalnovexNavEntry? Find(string? route)
    {
        var id = GalnovexLogicalRoutes.Normalize(route);
        // The lists are searched in this order: more menu, then drawer, then account menu. The
        // first match wins, so a route listed twice resolves to its more-menu entry. For example,
        // "money-vaults" returns group "Sistema", not the drawer's "Finanzas". Each call rebuilds
        // all three lists, so every title is localized again.
        return MoreMenu.Concat(MobileDrawer).Concat(AccountMenu)
            .FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Lucide icon of a route, "circle" when unknown.</summary>
    public static string LucideFor(string? route) => Find(route)?.LucideIcon ?? "circle";

    /// <summary>
    /// Titles are looked up under the key "nav.{id}", for example "nav.ceo". GalnovexLocale.T
    /// returns the Spanish title given here when no text is loaded for that key or the text is
    /// empty. Because the key depends only on the id, a route that appears in several menus gets
    /// the same title in each. Subtitle stays null, since E never sets it.
    /// </summary>
    private static GalnovexNavEntry E(string id, string title, string icon, string group) =>
        new(id, GalnovexLocale.T($"nav.{id}", title), icon, group);
}
