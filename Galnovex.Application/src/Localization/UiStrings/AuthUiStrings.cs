/*
 * Supplies the user-facing text for the login, registration, trial, license, password recovery,
 * backup restore, device linking, initial setup and onboarding wizard screens. Plain properties
 * return one looked-up string each. The methods first look up a composite format template and then
 * fill it with caller-supplied values through string.Format. The class keeps no state, and every
 * lookup goes through GalnovexLocale.T, so callers have no call order to respect. Most keys use
 * the auth prefix; a few use the onboarding and common prefixes.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Strings de pantallas de autenticación: login, registro, deep links (QR)
/// y wizard de bienvenida (guía main).
/// </summary>
public static class AuthUiStrings
{
    /// <summary>
    /// Every property calls GalnovexLocale.T each time it is read, so switching language takes
    /// effect on the next read without a restart. The second argument is the Spanish default that
    /// is used when the active language has no entry for the key.
    /// </summary>
    public static string BrandSubtitle => GalnovexLocale.T("auth.brandSubtitle", "CRECIMIENTO PATRIMONIAL");
    /// <summary>
    /// Eyebrow, title and lead members come in sets for each flow: login, register, trial, license,
    /// recovery, restore and initial setup. Each member has its own key, so translating one flow's
    /// header leaves the other flows unchanged even where the defaults read alike.
    /// </summary>
    public static string LoginEyebrow => GalnovexLocale.T("auth.loginEyebrow", "ACCESO EJECUTIVO");
    public static string LoginTitle => GalnovexLocale.T("auth.loginTitle", "Tu patrimonio, con claridad.");
    /// <summary>
    /// This default says data stays on this computer. RegisterLead, TrialLead, ForgotPasswordLead,
    /// TrialContinuationProgressFallback and WizardBackupLead make the same statement in their own
    /// defaults. Changing that wording means editing each of these texts separately.
    /// </summary>
    public static string LoginLead => GalnovexLocale.T("auth.loginLead", "Ingresa para revisar capital, flujo, deudas, proyectos y decisiones. Todo queda en este equipo.");
    /// <summary>
    /// Property names and keys follow no single rule. LoginButton reads auth.login and
    /// RegisterButton reads auth.register, so a search of translation entries by property name will
    /// miss some of them.
    /// </summary>
    public static string LoginButton => GalnovexLocale.T("auth.login", "Iniciar sesión");
    public static string LoginInvalid => GalnovexLocale.T("auth.loginInvalid", "Credenciales inválidas.");
    public static string RegisterButton => GalnovexLocale.T("auth.register", "Crear cuenta");
    /// <summary>
    /// The default matches RegisterButton's text in capitals, but it is a separate key, so the
    /// eyebrow and the button can be translated differently.
    /// </summary>
    public static string RegisterEyebrow => GalnovexLocale.T("auth.registerEyebrow", "CREAR CUENTA");
    public static string RegisterTitle => GalnovexLocale.T("auth.registerTitle", "Registra tu acceso ejecutivo.");
    public static string RegisterLead => GalnovexLocale.T("auth.registerLead", "Tu usuario y contraseña se guardan solo en este equipo. No se usa internet.");
    public static string RegisterAndEnter => GalnovexLocale.T("auth.registerAndEnter", "Crear cuenta y entrar");
    public static string RegisterFailed => GalnovexLocale.T("auth.registerFailed", "No se pudo crear la cuenta.");
    public static string HaveAccount => GalnovexLocale.T("auth.haveAccount", "¿Ya tienes cuenta?");
    public static string NoAccount => GalnovexLocale.T("auth.noAccount", "¿No tienes cuenta?");

    /// <summary>
    /// WizardWelcomeTitle has the same default but reads onboarding.title.1. A translation entered
    /// under one of the two keys does not change the other.
    /// </summary>
    public static string WelcomeTitle => GalnovexLocale.T("auth.welcome", "Bienvenido a Galnedor365");
    public static string StartFromScratch => GalnovexLocale.T("auth.startFromScratch", "Empezar desde cero");
    public static string RestoreBackup => GalnovexLocale.T("auth.restoreBackup", "Restaurar copia de seguridad");
    public static string LinkMobile => GalnovexLocale.T("auth.linkMobile", "Vincular móvil");
    public static string LinkDesktop => GalnovexLocale.T("auth.linkDesktop", "Vincular con Desktop");
    public static string ScanQr => GalnovexLocale.T("auth.scanQr", "Escanea el código QR");
    public static string ShowQr => GalnovexLocale.T("auth.showQr", "Mostrar código QR");
    public static string TrialTitle => GalnovexLocale.T("auth.trialTitle", "Prueba gratuita");
    /// <summary>
    /// Uppercase defaults for brand subtitles and eyebrows are stored already capitalised. Nothing
    /// here converts case, so each translation must supply its own capitals.
    /// </summary>
    public static string TrialBrandSubtitle => GalnovexLocale.T("auth.trialBrandSubtitle", "PRUEBA GRATUITA");
    public static string TrialEyebrow => GalnovexLocale.T("auth.trialEyebrow", "ACCESO GALNEDOR365");
    public static string TrialHeadline => GalnovexLocale.T("auth.trialHeadline", "Prueba Galnedor365 gratis");
    /// <summary>
    /// The trial length appears as literal text in this default and again in TrialBrand5Days. Each
    /// of the two carries the number on its own.
    /// </summary>
    public static string TrialLead => GalnovexLocale.T("auth.trialLead", "5 días para conocer la app. Usa el mismo nombre y correo que en tu cuenta local. Tus datos permanecen en este equipo.");
    public static string TrialStart => GalnovexLocale.T("auth.trialStart", "Empezar prueba gratuita");
    public static string TrialStartFailed => GalnovexLocale.T("auth.trialStartFailed", "No se pudo iniciar la prueba gratuita.");
    public static string LicenseBrandSubtitle => GalnovexLocale.T("auth.licenseBrandSubtitle", "LICENCIA");
    public static string LicenseEyebrow => GalnovexLocale.T("auth.licenseEyebrow", "LICENCIA GALNEDOR365");
    public static string LicenseHeadline => GalnovexLocale.T("auth.licenseHeadline", "Activa tu licencia");
    /// <summary>
    /// The key pattern appears as literal text here and in LicensePlaceholder. A different license
    /// key format needs both defaults and their translations edited.
    /// </summary>
    public static string LicenseLead => GalnovexLocale.T("auth.licenseLead", "Introduce tu clave GALNOVEX-XXXX-XXXX-XXXX para desbloquear el acceso completo.");
    public static string LicenseTitle => GalnovexLocale.T("auth.licenseTitle", "Activar licencia");
    public static string LicenseKey => GalnovexLocale.T("auth.licenseKey", "Licencia");
    /// <summary>
    /// Only the displayed hint comes from here. Nothing in this class parses or validates an
    /// entered key against this pattern.
    /// </summary>
    public static string LicensePlaceholder => GalnovexLocale.T("auth.licensePlaceholder", "GALNOVEX-XXXX-XXXX-XXXX");
    public static string LicenseActivateButton => GalnovexLocale.T("auth.licenseActivateButton", "Activar Galnedor365");
    public static string LicenseActivateFailed => GalnovexLocale.T("auth.licenseActivateFailed", "No se pudo activar la licencia.");
    public static string HaveLicenseLink => GalnovexLocale.T("auth.haveLicenseLink", "¿Ya tienes licencia? Actívala aquí");
    public static string BackToTrialLink => GalnovexLocale.T("auth.backToTrialLink", "Volver a prueba gratuita");
    public static string Activate => GalnovexLocale.T("auth.activate", "Activar");
    public static string TrialExpired => GalnovexLocale.T("auth.trialExpired", "Tu prueba gratuita ha finalizado.");
    public static string EnterApp => GalnovexLocale.T("auth.enterApp", "Entrar a Galnovex365");
    public static string RememberSession => GalnovexLocale.T("auth.rememberSession", "Mantener sesión activa");

    public static string ForgotPassword => GalnovexLocale.T("auth.forgotPassword", "¿Olvidaste tu contraseña?");
    public static string ForgotPasswordEyebrow => GalnovexLocale.T("auth.forgotPasswordEyebrow", "RECUPERACIÓN");
    public static string ForgotPasswordTitle => GalnovexLocale.T("auth.forgotPasswordTitle", "Restaurar acceso");
    /// <summary>
    /// The recovery key name appears as literal text here, in RecoveryKeyLabel, in
    /// RecoveryKeyPlaceholder and in DeviceLinkFntyMissing. These defaults have to be renamed
    /// together to stay consistent.
    /// </summary>
    public static string ForgotPasswordLead => GalnovexLocale.T("auth.forgotPasswordLead", "Usa tu correo y tu Clave de Recuperación FNTY. Solo se cambia la contraseña: tus datos financieros se conservan en este equipo.");
    public static string RecoveryKeyLabel => GalnovexLocale.T("auth.recoveryKeyLabel", "Clave de Recuperación FNTY");
    /// <summary>
    /// The default ends in a single ellipsis character rather than three dots. DeviceLinkWaiting,
    /// InitialSetupSearchCountry and several wizard placeholders use the same character.
    /// </summary>
    public static string RecoveryKeyPlaceholder => GalnovexLocale.T("auth.recoveryKeyPlaceholder", "FNTY-XXXX-XXXX-…");
    public static string NewPassword => GalnovexLocale.T("auth.newPassword", "Nueva contraseña");
    public static string ResetPasswordButton => GalnovexLocale.T("auth.resetPasswordButton", "Guardar nueva contraseña");
    /// <summary>
    /// The reassurance that data was kept is part of the message text only. This member does not
    /// check or report what a reset actually changed.
    /// </summary>
    public static string ResetPasswordSuccess => GalnovexLocale.T("auth.resetPasswordSuccess", "Contraseña actualizada. Ya puedes iniciar sesión. Tus datos no se borraron.");
    /// <summary>
    /// RestoreBackToLogin has an identical default, arrow included, under its own key. The two
    /// links can therefore be translated independently.
    /// </summary>
    public static string BackToLogin => GalnovexLocale.T("auth.backToLogin", "← Volver al inicio de sesión");
    public static string ConfirmPassword => GalnovexLocale.T("auth.confirmPassword", "Confirmar contraseña");
    public static string FullName => GalnovexLocale.T("auth.fullName", "Nombre completo");
    public static string CompanyOptional => GalnovexLocale.T("auth.companyOptional", "Empresa (opcional)");
    public static string PostAuthChoiceTitle => GalnovexLocale.T("auth.postAuthChoiceTitle", "¿Cómo quieres continuar?");
    public static string PostAuthTrial => GalnovexLocale.T("auth.postAuthTrial", "Probar gratis");
    public static string PostAuthLicense => GalnovexLocale.T("auth.postAuthLicense", "Tengo licencia");
    public static string DeviceLinkTitle => GalnovexLocale.T("auth.deviceLinkTitle", "Sincronizar dispositivo");
    public static string DeviceLinkLead => GalnovexLocale.T("auth.deviceLinkLead", "Escanea el QR desde la app móvil o ingresa el código mostrado en Desktop.");
    public static string DeviceLinkWaiting => GalnovexLocale.T("auth.deviceLinkWaiting", "Esperando vinculación…");
    public static string DeviceLinkSuccess => GalnovexLocale.T("auth.deviceLinkSuccess", "Dispositivo vinculado correctamente.");
    /// <summary>
    /// The lookup uses the common.localMode key, so a translation for this footer is entered under
    /// the common prefix, not under auth.
    /// </summary>
    public static string VersionFooter => GalnovexLocale.T("common.localMode", "Galnedor365 · Modo local");
    /// <summary>
    /// Only one argument is passed to string.Format. A translated template may use {0} for the
    /// version but no higher index, because string.Format throws FormatException for a missing
    /// argument index or for unescaped braces.
    /// </summary>
    public static string VersionFooterWithVersion(string version) =>
        string.Format(GalnovexLocale.T("auth.versionFooter", "Galnedor365 · Modo local · Datos en este equipo"), version);
    public static string InvalidSession => GalnovexLocale.T("auth.invalidSession", "Sesión no válida. Vuelve a iniciar sesión.");
    public static string AuthHostUnavailable => GalnovexLocale.T("auth.authHostUnavailable", "Auth host no disponible.");
    public static string TrialContinuationBrand => GalnovexLocale.T("auth.trialContinuationBrand", "CONTINUIDAD");
    public static string TrialContinuationEyebrow => GalnovexLocale.T("auth.trialContinuationEyebrow", "TU CAMINO");
    public static string TrialContinuationTitle => GalnovexLocale.T("auth.trialContinuationTitle", "Tu camino ya comenzó.");
    public static string TrialContinuationLead => GalnovexLocale.T("auth.trialContinuationLead", "Durante estos días no solo conociste Galnedor365. Empezaste a conocer mejor tus propias finanzas.");
    public static string TrialContinuationProgressFallback => GalnovexLocale.T("auth.trialContinuationProgressFallback", "Tu información permanece en este equipo. Puedes continuar donde lo dejaste.");
    public static string TrialContinuationBuildEyebrow => GalnovexLocale.T("auth.trialContinuationBuildEyebrow", "SIGUE CONSTRUYENDO");
    public static string TrialContinuationBuildTitle => GalnovexLocale.T("auth.trialContinuationBuildTitle", "Ahora puedes seguir construyendo sobre lo que comenzaste.");
    public static string TrialContinuationBuildLead => GalnovexLocale.T("auth.trialContinuationBuildLead", "Organizar tu dinero es el comienzo. Construir tu patrimonio es el objetivo.");
    public static string TrialContinuationMoreTitle => GalnovexLocale.T("auth.trialContinuationMoreTitle", "Más que controlar tus gastos.");
    public static string TrialContinuationMoreLead => GalnovexLocale.T("auth.trialContinuationMoreLead", "Galnedor365 te ayuda a entender tu dinero, organizar tus objetivos y construir una visión más completa de tu patrimonio.");
    public static string TrialContinuationProductTagline => GalnovexLocale.T("auth.trialContinuationProductTagline", "Continúa construyendo tu sistema financiero.");
    /// <summary>
    /// This property does no price lookup and inserts no value. It returns the looked-up text
    /// exactly as stored, the same way the plain properties do.
    /// </summary>
    public static string TrialContinuationPriceFallback => GalnovexLocale.T("auth.trialContinuationPriceFallback", "Precio en tienda.example/comprar");
    public static string TrialContinuationPurchaseNote => GalnovexLocale.T("auth.trialContinuationPurchaseNote", "Compra única · Sin suscripción mensual.");
    /// <summary>
    /// BuyLicenseButton has the same default under a different key, so the two purchase buttons can
    /// carry different translations.
    /// </summary>
    public static string TrialContinuationPurchaseButton => GalnovexLocale.T("auth.trialContinuationPurchaseButton", "Comprar licencia");
    public static string TrialContinuationHowItWorks => GalnovexLocale.T("auth.trialContinuationHowItWorks", "Ver cómo funciona");
    public static string TrialContinuationHaveLicense => GalnovexLocale.T("auth.trialContinuationHaveLicense", "Ya tengo licencia");
    public static string TrialContinuationPurchaseOpenFailed => GalnovexLocale.T("auth.trialContinuationPurchaseOpenFailed", "No se pudo abrir la página de compra.");
    public static string TrialContinuationBrowserOpenFailed => GalnovexLocale.T("auth.trialContinuationBrowserOpenFailed", "No se pudo abrir el navegador.");
    public static string BuyLicenseButton => GalnovexLocale.T("auth.buyLicenseButton", "Comprar licencia");
    public static string BuyLicenseLink => GalnovexLocale.T("auth.buyLicenseLink", "Comprar licencia en la web");
    /// <summary>
    /// The default matches ForgotPasswordEyebrow's text, but the key is separate, so restore and
    /// password recovery can be labelled differently.
    /// </summary>
    public static string RestoreBrandSubtitle => GalnovexLocale.T("auth.restoreBrandSubtitle", "RECUPERACIÓN");
    public static string RestoreEyebrow => GalnovexLocale.T("auth.restoreEyebrow", "RECUPERACIÓN SEGURA");
    public static string RestoreTitle => GalnovexLocale.T("auth.restoreTitle", "¿Dónde está tu Proyecto?");
    /// <summary>
    /// The backup file name is literal text here and in RestoreModeLocalLead, and
    /// PostAuthRestoreLocalSub names the same extension. These defaults must agree with one
    /// another.
    /// </summary>
    public static string RestoreLead => GalnovexLocale.T("auth.restoreLead", "Selecciona el archivo Proyecto365.p365 desde este equipo. Validamos la copia, migraremos el esquema si hace falta y restauramos tus datos.");
    public static string RestoreModeNewTitle => GalnovexLocale.T("auth.restoreModeNewTitle", "Crear proyecto nuevo");
    public static string RestoreModeNewLead => GalnovexLocale.T("auth.restoreModeNewLead", "Empieza desde cero con una cuenta nueva.");
    public static string RestoreModeLocalTitle => GalnovexLocale.T("auth.restoreModeLocalTitle", "Archivo local");
    public static string RestoreModeLocalLead => GalnovexLocale.T("auth.restoreModeLocalLead", "Selecciona Proyecto365.p365 desde tu equipo.");
    public static string RestoreBackupFileLabel => GalnovexLocale.T("auth.restoreBackupFileLabel", "Archivo de respaldo");
    public static string RestoreNoFileSelected => GalnovexLocale.T("auth.restoreNoFileSelected", "Ningún archivo seleccionado");
    public static string RestoreAndContinue => GalnovexLocale.T("auth.restoreAndContinue", "Restaurar y continuar");
    public static string RestoreCreateProject => GalnovexLocale.T("auth.restoreCreateProject", "Crear mi Proyecto");
    /// <summary>
    /// BackToLogin has the same default, so changing only one of the two defaults leaves the two
    /// links showing different text.
    /// </summary>
    public static string RestoreBackToLogin => GalnovexLocale.T("auth.restoreBackToLogin", "← Volver al inicio de sesión");
    public static string RestoreSuccess => GalnovexLocale.T("auth.restoreSuccess", "Proyecto restaurado. Continúa con el inicio de sesión.");

    /// <summary>
    /// The four values are inserted as given, already formatted by the caller. For example, version
    /// "2", created "ayer", rows "120" and compatibility "OK" give "v2 · ayer · 120 registros ·
    /// OK". A translated template must keep indices 0 to 3 and no higher.
    /// </summary>
    public static string RestoreInspectSummary(string version, string created, string rows, string compatibility) =>
        string.Format(
            GalnovexLocale.T("auth.restoreInspectSummary", "v{0} · {1} · {2} registros · {3}"),
            version,
            created,
            rows,
            compatibility);
    public static string InitialSetupEyebrow => GalnovexLocale.T("auth.initialSetupEyebrow", "CONFIGURACIÓN INICIAL");
    public static string InitialSetupSubtitle => GalnovexLocale.T("auth.initialSetupSubtitle", "Vamos a configurar tu país y moneda principal. Toda la app usará esa moneda base.");
    /// <summary>
    /// The step count and the step names are literal text in this default. Nothing here reads the
    /// real number of setup steps.
    /// </summary>
    public static string InitialSetupWelcomeLead => GalnovexLocale.T("auth.initialSetupWelcomeLead", "En 4 pasos: bienvenida, país, moneda y confirmación. Puedes cambiar la moneda después en Configuración.");
    public static string InitialSetupBegin => GalnovexLocale.T("auth.initialSetupBegin", "Comenzar");
    public static string InitialSetupCountryTitle => GalnovexLocale.T("auth.initialSetupCountryTitle", "¿En qué país operas?");
    public static string InitialSetupCurrencyTitle => GalnovexLocale.T("auth.initialSetupCurrencyTitle", "Elige tu moneda principal");
    public static string InitialSetupConfirmTitle => GalnovexLocale.T("auth.initialSetupConfirmTitle", "Confirma tu configuración");
    public static string InitialSetupSearchCountry => GalnovexLocale.T("auth.initialSetupSearchCountry", "Buscar país…");
    public static string InitialSetupSearchCurrency => GalnovexLocale.T("auth.initialSetupSearchCurrency", "Buscar moneda…");
    public static string InitialSetupFinishAndEnter => GalnovexLocale.T("auth.initialSetupFinishAndEnter", "Finalizar y entrar");
    public static string InitialSetupSelectCountry => GalnovexLocale.T("auth.initialSetupSelectCountry", "Selecciona un país.");
    public static string InitialSetupSelectCurrency => GalnovexLocale.T("auth.initialSetupSelectCurrency", "Selecciona una moneda.");

    /// <summary>
    /// The \n escapes put the country and currency lines on separate lines, followed by a blank
    /// line and then the module list. For example, the lines from InitialSetupCountryLine and
    /// InitialSetupCurrencyLine go first, then the fixed sentence. The module names are literal
    /// text in the template.
    /// </summary>
    public static string InitialSetupSummary(string countryLine, string currencyLine) =>
        string.Format(
            GalnovexLocale.T("auth.initialSetupSummary", "{0}\n{1}\n\nDashboard, Ingresos, Gastos, Patrimonio, Trading, Proyectos, Reportes y CEO usarán esta moneda."),
            countryLine,
            currencyLine);

    /// <summary>
    /// Arguments go in the order flag, name, code. For example, flag "🇨🇴", name "Colombia" and code
    /// "CO" give "País: 🇨🇴 Colombia (CO)". InitialSetupCurrencyLine uses a different order, so
    /// callers must match each signature.
    /// </summary>
    public static string InitialSetupCountryLine(string flag, string name, string code) =>
        string.Format(
            GalnovexLocale.T("auth.initialSetupCountryLine", "País: {0} {1} ({2})"),
            flag,
            name,
            code);

    /// <summary>
    /// Here the order is flag, code, name, which differs from the country line. For example, "🇨🇴",
    /// "COP" and "Peso colombiano" give "Moneda base: 🇨🇴 COP — Peso colombiano".
    /// </summary>
    public static string InitialSetupCurrencyLine(string flag, string code, string name) =>
        string.Format(
            GalnovexLocale.T("auth.initialSetupCurrencyLine", "Moneda base: {0} {1} — {2}"),
            flag,
            code,
            name);

    /// <summary>
    /// Index {0} appears twice, so the currency is printed before both amounts. A literal $ sits in
    /// front of each amount, and two spaces surround the middle dot. For example, "COP", "1.000"
    /// and "5.000" give "Vista previa: COP $1.000  ·  patrimonio COP $5.000".
    /// </summary>
    public static string InitialSetupPreview(string currency, string capital, string netWorth) =>
        string.Format(
            GalnovexLocale.T("auth.initialSetupPreview", "Vista previa: {0} ${1}  ·  patrimonio {0} ${2}"),
            currency,
            capital,
            netWorth);

    /// <summary>
    /// This member, WizardWelcomeTitle and WizardStepLabel read onboarding keys, not auth keys.
    /// Their translations live under that other prefix.
    /// </summary>
    public static string WizardGuideTitle => GalnovexLocale.T("onboarding.pageTitle", "Guía de Inicio — Galnedor365");
    public static string WizardCardEyebrow => GalnovexLocale.T("auth.wizardCardEyebrow", "Guía de inicio");
    public static string WizardDesktopFirst => GalnovexLocale.T("auth.wizardDesktopFirst", "Desktop First");
    public static string WizardWelcomeTitle => GalnovexLocale.T("onboarding.title.1", "Bienvenido a Galnedor365");
    public static string WizardBegin => GalnovexLocale.T("auth.wizardBegin", "Comenzar →");
    public static string WizardWhatDoesThisMean => GalnovexLocale.T("auth.wizardWhatDoesThisMean", "¿Qué significa esto?");
    public static string WizardWhyPrefix => GalnovexLocale.T("auth.wizardWhyPrefix", "Por qué importa: ");
    public static string WizardPrevious => GalnovexLocale.T("auth.wizardPrevious", "Anterior");
    public static string WizardSkipAll => GalnovexLocale.T("auth.wizardSkipAll", "Omitir todo");
    public static string WizardSkipAllTooltip => GalnovexLocale.T("auth.wizardSkipAllTooltip", "Cerrar la guía e ir al Dashboard con lo configurado hasta ahora");
    public static string WizardSkipTooltip => GalnovexLocale.T("auth.wizardSkipTooltip", "Pasar al siguiente paso sin completar este");
    /// <summary>
    /// The step number appears only in the member name. The returned text mentions no step, so it
    /// stays correct if steps are renumbered.
    /// </summary>
    public static string WizardStep12FooterHint => GalnovexLocale.T("auth.wizardStep12FooterHint", "También puedes usar el botón verde de arriba.");
    public static string WizardGoToDashboard => GalnovexLocale.T("auth.wizardGoToDashboard", "Ir al Dashboard →");
    public static string WizardProfilePlaceholder => GalnovexLocale.T("auth.wizardProfilePlaceholder", "Juan Pérez");
    public static string WizardCompanyPlaceholder => GalnovexLocale.T("auth.wizardCompanyPlaceholder", "Negocio o marca personal");
    public static string WizardCountryLabel => GalnovexLocale.T("auth.wizardCountryLabel", "País");
    public static string WizardCurrencyLabel => GalnovexLocale.T("auth.wizardCurrencyLabel", "Moneda principal");
    public static string WizardSourcesEmptyHelp => GalnovexLocale.T("auth.wizardSourcesEmptyHelp", "Aún no hay fuentes. Agrega las tuyas o usa sugerencias (Salario, Trading, Freelance…).");
    public static string WizardUseSuggestions => GalnovexLocale.T("auth.wizardUseSuggestions", "Usar sugerencias");
    public static string WizardSourcePlaceholder => GalnovexLocale.T("auth.wizardSourcePlaceholder", "Ej. Trading, Inversiones…");
    public static string WizardAddSource => GalnovexLocale.T("auth.wizardAddSource", "+ Agregar fuente");
    public static string WizardFundsEmptyHelp => GalnovexLocale.T("auth.wizardFundsEmptyHelp", "Crea fondos o carga el set recomendado (gastos, deudas, emergencias, inversiones…).");
    /// <summary>
    /// The "(100%)" is literal text. This class does not check that the suggested funds add up to
    /// that total.
    /// </summary>
    public static string WizardUseSuggestedFunds => GalnovexLocale.T("auth.wizardUseSuggestedFunds", "Usar fondos sugeridos (100%)");
    public static string WizardFundPlaceholder => GalnovexLocale.T("auth.wizardFundPlaceholder", "Ej. Vehículo, Viajes, Capital Trading…");
    public static string WizardAddFund => GalnovexLocale.T("auth.wizardAddFund", "+ Agregar fondo");
    public static string WizardDistEmptyHelp => GalnovexLocale.T("auth.wizardDistEmptyHelp", "Primero crea fondos en el paso anterior (o vuelve y usa sugerencias).");
    public static string WizardDistTotalLabel => GalnovexLocale.T("auth.wizardDistTotalLabel", "Total asignado");
    /// <summary>
    /// This member returns only the button label. Any equal split of percentages among funds
    /// happens outside this class.
    /// </summary>
    public static string WizardDistEqualize => GalnovexLocale.T("auth.wizardDistEqualize", "Repartir equitativo");
    public static string WizardDebtNameLabel => GalnovexLocale.T("auth.wizardDebtNameLabel", "Nombre de la deuda");
    public static string WizardDebtBalanceLabel => GalnovexLocale.T("auth.wizardDebtBalanceLabel", "Saldo actual");
    /// <summary>
    /// The label carries a percent sign, and WizardDebtSubtitle also appends one after the rate.
    /// The rate value passed to these texts is therefore a bare number such as "24".
    /// </summary>
    public static string WizardDebtInterestLabel => GalnovexLocale.T("auth.wizardDebtInterestLabel", "Interés anual %");
    public static string WizardDebtInstallmentsLabel => GalnovexLocale.T("auth.wizardDebtInstallmentsLabel", "Número de cuotas");
    public static string WizardDebtPaymentLabel => GalnovexLocale.T("auth.wizardDebtPaymentLabel", "Pago mensual");
    public static string WizardDebtPlaceholder => GalnovexLocale.T("auth.wizardDebtPlaceholder", "Tarjeta de crédito");
    public static string WizardAddDebt => GalnovexLocale.T("auth.wizardAddDebt", "+ Agregar deuda");
    public static string WizardAssetPlaceholder => GalnovexLocale.T("auth.wizardAssetPlaceholder", "Ej. Vehículo, Efectivo, Equipo…");
    public static string WizardAddAsset => GalnovexLocale.T("auth.wizardAddAsset", "+ Agregar activo");
    public static string WizardGoalLabel => GalnovexLocale.T("auth.wizardGoalLabel", "Objetivo");
    public static string WizardGoalTargetLabel => GalnovexLocale.T("auth.wizardGoalTargetLabel", "Valor objetivo");
    public static string WizardGoalDateLabel => GalnovexLocale.T("auth.wizardGoalDateLabel", "Fecha estimada");
    public static string WizardGoalFundLabel => GalnovexLocale.T("auth.wizardGoalFundLabel", "Fondo asociado");
    public static string WizardGoalPlaceholder => GalnovexLocale.T("auth.wizardGoalPlaceholder", "Comprar vehículo…");
    public static string WizardAddGoal => GalnovexLocale.T("auth.wizardAddGoal", "+ Agregar objetivo");
    public static string WizardExpensePlaceholder => GalnovexLocale.T("auth.wizardExpensePlaceholder", "Internet, Arriendo, Netflix…");
    public static string WizardAddExpense => GalnovexLocale.T("auth.wizardAddExpense", "+ Agregar");
    public static string WizardBackupLead => GalnovexLocale.T("auth.wizardBackupLead", "Galnedor365 guarda toda la información en tu computador. La sincronización es opcional: solo sirve para copias de seguridad y usar Galnedor365 en otro equipo.");
    public static string WizardCloudConnected => GalnovexLocale.T("auth.wizardCloudConnected", "Proveedor cloud conectado");
    public static string WizardCloudReady => GalnovexLocale.T("auth.wizardCloudReady", "Listo");
    public static string WizardGoogleDriveDesc => GalnovexLocale.T("auth.wizardGoogleDriveDesc", "Copia cifrada en tu cuenta de Google");
    public static string WizardOneDriveDesc => GalnovexLocale.T("auth.wizardOneDriveDesc", "Copia cifrada en tu cuenta Microsoft");
    public static string WizardBackupSkipHint => GalnovexLocale.T("auth.wizardBackupSkipHint", "Puedes omitir este paso y configurarlo después en Copias de Seguridad.");
    public static string WizardTipTitle => GalnovexLocale.T("auth.wizardTipTitle", "TIP");
    public static string WizardTipBody => GalnovexLocale.T("auth.wizardTipBody", "Puedes modificar toda esta información después en Ajustes.");
    public static string WizardHelpTitle => GalnovexLocale.T("auth.wizardHelpTitle", "¿NECESITAS AYUDA?");
    public static string WizardHelpBody => GalnovexLocale.T("auth.wizardHelpBody", "Al terminar, abre el Centro de Ayuda desde el menú principal.");
    public static string WizardSecurityTitle => GalnovexLocale.T("auth.wizardSecurityTitle", "SEGURIDAD");
    public static string WizardSecurityBody => GalnovexLocale.T("auth.wizardSecurityBody", "Desktop First: tus datos viven en este equipo.");
    public static string WizardNoFund => GalnovexLocale.T("auth.wizardNoFund", "Sin fondo");
    public static string WizardActiveBadge => GalnovexLocale.T("auth.wizardActiveBadge", "Activo");
    /// <summary>
    /// The step number named in this message is literal text. If the profile step moves, the
    /// default and its translations need editing by hand.
    /// </summary>
    public static string WizardCompleteProfileFirst => GalnovexLocale.T("auth.wizardCompleteProfileFirst", "Completa el perfil (nombre y correo) en el paso 3 antes de omitir toda la guía.");

    /// <summary>
    /// The two integers are formatted by string.Format using the current culture. For example, step
    /// 3 and total 12 give "Paso 3 de 12". The template reads the onboarding.stepLabel key.
    /// </summary>
    public static string WizardStepLabel(int step, int total) =>
        string.Format(GalnovexLocale.T("onboarding.stepLabel", "Paso {0} de {1}"), step, total);

    /// <summary>
    /// The caller formats both values. For example, balance "$2.000" and rate "24" give "Saldo
    /// $2.000 · 24% anual". The template supplies the percent sign, so the rate must not already
    /// include one.
    /// </summary>
    public static string WizardDebtSubtitle(string balance, string rate) =>
        string.Format(GalnovexLocale.T("auth.wizardDebtSubtitle", "Saldo {0} · {1}% anual"), balance, rate);

    /// <summary>
    /// The target arrives preformatted, and progressPct is an int printed as is. For example,
    /// "$5.000" and 40 give "Meta $5.000 · 40%". No clamping is applied, so 130 would print as
    /// 130%.
    /// </summary>
    public static string WizardGoalSubtitle(string target, int progressPct) =>
        string.Format(GalnovexLocale.T("auth.wizardGoalSubtitle", "Meta {0} · {1}%"), target, progressPct);

    /// <summary>
    /// The percentage arrives as a string and is printed unchanged, followed by the literal active
    /// label. For example, "25" gives "25% · Activo".
    /// </summary>
    public static string WizardFundSubtitle(string pct) =>
        string.Format(GalnovexLocale.T("auth.wizardFundSubtitle", "{0}% · Activo"), pct);
    public static string MobileLoginLead => GalnovexLocale.T("auth.mobileLoginLead", "Usa tu cuenta Galnedor365. Los datos financieros no se restauran solos.");
    public static string HaveDesktop => GalnovexLocale.T("auth.haveDesktop", "¿Ya tienes Galnedor365 Desktop?");
    public static string DesktopQrHint => GalnovexLocale.T("auth.desktopQrHint", "Escanea el código QR temporal desde tu computadora (Mi Cuenta → Sesiones).");
    /// <summary>
    /// This is the mobile counterpart of RegisterLead, with its own key. The two leads describe
    /// different starting conditions and are translated separately.
    /// </summary>
    public static string RegisterLeadMobile => GalnovexLocale.T("auth.registerLeadMobile", "Instalación limpia: sin datos precargados. Después podrás restaurar una copia si lo deseas.");
    /// <summary>
    /// The minimum length is literal text in the label. Nothing in this class reads or enforces a
    /// password length.
    /// </summary>
    public static string PasswordMin => GalnovexLocale.T("auth.passwordMin", "Contraseña (mín. 6)");
    public static string AlreadyHaveAccount => GalnovexLocale.T("auth.alreadyHaveAccount", "Ya tengo cuenta");
    public static string WelcomeTagline => GalnovexLocale.T("auth.welcomeTagline", "Gestiona tu patrimonio desde cualquier lugar");
    public static string WelcomeSecurity => GalnovexLocale.T("auth.welcomeSecurity", "Seguro, privado y solo para ti. Tus datos siempre están protegidos");
    public static string WelcomeDesktopLinkHint => GalnovexLocale.T("auth.welcomeDesktopLinkHint", "Escanea el código QR desde tu computadora");
    public static string DeviceLinkEyebrow => GalnovexLocale.T("auth.deviceLinkEyebrow", "VINCULACIÓN");
    /// <summary>
    /// The menu path shown here and the one in DesktopQrHint are both literal text. If the Desktop
    /// menu labels change, both hints have to be edited to match.
    /// </summary>
    public static string DeviceLinkMobileLead => GalnovexLocale.T("auth.deviceLinkMobileLead", "Escanea el QR de Desktop (Cuenta → Sesiones → Vincular dispositivo) o pega el código temporal. Identifica tu cuenta sin contraseña.");
    /// <summary>
    /// The shown prefix "GALNOVEX365-LINK:" is user guidance. Changing the real link format also
    /// requires changing this text.
    /// </summary>
    public static string DeviceLinkPastePlaceholder => GalnovexLocale.T("auth.deviceLinkPastePlaceholder", "O pega el código GALNOVEX365-LINK:… del QR de Desktop");
    public static string DeviceLinkOrPaste => GalnovexLocale.T("auth.deviceLinkOrPaste", "— o pega el código —");
    public static string DeviceLinkConfirmLogin => GalnovexLocale.T("auth.deviceLinkConfirmLogin", "Confirmar e iniciar sesión");
    public static string DeviceLinkScanButton => GalnovexLocale.T("auth.deviceLinkScanButton", "Escanear código QR");
    public static string DeviceLinkScanTitle => GalnovexLocale.T("auth.deviceLinkScanTitle", "Escanear QR");
    /// <summary>
    /// The platform guidance is a single static text. It does not change with the platform the code
    /// runs on, so the same hint appears everywhere.
    /// </summary>
    public static string DeviceLinkScanWindowsHint => GalnovexLocale.T("auth.deviceLinkScanWindowsHint", "En Windows pega el código del QR. En Android/iPhone usa «Escanear código QR» con la cámara.");
    public static string DeviceLinkCameraTitle => GalnovexLocale.T("auth.deviceLinkCameraTitle", "Cámara");
    public static string DeviceLinkCameraPermission => GalnovexLocale.T("auth.deviceLinkCameraPermission", "Activa el permiso de cámara para escanear el código QR de Desktop.");
    public static string DeviceLinkCameraNeeded => GalnovexLocale.T("auth.deviceLinkCameraNeeded", "Se necesita permiso de cámara para escanear el código QR.");
    public static string DeviceLinkLoginFailed => GalnovexLocale.T("auth.deviceLinkLoginFailed", "No se pudo iniciar sesión con el código.");
    /// <summary>
    /// The troubleshooting steps are embedded in this default as one message. Any change to how the
    /// Desktop code is produced means rewriting this text and its translations.
    /// </summary>
    public static string DeviceLinkFntyMissing => GalnovexLocale.T("auth.deviceLinkFntyMissing", "Este código no trae la Clave FNTY. En Desktop debe aparecer «Clave FNTY incluida». Cierra Desktop, abre el .exe Release nuevo, genera otro QR y usa «Copiar código» + pegar aquí.");
    public static string DeviceLinkAuthorized => GalnovexLocale.T("auth.deviceLinkAuthorized", "Dispositivo autorizado…");
    public static string DeviceLinkAlertTitle => GalnovexLocale.T("auth.deviceLinkAlertTitle", "Vinculación");
    /// <summary>
    /// DeviceLinkScanTitle has the same default under a different key, so the two scan titles can
    /// be translated independently.
    /// </summary>
    public static string QrScanTitle => GalnovexLocale.T("auth.qrScanTitle", "Escanear QR");
    public static string QrScanPointDesktop => GalnovexLocale.T("auth.qrScanPointDesktop", "Apunta al QR de Galnedor365 Desktop");
    public static string DeviceLinkSyncTitle => GalnovexLocale.T("auth.deviceLinkSyncTitle", "Vinculando con Desktop");
    public static string DeviceLinkSyncLead => GalnovexLocale.T("auth.deviceLinkSyncLead", "Recuperando tu cuenta y sincronizando datos desde la nube…");
    public static string ProductAccessTitle => GalnovexLocale.T("auth.productAccessTitle", "Acceso Galnedor365");
    public static string TrialBrand5Days => GalnovexLocale.T("auth.trialBrand5Days", "Prueba gratuita de 5 días");
    public static string PostAuthConfigureTitle => GalnovexLocale.T("auth.postAuthConfigureTitle", "Configurar tus datos");
    public static string PostAuthConfigureLead => GalnovexLocale.T("auth.postAuthConfigureLead", "Tu cuenta está lista. ¿Cómo quieres configurar tus datos financieros?");
    public static string PostAuthRestoreLocal => GalnovexLocale.T("auth.postAuthRestoreLocal", "Restaurar copia local");
    public static string PostAuthRestoreLocalSub => GalnovexLocale.T("auth.postAuthRestoreLocalSub", "Restaura desde un archivo .p365 guardado en este dispositivo.");
    public static string PostAuthRestoreCloud => GalnovexLocale.T("auth.postAuthRestoreCloud", "Restaurar desde la nube");
    public static string PostAuthRestoreCloudSub => GalnovexLocale.T("auth.postAuthRestoreCloudSub", "Conecta Google Drive / OneDrive y restaura tu copia de seguridad.");
    public static string PostAuthLaterHint => GalnovexLocale.T("auth.postAuthLaterHint", "Puedes cambiar esta opción más tarde desde Configuración → Sincronización.");
    /// <summary>
    /// StartFromScratch has the same default under its own key. The confirmation title and the
    /// option label can therefore differ after translation.
    /// </summary>
    public static string PostAuthStartFreshConfirmTitle => GalnovexLocale.T("auth.postAuthStartFreshConfirmTitle", "Empezar desde cero");
    /// <summary>
    /// This message states what is and is not cleared. The statement is text only and is not
    /// derived from whatever reset routine runs afterwards.
    /// </summary>
    public static string PostAuthStartFreshConfirmMessage => GalnovexLocale.T("auth.postAuthStartFreshConfirmMessage", "Se limpiarán datos financieros locales. No se borran backups en disco ni la cuenta.");
    public static string ConfigureDataTitle => GalnovexLocale.T("auth.configureDataTitle", "Configurar datos");
    public static string TrialContinuationPageTitle => GalnovexLocale.T("auth.trialContinuationPageTitle", "Continuidad");

    /// <summary>
    /// Matching is exact and case-sensitive. For example, "weekly" returns the weekly label, but
    /// "Weekly", null or any unlisted value falls through to the discard arm. That arm uses the
    /// same key and default as "monthly", so unknown frequencies display as monthly.
    /// </summary>
    public static string WizardFrequencyLabel(string value) => value switch
    {
        "daily" => GalnovexLocale.T("auth.freq.daily", "Diario"),
        "weekly" => GalnovexLocale.T("auth.freq.weekly", "Semanal"),
        "biweekly" => GalnovexLocale.T("auth.freq.biweekly", "Quincenal"),
        "monthly" => GalnovexLocale.T("auth.freq.monthly", "Mensual"),
        "quarterly" => GalnovexLocale.T("auth.freq.quarterly", "Trimestral"),
        "semiannual" => GalnovexLocale.T("auth.freq.semiannual", "Semestral"),
        "annual" => GalnovexLocale.T("auth.freq.annual", "Anual"),
        _ => GalnovexLocale.T("auth.freq.monthly", "Mensual")
    };
}
