/*
 * Static catalog of mobile modules, each tying a desktop route to a mobile route, title, section
 * and icon. Every entry is built by Mod when the type initializes, so titles, subtitles and icons
 * are resolved once through the shared navigation catalog and locale. Lookups match desktop routes
 * case-insensitively and take the first entry in declaration order. QuickActions filters by
 * section, while MoreMenu follows the catalog's More menu order and overrides presentation fields
 * from each catalog entry.
 */
namespace Galnovex.Mobile.Shared.Navigation;

public static class MobileModuleRegistry
{
    /// <summary>
    /// Numbering starts at 1, so default(Phase), which is 0, is not a named member.
    /// </summary>
    public enum Phase
    {
        Infrastructure = 1,
        Dashboard = 2,
        IncomesExpenses = 3,
        FundsAssignments = 4,
        Capital = 5,
        Debts = 6,
        PatrimonyGoals = 7,
        DecisionsCeo = 8,
        VaultCurrency = 9,
        ProfileSettings = 10,
        SyncBackups = 11,
        HelpConfig = 12
    }

    public enum Availability
    {
        Available,
        Planned
    }

    /// <param name="DesktopRoute">Ruta en la app de escritorio.</param>
    /// <param name="Title">Título del módulo.</param>
    /// <param name="MobileRoute">Ruta Shell/DataTemplate; null = pendiente.</param>
    public sealed record Module(
        string DesktopRoute,
        string Title,
        string? MobileRoute,
        Phase Phase,
        Availability Availability,
        string Section,
        string? Subtitle = null,
        string? LucideIcon = null);

    /// <summary>
    /// Section names are compared by exact string equality in QuickActions, MoreMenu and
    /// SectionLucideIcon, so editing one here changes every filter and icon mapping that depends on
    /// it.
    /// </summary>
    private const string SecPrincipal = "Principal";
    private const string SecActions = "Acciones";
    private const string SecPatrimony = "Patrimonio";
    private const string SecFinance = "Finanzas";
    private const string SecGrowth = "Desarrollo";
    private const string SecAnalysis = "Análisis";
    private const string SecSystem = "Sistema";

    /// <summary>
    /// Shorthand for the shared locale lookup: the key comes first, then the text passed as its
    /// fallback argument.
    /// </summary>
    private static string T(string key, string fallback) => Galnovex.Application.Localization.GalnovexLocale.T(key, fallback);

    /// <summary>
    /// Title precedence is a mobile drawer entry whose Id equals the route ignoring case, then the
    /// catalog entry returned by Find, then the localized toolbar key. The toolbar lookup's
    /// fallback argument is itself the nav key lookup with the given text, so the nav lookup is
    /// computed first, but only when both catalog sources yield null.
    /// </summary>
    private static string TitleFor(string route, string fallback) =>
        Galnovex.Application.Navigation.GalnovexNavCatalog.MobileDrawer.FirstOrDefault(e => string.Equals(e.Id, route, StringComparison.OrdinalIgnoreCase))?.Title
        ?? Galnovex.Application.Navigation.GalnovexNavCatalog.Find(route)?.Title
        ?? T($"toolbar.{route}", T($"nav.{route}", fallback));

    /// <summary>
    /// Used only when Mod gets no subtitle key: the catalog subtitle wins over the passed fallback,
    /// which may itself be null.
    /// </summary>
    private static string? SubtitleFor(string route, string? fallback) =>
        Galnovex.Application.Navigation.GalnovexNavCatalog.Find(route)?.Subtitle ?? fallback;

    /// <summary>
    /// Factory for every registry entry, so Availability is always Available here. With a subtitle
    /// key, the locale text is used, with an empty fallback when none is given; otherwise the
    /// catalog subtitle or fallback applies. An explicit lucide name beats the catalog icon, e.g.
    /// "movements" gets "arrow-left-right".
    /// </summary>
    private static Module Mod(string route, string? mobileRoute, Phase phase, string section, string titleFallback,
        string? subtitleKey = null, string? subtitleFallback = null, string? lucide = null) =>
        new(route, TitleFor(route, titleFallback), mobileRoute, phase, Availability.Available, section,
            subtitleKey != null ? T(subtitleKey, subtitleFallback ?? "") : SubtitleFor(route, subtitleFallback),
            lucide ?? Galnovex.Application.Navigation.GalnovexNavCatalog.LucideFor(route));

