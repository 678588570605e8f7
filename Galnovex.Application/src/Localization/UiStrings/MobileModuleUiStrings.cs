
/*
 * Supplies the text for the mobile module screens (sync, backups, capital, debts, goals, vaults,
 * catalogs and settings) as static string properties. Each property passes a dotted key and a
 * Spanish default to GalnovexLocale.T and returns what that call gives back. The class has no
 * fields, so nothing is kept between reads. Keys are grouped by prefix: mostly mobile.module and
 * mobile.movements, plus smaller groups such as mobile.capital, mobile.debts, mobile.catalog,
 * mobile.action, mobile.assetFilter and mobile.backups. Templates containing {0} or {1} come back
 * unformatted, and the code that reads them fills them in.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>Cadenas extendidas para pantallas de módulo (sync, finanzas, bóvedas).</summary>
public static class MobileModuleUiStrings
{
    /// <summary>
    /// Every property is expression-bodied, so the lookup runs again on each read. A language
    /// change shows up on the next read without any cached copy to reset. The key is the stable
    /// identifier; the second argument is the Spanish text used when no translation exists.
    /// </summary>
    public static string ModuleEyebrow => GalnovexLocale.T("mobile.module.eyebrow", "MÓDULO");
    /// <summary>
    /// The eyebrow defaults are written in capitals in the text itself, so each translation
    /// supplies its own casing. Only the key separates this entry from ModuleEyebrow and
    /// FundsEyebrow, not the look of the text.
    /// </summary>
    public static string FinanceEyebrow => GalnovexLocale.T("mobile.module.financeEyebrow", "FINANZAS");
    public static string FundsEyebrow => GalnovexLocale.T("mobile.module.fundsEyebrow", "FONDOS");
    /// <summary>
    /// The two-word heading is a single entry, so a translation controls both words and their
    /// order. It is not assembled from FinanceEyebrow plus another piece.
    /// </summary>
    public static string ConfigFinanceEyebrow => GalnovexLocale.T("mobile.module.configFinanceEyebrow", "CONFIGURACIÓN FINANCIERA");
    /// <summary>
    /// The " · " is a literal middle-dot separator, not format syntax. The text has no braces, so
    /// passing it through string.Format returns it unchanged.
    /// </summary>
    public static string ConfigPatrimonyEyebrow => GalnovexLocale.T("mobile.module.configPatrimonyEyebrow", "CONFIGURACIÓN · PATRIMONIO");
    /// <summary>
    /// Create and CreateAction (key mobile.module.createAction) both default to "Crear" but read
    /// different keys. Translating one leaves the other as it was.
    /// </summary>
    public static string Create => GalnovexLocale.T("mobile.module.create", "Crear");
    public static string Export => GalnovexLocale.T("mobile.module.export", "Exportar");
    /// <summary>
    /// This key differs from the one ExportFormatCsv passes (mobile.action.exportCsv) only in its
    /// middle segment. The key string is the only thing sent to GalnovexLocale.T, so keep each
    /// prefix as written when renaming.
    /// </summary>
    public static string ExportCsv => GalnovexLocale.T("mobile.module.exportCsv", "Exportar CSV");
    /// <summary>
    /// ExportReport, ExportDiagnosis and ExportIncomes are separate keys, so each export button's
    /// wording can be changed for one screen without touching the generic Export label.
    /// </summary>
    public static string ExportReport => GalnovexLocale.T("mobile.module.exportReport", "Exportar reporte");
    public static string ExportDiagnosis => GalnovexLocale.T("mobile.module.exportDiagnosis", "Exportar diagnóstico");
    public static string ExportIncomes => GalnovexLocale.T("mobile.module.exportIncomes", "Exportar ingresos");
    public static string Saved => GalnovexLocale.T("mobile.module.saved", "Guardado");
    public static string Share => GalnovexLocale.T("mobile.module.share", "Compartir");
    /// <summary>
    /// NewShort ends in the feminine "Nueva" and NewPlus in the masculine "Nuevo". Neither names a
    /// noun, so the caller picks the entry whose gender fits the item being created. The leading
    /// "+" and its space are part of the text.
    /// </summary>
    public static string NewShort => GalnovexLocale.T("mobile.module.newShort", "+ Nueva");
    public static string NewPlus => GalnovexLocale.T("mobile.module.newPlus", "+ Nuevo");
    public static string Active => GalnovexLocale.T("mobile.module.active", "Activas");
    public static string Filters => GalnovexLocale.T("mobile.module.filters", "Filtros");
    public static string QuickSummary => GalnovexLocale.T("mobile.module.quickSummary", "Resumen rápido");
    public static string Average => GalnovexLocale.T("mobile.module.average", "Promedio");
    public static string Assign => GalnovexLocale.T("mobile.module.assign", "Asignar");
    public static string Period => GalnovexLocale.T("mobile.module.period", "Periodo");
    public static string Today => GalnovexLocale.T("mobile.module.today", "Hoy");
    public static string Yesterday => GalnovexLocale.T("mobile.module.yesterday", "Ayer");
    public static string NoDate => GalnovexLocale.T("mobile.module.noDate", "Sin fecha");
    public static string Complete => GalnovexLocale.T("mobile.module.complete", "Completo");
    public static string Pending => GalnovexLocale.T("mobile.module.pending", "Pendiente");
    public static string Progress => GalnovexLocale.T("mobile.module.progress", "Progreso");
    public static string Health => GalnovexLocale.T("mobile.module.health", "Salud");
    public static string Opportunities => GalnovexLocale.T("mobile.module.opportunities", "Oportunidades");
    public static string Account => GalnovexLocale.T("mobile.module.account", "Cuenta");
    public static string Reserved => GalnovexLocale.T("mobile.module.reserved", "Reservado");
    /// <summary>
    /// Connected, Disconnected and Stale are bare status words with no placeholder.
    /// DisconnectedDefault further down reads its own key (mobile.backups.disconnectedDefault) with
    /// the same Spanish default.
    /// </summary>
    public static string Connected => GalnovexLocale.T("mobile.module.connected", "Conectado");
    public static string Disconnected => GalnovexLocale.T("mobile.module.disconnected", "Desconectado");
    public static string Stale => GalnovexLocale.T("mobile.module.stale", "Desactualizado");
    /// <summary>
    /// Even this two-letter status goes through GalnovexLocale.T, so it can differ between
    /// languages like every other label here.
    /// </summary>
    public static string Ok => GalnovexLocale.T("mobile.module.ok", "OK");
    public static string Archives => GalnovexLocale.T("mobile.module.archives", "Archivos");
    public static string LocalBackups => GalnovexLocale.T("mobile.module.localBackups", "Backups locales");
    public static string Recovery => GalnovexLocale.T("mobile.module.recovery", "Recuperación");
    public static string Password => GalnovexLocale.T("mobile.module.password", "Contraseña");
    /// <summary>
    /// PasswordAge is only the caption. The following Days entry holds just the unit word, with no
    /// count placeholder, so any number shown beside it is placed by the caller.
    /// </summary>
    public static string PasswordAge => GalnovexLocale.T("mobile.module.passwordAge", "Antigüedad");
    /// <summary>
    /// Unlike the capitalised labels around it, the default is lower case. The casing a translation
    /// uses is what callers receive.
    /// </summary>
    public static string Days => GalnovexLocale.T("mobile.module.days", "días");
    public static string RecoveryKey => GalnovexLocale.T("mobile.module.recoveryKey", "Clave de recuperación");
    public static string Sync => GalnovexLocale.T("mobile.module.sync", "Sincronización");
    public static string Security => GalnovexLocale.T("mobile.module.security", "Seguridad");
    /// <summary>
    /// The heading combines two topics in one entry, so a translation can join them with whatever
    /// connector its grammar needs.
    /// </summary>
    public static string SessionsRecovery => GalnovexLocale.T("mobile.module.sessionsRecovery", "Sesiones y recuperación");
    public static string OpenModule => GalnovexLocale.T("mobile.module.openModule", "Abrir módulo");
    public static string Mode => GalnovexLocale.T("mobile.module.mode", "Modo");
    public static string BaseCurrency => GalnovexLocale.T("mobile.module.baseCurrency", "Moneda base");
    public static string Updated => GalnovexLocale.T("mobile.module.updated", "Actualizado");
    /// <summary>
    /// FullValue and AbbreviatedValue are the two names for how an amount can be displayed. They
    /// have separate keys and no placeholder, so neither one formats a number itself.
    /// </summary>
    public static string FullValue => GalnovexLocale.T("mobile.module.fullValue", "Valor completo");
    public static string AbbreviatedValue => GalnovexLocale.T("mobile.module.abbreviatedValue", "Valor abreviado");
    public static string Appearance => GalnovexLocale.T("mobile.module.appearance", "Apariencia");
    /// <summary>
    /// AmountFormat and NumberFormat are distinct captions with distinct keys. The amount format
    /// also has a lead sentence in AppearanceAmountFormatLead near the end of the class.
    /// </summary>
    public static string AmountFormat => GalnovexLocale.T("mobile.module.amountFormat", "Formato de montos");
    public static string NumberFormat => GalnovexLocale.T("mobile.module.numberFormat", "Formato numérico");
    public static string CurrencyRates => GalnovexLocale.T("mobile.module.currencyRates", "Moneda y tipos de cambio");
    /// <summary>
    /// {0} is a composite-format placeholder filled by the caller. A translation must keep it, or
    /// formatting with string.Format will throw a FormatException or drop the value.
    /// </summary>
    public static string UpdatedPrefix => GalnovexLocale.T("mobile.module.updatedPrefix", "Actualizado {0}");
    /// <summary>
    /// Placeholder order is fixed: {0} is the ready count, {1} the total. For example, 3 and 5 give
    /// "3/5 bloques listos". Translations may reorder the words but must keep both indices.
    /// </summary>
    public static string BlocksReady => GalnovexLocale.T("mobile.module.blocksReady", "{0}/{1} bloques listos");
    /// <summary>
    /// Same index rule: {0} is configured, {1} is total. For example, 4 and 6 give "4 de 6
    /// elementos configurados".
    /// </summary>
    public static string ElementsConfigured => GalnovexLocale.T(
        "mobile.module.elementsConfigured", "{0} de {1} elementos configurados");
    /// <summary>
    /// The sentence has no braces, so it needs no format arguments. If it passes through
    /// string.Format anyway, the text comes back unchanged.
    /// </summary>
    public static string SettingsReadyMessage => GalnovexLocale.T(
        "mobile.module.settingsReadyMessage",
        "Todo está listo para registrar ingresos con la arquitectura financiera completa.");
    /// <summary>
    /// The curly quotes around {0} are literal Unicode characters, not format syntax. Only the
    /// braces are interpreted.
    /// </summary>
    public static string HelpNoResults => GalnovexLocale.T("mobile.module.helpNoResults", "No hay resultados para “{0}”.");
    /// <summary>
    /// The colon and space are part of the template, so a translation sets its own punctuation.
    /// With "1.500" as {0}, string.Format yields "Libre: 1.500".
    /// </summary>
    public static string VaultFreeSubtitle => GalnovexLocale.T("mobile.module.vaultFreeSubtitle", "Libre: {0}");
    /// <summary>
    /// This follows the same one-slot pattern. With "$250" as {0}, the result is "Próximo: $250".
    /// </summary>
    public static string NextPayment => GalnovexLocale.T("mobile.module.nextPayment", "Próximo: {0}");
    /// <summary>
    /// Two actions are joined by a literal middle dot. There are no braces, so this is a fixed
    /// hint, not a template.
    /// </summary>
    public static string TapEditPay => GalnovexLocale.T("mobile.module.tapEditPay", "Toca: editar · pagar");
    public static string TapCategoryHint => GalnovexLocale.T(
        "mobile.module.tapCategoryHint",
        "Toca una categoría para crear una subcategoría, editarla, duplicarla o archivarla.");
    /// <summary>
    /// CreateLocalBackup is the action phrase, while LocalBackups above is the section noun. They
    /// have separate keys, so the verb form and the noun form can be translated independently.
    /// </summary>
    public static string CreateLocalBackup => GalnovexLocale.T("mobile.module.createLocalBackup", "Crear backup local");
    public static string CreateVault => GalnovexLocale.T("mobile.module.createVault", "Crear bóveda");
    public static string RecordVaultMovement => GalnovexLocale.T("mobile.module.recordVaultMovement", "Registrar movimiento en bóveda");
    public static string RecordAsset => GalnovexLocale.T("mobile.module.recordAsset", "Registrar activo");
    /// <summary>
    /// The default contains no placeholder and names the action in full, so a translation cannot
    /// receive the name of anything being recalculated.
    /// </summary>
    public static string RecalculateEngine => GalnovexLocale.T("mobile.module.recalculateEngine", "Recalcular motor");
    public static string AnalyzeCeo => GalnovexLocale.T("mobile.module.analyzeCeo", "Analizar con CEO");
    /// <summary>
    /// The category help line and the catalog subtitle further down (CategoryCatalogSubtitle)
    /// describe the same screen with different sentences under different keys.
    /// </summary>
    public static string CategoryHelp => GalnovexLocale.T(
        "mobile.module.categoryHelp",
        "Organiza gastos con categorías y subcategorías.");
    public static string OriginsFooter => GalnovexLocale.T(
        "mobile.module.originsFooter",
        "Mantén tus orígenes de ingreso actualizados para tener un mejor control de tu patrimonio.");
    /// <summary>
    /// MyIncomeOrigins is a list heading. IncomeOrigins and NewOrigin further down use the same
    /// noun under their own keys, so renaming the concept in a translation means editing all three.
    /// </summary>
    public static string MyIncomeOrigins => GalnovexLocale.T("mobile.module.myIncomeOrigins", "Mis orígenes de ingreso");
    /// <summary>
    /// Empty states come in pairs: a short Title key and a longer Message key. Keeping both halves
    /// of a pair in step matters because the two are shown together.
    /// </summary>
    public static string EmptyOriginsTitle => GalnovexLocale.T("mobile.module.emptyOriginsTitle", "Sin orígenes de ingreso");
    public static string EmptyOriginsMessage => GalnovexLocale.T(
        "mobile.module.emptyOriginsMessage",
        "Agrega un origen para identificar de dónde proviene tu dinero.");
    /// <summary>
    /// TotalCategories and TotalSubcategories are counters' captions only. The numbers beside them
    /// come from the caller, since neither text holds a placeholder.
    /// </summary>
    public static string TotalCategories => GalnovexLocale.T("mobile.module.totalCategories", "Categorías totales");
    public static string TotalSubcategories => GalnovexLocale.T("mobile.module.totalSubcategories", "Subcategorías totales");
    /// <summary>
    /// "Archivadas" is feminine to agree with "categorías". ArchivedPlural and FilterArchived
    /// default to the masculine "Archivados" under other keys, so these entries are not
    /// interchangeable.
    /// </summary>
    public static string ArchivedCategories => GalnovexLocale.T("mobile.module.archivedCategories", "Archivadas");
    /// <summary>
    /// This is an uppercase section heading. The capitals are in the default text, as with the
    /// eyebrow entries.
    /// </summary>
    public static string MainCategoriesSection => GalnovexLocale.T("mobile.module.mainCategoriesSection", "CATEGORÍAS PRINCIPALES");
    public static string EmptyCategoriesTitle => GalnovexLocale.T("mobile.module.emptyCategoriesTitle", "Sin categorías");
    public static string EmptyCategoriesMessage => GalnovexLocale.T(
        "mobile.module.emptyCategoriesMessage",
        "Agrega tu primera categoría para comenzar a organizar tus gastos.");
    /// <summary>
    /// Suppliers follow the same Title/Message empty-state pattern. The message is longer and
    /// invites creating the first record.
    /// </summary>
    public static string EmptySuppliersTitle => GalnovexLocale.T("mobile.module.emptySuppliersTitle", "Sin proveedores");
    public static string EmptySuppliersMessage => GalnovexLocale.T(
        "mobile.module.emptySuppliersMessage",
        "Aún no tienes proveedores registrados. Agrega tu primer proveedor para comenzar.");
    public static string EmptyPaymentMethodsTitle => GalnovexLocale.T("mobile.module.emptyPaymentMethodsTitle", "Sin métodos de pago");
    public static string EmptyPaymentMethodsMessage => GalnovexLocale.T(
        "mobile.module.emptyPaymentMethodsMessage",
        "Agrega un método para registrar cómo recibes o realizas tus pagos.");
    public static string EmptyPurposesTitle => GalnovexLocale.T("mobile.module.emptyPurposesTitle", "Sin finalidades");
    public static string EmptyPurposesMessage => GalnovexLocale.T(
        "mobile.module.emptyPurposesMessage",
        "Crea tu primera finalidad para orientar tus fondos de capital.");
    public static string EmptyAssetTypesTitle => GalnovexLocale.T("mobile.module.emptyAssetTypesTitle", "Sin tipos de activos");
    /// <summary>
    /// The sample type names inside this message are part of the literal sentence, not values
    /// filled in. A translation should render them as ordinary words.
    /// </summary>
    public static string EmptyAssetTypesMessage => GalnovexLocale.T(
        "mobile.module.emptyAssetTypesMessage",
        "Crea tipos como Cuenta Bancaria, Acciones, Bien Raíz o cualquier clasificación patrimonial propia.");
    public static string EmptyAssetsTitle => GalnovexLocale.T("mobile.module.emptyAssetsTitle", "Sin activos");
    public static string EmptyAssetsMessage => GalnovexLocale.T(
        "mobile.module.emptyAssetsMessage",
        "Registra tu primer activo para construir tu portafolio patrimonial.");
    /// <summary>
    /// The vault empty state pairs with CreateNewVaultTitle and CreateNewVaultMessage further down,
    /// which describe the same first step with different wording.
    /// </summary>
    public static string EmptyVaultsTitle => GalnovexLocale.T("mobile.module.emptyVaultsTitle", "Sin bóvedas");
    public static string EmptyVaultsMessage => GalnovexLocale.T(
        "mobile.module.emptyVaultsMessage",
        "Crea tu primera bóveda para reservar capital.");
    public static string MyAssets => GalnovexLocale.T("mobile.module.myAssets", "Mis activos");
    public static string VaultManageSubtitle => GalnovexLocale.T(
        "mobile.module.vaultManageSubtitle",
        "Administra tu dinero reservado para objetivos y gastos futuros");
    /// <summary>
    /// AssetsPatrimonyTitle and AssetsPatrimonyMessage are a title/body pair with no placeholders.
    /// </summary>
    public static string AssetsPatrimonyTitle => GalnovexLocale.T("mobile.module.assetsPatrimonyTitle", "Tu patrimonio, tu futuro");
    public static string AssetsPatrimonyMessage => GalnovexLocale.T(
        "mobile.module.assetsPatrimonyMessage",
        "Mantén tus activos organizados y actualizados para tomar mejores decisiones financieras.");
    public static string TotalSuppliers => GalnovexLocale.T("mobile.module.totalSuppliers", "Proveedores totales");
    /// <summary>
    /// This is an uppercase hero caption; ActiveMethodsHero carries its casing in the default text.
    /// </summary>
    public static string ActiveMethodsHero => GalnovexLocale.T("mobile.module.activeMethodsHero", "MÉTODOS ACTIVOS");
    /// <summary>
    /// MetaTotal ("Meta total") and TotalTarget ("Objetivo total", key
    /// mobile.movements.totalTarget) express the same idea with different Spanish words and keys.
    /// Which one a screen uses decides the wording users see.
    /// </summary>
    public static string MetaTotal => GalnovexLocale.T("mobile.module.metaTotal", "Meta total");
    /// <summary>
    /// InactivePlural and ArchivedPlural are masculine plurals, while ArchivedBadge is the singular
    /// form. Each has its own key so a badge and a list filter can differ in number.
    /// </summary>
    public static string InactivePlural => GalnovexLocale.T("mobile.module.inactivePlural", "Inactivos");
    public static string ArchivedPlural => GalnovexLocale.T("mobile.module.archivedPlural", "Archivados");
    public static string ArchivedBadge => GalnovexLocale.T("mobile.module.archivedBadge", "Archivado");
    /// <summary>
    /// The brand text also passes through GalnovexLocale.T. Its key, like the two entries after it,
    /// sits under mobile.more rather than mobile.module.
    /// </summary>
    public static string MoreBrand => GalnovexLocale.T("mobile.more.brand", "GALNOVEX365");
    public static string MoreTitle => GalnovexLocale.T("mobile.more.title", "Más");
    public static string MoreSubtitle => GalnovexLocale.T("mobile.more.subtitle", "Módulos y configuración");
    /// <summary>
    /// SectionPatrimony through SectionSystem read keys under mobile.section and are title case.
    /// The eyebrow entries with similar meanings are uppercase and read different keys.
    /// </summary>
    public static string SectionPatrimony => GalnovexLocale.T("mobile.section.patrimony", "Patrimonio");
    public static string SectionFinance => GalnovexLocale.T("mobile.section.finance", "Finanzas");
    /// <summary>
    /// SectionGrowth ("Desarrollo") and GrowthEyebrow ("DESARROLLO", key
    /// mobile.module.growthEyebrow) differ in casing and key, so they are translated separately.
    /// </summary>
    public static string SectionGrowth => GalnovexLocale.T("mobile.section.growth", "Desarrollo");
    public static string SectionAnalysis => GalnovexLocale.T("mobile.section.analysis", "Análisis");
    public static string SectionSystem => GalnovexLocale.T("mobile.section.system", "Sistema");
    /// <summary>
    /// Several entries share a Spanish default but use distinct keys, for example Pending and
    /// PendingStatus, or Active and ActivePlural. They must stay separate so languages with gender
    /// or number agreement can differ. Merging them would force one translation on every screen.
    /// </summary>
    public static string Movements => GalnovexLocale.T("mobile.movements.title", "MOVIMIENTOS");
    /// <summary>
    /// IncomesSection, ExpensesSection, VaultSection and FiltersSection are uppercase headings.
    /// IncomesLabel and ExpensesLabel near the end give the same nouns in title case under other
    /// keys.
    /// </summary>
    public static string IncomesSection => GalnovexLocale.T("mobile.movements.incomesSection", "INGRESOS");
    public static string ExpensesSection => GalnovexLocale.T("mobile.movements.expensesSection", "GASTOS");
    public static string VaultSection => GalnovexLocale.T("mobile.movements.vaultSection", "BÓVEDA");
    public static string FiltersSection => GalnovexLocale.T("mobile.movements.filtersSection", "FILTROS");
    /// <summary>
    /// The "−" between the two words is a minus-sign character, not an ASCII hyphen. Any text
    /// comparison against "-" will not match it.
    /// </summary>
    public static string BalanceIncomeMinusExpense => GalnovexLocale.T("mobile.movements.balanceIncomeMinusExpense", "Balance ingresos − gastos");
    public static string ThisMonth => GalnovexLocale.T("mobile.movements.thisMonth", "Este mes");
    /// <summary>
    /// TotalThisMonth, TotalReceivedThisMonth and TotalSpentThisMonth each carry the period in the
    /// text. TotalReceived is the variant without "este mes".
    /// </summary>
    public static string TotalThisMonth => GalnovexLocale.T("mobile.movements.totalThisMonth", "Total este mes");
    public static string TotalReceivedThisMonth => GalnovexLocale.T("mobile.movements.totalReceivedThisMonth", "Total recibido este mes");
    public static string TotalReceived => GalnovexLocale.T("mobile.movements.totalReceived", "Total recibido");
    public static string TotalSpentThisMonth => GalnovexLocale.T("mobile.movements.totalSpentThisMonth", "Total gastado este mes");
    public static string TotalInVaults => GalnovexLocale.T("mobile.movements.totalInVaults", "Total en bóvedas");
    /// <summary>
    /// NewVault has no leading "+", unlike NewShort and the catalog "new" entries that include one.
    /// The sign exists only where the default text contains it.
    /// </summary>
    public static string NewVault => GalnovexLocale.T("mobile.movements.newVault", "Nueva bóveda");
    public static string Movement => GalnovexLocale.T("mobile.movements.movement", "Movimiento");
    public static string ContributedThisMonth => GalnovexLocale.T("mobile.movements.contributedThisMonth", "Aportado este mes");
    public static string GlobalProgress => GalnovexLocale.T("mobile.movements.globalProgress", "Progreso global");
    public static string TotalTarget => GalnovexLocale.T("mobile.movements.totalTarget", "Objetivo total");
    /// <summary>
    /// TotalFiltered and NetFiltered are distinct captions. The words themselves carry the
    /// difference between a plain total and a net figure; neither holds a placeholder.
    /// </summary>
    public static string TotalFiltered => GalnovexLocale.T("mobile.movements.totalFiltered", "Total filtrado");
    public static string NetFiltered => GalnovexLocale.T("mobile.movements.netFiltered", "Neto filtrado");
    public static string MovementsLabel => GalnovexLocale.T("mobile.movements.movementsLabel", "Movimientos");
    /// <summary>
    /// The em dash and the spaces around it are literal text. The sentence holds no braces.
    /// </summary>
    public static string PeriodInformative => GalnovexLocale.T("mobile.movements.periodInformative", "Informativo — el periodo lo define el tablero actual.");
    /// <summary>
    /// The key is mobile.movements.search, not a name built from the property. Property names and
    /// key strings do not match word for word across this class, so edit translations by key
    /// string.
    /// </summary>
    public static string SearchMovements => GalnovexLocale.T("mobile.movements.search", "Buscar movimientos");
    public static string SearchIncomes => GalnovexLocale.T("mobile.movements.searchIncomes", "Buscar ingresos");
    public static string SearchExpenses => GalnovexLocale.T("mobile.movements.searchExpenses", "Buscar gastos");
    public static string SearchVault => GalnovexLocale.T("mobile.movements.searchVault", "Buscar en bóveda");
    public static string AllTypes => GalnovexLocale.T("mobile.movements.allTypes", "Todos los tipos");
    public static string AllStatuses => GalnovexLocale.T("mobile.movements.allStatuses", "Todos los estados");
    public static string AllSources => GalnovexLocale.T("mobile.movements.allSources", "Todas las fuentes");
    public static string AllCategories => GalnovexLocale.T("mobile.movements.allCategories", "Todas las categorías");
    public static string AllVaults => GalnovexLocale.T("mobile.movements.allVaults", "Todas las bóvedas");
    public static string FilterAll => GalnovexLocale.T("mobile.movements.filterAll", "Todos");
    /// <summary>
    /// FilterVault, VaultKind and MovementVault all default to "Bóveda" under three keys. Each can
    /// be translated differently for a filter chip, a kind label or a movement label.
    /// </summary>
    public static string FilterVault => GalnovexLocale.T("mobile.movements.filterVault", "Bóveda");
    public static string VaultKind => GalnovexLocale.T("mobile.movements.vaultKind", "Bóveda");
    /// <summary>
    /// The plural form takes the count in {0}; the singular form has no placeholder. The caller
    /// picks between them, so a count of 1 must use WalletsCountOne, or it reads "En 1 billeteras".
    /// </summary>
    public static string WalletsCount => GalnovexLocale.T("mobile.movements.walletsCount", "En {0} billeteras");
    /// <summary>
    /// The "1" is literal text, so a translation may spell the number out. string.Format returns
    /// this text unchanged whatever argument it receives.
    /// </summary>
    public static string WalletsCountOne => GalnovexLocale.T("mobile.movements.walletsCountOne", "En 1 billetera");
    /// <summary>
    /// This entry has only {0}, so "200" gives "Ahorro: 200". The two-slot SavingsOfLabel below is
    /// the variant that also shows a target.
    /// </summary>
    public static string SavingsLabel => GalnovexLocale.T("mobile.movements.savingsLabel", "Ahorro: {0}");
    /// <summary>
    /// {0} is the saved amount and {1} the target. For example, 200 and 1000 give "Ahorro: 200 de
    /// 1000".
    /// </summary>
    public static string SavingsOfLabel => GalnovexLocale.T("mobile.movements.savingsOfLabel", "Ahorro: {0} de {1}");
    /// <summary>
    /// NoTarget has no placeholder, so it can appear where SavingsOfLabel would have had nothing to
    /// put in {1}.
    /// </summary>
    public static string NoTarget => GalnovexLocale.T("mobile.movements.noTarget", "Sin objetivo");
    public static string Reserve => GalnovexLocale.T("mobile.movements.reserve", "Reserva");
    /// <summary>
    /// The keys are incomeKind, expenseKind and vaultKindLabel, not names built from the
    /// properties. Only the key string ties each label to its translation.
    /// </summary>
    public static string MovementIncome => GalnovexLocale.T("mobile.movements.incomeKind", "Ingreso");
    public static string MovementExpense => GalnovexLocale.T("mobile.movements.expenseKind", "Gasto");
    public static string MovementVault => GalnovexLocale.T("mobile.movements.vaultKindLabel", "Bóveda");
    /// <summary>
    /// The chip labels read keys under mobile.capital. ChipPending is the plural "Pendientes",
    /// unlike the singular Pending and PendingStatus.
    /// </summary>
    public static string ChipFunds => GalnovexLocale.T("mobile.capital.chipFunds", "Fondos");
    public static string ChipPending => GalnovexLocale.T("mobile.capital.chipPending", "Pendientes");
    public static string ChipHistory => GalnovexLocale.T("mobile.capital.chipHistory", "Historial");
    public static string ChipStrategy => GalnovexLocale.T("mobile.capital.chipStrategy", "Estrategia");
    public static string GrowthEyebrow => GalnovexLocale.T("mobile.module.growthEyebrow", "DESARROLLO");

    /// <summary>
    /// The default equals FinanceEyebrow's, but this one reads mobile.quickAction.categoryFinance,
    /// so the quick-action heading can be translated separately.
    /// </summary>
    public static string QuickCategoryFinance => GalnovexLocale.T("mobile.quickAction.categoryFinance", "FINANZAS");
    public static string KpiStatus => GalnovexLocale.T("mobile.backups.kpiStatus", "Estado");
    /// <summary>
    /// The provider names go through GalnovexLocale.T too, so they can be adjusted per language
    /// like any other caption.
    /// </summary>
    public static string KpiGoogle => GalnovexLocale.T("mobile.backups.kpiGoogle", "Google");
    public static string KpiOneDrive => GalnovexLocale.T("mobile.backups.kpiOneDrive", "OneDrive");
    /// <summary>
    /// The slash and its spaces are literal text. The hint names two opposite actions for one tap,
    /// and there is no placeholder for the provider.
    /// </summary>
    public static string ProviderConnectHint => GalnovexLocale.T("mobile.backups.providerConnectHint", "Toca: conectar / desconectar");
    public static string DisconnectedDefault => GalnovexLocale.T("mobile.backups.disconnectedDefault", "Desconectado");

    /// <summary>
    /// MarkPaid and Duplicate are verb phrases read under mobile.movements, not mobile.action, even
    /// though they label actions.
    /// </summary>
    public static string MarkPaid => GalnovexLocale.T("mobile.movements.markPaid", "Marcar pagado");
    public static string Duplicate => GalnovexLocale.T("mobile.movements.duplicate", "Duplicar");
    /// <summary>
    /// DeleteMovementTitle is the dialog title. DeleteMovementMessage below supplies the body and
    /// takes the item name in {0}.
    /// </summary>
    public static string DeleteMovementTitle => GalnovexLocale.T("mobile.movements.deleteTitle", "Eliminar movimiento");
    /// <summary>
    /// The « » marks are literal Spanish quotation characters around the item name in {0}.
    /// </summary>
    public static string DeleteMovementMessage => GalnovexLocale.T(
        "mobile.movements.deleteMessage",
        "¿Eliminar «{0}»? Esta acción no se puede deshacer.");
    public static string EmptyMovementsTitle => GalnovexLocale.T("mobile.movements.emptyTitle", "Sin movimientos");
    public static string EmptyMovementsMessage => GalnovexLocale.T(
        "mobile.movements.emptyMessage",
        "Registra ingresos o gastos para verlos aquí.");
    /// <summary>
    /// Paid and PendingStatus form the payment-status pair. PendingStatus reads its own key even
    /// though Pending above has the same default.
    /// </summary>
    public static string Paid => GalnovexLocale.T("mobile.movements.paid", "Pagado");
    public static string PendingStatus => GalnovexLocale.T("mobile.movements.pendingStatus", "Pendiente");
    /// <summary>
    /// CapitalAndAssignments and CapitalSubtitle are the title and subtitle of the capital screen,
    /// both read under mobile.capital.
    /// </summary>
    public static string CapitalAndAssignments => GalnovexLocale.T("mobile.capital.title", "Capital y asignaciones");
    public static string CapitalSubtitle => GalnovexLocale.T(
        "mobile.capital.subtitle",
        "Dónde está tu dinero y qué falta por asignar");
    /// <summary>
    /// The uppercase total caption carries its capitals in the text. Productive, Available,
    /// FreeCapital and Protected below are title-case captions with no placeholders.
    /// </summary>
    public static string TotalCapital => GalnovexLocale.T("mobile.capital.totalCapital", "CAPITAL TOTAL");
    public static string Productive => GalnovexLocale.T("mobile.capital.productive", "Productivo");
    public static string Available => GalnovexLocale.T("mobile.capital.available", "Disponible");
    public static string FreeCapital => GalnovexLocale.T("mobile.capital.freeCapital", "Capital libre");
    public static string Protected => GalnovexLocale.T("mobile.capital.protected", "Protegido");
    /// <summary>
    /// PendingUtilities is the caption. The counted forms UtilityCount and PendingUtilitiesShort
    /// take the number in {0}.
    /// </summary>
    public static string PendingUtilities => GalnovexLocale.T("mobile.capital.pendingUtilities", "Utilidades pendientes");
    /// <summary>
    /// {0} is the amount or count still unassigned, placed before the text so the number leads the
    /// line.
    /// </summary>
    public static string ToAssign => GalnovexLocale.T("mobile.capital.toAssign", "{0} por asignar");
    /// <summary>
    /// The "(es)" suffix covers singular and plural in one string, so no count-based variant is
    /// needed here.
    /// </summary>
    public static string UtilityCount => GalnovexLocale.T("mobile.capital.utilityCount", "{0} utilidad(es)");
    public static string MyFunds => GalnovexLocale.T("mobile.capital.myFunds", "Mis fondos");
    public static string DistributionTemplate => GalnovexLocale.T("mobile.capital.distributionTemplate", "Plantilla de distribución");
    public static string EmptyFunds => GalnovexLocale.T("mobile.capital.emptyFunds", "Sin fondos");
    /// <summary>
    /// The empty-funds message has no placeholder. It points the user to another app rather than to
    /// an action on this screen.
    /// </summary>
    public static string EmptyFundsMessage => GalnovexLocale.T(
        "mobile.capital.emptyFundsMessage",
        "Crea fondos de capital en Desktop para empezar a asignar.");
    /// <summary>
    /// EmptyPending and EmptyHistory follow the Title/Message pair pattern under mobile.capital,
    /// one pair per capital tab.
    /// </summary>
    public static string EmptyPending => GalnovexLocale.T("mobile.capital.emptyPending", "Sin pendientes");
    public static string EmptyPendingMessage => GalnovexLocale.T(
        "mobile.capital.emptyPendingMessage",
        "No hay utilidades pendientes por asignar en este periodo.");
    public static string EmptyHistory => GalnovexLocale.T("mobile.capital.emptyHistory", "Sin historial");
    public static string EmptyHistoryMessage => GalnovexLocale.T(
        "mobile.capital.emptyHistoryMessage",
        "Aún no hay asignaciones registradas en el historial.");
    /// <summary>
    /// ArchiveFundTitle and DeleteFundTitle are fixed titles. The body for either is built from
    /// FundActionMessage, which takes the verb and the fund name.
    /// </summary>
    public static string ArchiveFundTitle => GalnovexLocale.T("mobile.capital.archiveFundTitle", "Archivar fondo");
    public static string DeleteFundTitle => GalnovexLocale.T("mobile.capital.deleteFundTitle", "Eliminar fondo");
    /// <summary>
    /// Both slots are filled by the caller: {0} is the action word and {1} the fund name. For
    /// example, "Archivar" and "Viaje" give "¿Archivar «Viaje»?". Keep both indices in
    /// translations.
    /// </summary>
    public static string FundActionMessage => GalnovexLocale.T("mobile.capital.fundActionMessage", "¿{0} «{1}»?");
    public static string DebtsTitle => GalnovexLocale.T("mobile.debts.title", "Deudas");
    /// <summary>
    /// The em dash in the subtitle is literal text.
    /// </summary>
    public static string DebtsSubtitle => GalnovexLocale.T(
        "mobile.debts.subtitle",
        "Obligaciones activas — misma profundidad que Desktop.");
    /// <summary>
    /// SearchCreditor is a search hint with no ellipsis, unlike the Search…Placeholder entries
    /// further down that end in "…".
    /// </summary>
    public static string SearchCreditor => GalnovexLocale.T("mobile.debts.searchCreditor", "Buscar acreedor");
    public static string EmptyDebtsTitle => GalnovexLocale.T("mobile.debts.emptyTitle", "Sin deudas");
    public static string EmptyDebtsMessage => GalnovexLocale.T(
        "mobile.debts.emptyMessage",
        "Registra tu primera obligación.");
    public static string RecordPayment => GalnovexLocale.T("mobile.debts.recordPayment", "Registrar pago");
    /// <summary>
    /// From here to SuppliersSubtitle, each catalog screen has a title entry and a Subtitle entry,
    /// each under its own key, with no placeholders.
    /// </summary>
    public static string FinancialPurposes => GalnovexLocale.T("mobile.module.financialPurposes", "Finalidades financieras");
    public static string FinancialPurposesSubtitle => GalnovexLocale.T(
        "mobile.module.financialPurposesSubtitle",
        "Define hacia dónde quieres llevar tu dinero");
    public static string IncomeOrigins => GalnovexLocale.T("mobile.module.incomeOrigins", "Orígenes de ingreso");
    public static string IncomeOriginsSubtitle => GalnovexLocale.T(
        "mobile.module.incomeOriginsSubtitle",
        "Identifica y organiza las fuentes que generan ingresos para tu patrimonio.");
    public static string PaymentMethods => GalnovexLocale.T("mobile.module.paymentMethods", "Métodos de pago");
    public static string PaymentMethodsSubtitle => GalnovexLocale.T(
        "mobile.module.paymentMethodsSubtitle",
        "Administra los métodos que utilizas para recibir o realizar pagos.");
    /// <summary>
    /// The default capitalises both words, unlike most titles here. The casing is carried by the
    /// text.
    /// </summary>
    public static string AssetTypes => GalnovexLocale.T("mobile.module.assetTypes", "Tipos de Activos");
    public static string AssetTypesSubtitle => GalnovexLocale.T(
        "mobile.module.assetTypesSubtitle",
        "Administra tu catálogo personal de tipos patrimoniales para el módulo Patrimonio.");
    public static string CategoryCatalog => GalnovexLocale.T("mobile.module.categoryCatalog", "Catálogo de categorías");
    public static string CategoryCatalogSubtitle => GalnovexLocale.T(
        "mobile.module.categoryCatalogSubtitle",
        "Organiza tus gastos con una estructura profesional, lista para usar y completamente adaptable.");
    public static string Suppliers => GalnovexLocale.T("mobile.module.suppliers", "Proveedores");
    public static string SuppliersSubtitle => GalnovexLocale.T(
        "mobile.module.suppliersSubtitle",
        "Administra las personas y empresas de las que adquieres productos o servicios.");
    /// <summary>
    /// BackupsTitle and BackupAndSync (key mobile.module.backupAndSync) share the default "Backup y
    /// sincronización" but read separate keys.
    /// </summary>
    public static string BackupsTitle => GalnovexLocale.T("mobile.module.backupsTitle", "Backup y sincronización");
    public static string DiagnosisTitle => GalnovexLocale.T("mobile.module.diagnosisTitle", "Diagnóstico financiero");
    public static string CeoTitle => GalnovexLocale.T("mobile.module.ceoTitle", "Consultor CEO");
    public static string ReportsTitle => GalnovexLocale.T("mobile.module.reportsTitle", "Reportes ejecutivos");
    public static string SettingsTitle => GalnovexLocale.T("mobile.module.settingsTitle", "Configuración");
    public static string HelpCenter => GalnovexLocale.T("mobile.module.helpCenter", "Centro de ayuda");
    public static string HelpGuides => GalnovexLocale.T("mobile.module.helpGuides", "Guías de Galnovex365");
    public static string MoneyVaults => GalnovexLocale.T("mobile.module.moneyVaults", "Bóvedas de dinero");
    /// <summary>
    /// NewIncomeSource and NewAssetType have no leading "+", while the other catalog "new" entries
    /// do. The sign appears only where the default text includes it.
    /// </summary>
    public static string NewIncomeSource => GalnovexLocale.T("mobile.catalog.newIncomeSource", "Nueva fuente de ingreso");
    public static string NewCategory => GalnovexLocale.T("mobile.catalog.newCategory", "+ Nueva categoría");
    public static string NewAssetType => GalnovexLocale.T("mobile.catalog.newAssetType", "Nuevo tipo de activo");
    /// <summary>
    /// NewOrigin and NewIncomeSource both offer to add an income source, with different wording and
    /// keys. Which one a screen reads decides the text.
    /// </summary>
    public static string NewOrigin => GalnovexLocale.T("mobile.catalog.newOrigin", "+ Nuevo origen de ingreso");
    public static string NewPaymentMethod => GalnovexLocale.T("mobile.catalog.newPaymentMethod", "+ Nuevo método de pago");
    public static string NewSupplier => GalnovexLocale.T("mobile.catalog.newSupplier", "+ Nuevo proveedor");
    public static string NewPurpose => GalnovexLocale.T("mobile.catalog.newPurpose", "+ Nueva finalidad");
    /// <summary>
    /// The mobile.action verbs are bare infinitives. That lets ActionArchive or ActionRestore fill
    /// {0} of ArchiveAssetTitle or FundActionMessage. For example, "Restaurar" in ArchiveAssetTitle
    /// gives "Restaurar activo".
    /// </summary>
    public static string ActionActivate => GalnovexLocale.T("mobile.action.activate", "Activar");
    public static string ActionArchive => GalnovexLocale.T("mobile.action.archive", "Archivar");
    public static string ActionRestore => GalnovexLocale.T("mobile.action.restore", "Restaurar");
    public static string ActionContribute => GalnovexLocale.T("mobile.action.contribute", "Aportar");
    public static string ActionAccept => GalnovexLocale.T("mobile.action.accept", "Aceptar");
    public static string ActionDismiss => GalnovexLocale.T("mobile.action.dismiss", "Descartar");
    /// <summary>
    /// ActionMoveUp and ActionMoveDown are a pair. Each has its own key so both directions can be
    /// worded to fit the target language.
    /// </summary>
    public static string ActionMoveUp => GalnovexLocale.T("mobile.action.moveUp", "Mover arriba");
    public static string ActionMoveDown => GalnovexLocale.T("mobile.action.moveDown", "Mover abajo");
    public static string NewSubcategory => GalnovexLocale.T("mobile.action.newSubcategory", "Nueva subcategoría");
    /// <summary>
    /// ArchiveGoalTitle and DeleteGoalTitle are titles only. ArchiveGoalMessage, DeleteGoalMessage
    /// and DeleteGoalMessageUndo supply the bodies.
    /// </summary>
    public static string ArchiveGoalTitle => GalnovexLocale.T("mobile.action.archiveGoalTitle", "Archivar objetivo");
    public static string DeleteGoalTitle => GalnovexLocale.T("mobile.action.deleteGoalTitle", "Eliminar objetivo");
    /// <summary>
    /// Despite the name, the verb comes from {0}, so the same title serves archive and restore. For
    /// example, "Archivar" gives "Archivar activo".
    /// </summary>
    public static string ArchiveAssetTitle => GalnovexLocale.T("mobile.action.archiveAssetTitle", "{0} activo");
    public static string DeleteAssetTitle => GalnovexLocale.T("mobile.action.deleteAssetTitle", "Eliminar activo");
    public static string DeleteCategoryTitle => GalnovexLocale.T("mobile.action.deleteCategoryTitle", "Eliminar categoría");
    public static string DeleteSupplierTitle => GalnovexLocale.T("mobile.action.deleteSupplierTitle", "Eliminar proveedor");
    /// <summary>
    /// This is the only delete message that warns about links to expenses. The item name goes
    /// inside the literal « » marks via {0}.
    /// </summary>
    public static string DeleteSupplierMessage => GalnovexLocale.T(
        "mobile.action.deleteSupplierMessage",
        "¿Eliminar «{0}»? Se quitarán sus vínculos con gastos.");
    public static string DeleteVaultTitle => GalnovexLocale.T("mobile.action.deleteVaultTitle", "Eliminar bóveda");
    /// <summary>
    /// With "Viaje" as {0}, string.Format yields "¿Eliminar «Viaje»?". DeleteGoalMessage has the
    /// same default under another key.
    /// </summary>
    public static string DeleteGenericMessage => GalnovexLocale.T("mobile.action.deleteGenericMessage", "¿Eliminar «{0}»?");
    public static string ArchiveHabitTitle => GalnovexLocale.T("mobile.action.archiveHabitTitle", "Archivar hábito");
    public static string DeleteHabitTitle => GalnovexLocale.T("mobile.action.deleteHabitTitle", "Eliminar hábito");
    /// <summary>
    /// The text equals DeleteMovementMessage and DeleteGoalMessageUndo, yet each reads its own key.
    /// A translation of one does not carry over to the others.
    /// </summary>
    public static string DeleteHabitMessage => GalnovexLocale.T(
        "mobile.action.deleteHabitMessage",
        "¿Eliminar «{0}»? Esta acción no se puede deshacer.");
    /// <summary>
    /// "\n" is a C# escape producing a real line break, so the path in {0} appears on its own line.
    /// </summary>
    public static string SavedFileMessage => GalnovexLocale.T(
        "mobile.action.savedFileMessage",
        "Archivo guardado en:\n{0}");
    /// <summary>
    /// The export format names also pass through GalnovexLocale.T. ExportFormatCsv is a different
    /// key from ExportCsv above.
    /// </summary>
    public static string ExportFormatPdf => GalnovexLocale.T("mobile.action.exportPdf", "PDF");
    public static string ExportFormatCsv => GalnovexLocale.T("mobile.action.exportCsv", "CSV");
    public static string ExportFormatExcel => GalnovexLocale.T("mobile.action.exportExcel", "Excel");
    /// <summary>
    /// The asset-filter names read keys under mobile.assetFilter. FilterArchived shares the default
    /// "Archivados" with ArchivedPlural and ArchivedGoalsSummary's prefix, but it is a separate
    /// entry.
    /// </summary>
    public static string FilterLiquidity => GalnovexLocale.T("mobile.assetFilter.liquidity", "Liquidez");
    public static string FilterStocks => GalnovexLocale.T("mobile.assetFilter.stocks", "Acciones");
    public static string FilterBusiness => GalnovexLocale.T("mobile.assetFilter.business", "Empresas");
    public static string FilterRealEstate => GalnovexLocale.T("mobile.assetFilter.realEstate", "Bienes raíces");
    public static string FilterVehicles => GalnovexLocale.T("mobile.assetFilter.vehicles", "Vehículos");
    public static string FilterCrypto => GalnovexLocale.T("mobile.assetFilter.crypto", "Cripto");
    public static string FilterOthers => GalnovexLocale.T("mobile.assetFilter.others", "Otros");
    public static string FilterArchived => GalnovexLocale.T("mobile.assetFilter.archived", "Archivados");
    /// <summary>
    /// The mobile.playDesktop group covers the license screen: title, brand text, purchase button,
    /// copy button and redeem-page button, each with its own key.
    /// </summary>
    public static string DesktopLicenseTitle => GalnovexLocale.T("mobile.playDesktop.title", "Licencia Desktop");
    public static string DesktopLicenseBrand => GalnovexLocale.T("mobile.playDesktop.brand", "Finty365 Desktop");
    public static string BuyOnPlay => GalnovexLocale.T("mobile.playDesktop.buy", "Comprar en Google Play");
    public static string CopyCode => GalnovexLocale.T("mobile.playDesktop.copyCode", "Copiar código");
    public static string OpenRedeemPage => GalnovexLocale.T("mobile.playDesktop.openRedeem", "Abrir página de canje");
    public static string QuickActionTitle => GalnovexLocale.T("mobile.quickAction.title", "Acciones rápidas");
    /// <summary>
    /// This subtitle matches QuickActionVoiceSubtitle's topic but not VoiceRegisterSubtitle's
    /// wording, which adds an em dash and a confirmation note.
    /// </summary>
    public static string QuickActionVoiceSubtitle => GalnovexLocale.T(
        "mobile.quickAction.voiceSubtitle",
        "Gastos, ingresos y deudas con micrófono");
    /// <summary>
    /// The quick-action category headings are uppercase in the default text and read keys under
    /// mobile.quickAction.
    /// </summary>
    public static string CategoryFinancialMgmt => GalnovexLocale.T(
        "mobile.quickAction.categoryFinancial",
        "GESTIÓN FINANCIERA");
    public static string CategoryPersonalDev => GalnovexLocale.T(
        "mobile.quickAction.categoryPersonal",
        "DESARROLLO PERSONAL Y PLANIFICACIÓN");
    /// <summary>
    /// EmptyModuleTitle and EmptyModuleMessage form a generic Title/Message pair for modules
    /// without a specific empty state of their own.
    /// </summary>
    public static string EmptyModuleTitle => GalnovexLocale.T("mobile.module.emptyModuleTitle", "Sin registros");
    public static string EmptyModuleMessage => GalnovexLocale.T("mobile.module.emptyModuleMessage", "Aún no hay datos en este módulo.");
    /// <summary>
    /// The default is an English word. Spanish users see it as written unless a translation
    /// replaces it.
    /// </summary>
    public static string InsightsSection => GalnovexLocale.T("mobile.module.insightsSection", "INSIGHTS");
    public static string ApplyFilters => GalnovexLocale.T("mobile.module.applyFilters", "Aplicar filtros");
    public static string SourceFilter => GalnovexLocale.T("mobile.module.sourceFilter", "Fuente");
    /// <summary>
    /// ExportDone, ErrorTitle and DoneTitle are short dialog titles with no placeholders.
    /// </summary>
    public static string ExportDone => GalnovexLocale.T("mobile.module.exportDone", "Exportado");
    public static string ErrorTitle => GalnovexLocale.T("mobile.module.errorTitle", "Error");
    public static string DoneTitle => GalnovexLocale.T("mobile.module.doneTitle", "Listo");
    /// <summary>
    /// FormOpenFailedTitle is a complete sentence used as a title, and it has no slot for a reason.
    /// </summary>
    public static string FormOpenFailedTitle => GalnovexLocale.T("mobile.module.formOpenFailedTitle", "No se pudo abrir el formulario");
    public static string GoalArchivedTitle => GalnovexLocale.T("mobile.module.goalArchivedTitle", "Objetivo archivado");
    /// <summary>
    /// GoalArchivedTitle and GoalArchivedContributeMessage form a title/body pair. The body asks
    /// the user to restore the goal before contributing.
    /// </summary>
    public static string GoalArchivedContributeMessage => GalnovexLocale.T(
        "mobile.module.goalArchivedContributeMessage",
        "Restaura el objetivo antes de aportar.");
    /// <summary>
    /// Goal messages with and without the undo warning are separate keys, so callers can choose the
    /// stronger wording.
    /// </summary>
    public static string ArchiveGoalMessage => GalnovexLocale.T("mobile.module.archiveGoalMessage", "¿Archivar «{0}»?");
    public static string DeleteGoalMessage => GalnovexLocale.T("mobile.module.deleteGoalMessage", "¿Eliminar «{0}»?");
    /// <summary>
    /// Its text equals DeleteHabitMessage and DeleteMovementMessage. The key still separates them,
    /// so changing one translation leaves the others as they were.
    /// </summary>
    public static string DeleteGoalMessageUndo => GalnovexLocale.T(
        "mobile.module.deleteGoalMessageUndo",
        "¿Eliminar «{0}»? Esta acción no se puede deshacer.");
    public static string DeleteOriginTitle => GalnovexLocale.T("mobile.module.deleteOriginTitle", "Eliminar origen");
    public static string DeleteMethodTitle => GalnovexLocale.T("mobile.module.deleteMethodTitle", "Eliminar método");
    public static string DeletePurposeTitle => GalnovexLocale.T("mobile.module.deletePurposeTitle", "Eliminar finalidad");
    public static string DeleteTypeTitle => GalnovexLocale.T("mobile.module.deleteTypeTitle", "Eliminar tipo");
    /// <summary>
    /// DeleteTypeMessage alone states what happens to linked assets. The type name goes into {0}
    /// inside the literal « » marks.
    /// </summary>
    public static string DeleteTypeMessage => GalnovexLocale.T(
        "mobile.module.deleteTypeMessage",
        "¿Eliminar «{0}»? Los activos asociados conservarán su información.");
    public static string SyncNowAction => GalnovexLocale.T("mobile.module.syncNowAction", "Sincronizar ahora");
    /// <summary>
    /// The default reads only "Conectar proveedor", with no placeholder. ConnectProviderTitle below
    /// is the variant that names the provider through {0}.
    /// </summary>
    public static string ConnectProviderFailedTitle => GalnovexLocale.T(
        "mobile.module.connectProviderFailedTitle",
        "Conectar proveedor");
    public static string CouldNotIdentifyProvider => GalnovexLocale.T(
        "mobile.module.couldNotIdentifyProvider",
        "No se pudo identificar el proveedor. Recarga la pantalla e inténtalo de nuevo.");
    /// <summary>
    /// This long message has no placeholder. The service and browser names in it are literal text,
    /// so a translation has to carry them over itself.
    /// </summary>
    public static string ConnectOAuthMessage => GalnovexLocale.T(
        "mobile.module.connectOAuthMessage",
        "Se abrirá Chrome para autorizar con Google (mismo OAuth que Desktop). Al terminar, vuelve a Finty365; la app recibirá el código automáticamente.");
    /// <summary>
    /// With "Google" as {0}, string.Format yields "Conectar Google".
    /// </summary>
    public static string ConnectProviderTitle => GalnovexLocale.T("mobile.module.connectProviderTitle", "Conectar {0}");
    public static string DisconnectTitle => GalnovexLocale.T("mobile.module.disconnectTitle", "Desconectar");
    /// <summary>
    /// The provider name is not quoted here, unlike the delete messages with « ». With "OneDrive"
    /// as {0}, the result is "¿Desconectar OneDrive?".
    /// </summary>
    public static string DisconnectMessage => GalnovexLocale.T("mobile.module.disconnectMessage", "¿Desconectar {0}?");
    public static string CloudProjectTitle => GalnovexLocale.T("mobile.module.cloudProjectTitle", "Proyecto en la nube");
    /// <summary>
    /// {0} describes the cloud copy and is shown above the question, separated by the "\n" line
    /// break.
    /// </summary>
    public static string CloudProjectMessage => GalnovexLocale.T(
        "mobile.module.cloudProjectMessage",
        "{0}\n¿Restaurar esta copia en lugar de subir la local?");
    public static string NotNow => GalnovexLocale.T("mobile.module.notNow", "Ahora no");
    /// <summary>
    /// The prompt has no placeholder, so the two accepted inputs are named only in the sentence.
    /// </summary>
    public static string RecoveryKeyPromptMessage => GalnovexLocale.T(
        "mobile.module.recoveryKeyPromptMessage",
        "No hay una clave guardada en este dispositivo. Ingresa tu Clave FNTY o la contraseña antigua (solo esta vez).");
    public static string RestoreVersionTitle => GalnovexLocale.T("mobile.module.restoreVersionTitle", "Restaurar versión en la nube");
    /// <summary>
    /// RestoreVersionTitle and RestoreVersionMessage form a title/body pair. The body has no
    /// placeholder for which version is meant.
    /// </summary>
    public static string RestoreVersionMessage => GalnovexLocale.T(
        "mobile.module.restoreVersionMessage",
        "Se descargará y descifrará esta versión. Se recomienda reiniciar después.");
    public static string CouldNotIdentifyVersion => GalnovexLocale.T("mobile.module.couldNotIdentifyVersion", "No se pudo identificar la versión.");
    public static string RestoreBackupTitle => GalnovexLocale.T("mobile.module.restoreBackupTitle", "Restaurar backup");
    /// <summary>
    /// {0} is the backup's name, shown inside literal « » marks.
    /// </summary>
    public static string RestoreBackupMessage => GalnovexLocale.T(
        "mobile.module.restoreBackupMessage",
        "¿Restaurar «{0}»? Se creará un backup de seguridad antes de continuar.");
    public static string DeleteBackupTitle => GalnovexLocale.T("mobile.module.deleteBackupTitle", "Eliminar backup");
    /// <summary>
    /// ValidateBackup is a bare verb, and its key ends in validateBackup. Only the key ties this
    /// short word to the backup screen.
    /// </summary>
    public static string ValidateBackup => GalnovexLocale.T("mobile.module.validateBackup", "Validar");
    public static string SystemEyebrow => GalnovexLocale.T("mobile.module.systemEyebrow", "SISTEMA");
    /// <summary>
    /// CloudSection, CloudVersionsSection and LocalArchivesSection are uppercase headings.
    /// LocalArchivesSection differs from the title-case Archives entry above.
    /// </summary>
    public static string CloudSection => GalnovexLocale.T("mobile.module.cloudSection", "NUBE");
    public static string CloudVersionsSection => GalnovexLocale.T("mobile.module.cloudVersionsSection", "VERSIONES EN LA NUBE");
    public static string LocalArchivesSection => GalnovexLocale.T("mobile.module.localArchivesSection", "ARCHIVOS LOCALES");
    public static string TapToRestore => GalnovexLocale.T("mobile.module.tapToRestore", "Toca para restaurar");
    public static string EmptyBackupsTitle => GalnovexLocale.T("mobile.module.emptyBackupsTitle", "Sin backups");
    public static string EmptyBackupsMessage => GalnovexLocale.T(
        "mobile.module.emptyBackupsMessage",
        "Crea un backup local o conecta Google / OneDrive.");
    /// <summary>
    /// ProgressLabel and Progress share the default "Progreso" but read different keys.
    /// </summary>
    public static string ProgressLabel => GalnovexLocale.T("mobile.module.progressLabel", "Progreso");
    public static string DetailedAnalysis => GalnovexLocale.T("mobile.module.detailedAnalysis", "Análisis detallado");
    public static string EmptyDiagnosisTitle => GalnovexLocale.T("mobile.module.emptyDiagnosisTitle", "Sin hallazgos");
    public static string EmptyDiagnosisMessage => GalnovexLocale.T(
        "mobile.module.emptyDiagnosisMessage",
        "No hay puntos de atención en el diagnóstico actual.");
    /// <summary>
    /// FinancialHealth is the full caption, and Health above is the single word. The two are
    /// separate entries.
    /// </summary>
    public static string FinancialHealth => GalnovexLocale.T("mobile.module.financialHealth", "Salud financiera");
    public static string RegisterEyebrow => GalnovexLocale.T("mobile.module.registerEyebrow", "REGISTRAR");
    public static string WhatToRegister => GalnovexLocale.T("mobile.module.whatToRegister", "¿Qué deseas registrar?");
    /// <summary>
    /// The sentence has no placeholder, so it is shown as written or through a translation of the
    /// whole line.
    /// </summary>
    public static string SameRulesAsDesktop => GalnovexLocale.T("mobile.module.sameRulesAsDesktop", "Usa las mismas reglas que Desktop.");
    public static string VoiceRegisterTitle => GalnovexLocale.T("mobile.module.voiceRegisterTitle", "Registrar por voz");
    public static string VoiceRegisterSubtitle => GalnovexLocale.T(
        "mobile.module.voiceRegisterSubtitle",
        "Gastos, ingresos y deudas — confirma antes de guardar.");
    /// <summary>
    /// AssignCapitalTitle, AssignCapitalLead and AssignCapitalEyebrow are the title, lead and
    /// uppercase eyebrow of one screen. They are three keys, so each can be worded separately.
    /// </summary>
    public static string AssignCapitalTitle => GalnovexLocale.T("mobile.module.assignCapitalTitle", "Asignar capital");
    public static string AssignCapitalLead => GalnovexLocale.T(
        "mobile.module.assignCapitalLead",
        "Distribuye utilidad pendiente a tus fondos.");
    public static string AssignCapitalEyebrow => GalnovexLocale.T("mobile.module.assignCapitalEyebrow", "ASIGNAR CAPITAL");
    public static string SelectFunds => GalnovexLocale.T("mobile.module.selectFunds", "Selecciona los fondos");
    public static string Percentages => GalnovexLocale.T("mobile.module.percentages", "Porcentajes");
    /// <summary>
    /// SplitEqually is only the button caption. The entry holds no numbers, so any division is done
    /// outside this class.
    /// </summary>
    public static string SplitEqually => GalnovexLocale.T("mobile.module.splitEqually", "Dividir igual");
    public static string Preview => GalnovexLocale.T("mobile.module.preview", "Vista previa");
    /// <summary>
    /// TotalAssigned and WillRemainPending are the two captions of the preview. Their figures come
    /// from the caller.
    /// </summary>
    public static string TotalAssigned => GalnovexLocale.T("mobile.module.totalAssigned", "Total asignado");
    public static string WillRemainPending => GalnovexLocale.T("mobile.module.willRemainPending", "Quedará pendiente");
    /// <summary>
    /// The debt-payment form entries (PayDebtTitle through PaymentDate) have no placeholders.
    /// DebtPaymentEyebrow is the uppercase heading.
    /// </summary>
    public static string PayDebtTitle => GalnovexLocale.T("mobile.module.payDebtTitle", "Pagar deuda");
    public static string DebtPaymentEyebrow => GalnovexLocale.T("mobile.module.debtPaymentEyebrow", "PAGO DE DEUDA");
    public static string PaymentAmount => GalnovexLocale.T("mobile.module.paymentAmount", "Monto del pago");
    public static string PaymentDate => GalnovexLocale.T("mobile.module.paymentDate", "Fecha de pago");
    /// <summary>
    /// The slash with spaces in the eyebrow is literal text.
    /// </summary>
    public static string GoalSavingsEyebrow => GalnovexLocale.T("mobile.module.goalSavingsEyebrow", "AHORRO / OBJETIVO");
    public static string GoalContributionLead => GalnovexLocale.T(
        "mobile.module.goalContributionLead",
        "Incrementa el progreso de una meta.");
    public static string GoalField => GalnovexLocale.T("mobile.module.goalField", "Objetivo");
    public static string ContributionAmount => GalnovexLocale.T("mobile.module.contributionAmount", "Monto del aporte");
    public static string RegisterContribution => GalnovexLocale.T("mobile.module.registerContribution", "Registrar aporte");
    public static string SelectGoal => GalnovexLocale.T("mobile.module.selectGoal", "Selecciona un objetivo");
    /// <summary>
    /// The vault-transfer eyebrow uses the same " / " literal as GoalSavingsEyebrow. VaultField
    /// "Bóveda" is yet another key with that default.
    /// </summary>
    public static string VaultTransferEyebrow => GalnovexLocale.T("mobile.module.vaultTransferEyebrow", "TRANSFERENCIA / BÓVEDA");
    public static string VaultField => GalnovexLocale.T("mobile.module.vaultField", "Bóveda");
    public static string Operation => GalnovexLocale.T("mobile.module.operation", "Operación");
    /// <summary>
    /// One label describes both states of a switch: on releases money, off reserves it. A
    /// translation must keep that meaning, or the toggle will read backwards.
    /// </summary>
    public static string ReleaseMoney => GalnovexLocale.T("mobile.module.releaseMoney", "Liberar dinero (desactivado = reservar)");
    /// <summary>
    /// NoteOptional carries "(opcional)" in its text, so a translation has to mark the field as
    /// optional itself.
    /// </summary>
    public static string NoteOptional => GalnovexLocale.T("mobile.module.noteOptional", "Nota (opcional)");
    public static string MovementDescriptionPlaceholder => GalnovexLocale.T(
        "mobile.module.movementDescriptionPlaceholder",
        "Descripción del movimiento");
    public static string ConfirmMovement => GalnovexLocale.T("mobile.module.confirmMovement", "Confirmar movimiento");
    public static string SelectVault => GalnovexLocale.T("mobile.module.selectVault", "Selecciona una bóveda");
    public static string MyVaults => GalnovexLocale.T("mobile.module.myVaults", "Mis bóvedas");
    public static string RecentMovementsSection => GalnovexLocale.T("mobile.module.recentMovementsSection", "MOVIMIENTOS RECIENTES");
    /// <summary>
    /// CreateNewVaultTitle and CreateNewVaultMessage form a title/body pair. The title differs in
    /// wording from CreateVault and NewVault.
    /// </summary>
    public static string CreateNewVaultTitle => GalnovexLocale.T("mobile.module.createNewVaultTitle", "Crear nueva bóveda");
    public static string CreateNewVaultMessage => GalnovexLocale.T(
        "mobile.module.createNewVaultMessage",
        "Organiza tus reservas y metas de ahorro.");
    /// <summary>
    /// Each placeholder ends in a single ellipsis character "…", not three periods. A translation
    /// that wants the same look must use that character.
    /// </summary>
    public static string SearchMovementPlaceholder => GalnovexLocale.T(
        "mobile.module.searchMovementPlaceholder",
        "Buscar movimiento…");
    public static string SearchIncomePlaceholder => GalnovexLocale.T(
        "mobile.module.searchIncomePlaceholder",
        "Buscar ingreso…");
    public static string SearchExpensePlaceholder => GalnovexLocale.T(
        "mobile.module.searchExpensePlaceholder",
        "Buscar gasto…");
    public static string CapitalAssignmentCenter => GalnovexLocale.T(
        "mobile.module.capitalAssignmentCenter",
        "CENTRO DE ASIGNACIÓN");
    /// <summary>
    /// The message has no slot for details. It sends the user to the desktop diagnosis.
    /// </summary>
    public static string EngineInconsistency => GalnovexLocale.T(
        "mobile.module.engineInconsistency",
        "Inconsistencia detectada en el motor financiero. Revisa el diagnóstico en Desktop.");
    public static string UtilityPartiallyConsumed => GalnovexLocale.T(
        "mobile.module.utilityPartiallyConsumed",
        "Utilidad consumida parcialmente");
    /// <summary>
    /// Generated and Distributed are feminine plural to agree with "utilidades". They differ from
    /// the masculine plurals used for goals and assets.
    /// </summary>
    public static string Generated => GalnovexLocale.T("mobile.module.generated", "Generadas");
    public static string Distributed => GalnovexLocale.T("mobile.module.distributed", "Distribuidas");
    public static string QuickAssignment => GalnovexLocale.T("mobile.module.quickAssignment", "Asignación rápida");
    /// <summary>
    /// Singular and plural are folded into one string with "(es)" and "(s)". {0} is the count.
    /// </summary>
    public static string PendingUtilitiesShort => GalnovexLocale.T(
        "mobile.module.pendingUtilitiesShort",
        "{0} utilidad(es) pendiente(s)");
    /// <summary>
    /// The default is an English word written in capitals.
    /// </summary>
    public static string TimelineSection => GalnovexLocale.T("mobile.module.timelineSection", "TIMELINE");
    public static string EmptyCapitalModuleTitle => GalnovexLocale.T("mobile.module.emptyCapitalModuleTitle", "Sin datos");
    public static string EmptyCapitalModuleMessage => GalnovexLocale.T(
        "mobile.module.emptyCapitalModuleMessage",
        "Registra ingresos con utilidad positiva para ver utilidades pendientes.");
    public static string MirrorMapEyebrow => GalnovexLocale.T("mobile.module.mirrorMapEyebrow", "ESPEJO FUNCIONAL");
    /// <summary>
    /// The "→" arrow is a literal character in the title, not format syntax.
    /// </summary>
    public static string MirrorMapTitle => GalnovexLocale.T("mobile.module.mirrorMapTitle", "Desktop → Mobile");
    public static string MirrorMapSubtitle => GalnovexLocale.T(
        "mobile.module.mirrorMapSubtitle",
        "Paridad funcional por módulo. Toca una fila para abrir la ruta móvil.");
    /// <summary>
    /// The ellipsis here is also the single "…" character.
    /// </summary>
    public static string SearchModulePlaceholder => GalnovexLocale.T(
        "mobile.module.searchModulePlaceholder",
        "Buscar módulo, ruta o gap…");
    public static string TapOpenMobile => GalnovexLocale.T("mobile.module.tapOpenMobile", "Toca para abrir en Mobile");
    public static string GoalsPageTitle => GalnovexLocale.T("mobile.module.goalsPageTitle", "Objetivos");
    public static string GoalsPageSubtitle => GalnovexLocale.T(
        "mobile.module.goalsPageSubtitle",
        "Convierte tus planes financieros en metas medibles.");
    /// <summary>
    /// TotalSaved is uppercase, unlike the title-case TotalInVaults and TotalAssigned captions.
    /// </summary>
    public static string TotalSaved => GalnovexLocale.T("mobile.module.totalSaved", "TOTAL AHORRADO");
    public static string SelectGoalHint => GalnovexLocale.T(
        "mobile.module.selectGoalHint",
        "Selecciona un objetivo para administrarlo.");
    /// <summary>
    /// Each goal-state summary wraps its count {0} in parentheses. For example, 3 gives "Activos
    /// (3)".
    /// </summary>
    public static string ActiveGoalsSummary => GalnovexLocale.T("mobile.module.activeGoalsSummary", "Activos ({0})");
    public static string PausedGoalsSummary => GalnovexLocale.T("mobile.module.pausedGoalsSummary", "Pausados ({0})");
    public static string CompletedGoalsSummary => GalnovexLocale.T("mobile.module.completedGoalsSummary", "Completados ({0})");
    public static string ArchivedGoalsSummary => GalnovexLocale.T("mobile.module.archivedGoalsSummary", "Archivados ({0})");
    /// <summary>
    /// InProgress, Temporarily, Achieved and Inactive are the secondary lines under the goal-state
    /// summaries. Inactive has the same default as InactivePlural but reads its own key.
    /// </summary>
    public static string InProgress => GalnovexLocale.T("mobile.module.inProgress", "En progreso");
    public static string Temporarily => GalnovexLocale.T("mobile.module.temporarily", "Temporalmente");
    public static string Achieved => GalnovexLocale.T("mobile.module.achieved", "Alcanzados");
    public static string Inactive => GalnovexLocale.T("mobile.module.inactive", "Inactivos");
    public static string MyGoalsSection => GalnovexLocale.T("mobile.module.myGoalsSection", "MIS OBJETIVOS");
    public static string EmptyGoalsTitle => GalnovexLocale.T("mobile.module.emptyGoalsTitle", "Aún no tienes objetivos");
    public static string EmptyGoalsMessage => GalnovexLocale.T(
        "mobile.module.emptyGoalsMessage",
        "Define una meta financiera y empieza a construirla.");
    /// <summary>
    /// NewGoalButton carries its "+" in the default text, like NewPlus.
    /// </summary>
    public static string NewGoalButton => GalnovexLocale.T("mobile.module.newGoalButton", "+ Nuevo objetivo");
    /// <summary>
    /// A bare connector meant to be joined with amounts by the caller. Translating it alone may not
    /// fit every language's word order.
    /// </summary>
    public static string OfWord => GalnovexLocale.T("mobile.module.ofWord", "de");
    /// <summary>
    /// LiquidityConsumedWarning is the full sentence. UtilityPartiallyConsumed above is the short
    /// caption for the same condition.
    /// </summary>
    public static string LiquidityConsumedWarning => GalnovexLocale.T(
        "mobile.module.liquidityConsumedWarning",
        "Parte de la utilidad fue consumida por movimientos posteriores.");
    /// <summary>
    /// With "300" as {0}, string.Format yields "Asignado: 300". UpdatedPrefix uses a space and no
    /// colon, so the two templates are not interchangeable.
    /// </summary>
    public static string AssignedPrefix => GalnovexLocale.T("mobile.module.assignedPrefix", "Asignado: {0}");
    /// <summary>
    /// The "→" is literal text, and the entry has no placeholder.
    /// </summary>
    public static string AssignArrow => GalnovexLocale.T("mobile.module.assignArrow", "Asignar →");
    /// <summary>
    /// The journal entries are a button label ("+ Entrada"), a banner title and subtitle, and a
    /// section caption. None holds a placeholder.
    /// </summary>
    public static string JournalNewEntry => GalnovexLocale.T("mobile.module.journalNewEntry", "+ Entrada");
    public static string JournalBannerTitle => GalnovexLocale.T(
        "mobile.module.journalBannerTitle",
        "Escribe hoy, construye tu mejor versión");
    public static string JournalBannerSubtitle => GalnovexLocale.T(
        "mobile.module.journalBannerSubtitle",
        "Un pequeño registro, un gran progreso.");
    public static string JournalSectionTitle => GalnovexLocale.T("mobile.module.journalSectionTitle", "Sección");
    /// <summary>
    /// The accented "período" here differs from "Periodo" in Period above. The spelling comes from
    /// each default text.
    /// </summary>
    public static string ProjectsFilterPeriodTitle => GalnovexLocale.T("mobile.module.projectsFilterPeriodTitle", "Filtrar por período");

    /// <summary>
    /// IncomesLabel and ExpensesLabel are title-case forms of the uppercase section headings under
    /// their own keys.
    /// </summary>
    public static string IncomesLabel => GalnovexLocale.T("mobile.movements.incomesLabel", "Ingresos");
    public static string ExpensesLabel => GalnovexLocale.T("mobile.movements.expensesLabel", "Gastos");
    public static string Preferences => GalnovexLocale.T("mobile.module.preferences", "Preferencias");
    public static string MyProfile => GalnovexLocale.T("mobile.module.myProfile", "Mi perfil");
    public static string Timezone => GalnovexLocale.T("mobile.module.timezone", "Zona horaria");
    public static string DateFormat => GalnovexLocale.T("mobile.module.dateFormat", "Formato fecha");
    public static string Language => GalnovexLocale.T("mobile.module.language", "Idioma");
    public static string Currency => GalnovexLocale.T("mobile.module.currency", "Moneda");
    /// <summary>
    /// ActiveSessions, Devices, Sessions and CurrentSession are settings captions. CurrentSession
    /// reads only "Actual", so a translation has to fit a one-word marker.
    /// </summary>
    public static string ActiveSessions => GalnovexLocale.T("mobile.module.activeSessions", "Sesiones activas");
    public static string Devices => GalnovexLocale.T("mobile.module.devices", "Dispositivos");
    public static string CurrentSession => GalnovexLocale.T("mobile.module.currentSession", "Actual");
    /// <summary>
    /// The default mixes Spanish with the short form "sync". It is a plain caption with no time
    /// placeholder.
    /// </summary>
    public static string LastSyncShort => GalnovexLocale.T("mobile.module.lastSyncShort", "Última sync");
    public static string Storage => GalnovexLocale.T("mobile.module.storage", "Almacenamiento");
    public static string Provider => GalnovexLocale.T("mobile.module.provider", "Proveedor");
    public static string LastError => GalnovexLocale.T("mobile.module.lastError", "Último error");
    public static string NoErrors => GalnovexLocale.T("mobile.module.noErrors", "Sin errores");
    /// <summary>
    /// This is the same default as BackupsTitle under a different key. A translation edit on one
    /// does not change the other.
    /// </summary>
    public static string BackupAndSync => GalnovexLocale.T("mobile.module.backupAndSync", "Backup y sincronización");
    public static string ProfileName => GalnovexLocale.T("mobile.module.profileName", "Nombre");
    public static string Sessions => GalnovexLocale.T("mobile.module.sessions", "Sesiones");
    public static string ActivePlural => GalnovexLocale.T("mobile.module.activePlural", "Activas");
    /// <summary>
    /// The comma-separated list is literal text, not a format list.
    /// </summary>
    public static string PreferencesDetail => GalnovexLocale.T("mobile.module.preferencesDetail", "Moneda, idioma, formatos");
    public static string LightDarkTheme => GalnovexLocale.T("mobile.module.lightDarkTheme", "Tema claro / oscuro");
    /// <summary>
    /// RecoveryActive, IncomeSourceActive and ActiveFemale all default to the feminine singular
    /// "Activa" but read three keys.
    /// </summary>
    public static string RecoveryActive => GalnovexLocale.T("mobile.module.recoveryActive", "Activa");
    public static string StatusLabel => GalnovexLocale.T("mobile.module.statusLabel", "Estado");
    /// <summary>
    /// DoneToday has no count or date slot. It is a fixed status phrase.
    /// </summary>
    public static string DoneToday => GalnovexLocale.T("mobile.module.doneToday", "Hecho hoy");
    /// <summary>
    /// {0} is the streak value and {1} a number shown before a literal percent sign. For example, 5
    /// and 80 give "Racha: 5 · 80%". The % is plain text in composite formatting and needs no
    /// escape.
    /// </summary>
    public static string StreakFormat => GalnovexLocale.T("mobile.module.streakFormat", "Racha: {0} · {1}%");
    public static string IncomeSourceActive => GalnovexLocale.T("mobile.module.incomeSourceActive", "Activa");
    /// <summary>
    /// IncomeSourceInactive and InactiveFemale share "Inactiva", while Inactive and InactivePlural
    /// use the masculine plural.
    /// </summary>
    public static string IncomeSourceInactive => GalnovexLocale.T("mobile.module.incomeSourceInactive", "Inactiva");
    /// <summary>
    /// Target ("Meta") and GoalField ("Objetivo") are two different words for a goal, each under
    /// its own key.
    /// </summary>
    public static string Target => GalnovexLocale.T("mobile.module.target", "Meta");
    /// <summary>
    /// {0} is the count of linked funds. The singular and plural forms are combined with "(s)".
    /// </summary>
    public static string LinkedFundsFormat => GalnovexLocale.T("mobile.module.linkedFundsFormat", "{0} fondo(s) vinculado(s)");
    /// <summary>
    /// Used with counts other than one; AssetCountOne covers the single case without a placeholder.
    /// </summary>
    public static string AssetCountFormat => GalnovexLocale.T("mobile.module.assetCountFormat", "{0} activos");
    /// <summary>
    /// The "1" is literal, so a translation may write it out in words. string.Format leaves the
    /// text unchanged because it has no braces.
    /// </summary>
    public static string AssetCountOne => GalnovexLocale.T("mobile.module.assetCountOne", "1 activo");
    /// <summary>
    /// {0} is the item's position value, shown as "Orden 2" for 2.
    /// </summary>
    public static string SortOrderFormat => GalnovexLocale.T("mobile.module.sortOrderFormat", "Orden {0}");
    /// <summary>
    /// OtherCategory is the masculine singular "Otro". FilterOthers is the plural "Otros" under
    /// another key.
    /// </summary>
    public static string OtherCategory => GalnovexLocale.T("mobile.module.otherCategory", "Otro");
    public static string SummarySection => GalnovexLocale.T("mobile.module.summarySection", "RESUMEN");
    /// <summary>
    /// CategoryField, StateField and TypeField are form captions. StateField and StatusLabel share
    /// "Estado" but read separate keys.
    /// </summary>
    public static string CategoryField => GalnovexLocale.T("mobile.module.categoryField", "Categoría");
    public static string StateField => GalnovexLocale.T("mobile.module.stateField", "Estado");
    public static string TypeField => GalnovexLocale.T("mobile.module.typeField", "Tipo");
    public static string ActiveFemale => GalnovexLocale.T("mobile.module.activeFemale", "Activa");
    public static string InactiveFemale => GalnovexLocale.T("mobile.module.inactiveFemale", "Inactiva");
    /// <summary>
    /// DisconnectAction, CreateAction and RestoreAction are button verbs. DisconnectTitle and
    /// ActionRestore carry the same words under other keys.
    /// </summary>
    public static string DisconnectAction => GalnovexLocale.T("mobile.module.disconnectAction", "Desconectar");
    public static string CreateAction => GalnovexLocale.T("mobile.module.createAction", "Crear");
    public static string RestoreAction => GalnovexLocale.T("mobile.module.restoreAction", "Restaurar");
    /// <summary>
    /// The default is an English word in capitals.
    /// </summary>
    public static string WorkspaceEyebrow => GalnovexLocale.T("mobile.module.workspaceEyebrow", "WORKSPACE");
    /// <summary>
    /// The slash between the two verbs is literal text. The entry has no placeholder.
    /// </summary>
    public static string RegisterEditPayment => GalnovexLocale.T("mobile.module.registerEditPayment", "Registrar / editar pago");
    public static string PaymentsSection => GalnovexLocale.T("mobile.module.paymentsSection", "PAGOS");
    public static string CancelEdit => GalnovexLocale.T("mobile.module.cancelEdit", "Cancelar edición");
    public static string ProjectPageTitle => GalnovexLocale.T("mobile.module.projectPageTitle", "Proyecto");
    /// <summary>
    /// The em dash in the lead is literal. AmountFormat is the matching short caption.
    /// </summary>
    public static string AppearanceAmountFormatLead => GalnovexLocale.T(
        "mobile.module.appearanceAmountFormatLead",
        "Formato de montos — mismo flujo que Desktop.");
    public static string SavePreferences => GalnovexLocale.T("mobile.module.savePreferences", "Guardar preferencias");
    /// <summary>
    /// RatesSection and ManualRateSection are uppercase headings. CurrencyRates above is the
    /// title-case caption for the same settings area.
    /// </summary>
    public static string RatesSection => GalnovexLocale.T("mobile.module.ratesSection", "TASAS");
    public static string ManualRateSection => GalnovexLocale.T("mobile.module.manualRateSection", "TASA MANUAL");
}
