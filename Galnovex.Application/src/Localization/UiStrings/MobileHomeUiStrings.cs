/*
 * Exposes the mobile home screen's labels as static string properties, each resolved through
 * GalnovexLocale.T with a lookup key and a Spanish fallback text. No value is cached, so every
 * read makes a fresh call and a locale change shows up on the next read. A caller that stores a
 * returned string keeps the text of the locale that was current when it read it. Most keys share
 * the mobile.home. prefix, while the three greetings use dashboard.greeting. keys. Several entries
 * are composite format strings whose numbered slots must be filled by a formatter such as
 * string.Format, and PluralSuffix supplies a separately translatable ending for the count-based
 * footer texts.
 */
using Galnovex.Application.Localization;

namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Holds no fields and needs no setup; its only state is whatever GalnovexLocale.T consults when a
/// getter runs.
/// </summary>
public static class MobileHomeUiStrings
{
    /// <summary>
    /// Renaming a key changes which translation entry is looked up, while editing the second
    /// argument changes only the Spanish default passed with it.
    /// </summary>
    public static string Subtitle => GalnovexLocale.T("mobile.home.subtitle", "Aquí tienes el panorama completo de tus finanzas.");
    public static string DefaultUser => GalnovexLocale.T("mobile.home.defaultUser", "Usuario");
    public static string Understood => GalnovexLocale.T("mobile.home.understood", "Entendido");
    public static string AvailableCapital => GalnovexLocale.T("mobile.home.availableCapital", "Capital disponible");
    public static string Summary => GalnovexLocale.T("mobile.home.summary", "Resumen");
    public static string ThisMonth => GalnovexLocale.T("mobile.home.thisMonth", "Este mes");
    public static string Incomes => GalnovexLocale.T("mobile.home.incomes", "Ingresos");
    public static string Expenses => GalnovexLocale.T("mobile.home.expenses", "Gastos");
    public static string FreeCapital => GalnovexLocale.T("mobile.home.freeCapital", "Capital libre");
    public static string Assigned => GalnovexLocale.T("mobile.home.assigned", "Asignado");
    /// <summary>
    /// QuickIncome and QuickExpense have the same default text as TypeIncome and TypeExpense
    /// further down, but each uses its own key, so a locale can word the quick-action label and the
    /// movement-type label differently.
    /// </summary>
    public static string QuickIncome => GalnovexLocale.T("mobile.home.quickIncome", "Ingreso");
    public static string QuickExpense => GalnovexLocale.T("mobile.home.quickExpense", "Gasto");
    public static string QuickDebt => GalnovexLocale.T("mobile.home.quickDebt", "Deuda");
    public static string QuickMore => GalnovexLocale.T("mobile.home.quickMore", "Más");
    public static string VoiceSubtitle => GalnovexLocale.T("mobile.home.voiceSubtitle", "Gastos, ingresos y pagos de deuda");
    public static string SetupPending => GalnovexLocale.T("mobile.home.setupPending", "Configuración pendiente");
    public static string Attention => GalnovexLocale.T("mobile.home.attention", "Atención");
    public static string AlertPending => GalnovexLocale.T("mobile.home.alertPending", "Pendiente");
    public static string AlertSystem => GalnovexLocale.T("mobile.home.alertSystem", "Sistema");
    public static string AlertHealth => GalnovexLocale.T("mobile.home.alertHealth", "Salud financiera");
    /// <summary>
    /// AlertCeo and AlertCeoRecommendation are separate keys, so the short tag and the longer title
    /// can be translated independently.
    /// </summary>
    public static string AlertCeo => GalnovexLocale.T("mobile.home.alertCeo", "CEO");
    public static string AlertDue => GalnovexLocale.T("mobile.home.alertDue", "Vencimiento");
    public static string Last6Months => GalnovexLocale.T("mobile.home.last6Months", "Últimos 6 meses");
    public static string FinancialEvolution => GalnovexLocale.T("mobile.home.financialEvolution", "Evolución financiera");
    public static string CurrentMonth => GalnovexLocale.T("mobile.home.currentMonth", "Mes actual");
    public static string ExpenseDistribution => GalnovexLocale.T("mobile.home.expenseDistribution", "Distribución de gastos");
    public static string Spent => GalnovexLocale.T("mobile.home.spent", "Gastado");
    public static string Health => GalnovexLocale.T("mobile.home.health", "Salud");
    public static string FinancialStatus => GalnovexLocale.T("mobile.home.financialStatus", "Estado financiero");
    public static string Composition => GalnovexLocale.T("mobile.home.composition", "Composición");
    public static string NetWorthSummary => GalnovexLocale.T("mobile.home.netWorthSummary", "Resumen del patrimonio");
    public static string NetWorth => GalnovexLocale.T("mobile.home.netWorth", "Patrimonio neto");
    public static string TotalAssets => GalnovexLocale.T("mobile.home.totalAssets", "Activos totales");
    public static string TotalLiabilities => GalnovexLocale.T("mobile.home.totalLiabilities", "Pasivos totales");
    public static string Savings => GalnovexLocale.T("mobile.home.savings", "Ahorro");
    public static string ActiveGoals => GalnovexLocale.T("mobile.home.activeGoals", "Objetivos activos");
    public static string RecentMovements => GalnovexLocale.T("mobile.home.recentMovements", "Movimientos recientes");
    public static string EmptyAccount => GalnovexLocale.T("mobile.home.emptyAccount", "Cuenta sin movimientos");
    public static string Recommendations => GalnovexLocale.T("mobile.home.recommendations", "Recomendaciones");
    public static string Execution => GalnovexLocale.T("mobile.home.execution", "Ejecución");
    public static string RecentProjects => GalnovexLocale.T("mobile.home.recentProjects", "Proyectos recientes");
    public static string Project => GalnovexLocale.T("mobile.home.project", "Proyecto");
    public static string Quote => GalnovexLocale.T("mobile.home.quote", "Cotiz.");
    public static string Costs => GalnovexLocale.T("mobile.home.costs", "Costos");
    public static string Utility => GalnovexLocale.T("mobile.home.utility", "Util.");
    public static string Margin => GalnovexLocale.T("mobile.home.margin", "Margen");
    public static string Checklist => GalnovexLocale.T("mobile.home.checklist", "Checklist");
    public static string TodayHabits => GalnovexLocale.T("mobile.home.todayHabits", "Hábitos de hoy");
    public static string FundDistribution => GalnovexLocale.T("mobile.home.fundDistribution", "Distribución de fondos");
    public static string NoFunds => GalnovexLocale.T("mobile.home.noFunds", "Sin fondos registrados.");
    public static string NavMenu => GalnovexLocale.T("mobile.home.navMenu", "Navegación");
    public static string Notifications => GalnovexLocale.T("mobile.home.notifications", "Notificaciones");
    public static string AccountMenu => GalnovexLocale.T("mobile.home.accountMenu", "Cuenta");
    public static string CeoNoUrgent => GalnovexLocale.T("mobile.home.ceoNoUrgent", "Sin acciones urgentes en este momento.");
    public static string MonthExpenses => GalnovexLocale.T("mobile.home.monthExpenses", "Gastos del mes");
    public static string TypeIncome => GalnovexLocale.T("mobile.home.typeIncome", "Ingreso");
    public static string TypeExpense => GalnovexLocale.T("mobile.home.typeExpense", "Gasto");
    public static string FooterVaults => GalnovexLocale.T("mobile.home.footerVaults", "Bóvedas");
    public static string FooterDebts => GalnovexLocale.T("mobile.home.footerDebts", "Deudas");
    public static string FooterProjects => GalnovexLocale.T("mobile.home.footerProjects", "Proyectos");
    public static string FooterUpcoming => GalnovexLocale.T("mobile.home.footerUpcoming", "Próximos pagos");
    public static string FooterAlerts => GalnovexLocale.T("mobile.home.footerAlerts", "Alertas");
    public static string FooterReview => GalnovexLocale.T("mobile.home.footerReview", "Revisar");
    public static string AlertDiagnosis => GalnovexLocale.T("mobile.home.alertDiagnosis", "Diagnóstico financiero");
    public static string AlertCeoRecommendation => GalnovexLocale.T("mobile.home.alertCeoRecommendation", "Recomendación del CEO");
    public static string AlertEngineIntegrity => GalnovexLocale.T("mobile.home.alertEngineIntegrity", "Integridad del motor");
    public static string AlertEngineMessage => GalnovexLocale.T("mobile.home.alertEngineMessage", "La identidad contable requiere revisión. Abre Diagnóstico en Desktop.");

