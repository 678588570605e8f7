/*
 * Supplies the dashboard's visible text as static string properties keyed under the "dashboard."
 * prefix. This covers section headings, filter labels, KPI names, empty-state messages, footer
 * words and two format templates. Each property passes its dotted key and Spanish fallback to
 * GalnovexLocale.T and returns that call's result, so the class keeps no state and needs no setup
 * or call order. A few results are not finished text: they are format templates or singular/plural
 * halves that the caller still has to complete.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Every property is an expression-bodied getter, so each read calls GalnovexLocale.T again and
/// never caches the value. A locale switch therefore shows up on the next read, without restarting
/// or rebuilding this class. The second argument to T is the Spanish text used when the key has no
/// translation.
/// </summary>
public static class DashboardUiStrings
{
  /// <summary>
  /// Keys are grouped by dashboard section (filter, trend, donut, kpi, empty, footer, and so on). T
  /// looks up the key string, not the property name. Renaming a property is therefore harmless, but
  /// editing a key detaches it from every existing translation of that key.
  /// </summary>
  public static string Description => GalnovexLocale.T("dashboard.description", "Aquí tienes el panorama completo de tus finanzas.");
  public static string MissingDbTitle => GalnovexLocale.T("dashboard.missingDb.title", "Sin base 1.x");
  /// <summary>
  /// The doubled backslashes are C# escapes and show as single backslashes. %APPDATA% is returned
  /// literally as part of the text, because nothing here expands environment variables.
  /// </summary>
  public static string MissingDbMessage => GalnovexLocale.T("dashboard.missingDb.message", "No se encontró database.sqlite. Abre Galnedor365 1.x o coloca el archivo en %APPDATA%\\galnovex365\\database\\.");
  
  /// <summary>
  /// The hint names four granularities, matching FilterMonth, FilterQuarter, FilterSemester and
  /// FilterYear below. Adding or removing a period means updating this sentence in every language
  /// as well.
  /// </summary>
  public static string FilterHint => GalnovexLocale.T("dashboard.filter.hint", "Filtra KPIs y gráficos por Mes, Trimestre, Semestre o Año.");
  public static string FilterPeriod => GalnovexLocale.T("dashboard.filter.period", "Período");
  public static string FilterYear => GalnovexLocale.T("dashboard.filter.year", "Año");
  public static string FilterMonth => GalnovexLocale.T("dashboard.filter.month", "Mes");
  public static string FilterQuarter => GalnovexLocale.T("dashboard.filter.quarter", "Trimestre");
  public static string FilterSemester => GalnovexLocale.T("dashboard.filter.semester", "Semestre");
  public static string FilterDetail => GalnovexLocale.T("dashboard.filter.detail", "Detalle");
  public static string FilterFullYear => GalnovexLocale.T("dashboard.filter.fullYear", "Año completo");

  /// <summary>
  /// These five eyebrow variants all sit above the same TrendTitle. Each has its own key, so every
  /// period choice can be worded independently, and the caller decides which one to show.
  /// </summary>
  public static string TrendEyebrow6Mo => GalnovexLocale.T("dashboard.trend.eyebrow6Mo", "Últimos 6 meses");
  public static string TrendEyebrowQuarter => GalnovexLocale.T("dashboard.trend.eyebrowQuarter", "Trimestre seleccionado");
  public static string TrendEyebrowSemester => GalnovexLocale.T("dashboard.trend.eyebrowSemester", "Semestre seleccionado");
  public static string TrendEyebrowYear => GalnovexLocale.T("dashboard.trend.eyebrowYear", "Año seleccionado");
  public static string TrendEyebrowPeriod => GalnovexLocale.T("dashboard.trend.eyebrowPeriod", "Evolución del período");
  public static string TrendTitle => GalnovexLocale.T("dashboard.trend.title", "Evolución financiera");
  
  /// <summary>
  /// DonutEyebrow and KpiCurrentMonth share the Spanish fallback "Mes actual" but use different
  /// keys. They can therefore diverge once translated, and merging them would force one wording on
  /// both places.
  /// </summary>
  public static string DonutEyebrow => GalnovexLocale.T("dashboard.donut.eyebrow", "Mes actual");
  public static string DonutTitle => GalnovexLocale.T("dashboard.donut.title", "Distribución de gastos");
  public static string DonutCenter => GalnovexLocale.T("dashboard.donut.center", "Gastado");
  
  public static string PatrimonioEyebrow => GalnovexLocale.T("dashboard.patrimonio.eyebrow", "Composición");
  public static string PatrimonioTitle => GalnovexLocale.T("dashboard.patrimonio.title", "Resumen del patrimonio");
  
  public static string GoalsEyebrow => GalnovexLocale.T("dashboard.goals.eyebrow", "Ahorro");
  public static string GoalsTitle => GalnovexLocale.T("dashboard.goals.title", "Objetivos activos");
  
  public static string RecentEyebrow => GalnovexLocale.T("dashboard.recent.eyebrow", "Movimientos");
  public static string RecentTitle => GalnovexLocale.T("dashboard.recent.title", "Actividad reciente");
  
  public static string ProjectsEyebrow => GalnovexLocale.T("dashboard.projects.eyebrow", "Ejecución");
  public static string ProjectsTitle => GalnovexLocale.T("dashboard.projects.title", "Proyectos recientes");
  
  public static string HabitsEyebrow => GalnovexLocale.T("dashboard.habits.eyebrow", "Checklist");
  public static string HabitsTitle => GalnovexLocale.T("dashboard.habits.title", "Hábitos de hoy");
  
  public static string ViewAll => GalnovexLocale.T("dashboard.action.viewAll", "Ver todos");
  public static string Manage => GalnovexLocale.T("dashboard.action.manage", "Gestionar");
  
  public static string KpiNetWorth => GalnovexLocale.T("dashboard.kpi.netWorth", "Patrimonio neto");
  public static string KpiIncome => GalnovexLocale.T("dashboard.kpi.income", "Ingresos del período");
  public static string KpiExpenses => GalnovexLocale.T("dashboard.kpi.expenses", "Gastos del período");
  public static string KpiCashFlow => GalnovexLocale.T("dashboard.kpi.cashFlow", "Flujo de caja");
  public static string KpiCapital => GalnovexLocale.T("dashboard.kpi.capital", "Capital disponible");
  public static string KpiUtility => GalnovexLocale.T("dashboard.kpi.utility", "Utilidad pendiente");
  /// <summary>
  /// The fallback uses the Unicode minus sign U+2212, not a hyphen. The text is returned verbatim,
  /// so keep that character when editing if the label should look the same.
  /// </summary>
  public static string KpiIncomeMinusExpenses => GalnovexLocale.T("dashboard.kpi.incomeMinusExpenses", "Ingresos − Gastos");
  public static string KpiToDistribute => GalnovexLocale.T("dashboard.kpi.toDistribute", "Por distribuir");
  public static string KpiCurrentMonth => GalnovexLocale.T("dashboard.kpi.currentMonth", "Mes actual");
  /// <summary>
  /// "Engine" is a literal word inside both fallbacks. Translators receive it as part of the
  /// sentence, not as a separate value.
  /// </summary>
  public static string KpiEngineLiquidity => GalnovexLocale.T("dashboard.kpi.engineLiquidity", "Liquidez real (Engine)");
  public static string KpiEngineIdentity => GalnovexLocale.T("dashboard.kpi.engineIdentity", "Identidad Engine: revisar particiones");
  
  /// <summary>
  /// The property name says trend, but the key is the generic dashboard.empty.noData. Lookups
  /// follow the key, so reusing that key elsewhere would share this exact translation.
  /// </summary>
  public static string EmptyTrendTitle => GalnovexLocale.T("dashboard.empty.noData", "Aún no hay información.");
  public static string EmptyTrendMessage => GalnovexLocale.T("dashboard.empty.trendMessage", "Registra tu primer ingreso o gasto para ver la evolución de tu flujo.");
  
  public static string EmptyExpensesTitle => GalnovexLocale.T("dashboard.empty.noExpenses", "Sin gastos este mes");
  public static string EmptyExpensesMessage => GalnovexLocale.T("dashboard.empty.expensesMessage", "Cuando registres gastos verás aquí cómo se distribuyen.");
  
  public static string EmptyWealthTitle => GalnovexLocale.T("dashboard.empty.noWealth", "Sin patrimonio registrado");
  public static string EmptyWealthMessage => GalnovexLocale.T("dashboard.empty.wealthMessage", "Cuando tengas activos y pasivos verás aquí el resumen de tu patrimonio.");
  
  public static string EmptyGoalsTitle => GalnovexLocale.T("dashboard.empty.noGoals", "Sin objetivos activos");
  public static string EmptyGoalsMessage => GalnovexLocale.T("dashboard.empty.goalsMessage", "Crea un objetivo de ahorro para seguir tu progreso.");
  
  public static string EmptyMovementsTitle => GalnovexLocale.T("dashboard.empty.noMovements", "Sin movimientos recientes");
  public static string EmptyMovementsMessage => GalnovexLocale.T("dashboard.empty.movementsMessage", "Tus últimos ingresos y gastos aparecerán aquí.");
  
  /// <summary>
  /// Projects and habits have only a message here, with no matching empty-state title property.
  /// </summary>
  public static string EmptyProjectsMessage => GalnovexLocale.T("dashboard.empty.projectsMessage", "Crea un proyecto para seguir cotizaciones, costos y utilidad.");
  public static string EmptyHabitsMessage => GalnovexLocale.T("dashboard.empty.habitsMessage", "Define hábitos clave para tu disciplina financiera.");

  public static string TrendIncome => GalnovexLocale.T("dashboard.trend.income", "Ingresos");
  public static string TrendExpenses => GalnovexLocale.T("dashboard.trend.expenses", "Gastos");
  public static string TrendSavings => GalnovexLocale.T("dashboard.trend.savings", "Ahorro acumulado");
  
  /// <summary>
  /// This has the same Spanish fallback as KpiNetWorth but a separate key, so the KPI label and the
  /// wealth panel label can be translated differently.
  /// </summary>
  public static string NetWorthLabel => GalnovexLocale.T("dashboard.patrimonio.netWorth", "Patrimonio neto");
  public static string TotalAssets => GalnovexLocale.T("dashboard.patrimonio.totalAssets", "Activos totales");
  public static string TotalLiabilities => GalnovexLocale.T("dashboard.patrimonio.totalLiabilities", "Pasivos totales");
  
  public static string FooterVaults => GalnovexLocale.T("dashboard.footer.vaults", "Bóvedas");
  public static string FooterDebts => GalnovexLocale.T("dashboard.footer.debts", "Deudas / Pasivos");
  public static string FooterProjects => GalnovexLocale.T("dashboard.footer.projects", "Proyectos");
  public static string FooterUpcoming => GalnovexLocale.T("dashboard.footer.upcoming", "Próximos pagos");
  public static string FooterAlerts => GalnovexLocale.T("dashboard.footer.alerts", "Alertas");
  public static string FooterReviewNow => GalnovexLocale.T("dashboard.footer.reviewNow", "Revisar ahora");
  /// <summary>
  /// Each footer word comes as exactly two keys, a singular and a plural. A caller choosing by
  /// count, for example 1 → "activa" and 3 → "activas", can only express languages that need at
  /// most two plural forms.
  /// </summary>
  public static string FooterActiveSingular => GalnovexLocale.T("dashboard.footer.activeSingular", "activa");
  public static string FooterActivePlural => GalnovexLocale.T("dashboard.footer.activePlural", "activas");
  public static string FooterAccountSingular => GalnovexLocale.T("dashboard.footer.accountSingular", "cuenta");
  public static string FooterAccountPlural => GalnovexLocale.T("dashboard.footer.accountPlural", "cuentas");
  public static string FooterPendingSingular => GalnovexLocale.T("dashboard.footer.pendingSingular", "pendiente");
  public static string FooterPendingPlural => GalnovexLocale.T("dashboard.footer.pendingPlural", "pendientes");
  public static string FooterImportantSingular => GalnovexLocale.T("dashboard.footer.importantSingular", "importante");
  public static string FooterImportantPlural => GalnovexLocale.T("dashboard.footer.importantPlural", "importantes");
  
  public static string StatusDiagnosis => GalnovexLocale.T("dashboard.status.diagnosis", "Ver diagnóstico");
  public static string StatusCapital => GalnovexLocale.T("dashboard.status.capital", "Capital");

  /// <summary>
  /// These are column headers for the projects table. Utility reuses the wording idea of KpiUtility
  /// but has its own key.
  /// </summary>
  public static string ProjectColName => GalnovexLocale.T("dashboard.projects.colName", "Proyecto");
  public static string ProjectColQuote => GalnovexLocale.T("dashboard.projects.colQuote", "Cotización");
  public static string ProjectColCosts => GalnovexLocale.T("dashboard.projects.colCosts", "Costos");
  public static string ProjectColUtility => GalnovexLocale.T("dashboard.projects.colUtility", "Utilidad");
  public static string ProjectColMargin => GalnovexLocale.T("dashboard.projects.colMargin", "Margen");
  
  /// <summary>
  /// This returns a composite-format template, not finished text, and needs string.Format with one
  /// argument before display. For example, the argument "disk I/O" yields "No se pudo leer SQLite:
  /// disk I/O". A translation must keep {0}: dropping it silently loses the detail, and writing {1}
  /// makes string.Format throw FormatException when given one argument.
  /// </summary>
  public static string SqliteError => GalnovexLocale.T("dashboard.error.sqlite", "No se pudo leer SQLite: {0}");
  public static string DefaultUser => GalnovexLocale.T("dashboard.defaultUser", "Usuario");
  
  public static string TrialUnderstood => GalnovexLocale.T("dashboard.trial.understood", "Entendido");
  public static string TrialDayFiveExtra => GalnovexLocale.T("dashboard.trial.dayFiveExtra", "Ya has comenzado a construir tu sistema financiero.");
  /// <summary>
  /// This is also a template. With argument 2, string.Format produces "Prioridad 2". A translation
  /// may move {0} anywhere in the sentence as long as the placeholder stays.
  /// </summary>
  public static string PriorityLabel => GalnovexLocale.T("dashboard.priority", "Prioridad {0}");
}