    /// <summary>
    /// Maps a section name to an icon name; Principal, Actions and any other string, such as a
    /// group name that MoreMenu copied into Section, fall through to "circle".
    /// </summary>
    public static string SectionLucideIcon(string section) => section switch
    {
        SecPatrimony => "landmark",
        SecFinance => "credit-card",
        SecGrowth => "check-circle",
        SecAnalysis => "bar-chart-3",
        SecSystem => "settings",
        _ => "circle"
    };

    /// <summary>
    /// Returns the backing array typed as a read-only list rather than building a new collection.
    /// </summary>
    public static IReadOnlyList<Module> Modules => All;

    /// <summary>
    /// The first match in declaration order wins, ignoring case: "funds" and "money-vaults" each
    /// appear twice, and this returns the Principal and Actions entries respectively. Unknown
    /// routes give null.
    /// </summary>
    public static Module? FindByDesktopRoute(string desktopRoute) =>
        All.FirstOrDefault(m => string.Equals(m.DesktopRoute, desktopRoute, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Null both for unknown routes and for entries with no mobile route, such as "more".
    /// </summary>
    public static string? MapDesktopRoute(string desktopRoute) =>
        FindByDesktopRoute(desktopRoute)?.MobileRoute;

    public static string LucideFor(string desktopRoute) =>
        Galnovex.Application.Navigation.GalnovexNavCatalog.LucideFor(desktopRoute);

    /// <summary>
    /// A fresh list of the Acciones entries in declaration order, built on each call.
    /// </summary>
    public static IReadOnlyList<Module> QuickActions() =>
        All.Where(m => m.Section == SecActions).ToList();

    /// <summary>
    /// Order and membership come from the catalog's More menu, not from All; catalog entries
    /// without a matching module are dropped by the null filter before the cast.
    /// </summary>
    public static IReadOnlyList<Module> MoreMenu() =>
        Galnovex.Application.Navigation.GalnovexNavCatalog.MoreMenu
            .Select(entry =>
            {
                // Principal and Actions entries are skipped so that duplicated routes resolve to
                // their other copy: "funds" maps to the Finanzas entry and "money-vaults" to the
                // Sistema entry.
                var mod = All.FirstOrDefault(m =>
                    string.Equals(m.DesktopRoute, entry.Id, StringComparison.OrdinalIgnoreCase)
                    && m.Section is not (SecPrincipal or SecActions));
                // The with-copy leaves All untouched. Title, icon and section come from the
                // catalog entry, with the icon taken even when null, while the subtitle falls back
                // to the module's own.
                return mod is null ? null : mod with { Title = entry.Title, Subtitle = entry.Subtitle ?? mod.Subtitle, LucideIcon = entry.LucideIcon, Section = entry.Group };
            })
            .Where(m => m != null)
            .Cast<Module>()
            .ToList();

    /// <summary>
    /// Requires both Available and a non-null mobile route. Because Mod always sets Available, only
    /// the route decides, so "more" is the one registered route that reports false.
    /// </summary>
    public static bool IsAvailable(string desktopRoute) =>
        FindByDesktopRoute(desktopRoute) is { Availability: Availability.Available, MobileRoute: not null };

    /// <summary>
    /// Declaration order matters for the first-match lookups and for QuickActions. As a static
    /// field initializer, it runs Mod, and with it the catalog and locale lookups, once at type
    /// initialization; later locale changes do not alter the titles stored here.
    /// </summary>
    private static readonly Module[] All =
    [
        // ── Principal ─────────────────────────────────────────────────────
        Mod("dashboard", "__tab:home", Phase.Dashboard, SecPrincipal, "Inicio"),
        Mod("movements", "__tab:movements", Phase.IncomesExpenses, SecPrincipal, "Movimientos", lucide: "arrow-left-right"),
        Mod("funds", "__tab:funds", Phase.FundsAssignments, SecPrincipal, "Fondos"),
        Mod("more", null, Phase.Infrastructure, SecPrincipal, "Más", lucide: "more-horizontal"),

        // ── Acciones ──────────────────────────────────────────────────────
        Mod("incomes-create", MobileRoutes.IncomeForm, Phase.IncomesExpenses, SecActions, "Registrar ingreso", "mobile.action.incomeIn", "Entrada de dinero"),
        Mod("expenses-create", MobileRoutes.ExpenseForm, Phase.IncomesExpenses, SecActions, "Registrar gasto", "mobile.action.expenseOut", "Salida de dinero"),
        Mod("debts-create", MobileRoutes.DebtForm, Phase.Debts, SecActions, "Registrar deuda", "mobile.action.newDebt", "Nueva obligación"),
        Mod("money-vaults", MobileRoutes.MoneyVaults, Phase.VaultCurrency, SecActions, "Bóvedas", subtitleFallback: "Reservas y movimientos"),
        Mod("assets-create", MobileRoutes.AssetForm, Phase.PatrimonyGoals, SecActions, "Registrar activo", "mobile.action.assetFlow", "Flujo de activos"),
        Mod("assignments", MobileRoutes.AssignCapital, Phase.FundsAssignments, SecActions, "Asignar capital", "mobile.action.assignCapital", "Distribuir capital libre"),
        Mod("capital-funds-create", MobileRoutes.FundForm, Phase.FundsAssignments, SecActions, "Crear fondo", "mobile.action.newFund", "Nuevo fondo de capital"),
        Mod("goal-contribute", MobileRoutes.GoalContribution, Phase.PatrimonyGoals, SecActions, "Aportar a objetivo", "mobile.action.goalContribute", "Ahorro / meta"),
        Mod("goals-create", MobileRoutes.GoalForm, Phase.PatrimonyGoals, SecActions, "Nuevo objetivo", "mobile.action.newGoal", "Meta financiera"),
        Mod("habits-create", MobileRoutes.HabitForm, Phase.DecisionsCeo, SecActions, "Nuevo hábito", "mobile.action.newHabit", "Desarrollo personal"),
        Mod("journal-create", MobileRoutes.JournalForm, Phase.DecisionsCeo, SecActions, "Entrada diario", "mobile.action.journalEntry", "Reflexión financiera"),
        Mod("projects-create", MobileRoutes.ProjectForm, Phase.DecisionsCeo, SecActions, "Nuevo proyecto", "mobile.action.newProject", "Gestión de proyectos"),

        // ── Patrimonio ────────────────────────────────────────────────────
        Mod("goals", MobileRoutes.GoalsList, Phase.PatrimonyGoals, SecPatrimony, "Objetivos", subtitleFallback: "Metas y objetivos"),
        Mod("assets", MobileRoutes.ModuleBoard, Phase.PatrimonyGoals, SecPatrimony, "Patrimonio", subtitleFallback: "Resumen patrimonial"),
        Mod("asset-items", MobileRoutes.ModuleBoard, Phase.PatrimonyGoals, SecPatrimony, "Activos", subtitleFallback: "Activos patrimoniales"),
        Mod("asset-types", MobileRoutes.AssetTypes, Phase.PatrimonyGoals, SecPatrimony, "Tipos de activos", subtitleFallback: "Catálogo patrimonial"),
        Mod("liabilities", MobileRoutes.ModuleBoard, Phase.PatrimonyGoals, SecPatrimony, "Pasivos", subtitleFallback: "Obligaciones"),

        // ── Finanzas ──────────────────────────────────────────────────────
        Mod("incomes", MobileRoutes.TabMovements, Phase.IncomesExpenses, SecFinance, "Ingresos", subtitleFallback: "Lista de ingresos"),
        Mod("expenses", MobileRoutes.TabMovements, Phase.IncomesExpenses, SecFinance, "Gastos", subtitleFallback: "Lista de gastos"),
        Mod("funds", MobileRoutes.TabFunds, Phase.FundsAssignments, SecFinance, "Fondos", subtitleFallback: "Plantilla y distribución"),
        Mod("debts", MobileRoutes.DebtsList, Phase.Debts, SecFinance, "Deudas", subtitleFallback: "Obligaciones"),
        Mod("capital", MobileRoutes.CapitalModule, Phase.Capital, SecFinance, "Capital"),
        Mod("income-sources", MobileRoutes.ModuleBoard, Phase.ProfileSettings, SecFinance, "Fuentes de ingreso", subtitleFallback: "Gestiona tus fuentes"),
        Mod("financial-origins", MobileRoutes.FinancialOrigins, Phase.ProfileSettings, SecFinance, "Orígenes", subtitleFallback: "Origen del dinero"),
        Mod("payment-methods", MobileRoutes.PaymentMethods, Phase.ProfileSettings, SecFinance, "Métodos de pago", subtitleFallback: "Gestiona tus métodos"),
        Mod("expense-categories", MobileRoutes.Categories, Phase.ProfileSettings, SecFinance, "Categorías", subtitleFallback: "Organiza tus finanzas"),
        Mod("suppliers", MobileRoutes.Suppliers, Phase.ProfileSettings, SecFinance, "Proveedores", subtitleFallback: "Gestiona proveedores"),
        Mod("financial-purposes", MobileRoutes.FinancialPurposes, Phase.ProfileSettings, SecFinance, "Finalidades", subtitleFallback: "Propósitos financieros", lucide: "flag"),

        // ── Desarrollo ────────────────────────────────────────────────────
        Mod("habits", MobileRoutes.HabitsModule, Phase.DecisionsCeo, SecGrowth, "Hábitos", subtitleFallback: "Construye hábitos"),
        Mod("journal", MobileRoutes.JournalModule, Phase.DecisionsCeo, SecGrowth, "Diario financiero", subtitleFallback: "Registra tu diario"),
        Mod("projects", MobileRoutes.ProjectsModule, Phase.DecisionsCeo, SecGrowth, "Proyectos", subtitleFallback: "Gestiona proyectos"),

        // ── Análisis ──────────────────────────────────────────────────────
        Mod("reports", MobileRoutes.ExecutiveReports, Phase.DecisionsCeo, SecAnalysis, "Reportes", subtitleFallback: "Informes y tendencias"),
        Mod("diagnosis", MobileRoutes.Diagnosis, Phase.DecisionsCeo, SecAnalysis, "Diagnóstico", subtitleFallback: "Salud financiera"),
        Mod("ceo", MobileRoutes.CeoAdvisor, Phase.DecisionsCeo, SecAnalysis, "Consultar al CEO", subtitleFallback: "Consejos del CEO"),

        // ── Sistema ───────────────────────────────────────────────────────
        Mod("account", MobileRoutes.Account, Phase.ProfileSettings, SecSystem, "Mi perfil", subtitleFallback: "Cuenta y datos"),
        Mod("play-desktop-license", MobileRoutes.PlayDesktopLicense, Phase.ProfileSettings, SecSystem, "Activar Finty365", subtitleFallback: "Licencia web y activación"),
        Mod("backups", MobileRoutes.Backups, Phase.SyncBackups, SecSystem, "Backup y sincronización", subtitleFallback: "Copias y nube"),
        Mod("settings", MobileRoutes.Settings, Phase.HelpConfig, SecSystem, "Configuración", subtitleFallback: "Preferencias"),
        Mod("help", MobileRoutes.ModuleBoard, Phase.HelpConfig, SecSystem, "Centro de ayuda", subtitleFallback: "Guías y soporte"),
        Mod("mirror-map", MobileRoutes.MirrorMap, Phase.HelpConfig, SecSystem, "Mapa espejo", subtitleFallback: "Desktop → Mobile", lucide: "map"),
        Mod("money-vaults", MobileRoutes.MoneyVaults, Phase.VaultCurrency, SecSystem, "Bóvedas", subtitleFallback: "Reservas y movimientos"),
        Mod("currency-settings", MobileRoutes.CurrencySettings, Phase.VaultCurrency, SecSystem, "Moneda", subtitleFallback: "Moneda y tipo de cambio"),
        Mod("appearance-settings", MobileRoutes.AppearanceSettings, Phase.ProfileSettings, SecSystem, "Apariencia", subtitleFallback: "Formato de importes"),
    ];
}