    /// <summary>
    /// These three greetings read dashboard.greeting. keys rather than mobile.home. ones, so their
    /// translations are stored under that other prefix. Choosing morning, afternoon or evening is
    /// not done here; this class only returns the three texts.
    /// </summary>
    public static string GreetingMorning => GalnovexLocale.T("dashboard.greeting.morning", "Buenos días");
    public static string GreetingAfternoon => GalnovexLocale.T("dashboard.greeting.afternoon", "Buenas tardes");
    public static string GreetingEvening => GalnovexLocale.T("dashboard.greeting.evening", "Buenas noches");
    /// <summary>
    /// These four empty-state messages are alternatives with different wording. Deciding which one
    /// to show is left to the caller.
    /// </summary>
    public static string EmptyNoMovements => GalnovexLocale.T("mobile.home.emptyNoMovements", "Sin ingresos, gastos ni movimientos registrados.");
    public static string EmptyNoActivity => GalnovexLocale.T("mobile.home.emptyNoActivity", "Sin ingresos ni gastos registrados. Usa el botón + para registrar tu primer movimiento.");
    public static string EmptyNoFunds => GalnovexLocale.T("mobile.home.emptyNoFunds", "Sin capital asignado a fondos. Registra un ingreso para comenzar.");
    public static string EmptyNoRecent => GalnovexLocale.T("mobile.home.emptyNoRecent", "Sin movimientos recientes.");
    /// <summary>
    /// Composite format text whose {0} must be supplied. Under the default,
    /// string.Format(UpdatedPrefix, "10:30") yields "Actualizado · 10:30", while showing the string
    /// unformatted leaves a literal {0} on screen.
    /// </summary>
    public static string UpdatedPrefix => GalnovexLocale.T("mobile.home.updatedPrefix", "Actualizado · {0}");
    /// <summary>
    /// Only {0} is a slot here, and it comes before the word. With the default, formatting it with
    /// "$500" gives "$500 Libre".
    /// </summary>
    public static string FundCenterFree => GalnovexLocale.T("mobile.home.fundCenterFree", "{0} Libre");
    /// <summary>
    /// This and the next four footer texts each have two slots: {0} comes before the word, so the
    /// default reads as a count, and {1} is appended directly to the word. With the default,
    /// string.Format(FooterVaultsMeta, 3, PluralSuffix) gives "3 activas", while an empty string as
    /// {1} with a count of 1 gives "1 activa". Supplying only one argument to a two-slot string
    /// makes string.Format throw a FormatException.
    /// </summary>
    public static string FooterVaultsMeta => GalnovexLocale.T("mobile.home.footerVaultsMeta", "{0} activa{1}");
    public static string FooterDebtsMeta => GalnovexLocale.T("mobile.home.footerDebtsMeta", "{0} cuenta{1}");
    public static string FooterProjectsMeta => GalnovexLocale.T("mobile.home.footerProjectsMeta", "{0} activo{1}");
    public static string FooterUpcomingMeta => GalnovexLocale.T("mobile.home.footerUpcomingMeta", "{0} pendiente{1}");
    public static string FooterAlertsMeta => GalnovexLocale.T("mobile.home.footerAlertsMeta", "{0} importante{1}");
    /// <summary>
    /// Its default, "s", fits the {1} slot of the footer meta strings above. For example, "{0}
    /// cuenta{1}" formatted with 2 and this value gives "2 cuentas".
    /// </summary>
    public static string PluralSuffix => GalnovexLocale.T("mobile.home.pluralSuffix", "s");
}
