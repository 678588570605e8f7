/*
 * Exposes the mobile view models' user-facing text as read-only static properties, each built by
 * passing a fixed "mobile.vm." key and its Spanish wording to GalnovexLocale.T. Nothing is stored
 * in the class: every property read calls T again, so callers get whatever T returns at that
 * moment. The properties cover status and validation messages, form titles and buttons, and option
 * labels for statuses, priorities, payment and debt types, moods and journal sections. Some
 * strings carry {0} or {1} placeholders, which the caller has to fill before the text is shown.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>Textos de ViewModels móvil extraídos para localización.</summary>
public static class MobileViewModelUiStrings
{
    /// <summary>
    /// Every member follows this shape: an expression-bodied getter whose key is "mobile.vm." plus
    /// the property name in camel case. T receives the key, not the property name, so renaming a
    /// property changes no lookup, while editing a key string does. Copying a result into a static
    /// readonly field would freeze whatever T returned at that first read.
    /// </summary>
    public static string ModuleNotSpecified => GalnovexLocale.T("mobile.vm.moduleNotSpecified", "Módulo no especificado.");

    /// <summary>
    /// Texts meant as status or validation feedback end with a period, like this one. Titles,
    /// buttons and option labels further down, such as NoAttachment or NewVaultTitle, have none.
    /// </summary>
    public static string InvalidSession => GalnovexLocale.T("mobile.vm.invalidSession", "Sesión no válida. Vuelve a iniciar sesión.");

    /// <summary>
    /// The wording names a fixed step number and the two profile fields. If the onboarding steps
    /// are reordered, this text and every translation of it must change too, because nothing here
    /// ties the number to the real step.
    /// </summary>
    public static string OnboardingSkipProfile => GalnovexLocale.T("mobile.vm.onboardingSkipProfile", "Completa el perfil (nombre y correo) en el paso 3 antes de omitir toda la guía.");

    public static string SyncNotAvailable => GalnovexLocale.T("mobile.vm.syncNotAvailable", "Sincronización no disponible en este dispositivo.");

    public static string PlayPurchaseUnavailable => GalnovexLocale.T("mobile.vm.playPurchaseUnavailable", "La compra no está disponible en esta plataforma.");

    /// <summary>
    /// This and PlayCodeGenerated are the two outcomes of asking for a purchase code. This one
    /// covers a code that already existed for the purchase, and the next covers a newly issued one.
    /// </summary>
    public static string PlayCodeExisting => GalnovexLocale.T("mobile.vm.playCodeExisting", "Ya tenías un código para esta compra.");

    public static string PlayCodeGenerated => GalnovexLocale.T("mobile.vm.playCodeGenerated", "Código generado. Canjéalo en la web para obtener tu licencia Desktop.");

    /// <summary>
    /// The "GALNOVEX-…" fragment is literal visible text; translations should keep it as is.
    /// </summary>
    public static string PlayCodeInstructions => GalnovexLocale.T("mobile.vm.playCodeInstructions", "Copia el código y ábrelo en la página de canje con tu nombre y correo. Recibirás la licencia GALNOVEX-… y el instalador de escritorio.");

    public static string PlayCodeCopied => GalnovexLocale.T("mobile.vm.playCodeCopied", "Código copiado.");

    /// <summary>
    /// Like the GALNOVEX fragment noted above, the code word CANJE and the redemption page address
    /// in this text are literal values rather than wording, so a translation has to carry them
    /// through unchanged.
    /// </summary>
    public static string PlayDesktopInstructions => GalnovexLocale.T("mobile.vm.playDesktopInstructions", "Compra Galnovex365 Desktop en Google Play. Recibirás un código CANJE para activar la licencia de escritorio en redeem.example/canjear.");

    public static string BackupCreated => GalnovexLocale.T("mobile.vm.backupCreated", "Backup local creado.");

    public static string EngineRecalculated => GalnovexLocale.T("mobile.vm.engineRecalculated", "Motor recalculado.");

    /// <summary>
    /// Empty-state text for reports, worded as an invitation to record movements rather than as an
    /// error, so it ends a sentence instead of naming a failure.
    /// </summary>
    public static string NoMovementsForReports => GalnovexLocale.T("mobile.vm.noMovementsForReports", "Registra movimientos para comenzar a generar reportes.");

    /// <summary>
    /// A composite-format template: the caller has to pass it through string.Format or an
    /// equivalent before showing it, or the literal "{0}" appears. For example, a path of
    /// "exports/ingresos.csv" gives "Guardado: exports/ingresos.csv".
    /// </summary>
    public static string SavedPath => GalnovexLocale.T("mobile.vm.savedPath", "Guardado: {0}");

    /// <summary>
    /// Accepted and dismissed are the two results a recommendation can report here. Each has its
    /// own key, so either can be reworded or translated without touching the other.
    /// </summary>
    public static string RecommendationAccepted => GalnovexLocale.T("mobile.vm.recommendationAccepted", "Recomendación aceptada.");

    public static string RecommendationDismissed => GalnovexLocale.T("mobile.vm.recommendationDismissed", "Recomendación descartada.");

    /// <summary>
    /// The duplicate confirmations for origins, sources and categories are separate keys because
    /// the Spanish participle agrees with each noun's gender ("duplicado" against "duplicada"). A
    /// single shared template could not inflect that way.
    /// </summary>
    public static string OriginDuplicated => GalnovexLocale.T("mobile.vm.originDuplicated", "Origen duplicado.");

    public static string SourceDuplicated => GalnovexLocale.T("mobile.vm.sourceDuplicated", "Fuente duplicada.");

    public static string CategoryDuplicated => GalnovexLocale.T("mobile.vm.categoryDuplicated", "Categoría duplicada.");

    /// <summary>
    /// These two movement messages only confirm the direction. They carry no placeholder for the
    /// new position, so callers cannot insert an index into them.
    /// </summary>
    public static string CategoryMovedUp => GalnovexLocale.T("mobile.vm.categoryMovedUp", "Categoría movida arriba.");

    public static string CategoryMovedDown => GalnovexLocale.T("mobile.vm.categoryMovedDown", "Categoría movida abajo.");

    /// <summary>
    /// The creation messages, from income sources through purposes, keep one key per entity for the
    /// same gender agreement as above, for example "Categoría creada." against "Proveedor creado.".
    /// </summary>
    public static string IncomeSourceCreated => GalnovexLocale.T("mobile.vm.incomeSourceCreated", "Fuente de ingreso creada.");

    public static string CategoryCreated => GalnovexLocale.T("mobile.vm.categoryCreated", "Categoría creada.");

    public static string AssetTypeCreated => GalnovexLocale.T("mobile.vm.assetTypeCreated", "Tipo de activo creado.");

    public static string OriginCreated => GalnovexLocale.T("mobile.vm.originCreated", "Origen creado.");

    public static string PaymentMethodCreated => GalnovexLocale.T("mobile.vm.paymentMethodCreated", "Método de pago creado.");

    public static string SupplierCreated => GalnovexLocale.T("mobile.vm.supplierCreated", "Proveedor creado.");

    public static string PurposeCreated => GalnovexLocale.T("mobile.vm.purposeCreated", "Finalidad creada.");

    /// <summary>
    /// The update confirmations repeat the per-entity pattern. In this block each entity gets its
    /// own "actualizado" or "actualizada" form.
    /// </summary>
    public static string OriginUpdated => GalnovexLocale.T("mobile.vm.originUpdated", "Origen actualizado.");

    public static string PaymentMethodUpdated => GalnovexLocale.T("mobile.vm.paymentMethodUpdated", "Método de pago actualizado.");

    public static string SupplierUpdated => GalnovexLocale.T("mobile.vm.supplierUpdated", "Proveedor actualizado.");

    public static string PurposeUpdated => GalnovexLocale.T("mobile.vm.purposeUpdated", "Finalidad actualizada.");

    public static string SourceUpdated => GalnovexLocale.T("mobile.vm.sourceUpdated", "Fuente actualizada.");

    public static string CategoryUpdated => GalnovexLocale.T("mobile.vm.categoryUpdated", "Categoría actualizada.");

    public static string AssetTypeUpdated => GalnovexLocale.T("mobile.vm.assetTypeUpdated", "Tipo de activo actualizado.");

    /// <summary>
    /// Origins, vaults and types are reported as "restaurado" when brought back. Payment methods,
    /// purposes, sources and categories below use "activado" or "activada" instead, so the wording
    /// a screen shows depends on which key its view model reads.
    /// </summary>
    public static string OriginRestored => GalnovexLocale.T("mobile.vm.originRestored", "Origen restaurado.");

    public static string OriginNotFound => GalnovexLocale.T("mobile.vm.originNotFound", "Origen no encontrado.");

    public static string OriginArchived => GalnovexLocale.T("mobile.vm.originArchived", "Origen archivado.");

    /// <summary>
    /// The payment-method pair shortens the noun to "Método", unlike PaymentMethodCreated and
    /// PaymentMethodUpdated, which spell out "Método de pago". A translation can follow either form
    /// independently per key.
    /// </summary>
    public static string PaymentMethodActivated => GalnovexLocale.T("mobile.vm.paymentMethodActivated", "Método activado.");

    public static string PaymentMethodArchived => GalnovexLocale.T("mobile.vm.paymentMethodArchived", "Método archivado.");

    public static string PurposeActivated => GalnovexLocale.T("mobile.vm.purposeActivated", "Finalidad activada.");

    public static string PurposeArchived => GalnovexLocale.T("mobile.vm.purposeArchived", "Finalidad archivada.");

    public static string SourceActivated => GalnovexLocale.T("mobile.vm.sourceActivated", "Fuente activada.");

    public static string SourceArchived => GalnovexLocale.T("mobile.vm.sourceArchived", "Fuente archivada.");

    public static string CategoryActivated => GalnovexLocale.T("mobile.vm.categoryActivated", "Categoría activada.");

    public static string CategoryArchived => GalnovexLocale.T("mobile.vm.categoryArchived", "Categoría archivada.");

    /// <summary>
    /// The vault messages and the bare "Tipo" messages pair restore with archive. "Tipo" here is
    /// shorter than the "Tipo de activo" used in AssetTypeCreated and AssetTypeDeleted, and the two
    /// are separate keys.
    /// </summary>
    public static string VaultRestored => GalnovexLocale.T("mobile.vm.vaultRestored", "Bóveda restaurada.");

    public static string VaultArchived => GalnovexLocale.T("mobile.vm.vaultArchived", "Bóveda archivada.");

    public static string TypeRestored => GalnovexLocale.T("mobile.vm.typeRestored", "Tipo restaurado.");

    public static string TypeArchived => GalnovexLocale.T("mobile.vm.typeArchived", "Tipo archivado.");

    /// <summary>
    /// The deletion confirmations, from origins through asset types, keep one key per entity. The
    /// Spanish participle switches between "eliminado" and "eliminada" with the noun's gender.
    /// </summary>
    public static string OriginDeleted => GalnovexLocale.T("mobile.vm.originDeleted", "Origen eliminado.");

    public static string PaymentMethodDeleted => GalnovexLocale.T("mobile.vm.paymentMethodDeleted", "Método eliminado.");

    public static string SupplierDeleted => GalnovexLocale.T("mobile.vm.supplierDeleted", "Proveedor eliminado.");

    public static string PurposeDeleted => GalnovexLocale.T("mobile.vm.purposeDeleted", "Finalidad eliminada.");

    public static string SourceDeleted => GalnovexLocale.T("mobile.vm.sourceDeleted", "Fuente eliminada.");

    public static string CategoryDeleted => GalnovexLocale.T("mobile.vm.categoryDeleted", "Categoría eliminada.");

    public static string VaultDeleted => GalnovexLocale.T("mobile.vm.vaultDeleted", "Bóveda eliminada.");

    public static string AssetTypeDeleted => GalnovexLocale.T("mobile.vm.assetTypeDeleted", "Tipo de activo eliminado.");

    public static string SubcategoryCreated => GalnovexLocale.T("mobile.vm.subcategoryCreated", "Subcategoría creada.");

    /// <summary>
    /// The intervals in this sentence (about 15 and 90 seconds) are fixed wording in the Spanish
    /// text and in each translation. Nothing in this property reads them from the code that
    /// actually schedules uploads or backups.
    /// </summary>
    public static string CloudUploadSuccess => GalnovexLocale.T("mobile.vm.cloudUploadSuccess", "Copia subida a la nube. Con Google conectado, los cambios también se suben solos (~15s) y se guarda un respaldo local (~90s).");

    /// <summary>
    /// A neutral pair for a file check. Neither text carries a placeholder for the file name or for
    /// the reason it failed.
    /// </summary>
    public static string FileValid => GalnovexLocale.T("mobile.vm.fileValid", "Archivo válido.");

    public static string FileInvalid => GalnovexLocale.T("mobile.vm.fileInvalid", "Archivo inválido.");

    /// <summary>
    /// The text states the rule as strictly greater than zero, so a target of exactly 0 is
    /// described as invalid. The check itself lives in the calling view model, not here.
    /// </summary>
    public static string GoalTargetRequired => GalnovexLocale.T("mobile.vm.goalTargetRequired", "La meta económica debe ser mayor a 0.");

    /// <summary>
    /// The following "Selecciona …" texts are prompts for required pickers (category, subcategory,
    /// payment method). This one instead covers an empty free-text field.
    /// </summary>
    public static string ConceptRequired => GalnovexLocale.T("mobile.vm.conceptRequired", "El concepto o descripción es obligatorio.");

    public static string CategoryRequired => GalnovexLocale.T("mobile.vm.categoryRequired", "Selecciona una categoría.");

    public static string SubcategoryRequired => GalnovexLocale.T("mobile.vm.subcategoryRequired", "Selecciona una subcategoría.");

    public static string PaymentMethodRequired => GalnovexLocale.T("mobile.vm.paymentMethodRequired", "Selecciona un método de pago.");

    /// <summary>
    /// A label shown in place of a file name, so it has no period. NoJournalAttachment further down
    /// has its own key and different wording for the journal screen.
    /// </summary>
    public static string NoAttachment => GalnovexLocale.T("mobile.vm.noAttachment", "Ningún archivo seleccionado");

    /// <summary>
    /// Prefix template with a middle dot separator. A vault named "Ahorro" formats as "Bóveda ·
    /// Ahorro". FundPrefix and AccountPrefix below use the same shape.
    /// </summary>
    public static string VaultPrefix => GalnovexLocale.T("mobile.vm.vaultPrefix", "Bóveda · {0}");

    public static string InvalidDebt => GalnovexLocale.T("mobile.vm.invalidDebt", "Deuda no válida.");

    /// <summary>
    /// {0} is filled with whatever value the caller formats in. The template adds no currency
    /// symbol or unit, so that value has to carry its own.
    /// </summary>
    public static string FundDeductMessage => GalnovexLocale.T("mobile.vm.fundDeductMessage", "Se descontará del fondo: {0}");

    public static string InvalidAmount => GalnovexLocale.T("mobile.vm.invalidAmount", "Ingresa un monto válido.");

    public static string InvalidProject => GalnovexLocale.T("mobile.vm.invalidProject", "Proyecto no válido.");

    public static string InvalidUtility => GalnovexLocale.T("mobile.vm.invalidUtility", "Utilidad no válida.");

    public static string UtilityNotFound => GalnovexLocale.T("mobile.vm.utilityNotFound", "No se encontró la utilidad seleccionada.");

    /// <summary>
    /// The next block serves one vault form used for both creating and editing. NewVaultTitle or
    /// EditVaultTitle sets the heading, and CreateVaultButton or SaveChanges sets the confirm
    /// button, chosen by which mode the view model is in.
    /// </summary>
    public static string VaultNameRequired => GalnovexLocale.T("mobile.vm.vaultNameRequired", "Indica el nombre de la bóveda.");

    public static string VaultUpdated => GalnovexLocale.T("mobile.vm.vaultUpdated", "Bóveda actualizada.");

    public static string VaultCreated => GalnovexLocale.T("mobile.vm.vaultCreated", "Bóveda creada.");

    public static string VaultNotFound => GalnovexLocale.T("mobile.vm.vaultNotFound", "Bóveda no encontrada.");

    public static string NewVaultTitle => GalnovexLocale.T("mobile.vm.newVaultTitle", "Nueva bóveda");

    public static string EditVaultTitle => GalnovexLocale.T("mobile.vm.editVaultTitle", "Editar bóveda");

    public static string CreateVaultButton => GalnovexLocale.T("mobile.vm.createVaultButton", "Crear bóveda");

    public static string SaveChanges => GalnovexLocale.T("mobile.vm.saveChanges", "Guardar cambios");

    /// <summary>
    /// The text points to a menu path ("Más → Objetivos") by its visible labels. If those labels
    /// are renamed, this sentence has to change with them in every language.
    /// </summary>
    public static string NoActiveGoals => GalnovexLocale.T("mobile.vm.noActiveGoals", "No hay objetivos activos. Créalos en Desktop o desde Más → Objetivos.");

    public static string UtilityManagement => GalnovexLocale.T("mobile.vm.utilityManagement", "Gestión de Utilidades");

    /// <summary>
    /// Headings for the habits screen. MyActiveHabits is uppercase in the source text itself, so
    /// the casing comes from the wording, not from any transform in this property.
    /// </summary>
    public static string HabitsJournal => GalnovexLocale.T("mobile.vm.habitsJournal", "Hábitos & Journal");

    public static string MyActiveHabits => GalnovexLocale.T("mobile.vm.myActiveHabits", "MIS HÁBITOS ACTIVOS");

    public static string MyHabits => GalnovexLocale.T("mobile.vm.myHabits", "MIS HÁBITOS");

    public static string StreakDays => GalnovexLocale.T("mobile.vm.streakDays", "Días seguidos");

    public static string ConsecutiveDays => GalnovexLocale.T("mobile.vm.consecutiveDays", "Días consecutivos");

    /// <summary>
    /// ShowArchivedHabits and HideArchivedHabits are the two captions of one toggle.
    /// HideArchivedGoals further down has identical Spanish text but its own key, so the two can be
    /// translated differently.
    /// </summary>
    public static string ShowArchivedHabits => GalnovexLocale.T("mobile.vm.showArchivedHabits", "Ver hábitos archivados");

    public static string HideArchivedHabits => GalnovexLocale.T("mobile.vm.hideArchivedHabits", "Ocultar archivados");

    public static string NewHabit => GalnovexLocale.T("mobile.vm.newHabit", "Nuevo hábito");

    public static string EditHabit => GalnovexLocale.T("mobile.vm.editHabit", "Editar hábito");

    public static string CreateHabit => GalnovexLocale.T("mobile.vm.createHabit", "Crear hábito");

    public static string HabitNotFound => GalnovexLocale.T("mobile.vm.habitNotFound", "Hábito no encontrado.");

    public static string HabitNameRequired => GalnovexLocale.T("mobile.vm.habitNameRequired", "Indica el nombre del hábito.");

    public static string HabitUpdated => GalnovexLocale.T("mobile.vm.habitUpdated", "Hábito actualizado.");

    public static string HabitCreated => GalnovexLocale.T("mobile.vm.habitCreated", "Hábito creado.");

    /// <summary>
    /// Reports a partial success: the habit is saved while the cloud upload failed. {0} takes the
    /// failure text, for example "Hábito guardado, pero la subida a la nube falló: timeout".
    /// </summary>
    public static string HabitSavedSyncFailed => GalnovexLocale.T("mobile.vm.habitSavedSyncFailed", "Hábito guardado, pero la subida a la nube falló: {0}");

    public static string HabitArchived => GalnovexLocale.T("mobile.vm.habitArchived", "Hábito archivado.");

    public static string HabitRestored => GalnovexLocale.T("mobile.vm.habitRestored", "Hábito restaurado.");

    public static string HabitDeleted => GalnovexLocale.T("mobile.vm.habitDeleted", "Hábito eliminado.");

    public static string CategoryNameRequired => GalnovexLocale.T("mobile.vm.categoryNameRequired", "Indica el nombre de la categoría.");

    /// <summary>
    /// The "Sin …" labels here and below name the absence of a value (no category, no duration, no
    /// days selected). They are labels, so they have no period.
    /// </summary>
    public static string NoCategory => GalnovexLocale.T("mobile.vm.noCategory", "Sin categoría");

    public static string NoDuration => GalnovexLocale.T("mobile.vm.noDuration", "Sin duración");

    public static string NoDaysSelected => GalnovexLocale.T("mobile.vm.noDaysSelected", "Sin días seleccionados");

    public static string CatalogDefault => GalnovexLocale.T("mobile.vm.catalogDefault", "Catálogo");

    /// <summary>
    /// {0} receives the catalog identifier the caller could not handle. CatalogDefault is a
    /// separate, plain label for the generic case.
    /// </summary>
    public static string CatalogUnsupported => GalnovexLocale.T("mobile.vm.catalogUnsupported", "Catálogo no soportado: {0}");

    public static string CategoryNotFound => GalnovexLocale.T("mobile.vm.categoryNotFound", "Categoría no encontrada.");

    public static string SourceNotFound => GalnovexLocale.T("mobile.vm.sourceNotFound", "Fuente no encontrada.");

    public static string PurposeNotFound => GalnovexLocale.T("mobile.vm.purposeNotFound", "Finalidad no encontrada.");

    public static string SupplierNotFound => GalnovexLocale.T("mobile.vm.supplierNotFound", "Proveedor no encontrado.");

    public static string MethodNotFound => GalnovexLocale.T("mobile.vm.methodNotFound", "Método no encontrado.");

    public static string NoIncomeSources => GalnovexLocale.T("mobile.vm.noIncomeSources", "No hay fuentes de ingreso. Crea una en Configuración.");

    public static string IncomeNotFound => GalnovexLocale.T("mobile.vm.incomeNotFound", "Ingreso no encontrado.");

    public static string SelectIncomeSourceRequired => GalnovexLocale.T("mobile.vm.selectIncomeSourceRequired", "Selecciona una fuente de ingreso.");

    /// <summary>
    /// The "#" is literal text, not a format specifier. Only {0} is replaced, so an income id of 42
    /// reads "Ingreso #42 actualizado.". ExpenseUpdated and ExpenseSaved use the same shape.
    /// </summary>
    public static string IncomeUpdated => GalnovexLocale.T("mobile.vm.incomeUpdated", "Ingreso #{0} actualizado.");

    public static string IncomeAddsCapitalPreview => GalnovexLocale.T("mobile.vm.incomeAddsCapitalPreview", "Este movimiento suma capital a tu patrimonio.");

    /// <summary>
    /// The Spanish text names an internal component by its identifier. Translations would keep that
    /// identifier as it stands, since it is a name rather than wording.
    /// </summary>
    public static string IncomeSaved => GalnovexLocale.T("mobile.vm.incomeSaved", "Ingreso #{0} guardado. FinancialEngine actualizó utilidad y reservas.");

    public static string SelectValidCurrency => GalnovexLocale.T("mobile.vm.selectValidCurrency", "Selecciona una moneda de origen válida.");

    /// <summary>
    /// States the rule for exchange rates: a decimal strictly above zero. SelectValidCurrency
    /// covers a missing source currency as a separate case.
    /// </summary>
    public static string InvalidExchangeRate => GalnovexLocale.T("mobile.vm.invalidExchangeRate", "La tasa debe ser un número decimal válido mayor que cero.");

    public static string ProjectsSubtitle => GalnovexLocale.T("mobile.vm.projectsSubtitle", "Unidad financiera completa por trabajo: cotización, costos, cobros y rentabilidad.");

    public static string FinancialSituation => GalnovexLocale.T("mobile.vm.financialSituation", "Situación financiera");

    public static string NoDescription => GalnovexLocale.T("mobile.vm.noDescription", "Sin descripción");

    public static string MobileAssignmentNotes => GalnovexLocale.T("mobile.vm.mobileAssignmentNotes", "Asignación móvil");

    public static string GoalNotFound => GalnovexLocale.T("mobile.vm.goalNotFound", "Objetivo no encontrado.");

    public static string GoalNameRequired => GalnovexLocale.T("mobile.vm.goalNameRequired", "El nombre es obligatorio.");

    public static string CurrentValueNegative => GalnovexLocale.T("mobile.vm.currentValueNegative", "El valor actual no puede ser negativo.");

    /// <summary>
    /// The text gives the range as 0 to 100. Whether the ends are inclusive is decided by the
    /// validating code, not by this string.
    /// </summary>
    public static string FundSharePercentRange => GalnovexLocale.T("mobile.vm.fundSharePercentRange", "El porcentaje del fondo debe estar entre 0 y 100.");

    public static string GoalUpdated => GalnovexLocale.T("mobile.vm.goalUpdated", "Objetivo actualizado.");

    public static string GoalCreated => GalnovexLocale.T("mobile.vm.goalCreated", "Objetivo creado.");

    public static string GoalArchived => GalnovexLocale.T("mobile.vm.goalArchived", "Objetivo archivado.");

    public static string GoalRestored => GalnovexLocale.T("mobile.vm.goalRestored", "Objetivo restaurado.");

    public static string GoalDeleted => GalnovexLocale.T("mobile.vm.goalDeleted", "Objetivo eliminado.");

    public static string NewGoalTitle => GalnovexLocale.T("mobile.vm.newGoalTitle", "Nuevo objetivo");

    public static string EditGoalTitle => GalnovexLocale.T("mobile.vm.editGoalTitle", "Editar objetivo");

    public static string CreateGoalButton => GalnovexLocale.T("mobile.vm.createGoalButton", "Crear objetivo");

    public static string NoAssociatedFund => GalnovexLocale.T("mobile.vm.noAssociatedFund", "Sin fondo asociado");

    public static string SelectedFundSummary => GalnovexLocale.T("mobile.vm.selectedFundSummary", "Fondo seleccionado: {0}");

    /// <summary>
    /// Two placeholders: {0} for the fund and {1} for its share. The template contains no percent
    /// sign, so the value passed for {1} must carry its own unit, for example "25 %" gives "Fondo
    /// seleccionado: Reserva · 25 % del capital".
    /// </summary>
    public static string SelectedFundShareSummary => GalnovexLocale.T("mobile.vm.selectedFundShareSummary", "Fondo seleccionado: {0} · {1} del capital");

    public static string ShowArchivedGoals => GalnovexLocale.T("mobile.vm.showArchivedGoals", "Ver objetivos archivados");

    /// <summary>
    /// Same Spanish text as HideArchivedHabits under a different key, which lets the goals toggle
    /// be worded separately from the habits toggle in other languages.
    /// </summary>
    public static string HideArchivedGoals => GalnovexLocale.T("mobile.vm.hideArchivedGoals", "Ocultar archivados");

    public static string DebtUpdated => GalnovexLocale.T("mobile.vm.debtUpdated", "Deuda actualizada.");

    public static string DebtRegistered => GalnovexLocale.T("mobile.vm.debtRegistered", "Deuda registrada.");

    public static string DebtNotFound => GalnovexLocale.T("mobile.vm.debtNotFound", "Deuda no encontrada.");

    public static string CreditorRequired => GalnovexLocale.T("mobile.vm.creditorRequired", "Indica el acreedor.");

    /// <summary>
    /// One message covers every negative amount field on the debt form, so it names no specific
    /// field.
    /// </summary>
    public static string AmountsNonNegative => GalnovexLocale.T("mobile.vm.amountsNonNegative", "Los montos no pueden ser negativos.");

    public static string PaymentRegistered => GalnovexLocale.T("mobile.vm.paymentRegistered", "Pago registrado.");

    public static string PaymentUpdated => GalnovexLocale.T("mobile.vm.paymentUpdated", "Pago actualizado.");

    public static string PaymentConceptRequired => GalnovexLocale.T("mobile.vm.paymentConceptRequired", "Indica el concepto del pago.");

    /// <summary>
    /// Caption used when the payment form is editing an existing entry. PaymentRegistered and
    /// PaymentUpdated are the matching confirmations.
    /// </summary>
    public static string UpdatePaymentButton => GalnovexLocale.T("mobile.vm.updatePaymentButton", "Actualizar pago");

    public static string ProjectNotFound => GalnovexLocale.T("mobile.vm.projectNotFound", "Proyecto no encontrado.");

    public static string ExpenseNotFound => GalnovexLocale.T("mobile.vm.expenseNotFound", "Gasto no encontrado.");

    /// <summary>
    /// The «» quotation marks are literal characters around {0}. For an expense named "Luz", the
    /// text becomes "Gasto «Luz» marcado como pagado.".
    /// </summary>
    public static string ExpenseMarkedPaid => GalnovexLocale.T("mobile.vm.expenseMarkedPaid", "Gasto «{0}» marcado como pagado.");

    /// <summary>
    /// {0} takes the row count, so 12 rows give "CSV exportado (12 filas).". NoIncomesToExport
    /// below covers the case where the current filters leave nothing to write.
    /// </summary>
    public static string CsvExported => GalnovexLocale.T("mobile.vm.csvExported", "CSV exportado ({0} filas).");

    public static string NoIncomesToExport => GalnovexLocale.T("mobile.vm.noIncomesToExport", "No hay ingresos para exportar con los filtros actuales.");

    public static string FundPrefix => GalnovexLocale.T("mobile.vm.fundPrefix", "Fondo · {0}");

    public static string AccountPrefix => GalnovexLocale.T("mobile.vm.accountPrefix", "Cuenta · {0}");

    public static string FundNameRequired => GalnovexLocale.T("mobile.vm.fundNameRequired", "Indica el nombre del fondo.");

    public static string FundNotFound => GalnovexLocale.T("mobile.vm.fundNotFound", "Fondo no encontrado.");

    /// <summary>
    /// The fund confirmations say "Fondo de capital" in full for create and update, but only
    /// "Fondo" for archive, restore and delete. Each is its own key.
    /// </summary>
    public static string FundUpdated => GalnovexLocale.T("mobile.vm.fundUpdated", "Fondo de capital actualizado.");

    public static string FundCreated => GalnovexLocale.T("mobile.vm.fundCreated", "Fondo de capital creado.");

    public static string FundArchived => GalnovexLocale.T("mobile.vm.fundArchived", "Fondo archivado.");

    public static string FundRestored => GalnovexLocale.T("mobile.vm.fundRestored", "Fondo restaurado.");

    public static string FundDeleted => GalnovexLocale.T("mobile.vm.fundDeleted", "Fondo eliminado.");

    public static string NewFundTitle => GalnovexLocale.T("mobile.vm.newFundTitle", "Nuevo fondo");

    public static string EditFundTitle => GalnovexLocale.T("mobile.vm.editFundTitle", "Editar fondo");

    /// <summary>
    /// Labels for an empty choice in the fund form's pickers: no purpose, goal, priority or fund.
    /// </summary>
    public static string NoPurpose => GalnovexLocale.T("mobile.vm.noPurpose", "Sin finalidad");

    public static string NoGoalOption => GalnovexLocale.T("mobile.vm.noGoalOption", "Sin objetivo");

    public static string NoPriority => GalnovexLocale.T("mobile.vm.noPriority", "Sin prioridad");

    public static string NoFund => GalnovexLocale.T("mobile.vm.noFund", "Sin fondo");

    public static string CapitalAssigned => GalnovexLocale.T("mobile.vm.capitalAssigned", "Capital asignado correctamente.");

    /// <summary>
    /// The capital-assignment messages tell apart several outcomes. Percentages need review; there
    /// is no pending utility; the utility was consumed leaving no liquidity; it was already fully
    /// assigned; or there are no active funds to receive it.
    /// </summary>
    public static string ReviewPercentages => GalnovexLocale.T("mobile.vm.reviewPercentages", "Revisa los porcentajes antes de confirmar.");

    public static string NoAssignableUtility => GalnovexLocale.T("mobile.vm.noAssignableUtility", "No hay utilidad pendiente asignable.");

    public static string UtilityConsumedNoLiquidity => GalnovexLocale.T("mobile.vm.utilityConsumedNoLiquidity", "La utilidad fue consumida por movimientos posteriores. No hay liquidez disponible para asignar.");

    public static string UtilityAlreadyAssigned => GalnovexLocale.T("mobile.vm.utilityAlreadyAssigned", "Esta utilidad ya fue asignada completamente.");

    public static string NoActiveFundsCreateFirst => GalnovexLocale.T("mobile.vm.noActiveFundsCreateFirst", "No hay fondos activos. Crea un fondo de capital en Desktop primero.");

    /// <summary>
    /// Unlike UtilityConsumedNoLiquidity, this covers only a partial consumption, so some utility
    /// is still left to assign.
    /// </summary>
    public static string EngineUtilityConsumedPartial => GalnovexLocale.T("mobile.vm.engineUtilityConsumedPartial", "Parte de la utilidad fue consumida por movimientos posteriores.");

    public static string GoalSelectRequired => GalnovexLocale.T("mobile.vm.goalSelectRequired", "Selecciona un objetivo.");

    /// <summary>
    /// {0} is the contribution amount as the caller formats it, for example "Aporte de $50
    /// registrado.".
    /// </summary>
    public static string ContributionRegistered => GalnovexLocale.T("mobile.vm.contributionRegistered", "Aporte de {0} registrado.");

    public static string AssetNotFound => GalnovexLocale.T("mobile.vm.assetNotFound", "Activo no encontrado.");

    public static string AssetNameRequired => GalnovexLocale.T("mobile.vm.assetNameRequired", "Ingresa el nombre del activo.");

    public static string AssetValueRequired => GalnovexLocale.T("mobile.vm.assetValueRequired", "Ingresa un valor válido.");

    public static string AssetTypeRequired => GalnovexLocale.T("mobile.vm.assetTypeRequired", "Selecciona un tipo de activo.");

    public static string AssetNotFoundType => GalnovexLocale.T("mobile.vm.assetNotFoundType", "Tipo de activo no encontrado.");

    /// <summary>
    /// AssetRegisteredInPatrimony and AssetCreated are separate keys with different Spanish text.
    /// AssetCreated reads "Activo registrado." without mentioning patrimony.
    /// </summary>
    public static string AssetRegisteredInPatrimony => GalnovexLocale.T("mobile.vm.assetRegisteredInPatrimony", "Activo registrado en patrimonio.");

    public static string AssetUpdated => GalnovexLocale.T("mobile.vm.assetUpdated", "Activo actualizado.");

    public static string AssetCreated => GalnovexLocale.T("mobile.vm.assetCreated", "Activo registrado.");

    public static string AssetArchived => GalnovexLocale.T("mobile.vm.assetArchived", "Activo archivado.");

    public static string AssetRestored => GalnovexLocale.T("mobile.vm.assetRestored", "Activo restaurado.");

    public static string AssetDeleted => GalnovexLocale.T("mobile.vm.assetDeleted", "Activo eliminado.");

    /// <summary>
    /// The asset form mirrors the vault form: a New or Edit title chosen by mode, and
    /// SaveAssetButton as the confirm caption.
    /// </summary>
    public static string NewAssetTitle => GalnovexLocale.T("mobile.vm.newAssetTitle", "Nuevo activo");

    public static string EditAssetTitle => GalnovexLocale.T("mobile.vm.editAssetTitle", "Editar activo");

    public static string SaveAssetButton => GalnovexLocale.T("mobile.vm.saveAssetButton", "Guardar activo");

    /// <summary>
    /// Validation and status texts for journal entries and tags. JournalContentRequired covers an
    /// empty entry body.
    /// </summary>
    public static string JournalTagRequired => GalnovexLocale.T("mobile.vm.journalTagRequired", "Indica el nombre de la etiqueta.");

    public static string JournalContentRequired => GalnovexLocale.T("mobile.vm.journalContentRequired", "Escribe algo en el diario.");

    public static string JournalEntrySaved => GalnovexLocale.T("mobile.vm.journalEntrySaved", "Entrada guardada.");

    public static string JournalEntryDeleted => GalnovexLocale.T("mobile.vm.journalEntryDeleted", "Entrada eliminada.");

    public static string JournalEntryNotFound => GalnovexLocale.T("mobile.vm.journalEntryNotFound", "Entrada no encontrada.");

    public static string NoJournalAttachment => GalnovexLocale.T("mobile.vm.noJournalAttachment", "Sin archivo adjunto");

    public static string BackupDeleted => GalnovexLocale.T("mobile.vm.backupDeleted", "Backup eliminado.");

    public static string ProviderConnectedSynced => GalnovexLocale.T("mobile.vm.providerConnectedSynced", "Proveedor conectado y sincronizado.");

    public static string ProviderDisconnected => GalnovexLocale.T("mobile.vm.providerDisconnected", "Proveedor desconectado.");

    /// <summary>
    /// The text tells the user to restart the app after a restore. That instruction is wording
    /// only; nothing in this property triggers a restart.
    /// </summary>
    public static string ProjectRestoredFromCloud => GalnovexLocale.T("mobile.vm.projectRestoredFromCloud", "Proyecto restaurado desde la nube. Reinicia Galnovex365 para ver los datos.");

    public static string AmountMustBePositive => GalnovexLocale.T("mobile.vm.amountMustBePositive", "El monto debe ser mayor que cero.");

    public static string SelectRecurrenceFrequency => GalnovexLocale.T("mobile.vm.selectRecurrenceFrequency", "Selecciona la frecuencia de la recurrencia.");

    public static string LinkedDebtRequired => GalnovexLocale.T("mobile.vm.linkedDebtRequired", "Selecciona la deuda vinculada.");

    public static string ExpenseUpdated => GalnovexLocale.T("mobile.vm.expenseUpdated", "Gasto #{0} actualizado.");

    /// <summary>
    /// The Spanish wording names the storage used. A translation would keep that name as it stands,
    /// and the "#{0}" slot works as in IncomeUpdated.
    /// </summary>
    public static string ExpenseSaved => GalnovexLocale.T("mobile.vm.expenseSaved", "Gasto #{0} guardado en SQLite 1.x.");

    /// <summary>
    /// Screen headings and subtitles for the habits and journal views. HabitsGrowthEyebrow is
    /// uppercase in the source text itself.
    /// </summary>
    public static string HabitsGrowthEyebrow => GalnovexLocale.T("mobile.vm.habitsGrowthEyebrow", "DESARROLLO");

    public static string HabitsDefaultSubtitle => GalnovexLocale.T("mobile.vm.habitsDefaultSubtitle", "Construye disciplina, registra tu progreso y fortalece tu crecimiento financiero.");

    public static string WeeklyAverage => GalnovexLocale.T("mobile.vm.weeklyAverage", "Promedio semanal");

    public static string InProgress => GalnovexLocale.T("mobile.vm.inProgress", "En progreso");

    public static string JournalDefaultSubtitle => GalnovexLocale.T("mobile.vm.journalDefaultSubtitle", "Registra tus pensamientos, decisiones y aprendizajes para construir una memoria de tu crecimiento personal.");

    public static string JournalTitle => GalnovexLocale.T("mobile.vm.journalTitle", "Journal");

    public static string OperationalStatus => GalnovexLocale.T("mobile.vm.operationalStatus", "Estado operativo");

    /// <summary>
    /// Labels for the projects summary: a filter caption, metric headings and per-project amounts.
    /// Month, Quarter and Semester name the period choices.
    /// </summary>
    public static string AllPriorities => GalnovexLocale.T("mobile.vm.allPriorities", "Todas las prioridades");

    public static string ActiveProjects => GalnovexLocale.T("mobile.vm.activeProjects", "Proyectos activos");

    public static string ContractedValue => GalnovexLocale.T("mobile.vm.contractedValue", "Valor contratado");

    public static string Costs => GalnovexLocale.T("mobile.vm.costs", "Costos");

    public static string Utility => GalnovexLocale.T("mobile.vm.utility", "Utilidad");

    public static string Profitability => GalnovexLocale.T("mobile.vm.profitability", "Rentabilidad");

    public static string NoClient => GalnovexLocale.T("mobile.vm.noClient", "Sin cliente");

    public static string Contracted => GalnovexLocale.T("mobile.vm.contracted", "Contratado");

    public static string Paid => GalnovexLocale.T("mobile.vm.paid", "Pagado");

    public static string Pending => GalnovexLocale.T("mobile.vm.pending", "Pendiente");

    public static string Month => GalnovexLocale.T("mobile.vm.month", "Mes");

    public static string Quarter => GalnovexLocale.T("mobile.vm.quarter", "Trimestre");

    public static string Semester => GalnovexLocale.T("mobile.vm.semester", "Semestre");

    public static string Detail => GalnovexLocale.T("mobile.vm.detail", "Detalle");

    /// <summary>
    /// Display names for payment types. The mapping from each type value to its label is done by
    /// the caller.
    /// </summary>
    public static string PaymentTypeAdvance => GalnovexLocale.T("mobile.vm.paymentTypeAdvance", "Anticipo");

    public static string PaymentTypePartial => GalnovexLocale.T("mobile.vm.paymentTypePartial", "Parcial");

    public static string PaymentTypeFinal => GalnovexLocale.T("mobile.vm.paymentTypeFinal", "Final");

    public static string PaymentTypeExtra => GalnovexLocale.T("mobile.vm.paymentTypeExtra", "Extra");

    /// <summary>
    /// Display names for debt types, with DebtTypeOther as the catch-all label.
    /// </summary>
    public static string DebtTypeConsumption => GalnovexLocale.T("mobile.vm.debtTypeConsumption", "Consumo");

    public static string DebtTypeMortgage => GalnovexLocale.T("mobile.vm.debtTypeMortgage", "Hipoteca");

    public static string DebtTypeVehicle => GalnovexLocale.T("mobile.vm.debtTypeVehicle", "Vehículo");

    public static string DebtTypeEducation => GalnovexLocale.T("mobile.vm.debtTypeEducation", "Educación");

    public static string DebtTypeBusiness => GalnovexLocale.T("mobile.vm.debtTypeBusiness", "Negocio");

    public static string DebtTypeOther => GalnovexLocale.T("mobile.vm.debtTypeOther", "Otro");

    /// <summary>
    /// Fund statuses and priorities use masculine or feminine Spanish forms, while the vault
    /// statuses below use feminine ones ("Activa", "Archivada"). That is why funds and vaults have
    /// separate status keys.
    /// </summary>
    public static string FundStatusActive => GalnovexLocale.T("mobile.vm.fundStatusActive", "Activo");

    public static string FundStatusInactive => GalnovexLocale.T("mobile.vm.fundStatusInactive", "Inactivo");

    public static string FundStatusArchived => GalnovexLocale.T("mobile.vm.fundStatusArchived", "Archivado");

    public static string FundPriorityCritical => GalnovexLocale.T("mobile.vm.fundPriorityCritical", "Crítica");

    public static string FundPriorityHigh => GalnovexLocale.T("mobile.vm.fundPriorityHigh", "Alta");

    public static string FundPriorityMedium => GalnovexLocale.T("mobile.vm.fundPriorityMedium", "Media");

    public static string FundPriorityLow => GalnovexLocale.T("mobile.vm.fundPriorityLow", "Baja");

    public static string VaultStatusActive => GalnovexLocale.T("mobile.vm.vaultStatusActive", "Activa");

    public static string VaultStatusInactive => GalnovexLocale.T("mobile.vm.vaultStatusInactive", "Inactiva");

    public static string VaultStatusArchived => GalnovexLocale.T("mobile.vm.vaultStatusArchived", "Archivada");

    /// <summary>
    /// VaultArchivedSuccess has the same Spanish text as VaultArchived under a different key, so
    /// the two can diverge in other languages.
    /// </summary>
    public static string VaultArchivedSuccess => GalnovexLocale.T("mobile.vm.vaultArchivedSuccess", "Bóveda archivada.");

    /// <summary>
    /// Mood labels from best to worst. MoodAll and TagAll are the "no filter" captions, and each
    /// already includes its filter name.
    /// </summary>
    public static string MoodExcellent => GalnovexLocale.T("mobile.vm.moodExcellent", "Excelente");

    public static string MoodGood => GalnovexLocale.T("mobile.vm.moodGood", "Bien");

    public static string MoodNeutral => GalnovexLocale.T("mobile.vm.moodNeutral", "Neutral");

    public static string MoodBad => GalnovexLocale.T("mobile.vm.moodBad", "Mal");

    public static string MoodVeryBad => GalnovexLocale.T("mobile.vm.moodVeryBad", "Muy mal");

    public static string MoodAll => GalnovexLocale.T("mobile.vm.moodAll", "Ánimo: todos");

    public static string TagAll => GalnovexLocale.T("mobile.vm.tagAll", "Etiqueta: todas");

    /// <summary>
    /// Journal section labels in the feminine plural ("Todas", "Favoritas"). SectionAll is the
    /// unfiltered choice, shorter than MoodAll and TagAll because it carries no filter name.
    /// </summary>
    public static string SectionAll => GalnovexLocale.T("mobile.vm.sectionAll", "Todas");

    public static string SectionFavorites => GalnovexLocale.T("mobile.vm.sectionFavorites", "Favoritas");

    public static string SectionIdeas => GalnovexLocale.T("mobile.vm.sectionIdeas", "Ideas");

    public static string SectionLearnings => GalnovexLocale.T("mobile.vm.sectionLearnings", "Aprendizajes");

    public static string SectionDecisions => GalnovexLocale.T("mobile.vm.sectionDecisions", "Decisiones");

    public static string SectionGratitude => GalnovexLocale.T("mobile.vm.sectionGratitude", "Gratitud");

    public static string SectionReflections => GalnovexLocale.T("mobile.vm.sectionReflections", "Reflexiones");
}
