/*
 * Supplies the display text for the app's forms, dialogs, mobile quick-entry screens and
 * id-to-label mappings, all as static members of one class that holds no fields. Each plain
 * property passes a dotted key and a Spanish literal to GalnovexLocale.T and returns the result.
 * Methods that take a value first fetch a template the same way, then fill its {0} or {1} slots
 * through string.Format. The switch methods turn stored ids such as "weekly", "gastos" or "1" into
 * labels. Some of them send an unmatched id to a fixed label, while others return the id
 * unchanged. Callers only read members, so no call order matters.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Strings compartidos por formularios y diálogos.
/// </summary>
public static class FormUiStrings
{
    /// <summary>
    /// Every property calls GalnovexLocale.T on each read and caches nothing here, so a change of
    /// language shows up on the next read. The second argument is the Spanish text used by default
    /// for the key.
    /// </summary>
    public static string NewIncome => GalnovexLocale.T("form.newIncome", "Nuevo ingreso");
    /// <summary>
    /// Create, edit and duplicate titles each have their own key, so a locale can word them
    /// differently even though the Spanish defaults share the same noun.
    /// </summary>
    public static string EditIncome => GalnovexLocale.T("form.editIncome", "Editar ingreso");
    public static string DuplicateIncome => GalnovexLocale.T("form.duplicateIncome", "Duplicar ingreso");
    public static string NewExpense => GalnovexLocale.T("form.newExpense", "Nuevo gasto");
    public static string EditExpense => GalnovexLocale.T("form.editExpense", "Editar gasto");
    public static string NewDebt => GalnovexLocale.T("form.newDebt", "Nueva deuda");
    public static string EditDebt => GalnovexLocale.T("form.editDebt", "Editar deuda");
    /// <summary>
    /// RecordPayment ("form.recordPayment") and PaymentEyebrow ("form.paymentEyebrow") carry the
    /// same words in different case. They use separate keys, so one translation can change without
    /// the other.
    /// </summary>
    public static string RecordPayment => GalnovexLocale.T("form.recordPayment", "Registrar pago");
    /// <summary>
    /// Here the key matches the property name, but in several places it does not (CurrencyLabelText
    /// reads "form.currencyLabel"). When tracing a translation, search for the key string rather
    /// than the property name.
    /// </summary>
    public static string IncomeSource => GalnovexLocale.T("form.incomeSource", "Fuente de ingreso");
    public static string PaymentMethod => GalnovexLocale.T("form.paymentMethod", "Método de pago");
    public static string Supplier => GalnovexLocale.T("form.supplier", "Proveedor");
    public static string Creditor => GalnovexLocale.T("form.creditor", "Acreedor");
    public static string Concept => GalnovexLocale.T("form.concept", "Concepto");
    public static string Recurring => GalnovexLocale.T("form.recurring", "Recurrente");
    public static string DueDate => GalnovexLocale.T("form.dueDate", "Fecha de vencimiento");
    public static string InterestRate => GalnovexLocale.T("form.interestRate", "Tasa de interés");
    public static string MonthlyPayment => GalnovexLocale.T("form.monthlyPayment", "Cuota mensual");
    public static string RemainingBalance => GalnovexLocale.T("form.remainingBalance", "Saldo restante");
    public static string Summary => GalnovexLocale.T("form.summary", "Resumen");
    public static string SaveAndClose => GalnovexLocale.T("form.saveAndClose", "Guardar y cerrar");
    public static string SelectFund => GalnovexLocale.T("form.selectFund", "Seleccionar fondo");
    public static string SelectCategory => GalnovexLocale.T("form.selectCategory", "Seleccionar categoría");
    /// <summary>
    /// The default text is a field label ("Origen del dinero"), not a "select …" prompt, despite
    /// the key and property name. Base the wording on the literal.
    /// </summary>
    public static string SelectOrigin => GalnovexLocale.T("form.selectOrigin", "Origen del dinero");
    /// <summary>
    /// VoiceEntry and VoiceTitle have identical Spanish text, but VoiceTitle uses the "voice." key
    /// prefix. The form label and the voice page title can therefore be translated independently.
    /// </summary>
    public static string VoiceEntry => GalnovexLocale.T("form.voiceEntry", "Registro por voz");
    public static string VoiceTitle => GalnovexLocale.T("voice.pageTitle", "Registro por voz");
    /// <summary>
    /// Together with the next three members, this uses the "voice." prefix instead of "form.". A
    /// translation file grouped by prefix keeps these four members and VoiceTitle apart from the
    /// form keys.
    /// </summary>
    public static string VoiceHoldMic => GalnovexLocale.T("voice.holdMic", "Mantén el micrófono presionado y habla");
    public static string VoiceConfirmSave => GalnovexLocale.T("voice.confirmSave", "Confirmar y guardar");
    public static string VoiceInterpret => GalnovexLocale.T("voice.interpret", "Interpretar texto");
    public static string VoiceSend => GalnovexLocale.T("voice.send", "Enviar");
    /// <summary>
    /// "form.currency" is one of three keys that render the word "Moneda": this one,
    /// "form.currencyLabel" (CurrencyLabelText) and "form.previewCurrency" (PreviewCurrency).
    /// CurrencyRequired adds a fourth key with " *". Changing one does not change the others.
    /// </summary>
    public static string Currency => GalnovexLocale.T("form.currency", "Moneda");
    public static string Frequency => GalnovexLocale.T("form.frequency", "Frecuencia");
    public static string Priority => GalnovexLocale.T("form.priority", "Prioridad");
    public static string Icon => GalnovexLocale.T("form.icon", "Icono");
    public static string Color => GalnovexLocale.T("form.color", "Color");
    public static string Type => GalnovexLocale.T("form.type", "Tipo");
    public static string Phone => GalnovexLocale.T("form.phone", "Teléfono");
    public static string Client => GalnovexLocale.T("form.client", "Cliente");
    public static string Responsible => GalnovexLocale.T("form.responsible", "Responsable");
    public static string Quote => GalnovexLocale.T("form.quote", "Cotización");
    /// <summary>
    /// The "(%)" suffix is part of the translatable literal, so each locale decides where the
    /// percent sign goes. AnnualInterest and DefaultAllocation below follow the same rule.
    /// </summary>
    public static string ProgressPercent => GalnovexLocale.T("form.progressPercent", "Progreso (%)");
    public static string Title => GalnovexLocale.T("form.title", "Título");
    public static string Content => GalnovexLocale.T("form.content", "Contenido");
    public static string Mood => GalnovexLocale.T("form.mood", "Estado de ánimo");
    public static string Tags => GalnovexLocale.T("form.tags", "Etiquetas");
    public static string Attachments => GalnovexLocale.T("form.attachments", "Adjuntos");
    /// <summary>
    /// Target and EconomicTarget are separate keys for "Meta" and "Meta económica". A locale may
    /// need to keep them distinct, because both can appear on the same goal form.
    /// </summary>
    public static string Target => GalnovexLocale.T("form.target", "Meta");
    public static string EconomicTarget => GalnovexLocale.T("form.economicTarget", "Meta económica");
    public static string CurrentValue => GalnovexLocale.T("form.currentValue", "Valor actual");
    public static string PurchaseValue => GalnovexLocale.T("form.purchaseValue", "Valor de compra");
    public static string PurchaseDate => GalnovexLocale.T("form.purchaseDate", "Fecha de compra");
    public static string AssetType => GalnovexLocale.T("form.assetType", "Tipo de activo");
    public static string MonthlyIncome => GalnovexLocale.T("form.monthlyIncome", "Ingreso mensual");
    public static string CapitalFund => GalnovexLocale.T("form.capitalFund", "Fondo de capital");
    public static string MainGoal => GalnovexLocale.T("form.mainGoal", "Objetivo principal");
    /// <summary>
    /// FundShare is a label only. The percentage it names is entered and checked outside this
    /// class.
    /// </summary>
    public static string FundShare => GalnovexLocale.T("form.fundShare", "Porcentaje del fondo");
    public static string TargetDate => GalnovexLocale.T("form.targetDate", "Fecha objetivo");

    // Income form
    public static string IncomeDate => GalnovexLocale.T("form.incomeDate", "Fecha del ingreso");
    /// <summary>
    /// The "(opcional)" marker lives inside the translated text, not in code. Compare Destination,
    /// which has the same stem without the marker under another key.
    /// </summary>
    public static string IncomeDestination => GalnovexLocale.T("form.incomeDestination", "Destino del ingreso (opcional)");
    public static string IncomeType => GalnovexLocale.T("form.incomeType", "Tipo de ingreso");
    public static string IncomeOrigin => GalnovexLocale.T("form.incomeOrigin", "Origen del ingreso (opcional)");
    /// <summary>
    /// ReserveIncome and ReserveQuestion (form.reserveQuestion) have identical Spanish defaults
    /// under two keys. Translating one leaves the other at its own value.
    /// </summary>
    public static string ReserveIncome => GalnovexLocale.T("form.reserveIncome", "¿Deseas reservar parte de este ingreso?");

    // Expense form
    public static string MovementNature => GalnovexLocale.T("form.movementNature", "Naturaleza del movimiento *");
    /// <summary>
    /// AssociatedProject has no asterisk. The neighbouring LinkedDebt and Subcategory do, and
    /// MovementNature above does too, so the required marker is hand-written per literal.
    /// </summary>
    public static string AssociatedProject => GalnovexLocale.T("form.associatedProject", "Proyecto asociado");
    /// <summary>
    /// The trailing " *" belongs to the translatable string. A translation that drops it also drops
    /// the visual required-field hint, because nothing in this class appends it.
    /// </summary>
    public static string LinkedDebt => GalnovexLocale.T("form.linkedDebt", "Deuda vinculada *");
    public static string FundingSource => GalnovexLocale.T("form.fundingSource", "Fuente del dinero (opcional)");
    public static string FinancialGoal => GalnovexLocale.T("form.financialGoal", "Objetivo financiero (opcional)");
    /// <summary>
    /// The parenthetical "(impacto en liquidez)" explains the field inline. It must survive
    /// translation for the meaning to carry, since there is no separate hint key for
    /// Classification.
    /// </summary>
    public static string Classification => GalnovexLocale.T("form.classification", "Clasificación (impacto en liquidez)");
    public static string Subcategory => GalnovexLocale.T("form.subcategory", "Subcategoría *");
    public static string Observations => GalnovexLocale.T("form.observations", "Observaciones");
    /// <summary>
    /// Save* members are used for creation buttons. Update* variants such as UpdateIncome and
    /// UpdateExpense have their own keys, which lets the edit mode word its button differently.
    /// </summary>
    public static string SaveIncome => GalnovexLocale.T("form.saveIncome", "Guardar ingreso");
    public static string SaveExpense => GalnovexLocale.T("form.saveExpense", "Guardar gasto");
    public static string SaveDebt => GalnovexLocale.T("form.saveDebt", "Guardar deuda");
    public static string SaveFund => GalnovexLocale.T("form.saveFund", "Guardar fondo");

    // Debt form
    public static string PrincipalAmount => GalnovexLocale.T("form.principalAmount", "Monto principal");
    /// <summary>
    /// InstallmentCount and InstallmentValue are plain labels. InstallmentsHint and
    /// InstallmentValueHint below supply their helper text under separate keys.
    /// </summary>
    public static string InstallmentCount => GalnovexLocale.T("form.installmentCount", "Número de cuotas");
    public static string InstallmentValue => GalnovexLocale.T("form.installmentValue", "Valor de la cuota");
    /// <summary>
    /// The "(%)" suffix works as in ProgressPercent. AnnualInterestLabel, further down, is the same
    /// phrase without the sign under "form.annualInterestLabel".
    /// </summary>
    public static string AnnualInterest => GalnovexLocale.T("form.annualInterest", "Interés anual (%)");
    public static string Start => GalnovexLocale.T("form.start", "Inicio");
    public static string NextInstallment => GalnovexLocale.T("form.nextInstallment", "Próxima cuota estimada");
    public static string DebtEnd => GalnovexLocale.T("form.debtEnd", "Fin de la deuda");
    public static string DebtType => GalnovexLocale.T("form.debtType", "Tipo de deuda");
    public static string PaymentFund => GalnovexLocale.T("form.paymentFund", "Fondo desde el que se paga");
    public static string PaidToDate => GalnovexLocale.T("form.paidToDate", "Pagado a la fecha");
    /// <summary>
    /// The percent sign leads this literal ("% asignación…"), which shows that sign placement is
    /// left entirely to each translation.
    /// </summary>
    public static string DefaultAllocation => GalnovexLocale.T("form.defaultAllocation", "% asignación por defecto");
    public static string AutoReserveFromIncome => GalnovexLocale.T("form.autoReserveFromIncome", "Reserva automática desde ingresos");
    public static string LinkedCapitalFunds => GalnovexLocale.T("form.linkedCapitalFunds", "Fondos de capital vinculados");
    /// <summary>
    /// RecurrenceStart carries " *" but RecurrenceEnd does not, so the start date is the one marked
    /// required in the text.
    /// </summary>
    public static string RecurrenceStart => GalnovexLocale.T("form.recurrenceStart", "Fecha de inicio *");
    public static string RecurrenceEnd => GalnovexLocale.T("form.recurrenceEnd", "Fecha de finalización");
    public static string SortOrder => GalnovexLocale.T("form.sortOrder", "Orden");
    /// <summary>
    /// StartDate and EndDate ("Fecha inicio"/"Fecha fin") are distinct from Start ("Inicio"),
    /// RecurrenceStart and RecurrenceEnd. Each context has its own key.
    /// </summary>
    public static string StartDate => GalnovexLocale.T("form.startDate", "Fecha inicio");
    public static string EndDate => GalnovexLocale.T("form.endDate", "Fecha fin");
    public static string DailyTarget => GalnovexLocale.T("form.dailyTarget", "Meta diaria");
    public static string Unit => GalnovexLocale.T("form.unit", "Unidad");
    /// <summary>
    /// TimeOfDay labels the field. The values shown inside it come from HabitTimeOfDayLabel, which
    /// maps ids such as "dawn" or "night".
    /// </summary>
    public static string TimeOfDay => GalnovexLocale.T("form.timeOfDay", "Momento del día");
    public static string EstimatedDuration => GalnovexLocale.T("form.estimatedDuration", "Duración estimada");
    public static string Hour => GalnovexLocale.T("form.hour", "Hora");
    /// <summary>
    /// Repeat and Notify are short verb labels. Their option texts come from HabitFrequencyLabel
    /// and WeekdayLabel.
    /// </summary>
    public static string Repeat => GalnovexLocale.T("form.repeat", "Repetir");
    public static string Notify => GalnovexLocale.T("form.notify", "Notificar");
    public static string RelatedGoal => GalnovexLocale.T("form.relatedGoal", "Objetivo relacionado");
    public static string GoalContribution => GalnovexLocale.T("form.goalContribution", "Aporte al objetivo");
    public static string Difficulty => GalnovexLocale.T("form.difficulty", "Dificultad");

    /// <summary>
    /// This group of *Required members bakes " *" into each default text. The unmarked counterparts
    /// (Currency, Frequency, Priority and others above) are separate keys, so a form picks the
    /// marked or unmarked variant by choosing the member.
    /// </summary>
    public static string NameRequired => GalnovexLocale.T("form.nameRequired", "Nombre *");
    public static string AmountRequired => GalnovexLocale.T("form.amountRequired", "Monto *");
    public static string DateRequired => GalnovexLocale.T("form.dateRequired", "Fecha *");
    public static string CurrencyRequired => GalnovexLocale.T("form.currencyRequired", "Moneda *");
    public static string CategoryRequired => GalnovexLocale.T("form.categoryRequired", "Categoría *");
    public static string FrequencyRequired => GalnovexLocale.T("form.frequencyRequired", "Frecuencia *");
    public static string PriorityRequired => GalnovexLocale.T("form.priorityRequired", "Prioridad *");
    /// <summary>
    /// ConceptDescription is the marked field label. ConceptRequired, further down, is the
    /// validation message shown when that field is empty.
    /// </summary>
    public static string ConceptDescription => GalnovexLocale.T("form.conceptDescription", "Concepto o descripción *");

    // Mobile quick entry
    public static string MobileNewEntry => GalnovexLocale.T("form.mobile.newEntry", "NUEVO REGISTRO");
    /// <summary>
    /// Mobile section titles are upper-case in the literal itself, not through styling.
    /// Translations must supply their own upper-case text to match.
    /// </summary>
    public static string MobileRegisterExpense => GalnovexLocale.T("form.mobile.registerExpense", "REGISTRAR GASTO");
    public static string MobileRegisterDebt => GalnovexLocale.T("form.mobile.registerDebt", "REGISTRAR DEUDA");
    public static string MobileCapitalFunds => GalnovexLocale.T("form.mobile.capitalFunds", "FONDOS DE CAPITAL");
    public static string MobileGoals => GalnovexLocale.T("form.mobile.goals", "OBJETIVOS");
    public static string MobileVaults => GalnovexLocale.T("form.mobile.vaults", "BÓVEDAS");
    public static string MobileNetWorth => GalnovexLocale.T("form.mobile.netWorth", "PATRIMONIO");
    public static string MobileFinancialJournal => GalnovexLocale.T("form.mobile.financialJournal", "DIARIO FINANCIERO");
    public static string MobileProject => GalnovexLocale.T("form.mobile.project", "PROYECTO");
    public static string MobileRecurrence => GalnovexLocale.T("form.mobile.recurrence", "RECURRENCIA");
    public static string MobilePayment => GalnovexLocale.T("form.mobile.payment", "PAGO");
    public static string MobileSuppliers => GalnovexLocale.T("form.mobile.suppliers", "PROVEEDORES");
    public static string MobileAttachment => GalnovexLocale.T("form.mobile.attachment", "ADJUNTO");
    public static string MobileSummary => GalnovexLocale.T("form.mobile.summary", "RESUMEN");
    /// <summary>
    /// The alarm-clock emoji is part of the string. Unlike the neighbouring mobile titles, this one
    /// is mixed case.
    /// </summary>
    public static string MobileScheduling => GalnovexLocale.T("form.mobile.scheduling", "⏰ Programación");
    public static string MobileReminder => GalnovexLocale.T("form.mobile.reminder", "RECORDATORIO");
    public static string MobileWeeklyTime => GalnovexLocale.T("form.mobile.weeklyTime", "TIEMPO SEMANAL");

    /// <summary>
    /// The mobile lead text has the same Spanish default as NewIncomeSubtitle but its own
    /// "form.mobile." key. The two can drift apart when only one is translated.
    /// </summary>
    public static string MobileIncomeLead => GalnovexLocale.T("form.mobile.incomeLead",
        "Registra un nuevo ingreso y clasifícalo correctamente.");
    /// <summary>
    /// The default text names "Desktop" as the reference for the same rules. A translation should
    /// keep that reference, since MobileDebtLead and MobileSetupCatalogLead repeat it.
    /// </summary>
    public static string MobileExpenseLead => GalnovexLocale.T("form.mobile.expenseLead",
        "Registra un gasto con las mismas reglas que Desktop.");
    public static string MobileDebtLead => GalnovexLocale.T("form.mobile.debtLead",
        "Obligación financiera — mismas reglas que Desktop.");
    public static string MobileVaultLead => GalnovexLocale.T("form.mobile.vaultLead",
        "Con fondos vinculados, el saldo reservado se calcula automáticamente desde el capital del fondo.");
    public static string MobileAssetLead => GalnovexLocale.T("form.mobile.assetLead", "Inversiones y activos.");
    public static string MobileHabitLead => GalnovexLocale.T("form.mobile.habitLead",
        "Define una acción clara, medible y vinculable a un objetivo.");
    public static string MobileSetupCatalogLead => GalnovexLocale.T("form.mobile.setupCatalogLead",
        "Mismos campos y persistencia que Desktop.");

    /// <summary>
    /// The mobile hints in this block mirror the desktop hints SourceHint, AmountHint,
    /// DescriptionHint, DateHint, DestinationHint, RecurringHint, MethodHint, ReserveHint and
    /// OriginHint word for word. They use "form.mobile." keys, so each side is translated on its
    /// own.
    /// </summary>
    public static string MobileIncomeSourceHint => GalnovexLocale.T("form.mobile.incomeSourceHint", "¿De dónde proviene este dinero?");
    public static string MobileAmountHint => GalnovexLocale.T("form.mobile.amountHint", "Ingresa el valor del ingreso.");
    public static string MobileDescriptionHint => GalnovexLocale.T("form.mobile.descriptionHint", "Añade detalles o notas adicionales (opcional).");
    public static string MobileIncomeDateHint => GalnovexLocale.T("form.mobile.incomeDateHint", "Selecciona la fecha en que se recibió el ingreso.");
    public static string MobileIncomeDestinationHint => GalnovexLocale.T("form.mobile.incomeDestinationHint", "Asigna este ingreso a un objetivo financiero.");
    public static string MobileIncomeTypeHint => GalnovexLocale.T("form.mobile.incomeTypeHint", "¿Este ingreso se recibe de forma periódica?");
    public static string MobilePaymentMethodHint => GalnovexLocale.T("form.mobile.paymentMethodHint", "¿Cómo recibiste este ingreso?");
    public static string MobileReserveHint => GalnovexLocale.T("form.mobile.reserveHint", "El dinero seguirá en la misma cuenta; solo cambiará su disponibilidad.");
    public static string MobileIncomeOriginHint => GalnovexLocale.T("form.mobile.incomeOriginHint", "Qué unidad de negocio genera este ingreso.");
    /// <summary>
    /// The default text itself refers back to Desktop, like the mobile lead texts above.
    /// </summary>
    public static string MobileDebtTypeHint => GalnovexLocale.T("form.mobile.debtTypeHint", "Solo clasificación visual, igual que Desktop.");
    public static string MobilePaymentFundHint => GalnovexLocale.T("form.mobile.paymentFundHint", "Opcional. Los pagos de deuda se descuentan del fondo de capital asignado.");
    /// <summary>
    /// The literal contains the identifier expense_supplier verbatim. A translation should leave
    /// that token as is, since it is not a word.
    /// </summary>
    public static string MobileSuppliersHint => GalnovexLocale.T("form.mobile.suppliersHint", "Opcional — mismos vínculos expense_supplier que Desktop.");
    /// <summary>
    /// The percent wording pairs with DefaultAllocation ("% asignación por defecto"), which labels
    /// the per-fund share.
    /// </summary>
    public static string MobileVaultFundsHint => GalnovexLocale.T("form.mobile.vaultFundsHint", "Reserva un % del saldo actual de cada fondo. No crea dinero nuevo.");
    public static string MobileSchedulingHint => GalnovexLocale.T("form.mobile.schedulingHint", "Define cuándo y cuánto tiempo dedicarás a este hábito.");
    public static string MobileActivateReminderHint => GalnovexLocale.T("form.mobile.activateReminderHint", "Recibe una alerta en los días y hora seleccionados.");
    public static string MobilePriorityHint => GalnovexLocale.T("form.mobile.priorityHint", "Ordena tus hábitos en el Dashboard.");
    public static string MobileDifficultyHint => GalnovexLocale.T("form.mobile.difficultyHint", "Solo informativo.");
    /// <summary>
    /// The default text spans two source lines through the argument list. The value is still a
    /// single literal with no format slots.
    /// </summary>
    public static string MobileMotivationHint => GalnovexLocale.T("form.mobile.motivationHint",
        "Opcional. Te lo recordaremos si pierdes una racha o recibes un recordatorio.");
    /// <summary>
    /// The parenthetical states that progress is not reversed on unmarking. That is user-facing
    /// text only; nothing here enforces it.
    /// </summary>
    public static string MobileRelatedGoalHint => GalnovexLocale.T("form.mobile.relatedGoalHint",
        "Al completar el hábito se suma progreso al objetivo (sin revertir si lo desmarcas).");

    // Catalog flags
    public static string CommitsLiquidity => GalnovexLocale.T("form.commitsLiquidity", "Compromete la liquidez del período");
    /// <summary>
    /// These catalog flags are checkbox labels. CommitsLiquidityHint, further down, is the only
    /// flag in this group with a companion hint key.
    /// </summary>
    public static string AllowsAutoAssignments => GalnovexLocale.T("form.allowsAutoAssignments", "Permite asignaciones automáticas");
    /// <summary>
    /// ProducesIncome ("Genera ingresos") and GeneratesIncome ("Genera ingreso") differ only in
    /// plural. They are two keys, so each catalog screen can keep its own wording.
    /// </summary>
    public static string ProducesIncome => GalnovexLocale.T("form.producesIncome", "Genera ingresos");
    public static string GeneratesIncome => GalnovexLocale.T("form.generatesIncome", "Genera ingreso");
    public static string IncludesNetWorth => GalnovexLocale.T("form.includesNetWorth", "Incluye en patrimonio neto");
    public static string Depreciable => GalnovexLocale.T("form.depreciable", "Depreciable");
    public static string Liquid => GalnovexLocale.T("form.liquid", "Líquido");
    /// <summary>
    /// The default "Activa" is feminine. DebtStatusLabel("active") and
    /// RecurrenceStatusLabel("active") give the same word through two more keys, and all three are
    /// translated separately.
    /// </summary>
    public static string Active => GalnovexLocale.T("form.active", "Activa");

    /// <summary>
    /// ActivateReminder labels the toggle, and MobileActivateReminderHint explains it on mobile.
    /// They have separate keys.
    /// </summary>
    public static string ActivateReminder => GalnovexLocale.T("form.activateReminder", "Activar recordatorio");
    public static string WhyCreateHabit => GalnovexLocale.T("form.whyCreateHabit", "¿Por qué quieres crear este hábito?");
    public static string Today => GalnovexLocale.T("form.today", "Hoy");
    public static string ChooseFile => GalnovexLocale.T("form.chooseFile", "Elegir archivo");
    public static string SaveEntry => GalnovexLocale.T("form.saveEntry", "Guardar entrada");
    public static string SaveProject => GalnovexLocale.T("form.saveProject", "Guardar proyecto");
    public static string CreateTag => GalnovexLocale.T("form.createTag", "Crear etiqueta");
    /// <summary>
    /// CreateCategory and AddFund put "+ " inside the literal, while the plain Create does not. A
    /// translation decides whether to keep the plus sign.
    /// </summary>
    public static string CreateCategory => GalnovexLocale.T("form.createCategory", "+ Crear categoría");
    public static string Create => GalnovexLocale.T("form.create", "Crear");

    // Fund actions
    public static string AddFund => GalnovexLocale.T("form.addFund", "+ Agregar fondo");
    /// <summary>
    /// Archive and Restore are paired actions with separate keys. Neither has a confirmation text
    /// in this class.
    /// </summary>
    public static string Archive => GalnovexLocale.T("form.archive", "Archivar");
    public static string Restore => GalnovexLocale.T("form.restore", "Restaurar");

    // Placeholders
    public static string IncomeCorrect => GalnovexLocale.T("form.incomeCorrect", "Ingreso correcto");
    /// <summary>
    /// Even the "×" glyph goes through GalnovexLocale.T, so a locale can swap the symbol or replace
    /// it with a word.
    /// </summary>
    public static string RemoveRow => GalnovexLocale.T("form.removeRow", "×");
    /// <summary>
    /// SelectSource and SelectAssetType are empty-selection prompts. SelectMethod and
    /// SelectPlaceholder below follow the same pattern with their own keys.
    /// </summary>
    public static string SelectSource => GalnovexLocale.T("form.selectSource", "Selecciona una fuente");
    public static string SelectAssetType => GalnovexLocale.T("form.selectAssetType", "Selecciona un tipo");
    public static string ExpenseConceptPlaceholder => GalnovexLocale.T("form.expenseConceptPlaceholder", "Concepto del gasto");
    public static string CreditorNamePlaceholder => GalnovexLocale.T("form.creditorNamePlaceholder", "Nombre del acreedor");
    public static string OptionalPlaceholder => GalnovexLocale.T("form.optionalPlaceholder", "Opcional");
    /// <summary>
    /// The example placeholders vary between "Ej." and "Ej:" in the Spanish defaults. Each key is
    /// independent, so translations can unify or keep that.
    /// </summary>
    public static string GoalNamePlaceholder => GalnovexLocale.T("form.goalNamePlaceholder", "Ej. Comprar apartamento");
    public static string AssetNamePlaceholder => GalnovexLocale.T("form.assetNamePlaceholder", "Ej: Acciones ETF");
    /// <summary>
    /// The dots in "1.500.000" are fixed text in the literal, not produced by number formatting. A
    /// locale using other group separators must write them into its own translation.
    /// </summary>
    public static string AssetValuePlaceholder => GalnovexLocale.T("form.assetValuePlaceholder", "Ej: 1.500.000");
    public static string HabitNamePlaceholder => GalnovexLocale.T("form.habitNamePlaceholder", "Ej. Leer 20 páginas");
    public static string HabitDescriptionPlaceholder => GalnovexLocale.T("form.habitDescriptionPlaceholder", "¿Por qué importa este hábito?");
    public static string CategoryNamePlaceholder => GalnovexLocale.T("form.categoryNamePlaceholder", "Ej. Trading");
    /// <summary>
    /// The default here is English ("count / pages / hours"), unlike the Spanish defaults around
    /// it.
    /// </summary>
    public static string HabitUnitPlaceholder => GalnovexLocale.T("form.habitUnitPlaceholder", "count / pages / hours");
    /// <summary>
    /// A long example motivation sentence used as placeholder text. Translations replace it with
    /// any example that fits the locale.
    /// </summary>
    public static string HabitMotivationPlaceholder => GalnovexLocale.T("form.habitMotivationPlaceholder", "Quiero fortalecer mi relación con Dios y comenzar cada día con una guía espiritual.");
    public static string NewTagPlaceholder => GalnovexLocale.T("form.newTagPlaceholder", "Nueva etiqueta…");
    /// <summary>
    /// PercentPlaceholder and ZeroPlaceholder route single symbols through GalnovexLocale.T, so
    /// even "%" and "0" can differ per locale.
    /// </summary>
    public static string PercentPlaceholder => GalnovexLocale.T("form.percentPlaceholder", "%");
    public static string ZeroPlaceholder => GalnovexLocale.T("form.zeroPlaceholder", "0");

    // Income, expense and debt form headers
    public static string NewRecordEyebrow => GalnovexLocale.T("form.newRecordEyebrow", "NUEVO REGISTRO");
    /// <summary>
    /// NewRecordEyebrow and MobileNewEntry share the default "NUEVO REGISTRO" under different keys.
    /// </summary>
    public static string EditRecordEyebrow => GalnovexLocale.T("form.editRecordEyebrow", "EDITAR REGISTRO");
    /// <summary>
    /// The breadcrumb keys are separate from the section titles used elsewhere. Renaming a section
    /// in one place does not rename its breadcrumb.
    /// </summary>
    public static string IncomesBreadcrumb => GalnovexLocale.T("form.incomesBreadcrumb", "Ingresos");
    public static string ExpensesBreadcrumb => GalnovexLocale.T("form.expensesBreadcrumb", "Gastos");
    public static string DebtsBreadcrumb => GalnovexLocale.T("form.debtsBreadcrumb", "Deudas");

    /// <summary>
    /// NewIncomeSubtitle repeats MobileIncomeLead's text under "form.newIncomeSubtitle".
    /// </summary>
    public static string NewIncomeSubtitle => GalnovexLocale.T("form.newIncomeSubtitle",
        "Registra un nuevo ingreso y clasifícalo correctamente.");
    /// <summary>
    /// DuplicateIncomeSubtitle describes the duplicate flow to the user. The flow itself is not
    /// controlled here.
    /// </summary>
    public static string DuplicateIncomeSubtitle => GalnovexLocale.T("form.duplicateIncomeSubtitle",
        "Se creará un ingreso nuevo con los mismos datos. Puedes ajustar antes de guardar.");
    public static string EditIncomeSubtitle => GalnovexLocale.T("form.editIncomeSubtitle",
        "Actualiza la información de este ingreso y sus reservas de bóveda.");
    /// <summary>
    /// UpdateIncome is the edit-mode counterpart of SaveIncome.
    /// </summary>
    public static string UpdateIncome => GalnovexLocale.T("form.updateIncome", "Actualizar ingreso");
    /// <summary>
    /// SourceHint and the following desktop hints are the counterparts of the "form.mobile." hints
    /// above, with identical Spanish defaults.
    /// </summary>
    public static string SourceHint => GalnovexLocale.T("form.sourceHint", "¿De dónde proviene este dinero?");
    public static string ManageSources => GalnovexLocale.T("form.manageSources", "Administrar fuentes");
    public static string AmountHint => GalnovexLocale.T("form.amountHint", "Ingresa el valor del ingreso.");
    public static string DescriptionPlaceholder => GalnovexLocale.T("form.descriptionPlaceholder", "Descripción del ingreso");
    public static string DescriptionHint => GalnovexLocale.T("form.descriptionHint", "Añade detalles o notas adicionales (opcional).");
    public static string DateHint => GalnovexLocale.T("form.dateHint", "Selecciona la fecha en que se recibió el ingreso.");
    public static string Destination => GalnovexLocale.T("form.destination", "Destino del ingreso");
    public static string DestinationHint => GalnovexLocale.T("form.destinationHint", "Asigna este ingreso a un objetivo financiero.");
    /// <summary>
    /// NotRecurring and NotRecurringLabel (form.notRecurringLabel) both default to "No recurrente".
    /// They are separate keys, so translate both.
    /// </summary>
    public static string NotRecurring => GalnovexLocale.T("form.notRecurring", "No recurrente");
    public static string RecurringHint => GalnovexLocale.T("form.recurringHint", "¿Este ingreso se recibe de forma periódica?");
    public static string SelectMethod => GalnovexLocale.T("form.selectMethod", "Selecciona un método");
    public static string MethodHint => GalnovexLocale.T("form.methodHint", "¿Cómo recibiste este ingreso?");
    public static string ManageMethods => GalnovexLocale.T("form.manageMethods", "Administrar métodos");
    /// <summary>
    /// Same text as ReserveIncome under "form.reserveQuestion". See the note on ReserveIncome.
    /// </summary>
    public static string ReserveQuestion => GalnovexLocale.T("form.reserveQuestion", "¿Deseas reservar parte de este ingreso?");
    public static string ReserveHint => GalnovexLocale.T("form.reserveHint",
        "El dinero seguirá en la misma cuenta; solo cambiará su disponibilidad.");
    public static string ReserveTotal => GalnovexLocale.T("form.reserveTotal", "Total a reservar");
    public static string VaultReserveTitle => GalnovexLocale.T("form.vaultReserveTitle", "Reservas en bóvedas");
    /// <summary>
    /// The arrow and the section names inside this literal point the user to another screen. If
    /// those section titles are renamed in a locale, this text must be updated by hand.
    /// </summary>
    public static string VaultReserveMessage => GalnovexLocale.T("form.vaultReserveMessage",
        "Las bóvedas con fondos vinculados calculan su reserva desde el saldo del fondo. Configúralo en Bóvedas → Fondos de capital vinculados.");
    /// <summary>
    /// NoOrigin ("form.noOrigin") and NoneOrigin ("form.noneOrigin") share the default "Sin origen
    /// (opcional)" but are two keys.
    /// </summary>
    public static string NoOrigin => GalnovexLocale.T("form.noOrigin", "Sin origen (opcional)");
    public static string OriginHint => GalnovexLocale.T("form.originHint", "Qué unidad de negocio genera este ingreso.");
    public static string ManageOrigins => GalnovexLocale.T("form.manageOrigins", "Administrar orígenes");
    /// <summary>
    /// The Preview* labels are short forms ("Fuente", "Monto"…) kept apart from the full field
    /// labels. A preview panel can therefore use terser wording than the form.
    /// </summary>
    public static string PreviewTitle => GalnovexLocale.T("form.previewTitle", "Vista previa");
    public static string PreviewSource => GalnovexLocale.T("form.previewSource", "Fuente");
    public static string PreviewAmount => GalnovexLocale.T("form.previewAmount", "Monto");
    public static string PreviewDestination => GalnovexLocale.T("form.previewDestination", "Destino");
    public static string PreviewDate => GalnovexLocale.T("form.previewDate", "Fecha");
    public static string PreviewOrigin => GalnovexLocale.T("form.previewOrigin", "Origen");
    public static string PreviewCurrency => GalnovexLocale.T("form.previewCurrency", "Moneda");
    public static string PreviewMethod => GalnovexLocale.T("form.previewMethod", "Método");
    public static string PreviewType => GalnovexLocale.T("form.previewType", "Tipo");
    public static string PreviewReserved => GalnovexLocale.T("form.previewReserved", "Reservado en bóvedas");
    /// <summary>
    /// IncomeOk and IncomeCorrect ("form.incomeCorrect") have the same default text.
    /// </summary>
    public static string IncomeOk => GalnovexLocale.T("form.incomeOk", "Ingreso correcto");
    public static string IncomeOkHint => GalnovexLocale.T("form.incomeOkHint", "Este movimiento suma capital a tu patrimonio.");
    /// <summary>
    /// "Sin asignar" appears under three keys: form.unassigned here, form.unassignedFund
    /// (UnassignedFund) and form.dest.unassigned (DestinationLabel). Each needs its own
    /// translation.
    /// </summary>
    public static string Unassigned => GalnovexLocale.T("form.unassigned", "Sin asignar");
    public static string NotRecurringLabel => GalnovexLocale.T("form.notRecurringLabel", "No recurrente");
    /// <summary>
    /// The template is looked up first and then filled by string.Format. For example,
    /// RecurringLabel(FrequencyLabel("biweekly")) yields "Recurrente · Quincenal". A null frequency
    /// leaves the slot empty. A translation must keep {0}, write literal braces as {{ }}, and use
    /// no {1}, because only one argument is supplied and a higher index throws FormatException.
    /// </summary>
    public static string RecurringLabel(string frequency) =>
        string.Format(GalnovexLocale.T("form.recurringLabel", "Recurrente · {0}"), frequency);

    // Debt payment
    public static string PaymentEyebrow => GalnovexLocale.T("form.paymentEyebrow", "REGISTRAR PAGO");
    /// <summary>
    /// The text names Engine and ledger as doing the updates. That describes behaviour outside this
    /// class.
    /// </summary>
    public static string PaymentSubtitle => GalnovexLocale.T("form.paymentSubtitle",
        "Selecciona cuotas pendientes e indica el valor pagado. El Engine actualiza saldo, avance, ledger y patrimonio.");
    /// <summary>
    /// The back arrow is inside the literal, so a right-to-left locale can flip it in its
    /// translation.
    /// </summary>
    public static string BackToDebts => GalnovexLocale.T("form.backToDebts", "← Volver a Deudas");
    /// <summary>
    /// Like the mobile titles, these banner labels are upper-case in the literal.
    /// </summary>
    public static string RemainingBalanceLabel => GalnovexLocale.T("form.remainingBalanceLabel", "SALDO PENDIENTE");
    public static string ProgressLabel => GalnovexLocale.T("form.progressLabel", "AVANCE");
    public static string InstallmentsLabel => GalnovexLocale.T("form.installmentsLabel", "CUOTAS");
    public static string PaymentFundBanner => GalnovexLocale.T("form.paymentFundBanner", "FONDO DE PAGO");
    public static string PendingInstallments => GalnovexLocale.T("form.pendingInstallments", "Cuotas pendientes");
    /// <summary>
    /// The hint states the suggested amount is calculated elsewhere. This class only supplies the
    /// text.
    /// </summary>
    public static string PendingInstallmentsHint => GalnovexLocale.T("form.pendingInstallmentsHint",
        "Marca una o varias cuotas. El monto sugerido se calcula en Application/Engine.");
    /// <summary>
    /// NoPendingInstallments is the empty-state message for the installment list. NoPaymentHistory
    /// is the empty state for the history list.
    /// </summary>
    public static string NoPendingInstallments => GalnovexLocale.T("form.noPendingInstallments",
        "No hay cuotas pendientes para esta deuda.");
    public static string PaymentData => GalnovexLocale.T("form.paymentData", "Datos del pago");
    public static string PaidAmount => GalnovexLocale.T("form.paidAmount", "Valor pagado");
    public static string PaidDate => GalnovexLocale.T("form.paidDate", "Fecha de pago");
    public static string NoteOptional => GalnovexLocale.T("form.noteOptional", "Nota (opcional)");
    public static string PaymentNotePlaceholder => GalnovexLocale.T("form.paymentNotePlaceholder", "Ej. abono extraordinario");
    public static string PaymentHistory => GalnovexLocale.T("form.paymentHistory", "Historial de pagos");
    public static string NoPaymentHistory => GalnovexLocale.T("form.noPaymentHistory", "Aún no hay pagos registrados en el ledger.");
    /// <summary>
    /// Works like RecurringLabel. PaymentTitle("Tienda") gives "Pago · Tienda". The creditor string
    /// is inserted as is, including any braces it contains, because only the template is parsed for
    /// format items.
    /// </summary>
    public static string PaymentTitle(string creditor) =>
        string.Format(GalnovexLocale.T("form.paymentTitle", "Pago · {0}"), creditor);

    // Expense form extras
    public static string NewExpenseSubtitle => GalnovexLocale.T("form.newExpenseSubtitle",
        "Registra salidas con clasificación, recurrencia y control de presupuesto.");
    /// <summary>
    /// The edit subtitle mentions recalculation of liquidity and KPIs. The recalculation itself
    /// happens outside this class.
    /// </summary>
    public static string EditExpenseSubtitle => GalnovexLocale.T("form.editExpenseSubtitle",
        "Actualiza este gasto existente. Los cambios recalculan liquidez y KPIs del proyecto.");
    public static string UpdateExpense => GalnovexLocale.T("form.updateExpense", "Actualizar gasto");
    /// <summary>
    /// SaveAndNew and SaveAndClose are separate button texts. Which one a form shows is decided by
    /// the form.
    /// </summary>
    public static string SaveAndNew => GalnovexLocale.T("form.saveAndNew", "Guardar y nuevo");
    public static string EditDebtSubtitle => GalnovexLocale.T("form.editDebtSubtitle", "Actualiza la información de esta deuda.");
    public static string SaveChanges => GalnovexLocale.T("form.saveChanges", "Guardar cambios");
    /// <summary>
    /// The Tab* members label the expense form's tabs. TabClassification ("Clasificación") is
    /// separate from Classification, which carries the liquidity parenthetical.
    /// </summary>
    public static string TabInfo => GalnovexLocale.T("form.tabInfo", "Información");
    public static string TabClassification => GalnovexLocale.T("form.tabClassification", "Clasificación");
    public static string TabRecurrence => GalnovexLocale.T("form.tabRecurrence", "Recurrencia");
    public static string TabPayment => GalnovexLocale.T("form.tabPayment", "Pago");
    public static string TabFiles => GalnovexLocale.T("form.tabFiles", "Archivos");
    /// <summary>
    /// Eyebrow texts are upper-case literals, like the mobile titles.
    /// </summary>
    public static string MonthSummaryEyebrow => GalnovexLocale.T("form.monthSummaryEyebrow", "RESUMEN DEL MES");
    public static string MonthlyBudget => GalnovexLocale.T("form.monthlyBudget", "Presupuesto mensual");
    public static string SpentLabel => GalnovexLocale.T("form.spentLabel", "Gastado");
    public static string AvailableLabel => GalnovexLocale.T("form.availableLabel", "Disponible");
    public static string UsedLabel => GalnovexLocale.T("form.usedLabel", "Utilizado");
    /// <summary>
    /// The default starts in lower case with a preposition, so it is a trailing fragment meant to
    /// sit after a figure. A translation must work as a fragment too.
    /// </summary>
    public static string OfMonthlyBudget => GalnovexLocale.T("form.ofMonthlyBudget", "del presupuesto mensual");
    public static string ImpactPreviewEyebrow => GalnovexLocale.T("form.impactPreviewEyebrow", "VISTA PREVIA DEL IMPACTO");
    public static string MonthAvailable => GalnovexLocale.T("form.monthAvailable", "Disponible del mes");
    public static string CurrentAvailable => GalnovexLocale.T("form.currentAvailable", "Disponible actual");
    public static string ThisExpense => GalnovexLocale.T("form.thisExpense", "Este gasto");
    public static string AvailableAfter => GalnovexLocale.T("form.availableAfter", "Disponible después");
    public static string NextDueEyebrow => GalnovexLocale.T("form.nextDueEyebrow", "PRÓXIMO VENCIMIENTO");
    public static string Reminders => GalnovexLocale.T("form.reminders", "Recordatorios");
    public static string RemindersHint => GalnovexLocale.T("form.remindersHint", "Avisos antes del vencimiento");
    public static string InvoiceAttachment => GalnovexLocale.T("form.invoiceAttachment", "Factura, imagen, PDF o comprobante");
    public static string NoFileSelected => GalnovexLocale.T("form.noFileSelected", "Ningún archivo seleccionado");
    public static string SelectFile => GalnovexLocale.T("form.selectFile", "Seleccionar archivo");
    public static string ConfigureRecurrence => GalnovexLocale.T("form.configureRecurrence", "Configurar recurrencia");
    /// <summary>
    /// The tip title and body are two keys. RecurrenceTipBody holds the full advice sentence.
    /// </summary>
    public static string RecurrenceTipTitle => GalnovexLocale.T("form.recurrenceTipTitle", "Tip IA");
    public static string RecurrenceTipBody => GalnovexLocale.T("form.recurrenceTipBody",
        "Este gasto parece ser recurrente. Configura frecuencia y fechas para automatizar vencimientos.");
    public static string RecurrenceNotApplicable => GalnovexLocale.T("form.recurrenceNotApplicable", "Recurrencia no aplica");
    /// <summary>
    /// The curly quotes around “Gasto recurrente” are part of the literal and should match
    /// ExpenseNatureLabel("recurring") in each locale for the hint to make sense.
    /// </summary>
    public static string RecurrenceNotApplicableHint => GalnovexLocale.T("form.recurrenceNotApplicableHint",
        "Cambia la naturaleza a “Gasto recurrente” en Información.");
    /// <summary>
    /// The hint names "Capital Disponible Real" in title case as a term. A translation should match
    /// whatever that term is called elsewhere in the locale.
    /// </summary>
    public static string CommitsLiquidityHint => GalnovexLocale.T("form.commitsLiquidityHint",
        "Si está activo, este gasto pendiente resta del Capital Disponible Real aunque aún no esté pagado (p. ej. arriendo, servicios).");
    public static string ManageSuppliers => GalnovexLocale.T("form.manageSuppliers", "Administrar proveedores");
    public static string SuppliersHint => GalnovexLocale.T("form.suppliersHint", "Relación informativa.");
    public static string ManageFundsLink => GalnovexLocale.T("form.manageFundsLink", "Administrar fondos");
    /// <summary>
    /// The parenthetical separates funding source from income source in the user's mind. The
    /// distinction matters because IncomeSource and FundingSource are different fields.
    /// </summary>
    public static string FundingSourceHint => GalnovexLocale.T("form.fundingSourceHint", "De dónde sale el dinero (no la fuente de ingreso).");
    public static string FundVaultAccount => GalnovexLocale.T("form.fundVaultAccount", "Fondo, bóveda o cuenta");
    /// <summary>
    /// GeneralProject is the label for the project choice shown as "General". It is a separate key
    /// from any project name.
    /// </summary>
    public static string GeneralProject => GalnovexLocale.T("form.generalProject", "General");
    public static string NoGoalOptional => GalnovexLocale.T("form.noGoalOptional", "Sin objetivo (opcional)");
    public static string SelectPlaceholder => GalnovexLocale.T("form.selectPlaceholder", "Selecciona");
    public static string SelectDate => GalnovexLocale.T("form.selectDate", "Selecciona fecha");
    public static string ExpenseConceptExample => GalnovexLocale.T("form.expenseConceptExample", "Ej. Arriendo oficina");
    public static string SuppliersOptional => GalnovexLocale.T("form.suppliersOptional", "Proveedores (opcional)");
    /// <summary>
    /// The property name says CurrencyLabelText but the key is "form.currencyLabel". It is distinct
    /// from "form.currency" used by Currency.
    /// </summary>
    public static string CurrencyLabelText => GalnovexLocale.T("form.currencyLabel", "Moneda");
    /// <summary>
    /// The long id is formatted with the current culture's default integer format, which adds no
    /// group separators. For example, ExpenseNotFound(12345) gives "Gasto #12345 no encontrado."
    /// Translations must keep exactly one {0}.
    /// </summary>
    public static string ExpenseNotFound(long id) =>
        string.Format(GalnovexLocale.T("form.expenseNotFound", "Gasto #{0} no encontrado."), id);
    /// <summary>
    /// Same formatting as ExpenseNotFound. EditingExpense(42) gives "Editando gasto #42."
    /// </summary>
    public static string EditingExpense(long id) =>
        string.Format(GalnovexLocale.T("form.editingExpense", "Editando gasto #{0}."), id);
    /// <summary>
    /// The validation messages from here down to PaymentMethodSelectionRequired are full sentences
    /// ending with a period. The matching field labels are the *Required members above.
    /// </summary>
    public static string ConceptRequired => GalnovexLocale.T("form.conceptRequired", "El concepto o descripción es obligatorio.");
    public static string AmountMustBePositive => GalnovexLocale.T("form.amountMustBePositive", "El monto debe ser mayor que cero.");
    public static string SelectExpenseDate => GalnovexLocale.T("form.selectExpenseDate", "Selecciona la fecha del gasto.");
    public static string CategorySelectionRequired => GalnovexLocale.T("form.categorySelectionRequired", "Selecciona una categoría.");
    public static string SubcategorySelectionRequired => GalnovexLocale.T("form.subcategorySelectionRequired", "Selecciona una subcategoría.");
    public static string SelectRecurrenceFrequency => GalnovexLocale.T("form.selectRecurrenceFrequency", "Selecciona la frecuencia de la recurrencia.");
    public static string SelectRecurrenceStart => GalnovexLocale.T("form.selectRecurrenceStart", "Selecciona la fecha de inicio de la recurrencia.");
    public static string LinkedDebtSelectionRequired => GalnovexLocale.T("form.linkedDebtSelectionRequired", "Selecciona la deuda vinculada.");
    public static string PaymentMethodSelectionRequired => GalnovexLocale.T("form.paymentMethodSelectionRequired", "Selecciona un método de pago.");
    /// <summary>
    /// UpdatingExpense and RegisteringExpense end with the single ellipsis character "…", not three
    /// dots.
    /// </summary>
    public static string UpdatingExpense => GalnovexLocale.T("form.updatingExpense", "Actualizando…");
    public static string RegisteringExpense => GalnovexLocale.T("form.registeringExpense", "Registrando…");
    /// <summary>
    /// ExpenseUpdated(7) gives "Gasto #7 actualizado.". The same {0} rules as ExpenseNotFound
    /// apply.
    /// </summary>
    public static string ExpenseUpdated(long id) =>
        string.Format(GalnovexLocale.T("form.expenseUpdated", "Gasto #{0} actualizado."), id);
    /// <summary>
    /// ExpenseSaved takes the new id the same way. Its default sentence includes extra fixed
    /// wording after the id, which a translation may reword freely.
    /// </summary>
    public static string ExpenseSaved(long id) =>
        string.Format(GalnovexLocale.T("form.expenseSaved", "Gasto #{0} guardado en SQLite 1.x."), id);
    public static string NoRecurrenceDueHint => GalnovexLocale.T("form.noRecurrenceDueHint",
        "Sin recurrencia. Cambia la naturaleza a gasto recurrente para programar vencimientos.");
    /// <summary>
    /// EmptyCatalogOptional is the text for an optional picker whose list has no entries.
    /// </summary>
    public static string EmptyCatalogOptional => GalnovexLocale.T("form.emptyCatalogOptional", "Catálogo vacío (opcional).");
    /// <summary>
    /// "form.unspecifiedOptional" is read here and also by NoneFunding, so one translation of this
    /// key changes both members.
    /// </summary>
    public static string UnspecifiedOptional => GalnovexLocale.T("form.unspecifiedOptional", "Sin especificar (opcional)");

    // Debt form extras
    public static string DebtInfoSection => GalnovexLocale.T("form.debtInfoSection", "Información de la deuda");
    /// <summary>
    /// The debt-form hints from here down to InstallmentValueHint explain the fields labelled by
    /// Creditor, PrincipalAmount, RemainingBalance, InstallmentCount and InstallmentValue.
    /// </summary>
    public static string CreditorHint => GalnovexLocale.T("form.creditorHint", "Entidad o persona a quien debes");
    public static string PrincipalHint => GalnovexLocale.T("form.principalHint", "Monto total de la deuda");
    public static string RemainingHint => GalnovexLocale.T("form.remainingHint", "Saldo pendiente de pagar");
    public static string InstallmentsHint => GalnovexLocale.T("form.installmentsHint", "Total de cuotas pactadas");
    public static string InstallmentValueHint => GalnovexLocale.T("form.installmentValueHint", "Valor de cada cuota acordada");
    /// <summary>
    /// The tooltip says the rate may be annual or monthly, while AnnualInterest's label says
    /// annual. Translations should keep both texts as written.
    /// </summary>
    public static string InterestTooltip => GalnovexLocale.T("form.interestTooltip", "Tasa anual o mensual según el crédito.");
    public static string DatesLabel => GalnovexLocale.T("form.datesLabel", "Fechas");
    public static string DatesHint => GalnovexLocale.T("form.datesHint", "Fecha de adquisición, próximo pago y finalización estimada");
    public static string DebtSummaryTitle => GalnovexLocale.T("form.debtSummaryTitle", "Resumen de la deuda");
    public static string StillOwing => GalnovexLocale.T("form.stillOwing", "Aún por pagar");
    /// <summary>
    /// PaidUp and StillOwing are alternative status texts for the debt summary.
    /// </summary>
    public static string PaidUp => GalnovexLocale.T("form.paidUp", "Al día / liquidada");
    /// <summary>
    /// Both values arrive already formatted as strings. PaidOf("300.000", "1.000.000") gives "Has
    /// pagado 300.000 de 1.000.000". A translation may place {1} before {0} if its grammar needs
    /// it, but must not add {2}.
    /// </summary>
    public static string PaidOf(string paid, string principal) =>
        string.Format(GalnovexLocale.T("form.paidOf", "Has pagado {0} de {1}"), paid, principal);
    public static string WealthImpact => GalnovexLocale.T("form.wealthImpact", "Impacto en tu patrimonio");
    /// <summary>
    /// The amount is a preformatted string. LiabilityAdded("1.000.000") gives "Pasivo agregado:
    /// 1.000.000".
    /// </summary>
    public static string LiabilityAdded(string amount) =>
        string.Format(GalnovexLocale.T("form.liabilityAdded", "Pasivo agregado: {0}"), amount);
    /// <summary>
    /// Usually fed with RiskHigh, RiskMedium or RiskLow. RiskLabel(RiskHigh) gives "Riesgo: Alto"
    /// in the default text.
    /// </summary>
    public static string RiskLabel(string risk) =>
        string.Format(GalnovexLocale.T("form.riskLabel", "Riesgo: {0}"), risk);
    public static string EstimatedTime => GalnovexLocale.T("form.estimatedTime", "Tiempo estimado");
    public static string AnnualInterestLabel => GalnovexLocale.T("form.annualInterestLabel", "Interés anual");
    /// <summary>
    /// The percent sign follows the slot inside the template, so the caller passes the bare number.
    /// InterestEffectiveHint("1,2") gives "… mensual ≈ 1,2%".
    /// </summary>
    public static string InterestEffectiveHint(string monthly) =>
        string.Format(GalnovexLocale.T("form.interestEffectiveHint", "Interés efectivo anual · mensual ≈ {0}%"), monthly);
    /// <summary>
    /// The format call wraps a two-line template. ExtraPaymentTip("50.000") fills {0} with
    /// "50.000".
    /// </summary>
    public static string ExtraPaymentTip(string amount) =>
        string.Format(GalnovexLocale.T("form.extraPaymentTip",
            "Si pagas {0} adicionales cada mes, terminarás antes y podrías ahorrar en intereses."), amount);
    /// <summary>
    /// DefineInstallmentTip is the text to show instead of ExtraPaymentTip when there is no
    /// installment amount to compute with.
    /// </summary>
    public static string DefineInstallmentTip => GalnovexLocale.T("form.defineInstallmentTip",
        "Define una cuota para estimar el ahorro por pagos adicionales.");
    /// <summary>
    /// The text ends on the preposition "en", so it is a lead-in fragment. Its translation must
    /// still read correctly with whatever follows it.
    /// </summary>
    public static string ManageFundsIn => GalnovexLocale.T("form.manageFundsIn", "Administra tus fondos en");
    public static string CapitalFundsLink => GalnovexLocale.T("form.capitalFundsLink", "Fondos de capital");
    public static string PaymentFundOptional => GalnovexLocale.T("form.paymentFundOptional", "Fondo desde el que se paga (opcional)");
    public static string NotesPlaceholder => GalnovexLocale.T("form.notesPlaceholder", "Agrega notas o comentarios adicionales...");
    /// <summary>
    /// DebtNotFound takes no id, unlike ExpenseNotFound, so its message is generic.
    /// </summary>
    public static string DebtNotFound => GalnovexLocale.T("form.debtNotFound", "No se encontró el registro.");
    public static string CreditorRequired => GalnovexLocale.T("form.creditorRequired", "El acreedor es obligatorio.");
    public static string AmountsNonNegative => GalnovexLocale.T("form.amountsNonNegative", "Los montos no pueden ser negativos.");
    /// <summary>
    /// CouldNotSave and ValidationTitle are short titles with no trailing punctuation, suited to a
    /// dialog header.
    /// </summary>
    public static string CouldNotSave => GalnovexLocale.T("form.couldNotSave", "No se pudo guardar");
    public static string ValidationTitle => GalnovexLocale.T("form.validationTitle", "Validación");
    public static string DebtDialogTitle => GalnovexLocale.T("form.debtDialogTitle", "Deuda");
    /// <summary>
    /// The three risk words are masculine ("Alto", "Medio", "Bajo"), agreeing with "Riesgo" in
    /// RiskLabel.
    /// </summary>
    public static string RiskHigh => GalnovexLocale.T("form.riskHigh", "Alto");
    public static string RiskMedium => GalnovexLocale.T("form.riskMedium", "Medio");
    public static string RiskLow => GalnovexLocale.T("form.riskLow", "Bajo");
    /// <summary>
    /// The int is formatted like the ids above. EstimatedMonths(18) gives "18 meses". The same
    /// template is used for every count.
    /// </summary>
    public static string EstimatedMonths(int months) =>
        string.Format(GalnovexLocale.T("form.estimatedMonths", "{0} meses"), months);

    // Catalog domain labels
    public static string UnassignedFund => GalnovexLocale.T("form.unassignedFund", "Sin asignar");

    /// <summary>
    /// Reads "auth.freq." keys, not "form.". Any unmatched id falls to the monthly label: "daily",
    /// "Weekly" (matching is case-sensitive) and null all give "Mensual". RecurrenceFrequencyLabel
    /// returns an unmatched id unchanged, so "daily" gives "Diaria" there but "Mensual" here.
    /// </summary>
    public static string FrequencyLabel(string id) => id switch
    {
        "weekly" => GalnovexLocale.T("auth.freq.weekly", "Semanal"),
        "biweekly" => GalnovexLocale.T("auth.freq.biweekly", "Quincenal"),
        "monthly" => GalnovexLocale.T("auth.freq.monthly", "Mensual"),
        "annual" => GalnovexLocale.T("auth.freq.annual", "Anual"),
        _ => GalnovexLocale.T("auth.freq.monthly", "Mensual"),
    };

    /// <summary>
    /// The ids are lower-case Spanish words. "none" and the fallback arm read the same key, so
    /// FallbackLabel behaviour is identical for "none", null, "Gastos" (case differs) or any
    /// unknown id: each gives "Sin asignar".
    /// </summary>
    public static string DestinationLabel(string id) => id switch
    {
        "gastos" => GalnovexLocale.T("form.dest.expenses", "Gastos"),
        "deudas" => GalnovexLocale.T("form.dest.debts", "Deudas"),
        "patrimonio" => GalnovexLocale.T("form.dest.wealth", "Patrimonio"),
        "inversiones" => GalnovexLocale.T("form.dest.investments", "Inversiones"),
        "metas" => GalnovexLocale.T("form.dest.goals", "Metas"),
        "empresa" => GalnovexLocale.T("form.dest.business", "Empresa"),
        "caja" => GalnovexLocale.T("form.dest.cash", "Caja"),
        "none" => GalnovexLocale.T("form.dest.unassigned", "Sin asignar"),
        _ => GalnovexLocale.T("form.dest.unassigned", "Sin asignar"),
    };

    /// <summary>
    /// Uses the same id set as DestinationLabel with "Hint" keys. Keep both switches in step, or a
    /// destination could get its own label paired with the unassigned hint.
    /// </summary>
    public static string DestinationHintText(string id) => id switch
    {
        "gastos" => GalnovexLocale.T("form.dest.expensesHint", "Gastos mensuales"),
        "deudas" => GalnovexLocale.T("form.dest.debtsHint", "Pago de deudas"),
        "patrimonio" => GalnovexLocale.T("form.dest.wealthHint", "Construir patrimonio"),
        "inversiones" => GalnovexLocale.T("form.dest.investmentsHint", "Invertir y crecer"),
        "metas" => GalnovexLocale.T("form.dest.goalsHint", "Cumplir objetivos"),
        "empresa" => GalnovexLocale.T("form.dest.businessHint", "Capital operativo"),
        "caja" => GalnovexLocale.T("form.dest.cashHint", "Ahorro disponible"),
        "none" => GalnovexLocale.T("form.dest.unassignedHint", "Clasificar después"),
        _ => GalnovexLocale.T("form.dest.unassignedHint", "Clasificar después"),
    };

    // Hábito form
    public static string NewHabitTitle => GalnovexLocale.T("form.newHabitTitle", "Nuevo hábito");
    /// <summary>
    /// The habit titles and CreateHabitButton are separate keys from the generic EditLabel and
    /// NewLabel below.
    /// </summary>
    public static string EditHabitTitle => GalnovexLocale.T("form.editHabitTitle", "Editar hábito");
    public static string CreateHabitButton => GalnovexLocale.T("form.createHabitButton", "Crear hábito");

    // Common dialog chrome
    public static string EditLabel => GalnovexLocale.T("form.editLabel", "Editar");
    public static string NewLabel => GalnovexLocale.T("form.newLabel", "Nuevo");
    /// <summary>
    /// ProjectName and OperationalStatus label the project dialog. StatusLabel is the shorter
    /// generic "Estado".
    /// </summary>
    public static string ProjectName => GalnovexLocale.T("form.projectName", "Nombre del proyecto");
    public static string OperationalStatus => GalnovexLocale.T("form.operationalStatus", "Estado operativo");
    public static string StatusLabel => GalnovexLocale.T("form.statusLabel", "Estado");
    /// <summary>
    /// The goal members mirror the fund members below: eyebrow, title and button for both create
    /// and edit.
    /// </summary>
    public static string NewGoalEyebrow => GalnovexLocale.T("form.newGoalEyebrow", "NUEVO OBJETIVO");
    public static string EditGoalEyebrow => GalnovexLocale.T("form.editGoalEyebrow", "EDITAR OBJETIVO");
    public static string CreateGoalTitle => GalnovexLocale.T("form.createGoalTitle", "Crear objetivo financiero");
    public static string UpdateGoalTitle => GalnovexLocale.T("form.updateGoalTitle", "Actualizar objetivo financiero");
    public static string CreateGoalButton => GalnovexLocale.T("form.createGoalButton", "Crear objetivo");
    /// <summary>
    /// AssociatedCapitalFund capitalises "Capital" in the default. CapitalFund ("Fondo de capital")
    /// is a separate key with different casing.
    /// </summary>
    public static string AssociatedCapitalFund => GalnovexLocale.T("form.associatedCapitalFund", "Fondo de Capital asociado");
    public static string NewFundEyebrow => GalnovexLocale.T("form.newFundEyebrow", "NUEVO FONDO");
    public static string EditFundEyebrow => GalnovexLocale.T("form.editFundEyebrow", "EDITAR FONDO");
    public static string CreateFundTitle => GalnovexLocale.T("form.createFundTitle", "Crear fondo de capital");
    public static string UpdateFundTitle => GalnovexLocale.T("form.updateFundTitle", "Actualizar fondo de capital");
    public static string CreateFundButton => GalnovexLocale.T("form.createFundButton", "Crear fondo");
    /// <summary>
    /// CreateProjectButton is the counterpart of SaveProject ("Guardar proyecto"). Both exist under
    /// distinct keys.
    /// </summary>
    public static string CreateProjectButton => GalnovexLocale.T("form.createProjectButton", "Crear proyecto");

    // Expense/recurrence labels
    public static string RecurrenceFrequencyLabel(string id) => id switch
    {
        "daily" => GalnovexLocale.T("form.freq.daily", "Diaria"),
        "weekly" => GalnovexLocale.T("form.freq.weekly", "Semanal"),
        "biweekly" => GalnovexLocale.T("form.freq.biweekly", "Quincenal"),
        "monthly" => GalnovexLocale.T("form.freq.monthly", "Mensual"),
        "quarterly" => GalnovexLocale.T("form.freq.quarterly", "Trimestral"),
        "semiannual" => GalnovexLocale.T("form.freq.semiannual", "Semestral"),
        "annual" => GalnovexLocale.T("form.freq.annual", "Anual"),
        _ => id,
    };

    /// <summary>
    /// Like RecurrenceFrequencyLabel, an unmatched id comes back unchanged, and null returns null.
    /// "investment" reads "form.class.investment", the same key ExpenseClassificationLabel uses, so
    /// one translation serves both maps.
    /// </summary>
    public static string ExpenseNatureLabel(string id) => id switch
    {
        "one_time" => GalnovexLocale.T("form.nature.oneTime", "Gasto único"),
        "recurring" => GalnovexLocale.T("form.nature.recurring", "Gasto recurrente"),
        "debt_installment" => GalnovexLocale.T("form.nature.debtInstallment", "Cuota de deuda"),
        "investment" => GalnovexLocale.T("form.class.investment", "Inversión"),
        _ => id,
    };

    /// <summary>
    /// The labels do not echo their ids: "necessary" becomes "Gasto Básico Mensual" and "luxury"
    /// becomes "Gasto Extraordinario". "wealth" borrows "form.dest.wealth" from DestinationLabel's
    /// "patrimonio" case, so translating that key changes both.
    /// </summary>
    public static string ExpenseClassificationLabel(string id) => id switch
    {
        "necessary" => GalnovexLocale.T("form.class.necessary", "Gasto Básico Mensual"),
        "variable" => GalnovexLocale.T("form.class.variable", "Gasto Variable"),
        "luxury" => GalnovexLocale.T("form.class.luxury", "Gasto Extraordinario"),
        "investment" => GalnovexLocale.T("form.class.investment", "Inversión"),
        "wealth" => GalnovexLocale.T("form.dest.wealth", "Patrimonio"),
        "emergency" => GalnovexLocale.T("form.class.emergency", "Emergencia"),
        _ => id,
    };

    /// <summary>
    /// Case order does not matter for constant patterns, so "critical" being listed last has no
    /// effect. "medium" uses "form.priority.medium", separate from DifficultyLabel's
    /// "form.difficulty.medium", although both default to "Media".
    /// </summary>
    public static string PriorityLabel(string id) => id switch
    {
        "high" => GalnovexLocale.T("form.priority.high", "Alta"),
        "medium" => GalnovexLocale.T("form.priority.medium", "Media"),
        "low" => GalnovexLocale.T("form.priority.low", "Baja"),
        "critical" => GalnovexLocale.T("form.priority.critical", "Crítica"),
        _ => id,
    };

    /// <summary>
    /// DebtStatusLabel("overdue") gives "Vencida". An unknown status such as "closed" is returned
    /// as "closed".
    /// </summary>
    public static string DebtStatusLabel(string id) => id switch
    {
        "active" => GalnovexLocale.T("form.debtStatus.active", "Activa"),
        "paid" => GalnovexLocale.T("form.debtStatus.paid", "Pagada"),
        "overdue" => GalnovexLocale.T("form.debtStatus.overdue", "Vencida"),
        "refinanced" => GalnovexLocale.T("form.debtStatus.refinanced", "Refinanciada"),
        _ => id,
    };

    /// <summary>
    /// Only "active" and "suspended" are mapped. Any other recurrence status string passes through
    /// untouched.
    /// </summary>
    public static string RecurrenceStatusLabel(string id) => id switch
    {
        "active" => GalnovexLocale.T("form.recurrence.active", "Activa"),
        "suspended" => GalnovexLocale.T("form.recurrence.suspended", "Suspendida"),
        _ => id,
    };

    /// <summary>
    /// "custom" reads "form.habit.customTime" here but "form.habit.custom" in HabitFrequencyLabel.
    /// The same id gets different text depending on which map is used.
    /// </summary>
    public static string HabitTimeOfDayLabel(string id) => id switch
    {
        "dawn" => GalnovexLocale.T("form.habit.dawn", "Madrugada"),
        "morning" => GalnovexLocale.T("form.habit.morning", "Mañana"),
        "noon" => GalnovexLocale.T("form.habit.noon", "Mediodía"),
        "afternoon" => GalnovexLocale.T("form.habit.afternoon", "Tarde"),
        "night" => GalnovexLocale.T("form.habit.night", "Noche"),
        "custom" => GalnovexLocale.T("form.habit.customTime", "Hora personalizada"),
        _ => id,
    };

    /// <summary>
    /// An unmatched frequency such as "daily" is returned as "daily". This map does not fall back
    /// to "everyday".
    /// </summary>
    public static string HabitFrequencyLabel(string id) => id switch
    {
        "everyday" => GalnovexLocale.T("form.habit.everyday", "Todos los días"),
        "weekdays" => GalnovexLocale.T("form.habit.weekdays", "Solo días laborales"),
        "weekend" => GalnovexLocale.T("form.habit.weekend", "Solo fines de semana"),
        "custom" => GalnovexLocale.T("form.habit.custom", "Personalizado"),
        _ => id,
    };

    /// <summary>
    /// Ids are strings "1" to "7" with "1" for Monday and "7" for Sunday. DayOfWeek numbers Sunday
    /// as 0, so ((int)DayOfWeek.Sunday).ToString() yields "0", which is returned unchanged rather
    /// than mapped to "Domingo". Monday through Saturday line up.
    /// </summary>
    public static string WeekdayLabel(string id) => id switch
    {
        "1" => GalnovexLocale.T("form.weekday.monday", "Lunes"),
        "2" => GalnovexLocale.T("form.weekday.tuesday", "Martes"),
        "3" => GalnovexLocale.T("form.weekday.wednesday", "Miércoles"),
        "4" => GalnovexLocale.T("form.weekday.thursday", "Jueves"),
        "5" => GalnovexLocale.T("form.weekday.friday", "Viernes"),
        "6" => GalnovexLocale.T("form.weekday.saturday", "Sábado"),
        "7" => GalnovexLocale.T("form.weekday.sunday", "Domingo"),
        _ => id,
    };

    /// <summary>
    /// DifficultyLabel("hard") gives "Difícil". Any other value, including upper-case "Hard", is
    /// returned as given.
    /// </summary>
    public static string DifficultyLabel(string id) => id switch
    {
        "easy" => GalnovexLocale.T("form.difficulty.easy", "Fácil"),
        "medium" => GalnovexLocale.T("form.difficulty.medium", "Media"),
        "hard" => GalnovexLocale.T("form.difficulty.hard", "Difícil"),
        _ => id,
    };

    /// <summary>
    /// The parentheses are part of the default text, unlike NoneOrigin and NoneFunding, which use a
    /// trailing "(opcional)".
    /// </summary>
    public static string NoneMethod => GalnovexLocale.T("form.noneMethod", "(Sin método)");
    /// <summary>
    /// Same default as NoOrigin but read from "form.noneOrigin". Translate both keys.
    /// </summary>
    public static string NoneOrigin => GalnovexLocale.T("form.noneOrigin", "Sin origen (opcional)");
    /// <summary>
    /// Reads "form.unspecifiedOptional", the key also read by UnspecifiedOptional, so the two
    /// properties always return the same text.
    /// </summary>
    public static string NoneFunding => GalnovexLocale.T("form.unspecifiedOptional", "Sin especificar (opcional)");
    /// <summary>
    /// These placeholders belong to the goal and fund dialogs whose titles and buttons are defined
    /// above.
    /// </summary>
    public static string GoalDescribePlaceholder => GalnovexLocale.T("form.goalDescribePlaceholder", "Describe qué quieres lograr");
    public static string FundNamePlaceholder => GalnovexLocale.T("form.fundNamePlaceholder", "Nombre del fondo");
    public static string FundPurposePlaceholder => GalnovexLocale.T("form.fundPurposePlaceholder", "¿Para qué usas este fondo?");

    // Shared chrome
    public static string CloseTooltip => GalnovexLocale.T("form.closeTooltip", "Cerrar");
    /// <summary>
    /// CloseAria has longer text than CloseTooltip's "Cerrar" and its own key, so the two can be
    /// translated to different lengths.
    /// </summary>
    public static string CloseAria => GalnovexLocale.T("form.closeAria", "Cerrar formulario");
}
