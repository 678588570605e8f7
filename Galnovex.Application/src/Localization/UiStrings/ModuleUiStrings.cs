/*
 * Maps each piece of text the module pages show to a locale key and a Spanish fallback, and
 * resolves it through GalnovexLocale.T. Most members are static properties that take no input. The
 * six methods are different: each turns a short identifier for an asset or liability filter, a
 * sort option, a report period or a project tab into its label, and hands back the identifier
 * itself when no arm matches. Several texts are composite format strings that the caller fills in.
 * The class holds no fields, so members have no order of calls to respect.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>Traducciones del layout y plantilla de módulos.</summary>
public static class ModuleUiStrings
{
    /// <summary>
    /// Every member is an expression-bodied property or method, so each read calls GalnovexLocale.T
    /// again. Nothing is cached here, which means a language change shows on the next read. The
    /// second argument is the Spanish fallback text.
    /// </summary>
    public static string ShowArchived => GalnovexLocale.T("module.shared.showArchived", "Ver archivados");
    /// <summary>
    /// Text paired with ShowArchived. It has its own key, so the two labels of an archived toggle
    /// are translated separately.
    /// </summary>
    public static string HideArchived => GalnovexLocale.T("module.shared.hideArchived", "Ocultar archivados");
    /// <summary>
    /// The leading arrow is part of the fallback text, and nothing in this class adds it. A
    /// translation under this key must carry its own arrow if one should show.
    /// </summary>
    public static string BackToCapital => GalnovexLocale.T("module.shared.backToCapital", "← Volver a Capital");
    public static string Reset => GalnovexLocale.T("module.shared.reset", "Restablecer");
    public static string Assign => GalnovexLocale.T("module.shared.assign", "Asignar");
    public static string Administer => GalnovexLocale.T("module.shared.administer", "Administrar");
    public static string ViewFund => GalnovexLocale.T("module.shared.viewFund", "Ver Fondo");
    public static string ViewGoals => GalnovexLocale.T("module.shared.viewGoals", "Ver Objetivos");
    public static string ViewAssignments => GalnovexLocale.T("module.shared.viewAssignments", "Ver Asignaciones");
    public static string RegisterIncome => GalnovexLocale.T("module.shared.registerIncome", "Registrar ingreso");
    /// <summary>
    /// Holds composite format item {0}, which the caller fills with a value. A translation must
    /// keep {0}: string.Format throws FormatException when a format item has no matching argument.
    /// </summary>
    public static string PendingToAssign => GalnovexLocale.T("module.shared.pendingToAssign", "{0} por asignar");
    public static string UtilityDefault => GalnovexLocale.T("module.shared.utilityDefault", "Utilidad");
    public static string GoalsLabel => GalnovexLocale.T("module.shared.goals", "Objetivos");
    public static string AssetsLabel => GalnovexLocale.T("module.shared.assets", "Activos");
    public static string MovementsLabel => GalnovexLocale.T("module.shared.movements", "Movimientos");
    /// <summary>
    /// Unlike BackToCapital, this fallback has no arrow. Any glyph must live in the translation,
    /// because the text is returned exactly as GalnovexLocale.T gives it.
    /// </summary>
    public static string BackToSettings => GalnovexLocale.T("module.shared.backToSettings", "Volver a Configuración");
    public static string Cancel => GalnovexLocale.T("module.shared.cancel", "Cancelar");
    public static string SettingsLabel => GalnovexLocale.T("module.shared.settings", "Ajustes");
    /// <summary>
    /// From here on, many properties read keys outside the module.shared prefix. The key string
    /// decides which translation entry is used, not the property name. Renaming a property leaves
    /// the text alone, but editing a key points it at a different entry.
    /// </summary>
    public static string CreatePaymentMethod => GalnovexLocale.T("paymentMethods.create", "Crear método");
    /// <summary>
    /// The "+ " prefix is part of the text. Compare NewSupplier, which reads a separate key with no
    /// plus, so the two can differ per language.
    /// </summary>
    public static string CreateSupplier => GalnovexLocale.T("suppliers.create", "+ Crear proveedor");
    public static string NewSupplier => GalnovexLocale.T("suppliers.new", "Nuevo proveedor");
    /// <summary>
    /// This pair toggles between showing and hiding inactive suppliers. It is separate from the
    /// archived pair above and has its own suppliers.* keys.
    /// </summary>
    public static string ShowInactive => GalnovexLocale.T("suppliers.showInactive", "Ver inactivos");
    public static string HideInactive => GalnovexLocale.T("suppliers.hideInactive", "Ocultar inactivos");
    public static string CreatePurpose => GalnovexLocale.T("financialPurposes.create", "Crear finalidad");
    public static string NewVault => GalnovexLocale.T("moneyVaults.newVault", "Nueva bóveda");
    /// <summary>
    /// Text for creating the first vault, separate from NewVault. Both read moneyVaults.* keys, but
    /// each is translated on its own.
    /// </summary>
    public static string CreateFirstVault => GalnovexLocale.T("moneyVaults.createFirst", "Crear primera bóveda");
    public static string RegisterIncomeAndReserve => GalnovexLocale.T("moneyVaults.registerIncomeReserve", "Registrar ingreso y reservar");
    public static string AlignReserves => GalnovexLocale.T("moneyVaults.alignReserves", "Alinear reservas con liquidez");
    public static string ShowVaultAudit => GalnovexLocale.T("moneyVaults.showAudit", "Ver auditoría de bóvedas");
    public static string HideVaultAudit => GalnovexLocale.T("moneyVaults.hideAudit", "Ocultar auditoría");
    /// <summary>
    /// First of a title, message and action trio for the empty asset-types state. They read three
    /// sibling keys under assetTypes.
    /// </summary>
    public static string AssetTypesEmptyTitle => GalnovexLocale.T("assetTypes.emptyTitle", "No tienes tipos de activos configurados.");
    public static string AssetTypesEmptyMessage => GalnovexLocale.T("assetTypes.emptyMessage", "Crea Clínica, Taxi, Finca, Acciones, Cripto o cualquier tipo patrimonial propio.");
    /// <summary>
    /// Starts with "+ ", unlike AssetTypesCreateType further down, which reads a different key and
    /// has the shorter text "+ Crear tipo".
    /// </summary>
    public static string AssetTypesEmptyAction => GalnovexLocale.T("assetTypes.emptyAction", "+ Crear tipo de activo");
    /// <summary>
    /// The trailing ellipsis here is three dots. HabitsSearchPlaceholder uses a single ellipsis
    /// character. The two are different strings and would compare unequal.
    /// </summary>
    public static string AssetTypesSearchPlaceholder => GalnovexLocale.T("assetTypes.searchPlaceholder", "Buscar tipo de activo...");
    public static string HabitsTabLabel => GalnovexLocale.T("habits.tab.habits", "Hábitos");
    public static string HabitsStatsTabLabel => GalnovexLocale.T("habits.tab.stats", "Estadísticas");
    public static string HabitsSearchPlaceholder => GalnovexLocale.T("habits.searchPlaceholder", "Buscar hábitos, journals o etiquetas…");
    public static string HabitsSummaryTitle => GalnovexLocale.T("habits.summaryTitle", "Resumen de hábitos");
    /// <summary>
    /// The fallback states a count in words. Nothing here ties that word to a value, so the text
    /// stays the same whatever the summary shows.
    /// </summary>
    public static string HabitsSummarySubtitle => GalnovexLocale.T("habits.summarySubtitle", "Tu disciplina de hoy, en cuatro números.");
    public static string HabitsActiveTitle => GalnovexLocale.T("habits.activeTitle", "Mis hábitos activos");
    public static string HabitsActiveSubtitle => GalnovexLocale.T("habits.activeSubtitle", "Marca el día, sigue la semana y vincula objetivos.");
    public static string HabitsShowArchived => GalnovexLocale.T("habits.showArchived", "Ver hábitos archivados");
    /// <summary>
    /// Has the same fallback as HideArchived but reads habits.hideArchived instead of
    /// module.shared.hideArchived. Each can therefore be translated differently.
    /// </summary>
    public static string HabitsHideArchived => GalnovexLocale.T("habits.hideArchived", "Ocultar archivados");
    public static string HabitsEmptyTitle => GalnovexLocale.T("habits.emptyTitle", "Empieza tu primer hábito");
    public static string HabitsEmptyMessage => GalnovexLocale.T("habits.emptyMessage", "Define una acción pequeña y repetible. La constancia construye patrimonio.");
    public static string HabitsEmptyAction => GalnovexLocale.T("habits.emptyAction", "+ Crear hábito");
    public static string HabitsQuoteSource => GalnovexLocale.T("habits.quoteSource", "Hábitos 365");
    /// <summary>
    /// The fallback is an English word kept as-is in the Spanish text. A locale entry under
    /// journal.panelTitle replaces it like any other.
    /// </summary>
    public static string JournalPanelTitle => GalnovexLocale.T("journal.panelTitle", "Journal");
    public static string JournalPanelSubtitle => GalnovexLocale.T("journal.panelSubtitle", "Tu espacio privado para registrar tus aprendizajes.");
    public static string FinancialPurposesHeaderTitle => GalnovexLocale.T("financialPurposes.headerTitle", "Finalidades Financieras");
    public static string MoneyVaultsSearchPlaceholder => GalnovexLocale.T("moneyVaults.searchPlaceholder", "Buscar bóveda...");
    public static string MoneyVaultsEmptyTitle => GalnovexLocale.T("moneyVaults.emptyTitle", "Protege tu dinero con tu primera bóveda");
    public static string MoneyVaultsEmptyMessage => GalnovexLocale.T("moneyVaults.emptyMessage", "Separa una parte de tu saldo para deudas, emergencias, arriendo, impuestos o cualquier obligación futura.");
    public static string AssetTypeCategoryInvestment => GalnovexLocale.T("assetTypes.category.investment", "Inversión");
    /// <summary>
    /// First of three catalog status labels under catalog.status.*. These texts are masculine, and
    /// the goal status labels near the end read their own keys.
    /// </summary>
    public static string CatalogStatusActive => GalnovexLocale.T("catalog.status.active", "Activo");
    public static string CatalogStatusInactive => GalnovexLocale.T("catalog.status.inactive", "Inactivo");
    public static string CatalogStatusArchived => GalnovexLocale.T("catalog.status.archived", "Archivado");
    public static string AssetsNoTypesTitle => GalnovexLocale.T("assets.noTypesTitle", "Sin tipos de activo");
    /// <summary>
    /// The navigation path "Configuración → Tipos de Activos" is literal text with no link. If a
    /// translation renames that page, the wording must be updated by hand.
    /// </summary>
    public static string AssetsNoTypesMessage => GalnovexLocale.T("assets.noTypesMessage", "Crea al menos un tipo en Configuración → Tipos de Activos antes de agregar activos.");
    public static string AssetsDistributionTitle => GalnovexLocale.T("assets.distributionTitle", "Distribución patrimonial");
    public static string AssetsDistributionSubtitle => GalnovexLocale.T("assets.distributionSubtitle", "Composición de tu riqueza por categoría");
    public static string AssetsEvolutionTitle => GalnovexLocale.T("assets.evolutionTitle", "Evolución del patrimonio");
    /// <summary>
    /// The six months here is literal text, not a parameter. No value from the caller changes it.
    /// </summary>
    public static string AssetsEvolutionSubtitle => GalnovexLocale.T("assets.evolutionSubtitle", "Valor total de tus activos · últimos 6 meses");
    public static string AssetsSummaryTitle => GalnovexLocale.T("assets.summaryTitle", "Resumen patrimonial");
    /// <summary>
    /// The upper case is written into the fallback itself. This class applies no casing, so a
    /// translation must supply its own capitals.
    /// </summary>
    public static string AssetsStatsEyebrow => GalnovexLocale.T("assets.statsEyebrow", "ESTADÍSTICAS");
    public static string AssetsSearchPlaceholder => GalnovexLocale.T("assets.searchPlaceholder", "Buscar activo...");
    public static string AssetsSortBy => GalnovexLocale.T("assets.sortBy", "Ordenar por:");
    public static string AssetsEmptyTitle => GalnovexLocale.T("assets.emptyTitle", "Aún no tienes activos registrados");
    public static string AssetsEmptyMessage => GalnovexLocale.T("assets.emptyMessage", "Registra tu primer activo para construir tu portafolio patrimonial.");
    public static string AssetsTotalLabel => GalnovexLocale.T("assets.totalLabel", "Total activos");
    public static string AssetsNoValuationHistory => GalnovexLocale.T("assets.noValuationHistory", "Sin historial de valuación");
    public static string AssetsLiabilitiesTooltip => GalnovexLocale.T("assets.liabilitiesTooltip", "Informe de solo lectura. Administración en Finanzas → Deudas.");
    /// <summary>
    /// Resolves an asset filter identifier with a string switch that compares exact, case-sensitive
    /// strings. For example, "real_estate" resolves through mobile.assetFilter.realEstate to
    /// "Bienes raíces", while "Real_Estate" matches no arm and comes back unchanged. The "all" arm
    /// reads CommonUiStrings.All instead of an own key, so it shares that text with
    /// LiabilityFilterLabel. A null key matches no constant and the discard arm returns null.
    /// </summary>
    public static string AssetFilterLabel(string key) => key switch
    {
        "all" => CommonUiStrings.All,
        "liquidity" => GalnovexLocale.T("mobile.assetFilter.liquidity", "Liquidez"),
        "stocks" => GalnovexLocale.T("mobile.assetFilter.stocks", "Acciones"),
        "business" => GalnovexLocale.T("mobile.assetFilter.business", "Empresas"),
        "real_estate" => GalnovexLocale.T("mobile.assetFilter.realEstate", "Bienes raíces"),
        "vehicles" => GalnovexLocale.T("mobile.assetFilter.vehicles", "Vehículos"),
        "crypto" => GalnovexLocale.T("mobile.assetFilter.crypto", "Cripto"),
        "others" => GalnovexLocale.T("mobile.assetFilter.others", "Otros"),
        "archived" => GalnovexLocale.T("mobile.assetFilter.archived", "Archivados"),
        _ => key
    };

    /// <summary>
    /// Resolves a sort identifier the same way, over four keys under assets.sort. For example,
    /// "growth" gives "Mayor crecimiento", while "date" is not listed and is returned as "date". A
    /// caller showing the result can't tell a missing arm from a translated one.
    /// </summary>
    public static string AssetSortLabel(string key) => key switch
    {
        "value" => GalnovexLocale.T("assets.sort.value", "Mayor valor"),
        "growth" => GalnovexLocale.T("assets.sort.growth", "Mayor crecimiento"),
        "name" => GalnovexLocale.T("assets.sort.name", "Nombre"),
        "recent" => GalnovexLocale.T("assets.sort.recent", "Más reciente"),
        _ => key
    };
    /// <summary>
    /// The key is module.liabilities.donutTitle, not a creditor-named key. Whatever text sits under
    /// that key shows as the creditor donut title.
    /// </summary>
    public static string LiabilitiesDonutCreditor => GalnovexLocale.T("module.liabilities.donutTitle", "Distribución por acreedor");
    /// <summary>
    /// Reads module.liabilities.secondaryDonutTitle. The priority breakdown comes from that key,
    /// and the property name has no effect on it.
    /// </summary>
    public static string LiabilitiesDonutPriority => GalnovexLocale.T("module.liabilities.secondaryDonutTitle", "Distribución por prioridad");
    /// <summary>
    /// Reads module.liabilities.insightsTitle for the impact heading. Editing that key's
    /// translation changes this title.
    /// </summary>
    public static string LiabilitiesImpactTitle => GalnovexLocale.T("module.liabilities.insightsTitle", "Impacto en patrimonio");
    public static string LiabilitiesEvolutionTitle => GalnovexLocale.T("liabilities.evolutionTitle", "Evolución de pagos a pasivos");
    public static string LiabilitiesDueTitle => GalnovexLocale.T("liabilities.dueTitle", "Próximos vencimientos");
    public static string LiabilitiesSearchPlaceholder => GalnovexLocale.T("liabilities.searchPlaceholder", "Buscar deuda...");
    public static string LiabilitiesSortBy => GalnovexLocale.T("liabilities.sortBy", "Ordenar:");
    public static string LiabilitiesEmptyLabel => GalnovexLocale.T("liabilities.emptyLabel", "Sin deudas que coincidan con el filtro");
    /// <summary>
    /// Four filter arms. "all" delegates to CommonUiStrings.All, so changing that shared text also
    /// relabels the "all" asset filter. Each constant is distinct, so the order of arms doesn't
    /// change any result. An unknown key such as "closed" comes back unchanged.
    /// </summary>
    public static string LiabilityFilterLabel(string key) => key switch
    {
        "open" => GalnovexLocale.T("liabilities.filter.open", "Abiertas"),
        "all" => CommonUiStrings.All,
        "overdue" => GalnovexLocale.T("liabilities.filter.overdue", "Vencidas"),
        "paid" => GalnovexLocale.T("liabilities.filter.paid", "Pagadas"),
        _ => key
    };

    /// <summary>
    /// The "name" arm reads liabilities.sort.name, whose fallback is "Acreedor", not "Nombre".
    /// AssetSortLabel's "name" reads assets.sort.name instead, so the same identifier gives
    /// different labels in the two methods.
    /// </summary>
    public static string LiabilitySortLabel(string key) => key switch
    {
        "remaining" => GalnovexLocale.T("liabilities.sort.remaining", "Mayor saldo"),
        "due" => GalnovexLocale.T("liabilities.sort.due", "Próximo vencimiento"),
        "name" => GalnovexLocale.T("liabilities.sort.name", "Acreedor"),
        "progress" => GalnovexLocale.T("liabilities.sort.progress", "Mayor progreso"),
        _ => key
    };
    /// <summary>
    /// Three search placeholders, each under its own feature prefix. All end in three dots.
    /// </summary>
    public static string PaymentMethodsSearchPlaceholder => GalnovexLocale.T("paymentMethods.searchPlaceholder", "Buscar método...");
    public static string FinancialPurposesSearchPlaceholder => GalnovexLocale.T("financialPurposes.searchPlaceholder", "Buscar finalidad...");
    public static string SuppliersSearchPlaceholder => GalnovexLocale.T("suppliers.searchPlaceholder", "Buscar proveedor...");
    /// <summary>
    /// Maps seven period identifiers to reports.period.* keys. For example, "quarter" gives
    /// "Trimestre", and "custom" gives "Personalizado". Anything else, such as "decade" or "Month"
    /// with a capital, is returned as given.
    /// </summary>
    public static string ReportPeriodLabel(string key) => key switch
    {
        "today" => GalnovexLocale.T("reports.period.today", "Hoy"),
        "week" => GalnovexLocale.T("reports.period.week", "Semana"),
        "month" => GalnovexLocale.T("reports.period.month", "Mes"),
        "quarter" => GalnovexLocale.T("reports.period.quarter", "Trimestre"),
        "semester" => GalnovexLocale.T("reports.period.semester", "Semestre"),
        "year" => GalnovexLocale.T("reports.period.year", "Año"),
        "custom" => GalnovexLocale.T("reports.period.custom", "Personalizado"),
        _ => key
    };

    /// <summary>
    /// Range labels paired with ReportsToLabel on the next line. Each reads its own reports.* key.
    /// </summary>
    public static string ReportsFromLabel => GalnovexLocale.T("reports.from", "Desde");
    public static string ReportsToLabel => GalnovexLocale.T("reports.to", "Hasta");
    /// <summary>
    /// Reads dashboard.filter.period, the same key ProjectsFilterPeriod uses. A translation entered
    /// for that key changes both labels at once.
    /// </summary>
    public static string ReportsPeriodLabel => GalnovexLocale.T("dashboard.filter.period", "Período");
    /// <summary>
    /// The "›" separator and the capitals are literal text. The breadcrumb is one string, not built
    /// from parts.
    /// </summary>
    public static string ProjectWorkspaceBreadcrumb => GalnovexLocale.T("projects.workspaceBreadcrumb", "PROYECTOS › WORKSPACE");
    public static string ProjectWorkspaceEdit => GalnovexLocale.T("projects.workspaceEdit", "Editar");
    public static string ProjectWorkspaceMore => GalnovexLocale.T("projects.workspaceMore", "Más");
    /// <summary>
    /// The identifiers are Spanish words without accents, and the keys they map to are named in
    /// English. For example, "cotizacion" gives projects.tab.quote with fallback "Cotización".
    /// Passing the accented "cotización" matches no arm and returns that same string.
    /// </summary>
    public static string ProjectWorkspaceTabLabel(string key) => key switch
    {
        "resumen" => GalnovexLocale.T("projects.tab.summary", "Resumen"),
        "cotizacion" => GalnovexLocale.T("projects.tab.quote", "Cotización"),
        "gastos" => GalnovexLocale.T("projects.tab.expenses", "Gastos"),
        "pagos" => GalnovexLocale.T("projects.tab.payments", "Pagos"),
        "proveedores" => GalnovexLocale.T("projects.tab.suppliers", "Proveedores"),
        "documentos" => GalnovexLocale.T("projects.tab.documents", "Documentos"),
        "cronologia" => GalnovexLocale.T("projects.tab.timeline", "Cronología"),
        "rentabilidad" => GalnovexLocale.T("projects.tab.profitability", "Rentabilidad"),
        "notas" => GalnovexLocale.T("projects.tab.notes", "Notas"),
        _ => key
    };
    public static string CeoFinancialHealth => GalnovexLocale.T("ceo.financialHealth", "Salud financiera");
    /// <summary>
    /// A single sentence under ceo.analysisUpdated. It has no format item, so nothing is inserted
    /// into it.
    /// </summary>
    public static string CeoAnalysisUpdated => GalnovexLocale.T("ceo.analysisUpdated", "Análisis actualizado: oportunidades recalculadas con tu situación actual.");
    /// <summary>
    /// First of three wizard step names under capital.wizard. Each is a separate property read on
    /// its own.
    /// </summary>
    public static string CapitalWizardStepFund => GalnovexLocale.T("capital.wizard.stepFund", "Fondo");
    public static string CapitalWizardStepPercentages => GalnovexLocale.T("capital.wizard.stepPercentages", "Porcentajes");
    public static string CapitalWizardStepPreview => GalnovexLocale.T("capital.wizard.stepPreview", "Vista previa");
    public static string CapitalWizardDistributeUtility => GalnovexLocale.T("capital.wizard.distributeUtility", "Distribuir utilidad");
    /// <summary>
    /// Same fallback as CapitalColAvailableUtility, but under capital.wizard.availableUtility. The
    /// wizard heading and the column header can differ per language.
    /// </summary>
    public static string CapitalWizardAvailableUtility => GalnovexLocale.T("capital.wizard.availableUtility", "UTILIDAD DISPONIBLE");
    public static string CapitalWizardConfirmAssign => GalnovexLocale.T("capital.wizard.confirmAssign", "Confirmar asignación");
    /// <summary>
    /// The arrow is inside the text, so a translation must add its own arrow to keep it.
    /// </summary>
    public static string CapitalWizardContinue => GalnovexLocale.T("capital.wizard.continue", "Continuar →");
    public static string CapitalWizardEqualParts => GalnovexLocale.T("capital.wizard.equalParts", "Partes iguales");
    public static string CapitalWizardNoSpecificGoal => GalnovexLocale.T("capital.wizard.noSpecificGoal", "Sin objetivo específico");
    /// <summary>
    /// Label for an optional goal choice. CapitalWizardNoSpecificGoal, just above, reads a separate
    /// key for the empty choice.
    /// </summary>
    public static string CapitalWizardOptionalGoal => GalnovexLocale.T("capital.wizard.optionalGoal", "Objetivo (opcional)");
    public static string NoLinkedGoals => GalnovexLocale.T("module.shared.noLinkedGoals", "Sin objetivos asociados");
    /// <summary>
    /// Contains {0} at the end. A caller inserts the progress value, and a translation must keep
    /// {0} for string.Format to succeed.
    /// </summary>
    public static string GlobalProgress => GalnovexLocale.T("module.shared.globalProgress", "Progreso global {0}");
    /// <summary>
    /// {0} follows the colon. Any translation must keep that single format item.
    /// </summary>
    public static string LastMovement => GalnovexLocale.T("module.shared.lastMovement", "Último movimiento: {0}");
    /// <summary>
    /// The "·" separator and {0} are both part of the text. A translation that drops {0} leaves the
    /// inserted value out, but does not cause a format error.
    /// </summary>
    public static string CurrentBalanceHistoric => GalnovexLocale.T("module.shared.currentBalanceHistoric", "Saldo actual · Histórico {0}");
    /// <summary>
    /// Composite format with one item, {0}. Every translation must keep it.
    /// </summary>
    public static string BaseCurrency => GalnovexLocale.T("module.shared.baseCurrency", "Moneda base: {0}");
    public static string MyFunds => GalnovexLocale.T("module.shared.myFunds", "Mis fondos");
    public static string ClickFundHint => GalnovexLocale.T("module.shared.clickFundHint", "Haz clic en un fondo para ver su dashboard completo. Los saldos son el capital disponible actual.");
    public static string PressResetHint => GalnovexLocale.T("module.shared.pressResetHint", "Libera el exceso y alinea saldos con ingresos − gastos pagados.");
    /// <summary>
    /// Button text paired with PressResetHint, which describes the effect. Both read module.shared
    /// keys.
    /// </summary>
    public static string ResetFunds => GalnovexLocale.T("module.shared.resetFunds", "Restablecer fondos");
    /// <summary>
    /// The "+ " prefix is part of the text, as in the other create labels.
    /// </summary>
    public static string NewCapitalDestination => GalnovexLocale.T("module.shared.newCapitalDestination", "+ Nuevo destino de capital");
    public static string Distribution => GalnovexLocale.T("module.shared.distribution", "Distribución");
    public static string Analysis => GalnovexLocale.T("module.shared.analysis", "Análisis");
    public static string Insights => GalnovexLocale.T("module.shared.insights", "Insights");
    public static string Records => GalnovexLocale.T("module.shared.records", "Registros");
    public static string Listing => GalnovexLocale.T("module.shared.listing", "Listado");
    /// <summary>
    /// Contains {0}. With string.Format and an argument of 12, the fallback yields "Listado · 12
    /// registros".
    /// </summary>
    public static string ListingCount => GalnovexLocale.T("module.shared.listingCount", "Listado · {0} registros");
    public static string NoDistribution => GalnovexLocale.T("module.shared.noDistribution", "Sin distribución");
    public static string NoChartData => GalnovexLocale.T("module.shared.noChartData", "Aún no hay datos para el gráfico de este período.");
    public static string NoInsights => GalnovexLocale.T("module.shared.noInsights", "Sin insights para este módulo.");
    public static string NoRecords => GalnovexLocale.T("module.shared.noRecords", "Sin registros");
    public static string NoDataSqlite => GalnovexLocale.T("module.shared.noDataSqlite", "Cuando existan datos en SQLite 1.x aparecerán aquí.");
    /// <summary>
    /// One format item, {0}, filled by the caller.
    /// </summary>
    public static string NoDataIn => GalnovexLocale.T("module.shared.noDataIn", "Sin datos en {0}");
    /// <summary>
    /// The upper case is part of the fallback text.
    /// </summary>
    public static string ModuleLabel => GalnovexLocale.T("module.shared.moduleLabel", "MÓDULO");
    public static string ExportCsvPending => GalnovexLocale.T("module.shared.exportCsvPending", "Exportación CSV igual que 1.x — se cablea en la siguiente pasada de formularios.");
    public static string EngineActionDone => GalnovexLocale.T("module.shared.engineActionDone", "Comando '{0}' ejecutado vía EngineWriteGate.");
    public static string UnknownModuleAction => GalnovexLocale.T("module.shared.unknownAction", "Acción '{0}' del módulo {1} (mismo use case 1.x).");
    /// <summary>
    /// Plain label with no format items.
    /// </summary>
    public static string NewRecord => GalnovexLocale.T("module.shared.newRecord", "Nuevo registro");
    public static string SaveFormPending => GalnovexLocale.T("module.shared.saveFormPending", "Formulario alineado a 1.x. Persistencia write SQLite pendiente del bridge Engine.");
    public static string IncomeFormPending => GalnovexLocale.T("module.shared.incomeFormPending", "Formulario listo. registerIncomeUtility requiere fila incomes + bridge SQLite write (PendingSqlite). Datos de lectura ya reflejan 1.x.");
    /// <summary>
    /// Reads module.capital.eyebrow, so the "Category" text comes from an eyebrow key.
    /// AssetsCategory, HabitsCategory, JournalCategory, ProjectsCategory, ReportsCategory and
    /// LiabilitiesCategory follow the same pattern.
    /// </summary>
    public static string CapitalCategory => GalnovexLocale.T("module.capital.eyebrow", "Centro de Asignación de Capital");
    public static string CapitalTitle => GalnovexLocale.T("module.capital.title", "Gestión de Utilidades");
    /// <summary>
    /// Reads capital.description. It sits outside the module.capital prefix that the title on the
    /// line above uses.
    /// </summary>
    public static string CapitalDescription => GalnovexLocale.T("capital.description", "Convierte cada utilidad en patrimonio mediante una distribución inteligente del capital.");
    public static string CapitalAssignmentsCategory => GalnovexLocale.T("capital.assignmentsCategory", "Asignaciones");
    public static string CapitalAssignmentsTitle => GalnovexLocale.T("capital.assignmentsTitle", "Plantilla y historial");
    public static string CapitalAssignmentsDescription => GalnovexLocale.T("capital.assignmentsDescription", "Administra la estrategia de distribución y consulta el registro de asignaciones.");
    /// <summary>
    /// Eyebrow text in upper case, paired with CapitalTableTitle on the next line. Both are literal
    /// text under capital.* keys.
    /// </summary>
    public static string CapitalTableEyebrow => GalnovexLocale.T("capital.tableEyebrow", "ASIGNACIÓN DE CAPITAL");
    public static string CapitalTableTitle => GalnovexLocale.T("capital.tableTitle", "Utilidades pendientes");
    /// <summary>
    /// Upper-case eyebrow for the insights block, paired with CapitalInsightsTitle.
    /// </summary>
    public static string CapitalInsightsEyebrow => GalnovexLocale.T("capital.insightsEyebrow", "INTELIGENCIA FINANCIERA");
    public static string CapitalInsightsTitle => GalnovexLocale.T("capital.insightsTitle", "Insights");
    /// <summary>
    /// Eyebrow paired with CapitalArchitectureTitle. That title has the same fallback as
    /// FundsTitle, but a separate key.
    /// </summary>
    public static string CapitalArchitectureEyebrow => GalnovexLocale.T("capital.architectureEyebrow", "ARQUITECTURA DE ASIGNACIÓN");
    public static string CapitalArchitectureTitle => GalnovexLocale.T("capital.architectureTitle", "Fondos de Capital");
    public static string CapitalManageFunds => GalnovexLocale.T("capital.manageFunds", "Administrar Fondos");
    /// <summary>
    /// Eyebrow paired with CapitalTimelineTitle. The upper case is part of the fallback.
    /// </summary>
    public static string CapitalTimelineEyebrow => GalnovexLocale.T("capital.timelineEyebrow", "TRAZABILIDAD");
    public static string CapitalTimelineTitle => GalnovexLocale.T("capital.timelineTitle", "Línea de tiempo del capital");
    public static string CapitalViewHistory => GalnovexLocale.T("capital.viewHistory", "Ver historial completo");
    public static string CapitalTemplateEyebrow => GalnovexLocale.T("capital.templateEyebrow", "PLANTILLA ACTIVA");
    /// <summary>
    /// Reads module.capital.donutTitle, not a capital.template* key, even though it sits among the
    /// template texts.
    /// </summary>
    public static string CapitalTemplateTitle => GalnovexLocale.T("module.capital.donutTitle", "Distribución sugerida");
    public static string CapitalEditDistribution => GalnovexLocale.T("capital.editDistribution", "Editar distribución");
    public static string CapitalMonthSummary => GalnovexLocale.T("capital.monthSummary", "Resumen del mes");
    public static string CapitalEfficiency => GalnovexLocale.T("capital.efficiency", "Eficiencia de asignación");
    public static string CapitalDayInsightEyebrow => GalnovexLocale.T("capital.dayInsightEyebrow", "INSIGHT DEL DÍA");
    public static string CapitalPatrimonyTitle => GalnovexLocale.T("capital.patrimonyTitle", "Tu camino al patrimonio");
    public static string CapitalPatrimonyMessage => GalnovexLocale.T("capital.patrimonyMessage", "La consistencia en la asignación de utilidades es la clave para construir riqueza sostenible.");
    public static string CapitalViewGoals => GalnovexLocale.T("capital.viewGoals", "Ver objetivos financieros →");
    /// <summary>
    /// First of four tab labels under capital.tab.*.
    /// </summary>
    public static string CapitalTabPending => GalnovexLocale.T("capital.tab.pending", "Pendientes");
    /// <summary>
    /// Same fallback as CapitalAssignmentsCategory, but under capital.tab.assignments, so the tab
    /// and the category text translate separately.
    /// </summary>
    public static string CapitalTabAssignments => GalnovexLocale.T("capital.tab.assignments", "Asignaciones");
    public static string CapitalTabHistory => GalnovexLocale.T("capital.tab.history", "Historial");
    public static string CapitalTabFunds => GalnovexLocale.T("capital.tab.funds", "Fondos");
    public static string CapitalStrategyEyebrow => GalnovexLocale.T("capital.strategyEyebrow", "ESTRATEGIA DE DISTRIBUCIÓN");
    /// <summary>
    /// Eyebrow paired with CapitalHistoryTitle below.
    /// </summary>
    public static string CapitalHistoryEyebrow => GalnovexLocale.T("capital.historyEyebrow", "REGISTRO INMUTABLE");
    public static string CapitalHistoryTitle => GalnovexLocale.T("capital.historyTitle", "Historial de distribuciones");
    /// <summary>
    /// Headline paired with CapitalEngineInconsistencyDetail and the CapitalGoDiagnosis button
    /// text.
    /// </summary>
    public static string CapitalEngineInconsistency => GalnovexLocale.T("capital.engineInconsistency", "Inconsistencia detectada en el motor financiero.");
    public static string CapitalEngineInconsistencyDetail => GalnovexLocale.T("capital.engineInconsistencyDetail", "Abre el Centro de Diagnóstico en el Dashboard para ver el módulo exacto, valores esperados vs calculados y la acción recomendada.");
    public static string CapitalGoDiagnosis => GalnovexLocale.T("capital.goDiagnosis", "Ir al diagnóstico");
    /// <summary>
    /// Reports partial consumption. CapitalDialogConsumed, further down, covers full consumption
    /// under its own key.
    /// </summary>
    public static string CapitalUtilityConsumed => GalnovexLocale.T("capital.utilityConsumed", "La utilidad fue consumida parcialmente por movimientos posteriores.");
    /// <summary>
    /// Title and message pair for the no-capital empty state. CapitalDialogNoCapital is a separate
    /// dialog text with a similar meaning.
    /// </summary>
    public static string CapitalNoCapitalToAssign => GalnovexLocale.T("capital.noCapitalToAssign", "No hay capital disponible para asignar");
    public static string CapitalNoCapitalMessage => GalnovexLocale.T("capital.noCapitalMessage", "Cuando exista utilidad neta sin asignar a fondos, aparecerá aquí.");
    /// <summary>
    /// Title, message and call-to-action trio for when no funds exist.
    /// </summary>
    public static string CapitalNoFunds => GalnovexLocale.T("capital.noFunds", "Sin fondos");
    public static string CapitalNoFundsMessage => GalnovexLocale.T("capital.noFundsMessage", "Crea fondos de capital para definir la plantilla de distribución.");
    public static string CapitalFundsCta => GalnovexLocale.T("capital.fundsCta", "Fondos de capital");
    /// <summary>
    /// Title and message pair for an empty distribution history.
    /// </summary>
    public static string CapitalNoHistory => GalnovexLocale.T("capital.noHistory", "Aún no hay distribuciones registradas");
    public static string CapitalNoHistoryMessage => GalnovexLocale.T("capital.noHistoryMessage", "Cada asignación quedará registrada con su origen, Fondo de Capital, objetivo y resultado.");
    /// <summary>
    /// Inline notice that shares the theme of CapitalSmartAssignNoFunds, but reads its own key and
    /// has different wording.
    /// </summary>
    public static string CapitalNoActiveFunds => GalnovexLocale.T("capital.noActiveFunds", "No hay fondos activos. Administra fondos para definir la arquitectura.");
    public static string CapitalNoRecentMovements => GalnovexLocale.T("capital.noRecentMovements", "Sin movimientos recientes de capital.");
    /// <summary>
    /// First of four month-summary row labels under capital.month*.
    /// </summary>
    public static string CapitalMonthGenerated => GalnovexLocale.T("capital.monthGenerated", "Utilidades generadas");
    public static string CapitalMonthDistributed => GalnovexLocale.T("capital.monthDistributed", "Utilidades distribuidas");
    public static string CapitalMonthPending => GalnovexLocale.T("capital.monthPending", "Capital pendiente");
    public static string CapitalMonthAllocations => GalnovexLocale.T("capital.monthAllocations", "Asignaciones realizadas");
    /// <summary>
    /// Column headers in upper case. Most read capital.col.* keys.
    /// </summary>
    public static string CapitalColOrigin => GalnovexLocale.T("capital.col.origin", "ORIGEN");
    public static string CapitalColProject => GalnovexLocale.T("capital.col.project", "PROYECTO");
    public static string CapitalColAvailableUtility => GalnovexLocale.T("capital.col.availableUtility", "UTILIDAD DISPONIBLE");
    /// <summary>
    /// Reads finance.col.action, outside the capital prefix. This header follows whatever text that
    /// key holds.
    /// </summary>
    public static string CapitalColAction => GalnovexLocale.T("finance.col.action", "ACCIÓN");
    public static string CapitalColName => GalnovexLocale.T("capital.col.name", "NOMBRE");
    public static string CapitalColPriority => GalnovexLocale.T("capital.col.priority", "PRIORIDAD");
    public static string CapitalColSuggestedPct => GalnovexLocale.T("capital.col.suggestedPct", "% SUGERIDO");
    public static string CapitalColOrder => GalnovexLocale.T("capital.col.order", "ORDEN");
    /// <summary>
    /// Also reads a finance.col key, as does CapitalColDate on the next line.
    /// </summary>
    public static string CapitalColStatus => GalnovexLocale.T("finance.col.status", "ESTADO");
    public static string CapitalColDate => GalnovexLocale.T("finance.col.date", "FECHA");
    public static string CapitalColFund => GalnovexLocale.T("capital.col.fund", "FONDO");
    /// <summary>
    /// The fallback is the percent sign alone, so a translation can replace the symbol with a word.
    /// </summary>
    public static string CapitalColPct => GalnovexLocale.T("capital.col.pct", "%");
    public static string CapitalColValue => GalnovexLocale.T("capital.col.value", "VALOR");
    public static string CapitalColNotes => GalnovexLocale.T("capital.col.notes", "OBSERVACIONES");
    /// <summary>
    /// Same fallback as Distribution (module.shared.distribution), but under
    /// capital.dialog.distribution.
    /// </summary>
    public static string CapitalDialogDistribution => GalnovexLocale.T("capital.dialog.distribution", "Distribución");
    public static string CapitalDialogNoPending => GalnovexLocale.T("capital.dialog.noPending", "No hay utilidades pendientes por asignar.");
    public static string CapitalDialogAuto => GalnovexLocale.T("capital.dialog.auto", "Distribución automática");
    public static string CapitalDialogNoCapital => GalnovexLocale.T("capital.dialog.noCapital", "No hay capital disponible para asignar.");
    public static string CapitalDialogUtilityNotFound => GalnovexLocale.T("capital.dialog.utilityNotFound", "No se encontró la utilidad seleccionada.");
    /// <summary>
    /// Same fallback as Assign, but under capital.dialog.assign, so the dialog button can be worded
    /// differently.
    /// </summary>
    public static string CapitalDialogAssign => GalnovexLocale.T("capital.dialog.assign", "Asignar");
    public static string CapitalDialogPartial => GalnovexLocale.T("capital.dialog.partial", "Asignación parcial");
    /// <summary>
    /// Contains {0} for the amount left to distribute. A translation must keep {0} for
    /// string.Format to work.
    /// </summary>
    public static string CapitalDialogPartialMessage => GalnovexLocale.T("capital.dialog.partialMessage", "Asignación parcial registrada. Quedan {0} pendientes por distribuir.");
    /// <summary>
    /// Same {0} rule as CapitalDialogPartialMessage. This variant opens with a different sentence,
    /// for the automatic distribution.
    /// </summary>
    public static string CapitalDialogPartialAutoMessage => GalnovexLocale.T("capital.dialog.partialAutoMessage", "Distribución registrada. Quedan {0} pendientes por distribuir.");
    public static string CapitalDialogAssigned => GalnovexLocale.T("capital.dialog.assigned", "Capital asignado");
    /// <summary>
    /// Message text for a full assignment. CapitalDialogAssigned, just above, is its title.
    /// </summary>
    public static string CapitalDialogAssignedMessage => GalnovexLocale.T("capital.dialog.assignedMessage", "Utilidad asignada completamente. Fondos y patrimonio actualizados.");
    public static string CapitalDialogAutoComplete => GalnovexLocale.T("capital.dialog.autoComplete", "Distribución automática completada. Fondos y patrimonio actualizados.");
    /// <summary>
    /// Whole-utility counterpart of CapitalUtilityConsumed, under a separate dialog key.
    /// </summary>
    public static string CapitalDialogConsumed => GalnovexLocale.T("capital.dialog.consumed", "La utilidad fue consumida por movimientos posteriores. No hay liquidez disponible para asignar.");
    public static string CapitalDialogAlreadyAssigned => GalnovexLocale.T("capital.dialog.alreadyAssigned", "Esta utilidad ya fue asignada completamente.");
    /// <summary>
    /// Eyebrow text for the funds page, in upper case.
    /// </summary>
    public static string FundsCategory => GalnovexLocale.T("funds.category", "PORTFOLIO DE CAPITAL PERSONAL");
    /// <summary>
    /// Reads module.funds.title. The same fallback appears in CapitalArchitectureTitle under
    /// another key.
    /// </summary>
    public static string FundsTitle => GalnovexLocale.T("module.funds.title", "Fondos de Capital");
    public static string FundsDescription => GalnovexLocale.T("funds.description", "Administra y visualiza todos los fondos donde reservas tu capital.");
    public static string FundsEmptyTitle => GalnovexLocale.T("funds.emptyTitle", "No existen fondos registrados");
    public static string FundsEmptyMessage => GalnovexLocale.T("funds.emptyMessage", "Define tus propios fondos según tu forma de administrar el dinero: patrimonio, viajes, trading, emergencias o lo que necesites.");
    /// <summary>
    /// Takes two format items: {0} for the fund total and {1} for real liquidity. A translation may
    /// reorder them, but must keep both indices, or string.Format throws when an index exceeds the
    /// arguments given.
    /// </summary>
    public static string FundsResetMismatch => GalnovexLocale.T("funds.resetMismatch", "Tus fondos ({0}) no coinciden con tu liquidez real ({1}). Pulsa Restablecer para corregirlo.");
    /// <summary>
    /// Starts with a space, so it can be appended directly after a preceding sentence. Its wording
    /// matches the end of FundsResetMismatch.
    /// </summary>
    public static string FundsResetSuffix => GalnovexLocale.T("funds.resetSuffix", " Pulsa Restablecer para corregirlo.");
    public static string GoalsCategory => GalnovexLocale.T("goals.category", "PLANIFICACIÓN PATRIMONIAL");
    /// <summary>
    /// The extra spaces in this and the next few lines are only alignment. They do not affect the
    /// keys or texts.
    /// </summary>
    public static string GoalsTitle     => GalnovexLocale.T("module.goals.title",   "Objetivos Financieros");
    public static string GoalsDescription => GalnovexLocale.T("goals.description", "Crea metas personales y vincúlalas al Fondo de Capital que las financiará.");
    public static string GoalsEmptyTitle  => GalnovexLocale.T("goals.emptyTitle",  "Tus objetivos comienzan contigo");
    public static string GoalsEmptyMessage => GalnovexLocale.T("goals.emptyMessage", "No hay metas predefinidas. Crea el objetivo que tenga sentido para tu realidad financiera.");
    public static string GoalsEmptyAction => GalnovexLocale.T("goals.emptyAction", "+ Crear primer objetivo");
    /// <summary>
    /// "+ Nuevo objetivo" differs from GoalsEmptyAction's "+ Crear primer objetivo". Each reads its
    /// own key.
    /// </summary>
    public static string GoalsNewGoal     => GalnovexLocale.T("goals.newGoal",        "+ Nuevo objetivo");
    /// <summary>
    /// First of four KPI labels under goals.kpi.*, all in upper case within the text.
    /// </summary>
    public static string GoalsKpiActive       => GalnovexLocale.T("goals.kpi.active",        "OBJETIVOS ACTIVOS");
    public static string GoalsKpiCompleted    => GalnovexLocale.T("goals.kpi.completed",     "OBJETIVOS COMPLETADOS");
    public static string GoalsKpiTotalTarget  => GalnovexLocale.T("goals.kpi.totalTarget",   "META ECONÓMICA TOTAL");
    public static string GoalsKpiRegisteredCapital => GalnovexLocale.T("goals.kpi.registeredCapital", "CAPITAL REGISTRADO");
    /// <summary>
    /// Eyebrow key for the assets module. AssetsPageCategory further down reads a different key
    /// with the upper-case "PATRIMONIO".
    /// </summary>
    public static string AssetsCategory => GalnovexLocale.T("module.assets.eyebrow", "Patrimonio");
    public static string AssetsTitle => GalnovexLocale.T("module.assets.title", "Patrimonio neto");
    public static string AssetsPortfolioTitle => GalnovexLocale.T("assets.portfolioTitle", "Portafolio Patrimonial");
    public static string AssetsPortfolioDescription => GalnovexLocale.T("assets.portfolioDescription", "Administra todos tus activos y construye tu patrimonio.");
    public static string AssetTypesDescription => GalnovexLocale.T("assetTypes.description", "Administra tu catálogo personal de tipos patrimoniales.");
    public static string AssetTypesCategory => GalnovexLocale.T("assetTypes.category", "CONFIGURACIÓN PATRIMONIAL");
    public static string AssetTypesTitle => GalnovexLocale.T("assetTypes.title", "Tipos de activos");
    public static string HabitsCategory => GalnovexLocale.T("module.habits.eyebrow", "Desarrollo personal");
    public static string HabitsTitle => GalnovexLocale.T("module.habits.title", "Hábitos");
    /// <summary>
    /// The ampersand is literal text under habits.journalTitle.
    /// </summary>
    public static string HabitsJournalTitle => GalnovexLocale.T("habits.journalTitle", "Hábitos & Journal");
    public static string HabitsDescription => GalnovexLocale.T("habits.description", "Construye disciplina, registra tu progreso y fortalece tu crecimiento financiero.");
    /// <summary>
    /// Same fallback as HabitsCategory, but under module.journal.eyebrow, so the two modules can be
    /// labelled differently.
    /// </summary>
    public static string JournalCategory => GalnovexLocale.T("module.journal.eyebrow", "Desarrollo personal");
    public static string JournalTitle => GalnovexLocale.T("module.journal.title", "Diario financiero");
    public static string ProjectsCategory => GalnovexLocale.T("module.projects.eyebrow", "Proyectos › Portafolio");
    public static string ProjectsTitle => GalnovexLocale.T("module.projects.title", "Proyectos");
    public static string ProjectsDescription => GalnovexLocale.T("projects.description", "Unidad financiera completa por trabajo: cotización, costos, cobros y rentabilidad.");
    public static string ProjectsFilterHint => GalnovexLocale.T("projects.filterHint", "Filtra KPIs y proyectos por Mes, Trimestre, Semestre o Año.");
    /// <summary>
    /// Shares dashboard.filter.period with ReportsPeriodLabel, so one translation covers both.
    /// </summary>
    public static string ProjectsFilterPeriod => GalnovexLocale.T("dashboard.filter.period", "Período");
    /// <summary>
    /// Reads dashboard.filter.year. ReportPeriodLabel("year") has the same fallback but reads
    /// reports.period.year.
    /// </summary>
    public static string ProjectsFilterYear => GalnovexLocale.T("dashboard.filter.year", "Año");
    /// <summary>
    /// Third dashboard.filter key read here. Its text follows that shared entry.
    /// </summary>
    public static string ProjectsFilterDetail => GalnovexLocale.T("dashboard.filter.detail", "Detalle");
    public static string ReportsCategory => GalnovexLocale.T("module.reports.eyebrow", "Análisis");
    public static string ReportsTitle => GalnovexLocale.T("module.reports.title", "Vista Ejecutiva");
    public static string ReportsCategoryLabel => GalnovexLocale.T("reports.categoryLabel", "Reportes");
    public static string ReportsDescription => GalnovexLocale.T("reports.description", "Analiza el comportamiento financiero de tu patrimonio, ingresos, gastos, capital, objetivos y flujo de caja.");
    public static string DiagnosisCategory => GalnovexLocale.T("diagnosis.category", "Inteligencia financiera");
    public static string DiagnosisTitle => GalnovexLocale.T("diagnosis.title", "Centro de Diagnóstico Financiero");
    public static string DiagnosisDescription => GalnovexLocale.T("diagnosis.description", "Analizamos tu situación y te damos recomendaciones claras para mejorar.");
    /// <summary>
    /// Same fallback as AnalystTitle, but under diagnosis.aiAnalyst. The two entries can differ per
    /// language.
    /// </summary>
    public static string DiagnosisAiAnalyst => GalnovexLocale.T("diagnosis.aiAnalyst", "Analista Financiero IA");
    public static string AnalystTitle => GalnovexLocale.T("analyst.title", "Analista Financiero IA");
    /// <summary>
    /// Reads ceo.title. CeoPageTitle reads ceo.pageTitle, a separate key with different text.
    /// </summary>
    public static string CeoAdvisorTitle => GalnovexLocale.T("ceo.title", "Consejos del tablero");
    public static string CeoCategory => GalnovexLocale.T("ceo.category", "Asesor financiero inteligente");
    public static string CeoPageTitle => GalnovexLocale.T("ceo.pageTitle", "Consultar al CEO");
    public static string CeoDescription => GalnovexLocale.T("ceo.description", "Tu director financiero personal: analiza flujo, gastos, fondos, objetivos y patrimonio para generar recomendaciones accionables.");
    /// <summary>
    /// Six properties, from here down to MoneyVaultsCategory, share the fallback "CONFIGURACIÓN
    /// FINANCIERA", each under its own key. Translating one of them leaves the other five alone.
    /// </summary>
    public static string CategoriesCategory => GalnovexLocale.T("categories.category", "CONFIGURACIÓN FINANCIERA");
    public static string CategoriesTitle => GalnovexLocale.T("categories.title", "Catálogo de categorías");
    public static string CategoriesDescription => GalnovexLocale.T("categories.description", "Organiza tus gastos con una estructura profesional lista para usar y completamente adaptable.");
    public static string CategoriesSearchPlaceholder => GalnovexLocale.T("categories.searchPlaceholder", "Buscar categoría o subcategoría...");
    /// <summary>
    /// Same shared fallback, under suppliers.category.
    /// </summary>
    public static string SuppliersCategory => GalnovexLocale.T("suppliers.category", "CONFIGURACIÓN FINANCIERA");
    public static string SuppliersTitle => GalnovexLocale.T("suppliers.title", "Proveedores");
    public static string PaymentMethodsCategory => GalnovexLocale.T("paymentMethods.category", "CONFIGURACIÓN FINANCIERA");
    public static string PaymentMethodsTitle => GalnovexLocale.T("paymentMethods.title", "Métodos de pago");
    /// <summary>
    /// Same shared fallback, under financialOrigins.category. FinancialOriginsFinanceCategory reads
    /// a different key.
    /// </summary>
    public static string FinancialOriginsCategory => GalnovexLocale.T("financialOrigins.category", "CONFIGURACIÓN FINANCIERA");
    public static string FinancialOriginsTitle => GalnovexLocale.T("financialOrigins.title", "Orígenes de ingresos");
    public static string FinancialPurposesCategory => GalnovexLocale.T("financialPurposes.category", "CONFIGURACIÓN FINANCIERA");
    public static string FinancialPurposesTitle => GalnovexLocale.T("financialPurposes.title", "Finalidades financieras");
    public static string MoneyVaultsCategory => GalnovexLocale.T("moneyVaults.category", "CONFIGURACIÓN FINANCIERA");
    public static string MoneyVaultsTitle => GalnovexLocale.T("moneyVaults.title", "Bóvedas de dinero");
    /// <summary>
    /// The "·" separator is literal text under module.liabilities.eyebrow.
    /// </summary>
    public static string LiabilitiesCategory => GalnovexLocale.T("module.liabilities.eyebrow", "Patrimonio · Reporte");
    public static string LiabilitiesTitle => GalnovexLocale.T("module.liabilities.title", "Pasivos");
    /// <summary>
    /// The navigation hint "Finanzas → Deudas" is literal text. LiabilitiesReadOnlyMessage and
    /// AssetsLiabilitiesTooltip repeat it under their own keys.
    /// </summary>
    public static string LiabilitiesDescription => GalnovexLocale.T("liabilities.description", "Consulta el impacto de tus deudas sobre el patrimonio. Sin edición — administra en Finanzas → Deudas.");
    /// <summary>
    /// These three eyebrows match the fallbacks of Distribution, Analysis and Records, but read
    /// placeholder.* keys.
    /// </summary>
    public static string PlaceholderDonutEyebrow => GalnovexLocale.T("placeholder.donutEyebrow", "Distribución");
    public static string PlaceholderInsightsEyebrow => GalnovexLocale.T("placeholder.insightsEyebrow", "Análisis");
    public static string PlaceholderTableEyebrow => GalnovexLocale.T("placeholder.tableEyebrow", "Registros");
    public static string GalleryTitle => GalnovexLocale.T("gallery.title", "Galería de componentes");
    public static string GalleryCategory => GalnovexLocale.T("gallery.category", "DESARROLLO");
    /// <summary>
    /// Goal status texts use feminine forms, while the catalog status labels are masculine.
    /// Separate goals.status keys keep the two sets apart.
    /// </summary>
    public static string GoalStatusActive => GalnovexLocale.T("goals.status.active", "Activa");
    public static string GoalStatusPaused => GalnovexLocale.T("goals.status.paused", "Pausada");
    public static string GoalStatusCompleted => GalnovexLocale.T("goals.status.completed", "Completada");
    /// <summary>
    /// Each fallback opens with an ISO 4217 currency code followed by a name. The code is part of
    /// the display text, not a separate value.
    /// </summary>
    public static string CurrencyCop => GalnovexLocale.T("form.currencyCop", "COP — Peso colombiano");
    public static string CurrencyUsd => GalnovexLocale.T("form.currencyUsd", "USD — Dólar");
    public static string CurrencyEur => GalnovexLocale.T("form.currencyEur", "EUR — Euro");
    /// <summary>
    /// Reads moneyVaults.reservesCategory. This is separate from MoneyVaultsCategory, which uses
    /// the shared configuration fallback.
    /// </summary>
    public static string MoneyVaultsReservesCategory => GalnovexLocale.T("moneyVaults.reservesCategory", "Finanzas · Reservas");
    public static string MoneyVaultsDescription => GalnovexLocale.T("moneyVaults.description", "Reserva dinero para obligaciones y gastos futuros sin sacarlo de tus cuentas.");
    public static string AssetTypesPageCategory => GalnovexLocale.T("assetTypes.pageCategory", "CONFIGURACIÓN · PATRIMONIO");
    /// <summary>
    /// Shorter create label than AssetTypesEmptyAction. Each reads its own key.
    /// </summary>
    public static string AssetTypesCreateType   => GalnovexLocale.T("assetTypes.createType",   "+ Crear tipo");
    public static string HabitsPageCategory  => GalnovexLocale.T("habits.pageCategory",  "DESARROLLO PERSONAL");
    /// <summary>
    /// "+ " is in the text. HabitsNewEntry, on the next line, has no prefix.
    /// </summary>
    public static string HabitsNewHabit      => GalnovexLocale.T("habits.newHabit",      "+ Nuevo hábito");
    public static string HabitsNewEntry      => GalnovexLocale.T("habits.newEntry",      "Nueva entrada");
    /// <summary>
    /// Same fallback as JournalPanelTitle, but under journal.pageTitle.
    /// </summary>
    public static string JournalPageTitle    => GalnovexLocale.T("journal.pageTitle",    "Journal");
    public static string JournalDescription  => GalnovexLocale.T("journal.description",  "Registra tus pensamientos, decisiones y aprendizajes para construir una memoria de tu crecimiento personal.");
    /// <summary>
    /// Same fallback as PaymentMethodsPageCategory, each under its own key.
    /// </summary>
    public static string SuppliersPageCategory   => GalnovexLocale.T("suppliers.pageCategory",   "Configuración · Finanzas");
    public static string SuppliersDescription    => GalnovexLocale.T("suppliers.description",    "Administra tus proveedores para vincularlos a los gastos y proyectos.");
    public static string PaymentMethodsPageCategory => GalnovexLocale.T("paymentMethods.pageCategory", "Configuración · Finanzas");
    public static string PaymentMethodsDescription  => GalnovexLocale.T("paymentMethods.description",  "Administra tu catálogo personal de formas de pago. Ningún método viene predefinido.");
    /// <summary>
    /// Reads financialOrigins.financeCategory, whose fallback is "FINANZAS". It is distinct from
    /// FinancialOriginsCategory.
    /// </summary>
    public static string FinancialOriginsFinanceCategory => GalnovexLocale.T("financialOrigins.financeCategory", "FINANZAS");
    public static string FinancialOriginsDescription => GalnovexLocale.T("financialOrigins.description", "El centro de inteligencia donde entiendes dónde nace tu dinero y cuánto genera cada origen.");
    /// <summary>
    /// The "·" separator is literal text.
    /// </summary>
    public static string FinancialPurposesPageCategory => GalnovexLocale.T("financialPurposes.pageCategory", "Configuración · Capital");
    public static string FinancialPurposesDescription  => GalnovexLocale.T("financialPurposes.description",  "Administra tu catálogo personal de propósitos para clasificar los Fondos de Capital.");
    public static string AssetsPageCategory => GalnovexLocale.T("assets.pageCategory", "PATRIMONIO");
    public static string AssetsItemsTitle => GalnovexLocale.T("assets.itemsTitle", "Activos");
    public static string AssetsItemsDescription => GalnovexLocale.T("assets.itemsDescription", "Administra tus activos, valuaciones e ingresos generados.");
    /// <summary>
    /// Button texts for the asset page, each under an assets.* key. AssetsAddAsset carries the "+ "
    /// prefix.
    /// </summary>
    public static string AssetsManageAssets => GalnovexLocale.T("assets.manageAssets", "Administrar activos");
    public static string AssetsViewLiabilities => GalnovexLocale.T("assets.viewLiabilities", "Ver informe de pasivos");
    public static string AssetsAddAsset => GalnovexLocale.T("assets.addAsset", "+ Agregar activo");
    /// <summary>
    /// Title and message pair for the read-only liabilities notice.
    /// </summary>
    public static string LiabilitiesReadOnlyTitle => GalnovexLocale.T("liabilities.readOnlyTitle", "Solo lectura");
    public static string LiabilitiesReadOnlyMessage => GalnovexLocale.T("liabilities.readOnlyMessage", "Los pasivos son las deudas del sistema. Para crear, editar o pagar usa Finanzas → Deudas.");
    /// <summary>
    /// Alternative text to CeoDescription under ceo.descriptionOnboarding. Which of the two appears
    /// is chosen by the caller, not here.
    /// </summary>
    public static string CeoDescriptionOnboarding => GalnovexLocale.T("ceo.descriptionOnboarding", "Tu director financiero personal: empieza cuando registres tus primeros movimientos reales.");
    /// <summary>
    /// Label for the last-analysis time. It holds no format item, so any value is shown by the
    /// caller next to it.
    /// </summary>
    public static string CeoLastAnalysis => GalnovexLocale.T("ceo.lastAnalysis", "Último análisis");
    public static string CeoRefreshAnalysis => GalnovexLocale.T("ceo.refreshAnalysis", "Actualizar análisis");
    /// <summary>
    /// The upper-case text of AnalystTitle, under analyst.eyebrow.
    /// </summary>
    public static string AnalystEyebrow => GalnovexLocale.T("analyst.eyebrow", "ANALISTA FINANCIERO IA");
    public static string AnalystNewAnalysis => GalnovexLocale.T("analyst.newAnalysis", "Nuevo análisis");
    public static string AnalystTopics => GalnovexLocale.T("analyst.topics", "Temas");
    public static string AnalystHistory => GalnovexLocale.T("analyst.history", "Historial");
    /// <summary>
    /// The parenthesised name is literal text in the fallback.
    /// </summary>
    public static string AnalystClassicBoard => GalnovexLocale.T("analyst.classicBoard", "Tablero clásico (Consejos)");
    public static string GalleryIntroTitle => GalnovexLocale.T("gallery.introTitle", "Galnovex.UI Component Gallery");
    public static string GalleryIntroDescription => GalnovexLocale.T("gallery.introDescription", "Referencia oficial de la biblioteca. Sin lógica de negocio ni SQLite. Los montos de ejemplo ($4,200 / $1,100) son solo demos visuales — no alimentan dashboards de producción.");
    /// <summary>
    /// Title and description pair for creating a project. Both read projects.* keys.
    /// </summary>
    public static string ProjectCreateTitle => GalnovexLocale.T("projects.createTitle", "Nuevo Proyecto");
    public static string ProjectCreateDescription => GalnovexLocale.T("projects.createDescription", "Crea una nueva unidad financiera para administrar cotización, gastos, pagos, documentos, cronología y rentabilidad.");
    public static string ProjectBackToProjects => GalnovexLocale.T("projects.backToProjects", "Volver a Proyectos");
    /// <summary>
    /// Button text under projects.createButton. ProjectSaveDraft, on the next line, reads its own
    /// key.
    /// </summary>
    public static string ProjectCreateButton => GalnovexLocale.T("projects.createButton", "Crear Proyecto");
    public static string ProjectSaveDraft => GalnovexLocale.T("projects.saveDraft", "Guardar borrador");
    /// <summary>
    /// Shown as a plain string. It has no placeholder for the missing project's name.
    /// </summary>
    public static string ProjectNotFound => GalnovexLocale.T("projects.notFound", "Proyecto no encontrado");
    /// <summary>
    /// Title for the smart-assign flow. CapitalSmartAssignNoFunds and CapitalSmartAssignGoFunds
    /// cover the case with no active funds.
    /// </summary>
    public static string CapitalSmartAssignTitle => GalnovexLocale.T("capital.smartAssignTitle", "Asignación inteligente");
    public static string CapitalSmartAssignNoFunds => GalnovexLocale.T("capital.smartAssignNoFunds", "No hay fondos activos. Crea un Fondo de Capital antes de distribuir esta utilidad.");
    /// <summary>
    /// Short button text under capital.smartAssignGoFunds. It has no arrow, unlike
    /// CapitalViewGoals.
    /// </summary>
    public static string CapitalSmartAssignGoFunds => GalnovexLocale.T("capital.smartAssignGoFunds", "Ir a Fondos");
}
