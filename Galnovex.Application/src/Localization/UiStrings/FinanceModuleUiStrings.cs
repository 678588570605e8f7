/*
 * Supplies the display text for the incomes, income sources, expenses and debts screens, plus
 * their shared table headers, as read-only static properties. Each property passes a fixed lookup
 * key and a Spanish fallback to GalnovexLocale.T and returns what that call yields. The class
 * holds no state of its own and needs no setup or call order. Most keys start with the module
 * name. A few use a module. prefix, and the column headers share a finance.col. prefix. Two of the
 * strings are composite format templates that callers must fill in.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Every member is an expression-bodied property, so each read calls GalnovexLocale.T again and
/// reflects the language that is active at that moment. Don't cache these values in fields or
/// statics, or the text will stay in the language that was active when it was first read. The first
/// argument is the lookup key and the second is the Spanish text shown when the active language has
/// no entry. Keys are the contract with the translation data: renaming one here without renaming it
/// there silently drops back to Spanish.
/// </summary>
public static class FinanceModuleUiStrings
{
    // Incomes
    public static string IncomesCategory => GalnovexLocale.T("module.incomes.eyebrow", "Módulo");
    /// <summary>
    /// From here on the incomes keys use the plain incomes. prefix, unlike the module.incomes. key
    /// on the category line just above. The translation data therefore has to carry entries under
    /// both prefixes for this one module.
    /// </summary>
    public static string IncomesDescription => GalnovexLocale.T("incomes.pageDescription", "Administra todas tus fuentes de ingresos y analiza como crecen tus finanzas.");
    public static string IncomesDistribution => GalnovexLocale.T("incomes.distribution", "Distribución");
    /// <summary>
    /// Like the category, this key uses the module. prefix. Its fallback names the period ("este
    /// mes") inside the text, so a chart covering another span would need a different key rather
    /// than a reuse of this one.
    /// </summary>
    public static string IncomesDonutTitle => GalnovexLocale.T("module.incomes.donutTitle", "Ingresos por fuente (este mes)");
    public static string IncomesTrendEyebrow => GalnovexLocale.T("incomes.trendEyebrow", "Evolución");
    public static string IncomesTrendTitle => GalnovexLocale.T("incomes.trendTitle", "Tendencia de ingresos");
    public static string IncomesRankEyebrow => GalnovexLocale.T("incomes.rankEyebrow", "Ranking");
    public static string IncomesRankTitle => GalnovexLocale.T("incomes.rankTitle", "Top fuentes");
    public static string IncomesTableEyebrow => GalnovexLocale.T("incomes.tableEyebrow", "Movimientos");
    public static string IncomesTableTitle => GalnovexLocale.T("incomes.tableTitle", "Historial de ingresos");
    public static string IncomesSideNavEyebrow => GalnovexLocale.T("incomes.sideNavEyebrow", "Submenú");
    public static string IncomesSideNavTitle => GalnovexLocale.T("incomes.sideNavTitle", "Ingresos");
    public static string IncomesQuickEyebrow => GalnovexLocale.T("incomes.quickEyebrow", "Resumen");
    public static string IncomesQuickTitle => GalnovexLocale.T("incomes.quickTitle", "Resumen rápido");
    public static string IncomesAiEyebrow => GalnovexLocale.T("incomes.aiEyebrow", "Inteligencia");
    public static string IncomesAiTitle => GalnovexLocale.T("incomes.aiTitle", "Insight del día");
    /// <summary>
    /// The arrow is part of the fallback text itself, not something added by layout. Each
    /// translation has to include it to look the same.
    /// </summary>
    public static string IncomesDonutFooter => GalnovexLocale.T("incomes.donutFooter", "Ver detalle por fuente →");
    public static string IncomesSearchPlaceholder => GalnovexLocale.T("incomes.searchPlaceholder", "Buscar ingresos...");
    public static string IncomesAllSources => GalnovexLocale.T("incomes.allSources", "Todas las fuentes");
    public static string IncomesAllTypes => GalnovexLocale.T("incomes.allTypes", "Todos los tipos");
    public static string IncomesTypeRecurring => GalnovexLocale.T("incomes.typeRecurring", "Recurrente");
    /// <summary>
    /// This key and incomes.unique further down both fall back to "Único" but are separate keys.
    /// Translators can word them differently, and changing one fallback leaves the other untouched.
    /// </summary>
    public static string IncomesTypeOneTime => GalnovexLocale.T("incomes.typeOneTime", "Único");
    public static string IncomesClear => GalnovexLocale.T("incomes.clear", "Limpiar");
    public static string IncomesPrevious => GalnovexLocale.T("incomes.previous", "Anterior");
    public static string IncomesNext => GalnovexLocale.T("incomes.next", "Siguiente");
    public static string IncomesTotal => GalnovexLocale.T("incomes.total", "Total");
    public static string IncomesVsLastMonth => GalnovexLocale.T("incomes.vsLastMonth", "vs mes anterior");
    /// <summary>
    /// Each empty-state title and message below is its own key. A language can supply one half of a
    /// pair and not the other, and that half then shows in Spanish next to translated text.
    /// </summary>
    public static string IncomesEmptyMonthTitle => GalnovexLocale.T("incomes.emptyMonthTitle", "Sin ingresos este mes");
    public static string IncomesEmptyMonthMessage => GalnovexLocale.T("incomes.emptyMonthMessage", "Cuando registres ingresos verás la distribución por fuente.");
    public static string IncomesEmptyRankTitle => GalnovexLocale.T("incomes.emptyRankTitle", "Sin fuentes");
    public static string IncomesEmptyRankMessage => GalnovexLocale.T("incomes.emptyRankMessage", "Cuando registres ingresos verás el ranking aquí.");
    public static string IncomesEmptyTableTitle => GalnovexLocale.T("incomes.emptyTableTitle", "Sin ingresos registrados");
    public static string IncomesEmptyTableMessage => GalnovexLocale.T("incomes.emptyTableMessage", "Crea el primer ingreso para ver el centro de control en acción.");
    public static string IncomesSideSummary => GalnovexLocale.T("incomes.sideSummary", "Resumen de ingresos");
    public static string IncomesSideSources => GalnovexLocale.T("incomes.sideSources", "Fuentes de ingreso");
    /// <summary>
    /// The four quick-summary periods (today, week, month, year) are plain labels. Nothing here
    /// links a label to the date range a caller actually uses.
    /// </summary>
    public static string IncomesQuickToday => GalnovexLocale.T("incomes.quickToday", "Hoy");
    public static string IncomesQuickWeek => GalnovexLocale.T("incomes.quickWeek", "Esta semana");
    public static string IncomesQuickMonth => GalnovexLocale.T("incomes.quickMonth", "Este mes");
    public static string IncomesQuickYear => GalnovexLocale.T("incomes.quickYear", "Este año");
    public static string IncomesNewIncome => GalnovexLocale.T("incomes.newIncome", "Nuevo ingreso");
    public static string IncomesAiFallback => GalnovexLocale.T("incomes.aiFallback", "Registra ingresos para obtener recomendaciones.");
    /// <summary>
    /// The spans of 30 days, 3 months, 6 months and one year exist only inside the text. No number
    /// is passed in, so a changed range means editing these fallbacks and every translation.
    /// </summary>
    public static string IncomesTrend30d => GalnovexLocale.T("incomes.trend30d", "Últimos 30 días");
    public static string IncomesTrend3m => GalnovexLocale.T("incomes.trend3m", "Últimos 3 meses");
    public static string IncomesTrend6m => GalnovexLocale.T("incomes.trend6m", "Últimos 6 meses");
    public static string IncomesTrend1y => GalnovexLocale.T("incomes.trend1y", "Último año");
    public static string IncomesStatMin => GalnovexLocale.T("incomes.statMin", "Mínimo del período");
    public static string IncomesStatMax => GalnovexLocale.T("incomes.statMax", "Máximo del período");
    public static string IncomesStatBest => GalnovexLocale.T("incomes.statBest", "Mejor día");
    public static string IncomesStatAvg => GalnovexLocale.T("incomes.statAvg", "Promedio diario");
    /// <summary>
    /// This is a composite format template with two placeholders: string.Format(IncomesPageLabel,
    /// 2, 5) gives "Página 2 / 5". Translations must keep {0} and {1}. string.Format throws
    /// FormatException if the template names an index beyond the arguments supplied, and a dropped
    /// placeholder simply hides that value.
    /// </summary>
    public static string IncomesPageLabel => GalnovexLocale.T("incomes.pageLabel", "Página {0} / {1}");
    public static string IncomesNoSource => GalnovexLocale.T("incomes.noSource", "Sin fuente");
    public static string IncomesReceived => GalnovexLocale.T("incomes.received", "Recibido");
    public static string IncomesUnique => GalnovexLocale.T("incomes.unique", "Único");
    /// <summary>
    /// This template takes one argument for {0}, and the quotes around it are literal text. A
    /// translation that introduced {1} would throw a FormatException when formatted with a single
    /// argument.
    /// </summary>
    public static string IncomesUnknownAction => GalnovexLocale.T("incomes.unknownAction", "Acción '{0}' no reconocida en Ingresos.");

    // IncomeSources
    public static string IncomeSourcesCategory => GalnovexLocale.T("module.incomeSources.eyebrow", "Finanzas");
    /// <summary>
    /// Income sources repeat the same split as incomes. Their category key uses
    /// module.incomeSources. while the rest use incomeSources. Their category fallback is
    /// "Finanzas", whereas the incomes category falls back to "Módulo".
    /// </summary>
    public static string IncomeSourcesDescription => GalnovexLocale.T("incomeSources.pageDescription", "El centro donde nacen todos los ingresos de tu patrimonio.");
    public static string IncomeSourcesDonutTitle => GalnovexLocale.T("module.incomeSources.donutTitle", "Distribución de ingresos");
    public static string IncomeSourcesTrendTitle => GalnovexLocale.T("incomeSources.trendTitle", "Evolución de ingresos");
    public static string IncomeSourcesSearchPlaceholder => GalnovexLocale.T("incomeSources.searchPlaceholder", "Buscar fuente...");
    /// <summary>
    /// The sort labels are display text only; their wording carries no sort order.
    /// </summary>
    public static string IncomeSourcesSortAmount => GalnovexLocale.T("incomeSources.sortAmount", "Mayor ingreso");
    public static string IncomeSourcesSortName => GalnovexLocale.T("incomeSources.sortName", "Nombre");
    public static string IncomeSourcesSortRecent => GalnovexLocale.T("incomeSources.sortRecent", "Más reciente");
    public static string IncomeSourcesEmptyTitle => GalnovexLocale.T("incomeSources.emptyTitle", "Aún no tienes fuentes de ingreso");
    public static string IncomeSourcesEmptyMessage => GalnovexLocale.T("incomeSources.emptyMessage", "Crea tu primera fuente para entender de dónde proviene todo tu dinero.");
    public static string IncomeSourcesEmptyAction => GalnovexLocale.T("incomeSources.emptyAction", "Crear fuente de ingreso");
    public static string IncomeSourcesTabSources => GalnovexLocale.T("incomeSources.tabSources", "Fuentes de ingreso");
    public static string IncomeSourcesTabOrigins => GalnovexLocale.T("incomeSources.tabOrigins", "Orígenes de ingresos");
    /// <summary>
    /// These filter fallbacks are feminine plurals agreeing with "fuentes". That is one reason the
    /// keys are specific to incomeSources and aren't shared with the expenses or debts filters.
    /// </summary>
    public static string IncomeSourcesFilterAll => GalnovexLocale.T("incomeSources.filterAll", "Todas");
    public static string IncomeSourcesFilterActive => GalnovexLocale.T("incomeSources.filterActive", "Activas");
    public static string IncomeSourcesFilterArchived => GalnovexLocale.T("incomeSources.filterArchived", "Archivadas");
    public static string IncomeSourcesDonutCenter => GalnovexLocale.T("incomeSources.donutCenter", "Ingresado");
    /// <summary>
    /// "Distribución" appears under incomes, incomeSources, expenses and debts as four distinct
    /// keys. One translated entry doesn't cover the others.
    /// </summary>
    public static string IncomeSourcesDistribution => GalnovexLocale.T("incomeSources.distribution", "Distribución");
    public static string IncomeSourcesEvolution => GalnovexLocale.T("incomeSources.evolution", "Evolución");

    // Expenses
    public static string ExpensesCategory => GalnovexLocale.T("module.expenses.eyebrow", "Finanzas");
    public static string ExpensesDescription => GalnovexLocale.T("expenses.pageDescription", "Administra automáticamente todas las salidas de dinero.");
    /// <summary>
    /// The hint lists three history modes that match the next three labels (current month, a
    /// specific month, all history). Adding a mode means changing this sentence in every language
    /// as well.
    /// </summary>
    public static string ExpensesHistoryHint => GalnovexLocale.T("expenses.historyHint", "Historial: mes actual, un mes específico o todo el historial.");
    public static string ExpensesHistoryCurrent => GalnovexLocale.T("expenses.historyCurrent", "Mes actual");
    public static string ExpensesHistoryMonth => GalnovexLocale.T("expenses.historyMonth", "Mes específico");
    public static string ExpensesHistoryAll => GalnovexLocale.T("expenses.historyAll", "Todo el historial");
    public static string ExpensesSearchPlaceholder => GalnovexLocale.T("expenses.searchPlaceholder", "Buscar en tabla...");
    /// <summary>
    /// The "all" options for categories and statuses have no matching value in this class. They are
    /// labels only, and the three status labels follow them.
    /// </summary>
    public static string ExpensesAllCategories => GalnovexLocale.T("expenses.allCategories", "Todas las categorías");
    public static string ExpensesAllStatuses => GalnovexLocale.T("expenses.allStatuses", "Todos los estados");
    public static string ExpensesStatusPaid => GalnovexLocale.T("expenses.statusPaid", "Pagado");
    public static string ExpensesStatusPending => GalnovexLocale.T("expenses.statusPending", "Pendiente");
    public static string ExpensesStatusScheduled => GalnovexLocale.T("expenses.statusScheduled", "Programado");
    public static string ExpensesRecurringEyebrow => GalnovexLocale.T("expenses.recurringEyebrow", "Automatización");
    public static string ExpensesRecurringTitle => GalnovexLocale.T("expenses.recurringTitle", "Gastos recurrentes");
    public static string ExpensesTableEyebrow => GalnovexLocale.T("expenses.tableEyebrow", "Historial");
    /// <summary>
    /// The lookup goes by the key, not the property name. This key is
    /// module.expenses.expenseHistoryLabel rather than the tableTitle pattern used by the other
    /// modules, so aligning it means renaming the translation entries too.
    /// </summary>
    public static string ExpensesTableTitle => GalnovexLocale.T("module.expenses.expenseHistoryLabel", "Movimientos del mes");
    public static string ExpensesDueEyebrow => GalnovexLocale.T("expenses.dueEyebrow", "Agenda");
    /// <summary>
    /// This has the same fallback as DebtsDueTitle but a different key. The two screens can diverge
    /// in translation even though they read alike in Spanish.
    /// </summary>
    public static string ExpensesDueTitle => GalnovexLocale.T("expenses.dueTitle", "Próximos vencimientos");
    public static string ExpensesViewCalendar => GalnovexLocale.T("expenses.viewCalendar", "Ver calendario");
    public static string ExpensesDonutTitle => GalnovexLocale.T("module.expenses.donutTitle", "Presupuesto por categoría");
    public static string ExpensesDonutCenter => GalnovexLocale.T("expenses.donutCenter", "Gastado");
    public static string ExpensesManageRecurring => GalnovexLocale.T("expenses.manageRecurring", "Gestionar recurrencias");
    public static string ExpensesViewAllRecurring => GalnovexLocale.T("expenses.viewAllRecurring", "Ver todos los gastos recurrentes");
    /// <summary>
    /// The empty donut text refers specifically to paid expenses for the current month. A wider
    /// donut would need a different message.
    /// </summary>
    public static string ExpensesEmptyDonutTitle => GalnovexLocale.T("expenses.emptyDonutTitle", "Sin gastos pagados este mes");
    public static string ExpensesEmptyDonutMessage => GalnovexLocale.T("expenses.emptyDonutMessage", "Cuando registres gastos verás la distribución por categoría.");
    public static string ExpensesEmptyDueTitle => GalnovexLocale.T("expenses.emptyDueTitle", "Sin vencimientos");
    public static string ExpensesEmptyDueMessage => GalnovexLocale.T("expenses.emptyDueMessage", "Las obligaciones pendientes aparecerán aquí.");
    public static string ExpensesEmptyRecurringTitle => GalnovexLocale.T("expenses.emptyRecurringTitle", "Sin obligaciones este mes");
    public static string ExpensesEmptyRecurringMessage => GalnovexLocale.T("expenses.emptyRecurringMessage", "Cuando existan gastos recurrentes aparecerán aquí con su estado real.");
    public static string ExpensesEmptyResultsTitle => GalnovexLocale.T("expenses.emptyResultsTitle", "Sin resultados");
    public static string ExpensesEmptyResultsMessage => GalnovexLocale.T("expenses.emptyResultsMessage", "Ajusta o limpia los filtros, o crea un nuevo gasto.");
    public static string ExpensesGeneral => GalnovexLocale.T("expenses.general", "General");
    /// <summary>
    /// This entry and ExpensesGeneral are short nouns rather than headings. They also fall back to
    /// Spanish whenever the active language lacks them.
    /// </summary>
    public static string ExpensesRecurringDefault => GalnovexLocale.T("expenses.recurringDefault", "Gasto recurrente");

    // Debts
    public static string DebtsCategory => GalnovexLocale.T("module.debts.eyebrow", "Finanzas");
    public static string DebtsDescription => GalnovexLocale.T("debts.pageDescription", "Administra tus obligaciones y acelera la construcción de patrimonio.");
    /// <summary>
    /// The fallback ends in a single ellipsis character (…), while the incomes and expenses
    /// placeholders use three separate dots. These are literal characters and differ in length.
    /// </summary>
    public static string DebtsSearchPlaceholder => GalnovexLocale.T("debts.searchPlaceholder", "Buscar acreedor…");
    public static string DebtsAiEyebrow => GalnovexLocale.T("debts.aiEyebrow", "Inteligencia");
    public static string DebtsAiTitle => GalnovexLocale.T("debts.aiTitle", "Prioridad inteligente");
    public static string DebtsDonutTitle => GalnovexLocale.T("module.debts.donutTitle", "Deuda por acreedor");
    public static string DebtsTableEyebrow => GalnovexLocale.T("debts.tableEyebrow", "Portafolio");
    public static string DebtsTableTitle => GalnovexLocale.T("debts.tableTitle", "Mis deudas");
    public static string DebtsRhythmEyebrow => GalnovexLocale.T("debts.rhythmEyebrow", "Ritmo de pago");
    /// <summary>
    /// "Six months" is written into both this title and DebtsNoPayments below. Neither takes a
    /// placeholder, so the span has to be edited in both strings and their translations together.
    /// </summary>
    public static string DebtsRhythmTitle => GalnovexLocale.T("debts.rhythmTitle", "Progreso de pago mensual (últimos 6 meses)");
    /// <summary>
    /// This shares "Portafolio" with DebtsTableEyebrow through a different key, so each needs its
    /// own translated entry.
    /// </summary>
    public static string DebtsSummaryEyebrow => GalnovexLocale.T("debts.summaryEyebrow", "Portafolio");
    public static string DebtsSummaryTitle => GalnovexLocale.T("debts.summaryTitle", "Resumen general");
    public static string DebtsDueEyebrow => GalnovexLocale.T("debts.dueEyebrow", "Agenda");
    public static string DebtsDueTitle => GalnovexLocale.T("debts.dueTitle", "Próximos vencimientos");
    public static string DebtsPlanEyebrow => GalnovexLocale.T("debts.planEyebrow", "Estrategia");
    public static string DebtsPlanTitle => GalnovexLocale.T("debts.planTitle", "Plan de eliminación");
    public static string DebtsWealthEyebrow => GalnovexLocale.T("debts.wealthEyebrow", "Patrimonio");
    public static string DebtsWealthTitle => GalnovexLocale.T("debts.wealthTitle", "Progreso patrimonial");
    public static string DebtsCreditEyebrow => GalnovexLocale.T("debts.creditEyebrow", "Costo del crédito");
    public static string DebtsCreditTitle => GalnovexLocale.T("debts.creditTitle", "Estadísticas importantes");
    /// <summary>
    /// These empty-state pairs work as described for incomes: each title and message is separately
    /// keyed, so they can fall back independently.
    /// </summary>
    public static string DebtsEmptyDonutTitle => GalnovexLocale.T("debts.emptyDonutTitle", "Sin saldos abiertos");
    public static string DebtsEmptyDonutMessage => GalnovexLocale.T("debts.emptyDonutMessage", "Registra una deuda para ver la distribución.");
    public static string DebtsEmptyTableTitle => GalnovexLocale.T("debts.emptyTableTitle", "Sin deudas registradas");
    public static string DebtsEmptyTableMessage => GalnovexLocale.T("debts.emptyTableMessage", "Crea el primer registro para priorizar saldos y cuotas.");
    public static string DebtsEmptyDueTitle => GalnovexLocale.T("debts.emptyDueTitle", "Sin vencimientos");
    public static string DebtsEmptyDueMessage => GalnovexLocale.T("debts.emptyDueMessage", "Las cuotas próximas aparecerán aquí.");
    /// <summary>
    /// This sentence states the six-month window in its own text, matching DebtsRhythmTitle above.
    /// </summary>
    public static string DebtsNoPayments => GalnovexLocale.T("debts.noPayments", "Sin pagos registrados en los últimos 6 meses.");
    public static string DebtsDistribution => GalnovexLocale.T("debts.distribution", "Distribución");

    // Table headers
    public static string ColSource => GalnovexLocale.T("finance.col.source", "FUENTE");
    /// <summary>
    /// The uppercase is written into each fallback text, and nothing in this class changes case.
    /// Translated entries have to carry their own capitalisation to match.
    /// </summary>
    public static string ColDescription => GalnovexLocale.T("finance.col.description", "DESCRIPCIÓN");
    public static string ColAmount => GalnovexLocale.T("finance.col.amount", "MONTO");
    public static string ColCurrency => GalnovexLocale.T("finance.col.currency", "MONEDA");
    public static string ColDate => GalnovexLocale.T("finance.col.date", "FECHA");
    public static string ColTime => GalnovexLocale.T("finance.col.time", "HORA");
    public static string ColType => GalnovexLocale.T("finance.col.type", "TIPO");
    public static string ColCategory => GalnovexLocale.T("finance.col.category", "CATEGORÍA");
    public static string ColMethod => GalnovexLocale.T("finance.col.method", "MÉTODO");
    public static string ColStatus => GalnovexLocale.T("finance.col.status", "ESTADO");
    public static string ColConcept => GalnovexLocale.T("finance.col.concept", "CONCEPTO");
    public static string ColFrequency => GalnovexLocale.T("finance.col.frequency", "FRECUENCIA");
    public static string ColProject => GalnovexLocale.T("finance.col.project", "PROYECTO");
    /// <summary>
    /// Multi-word headers like this one are single keys. Word order within a header is left
    /// entirely to each translation.
    /// </summary>
    public static string ColNextDue => GalnovexLocale.T("finance.col.nextDue", "PRÓXIMO VENCIMIENTO");
    public static string ColCreditor => GalnovexLocale.T("finance.col.creditor", "ACREEDOR");
    public static string ColOriginalAmount => GalnovexLocale.T("finance.col.originalAmount", "VALOR ORIGINAL");
    public static string ColPaid => GalnovexLocale.T("finance.col.paid", "PAGADO");
    public static string ColRemaining => GalnovexLocale.T("finance.col.remaining", "SALDO PENDIENTE");
    public static string ColInstallments => GalnovexLocale.T("finance.col.installments", "CUOTAS");
    public static string ColProgress => GalnovexLocale.T("finance.col.progress", "AVANCE");
    public static string ColNextPayment => GalnovexLocale.T("finance.col.nextPayment", "PRÓXIMO PAGO");
    public static string ColAction => GalnovexLocale.T("finance.col.action", "ACCIÓN");

    // Remaining Expenses / Debts
    public static string ExpensesDistribution => GalnovexLocale.T("expenses.distribution", "Distribución");
    /// <summary>
    /// These entries sit apart from their modules, but their keys still use the expenses. and
    /// debts. prefixes. The section they appear in has no effect on lookup.
    /// </summary>
    public static string ExpensesInsightsEyebrow => GalnovexLocale.T("expenses.insightsEyebrow", "Inteligencia");
    public static string ExpensesInsightsTitle => GalnovexLocale.T("expenses.insightsTitle", "Insights");
    /// <summary>
    /// This is the third key whose fallback is "Único", alongside incomes.typeOneTime and
    /// incomes.unique.
    /// </summary>
    public static string ExpensesOneTime => GalnovexLocale.T("expenses.oneTime", "Único");
    public static string ExpensesExpense => GalnovexLocale.T("expenses.expense", "Gasto");
    /// <summary>
    /// This is uppercase like the column headers, and the casing again lives in the fallback text.
    /// </summary>
    public static string DebtsInstallmentTimeline => GalnovexLocale.T("debts.installmentTimeline", "TIMELINE DE CUOTAS");
    /// <summary>
    /// This is a shorter sibling of DebtsSearchPlaceholder with its own key. Every language has to
    /// supply both for the shorter field to be translated.
    /// </summary>
    public static string DebtsSearchShort => GalnovexLocale.T("debts.searchShort", "Buscar…");
}
