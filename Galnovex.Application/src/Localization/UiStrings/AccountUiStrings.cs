/*
 * Supplies the Spanish-default text for the account screens: profile, security, sessions,
 * preferences, sync, privacy, mobile linking, license devices and account deletion. Each static
 * property passes GalnovexLocale.T a dotted key under the "account." prefix and a default string,
 * then returns whatever that call yields. The class has no fields or state of its own, so any
 * language switching or caching comes from GalnovexLocale. Some entries carry numbered
 * placeholders that a caller fills in afterwards, which ties those keys to the count and order of
 * values the caller supplies.
 */
namespace Galnovex.Application.Localization.UiStrings;

/// <summary>Cuenta / perfil.</summary>
public static class AccountUiStrings
{
    /// <summary>
    /// Every member is an expression-bodied property, so GalnovexLocale.T runs again on each read.
    /// This lets a language switch show up on the next read, as long as callers do not cache the
    /// result. The first argument is the lookup key a translation uses, and the second is the
    /// Spanish default. Renaming a key breaks every translation filed under the old name, even if
    /// the property name stays the same.
    /// </summary>
    public static string PageTitle => GalnovexLocale.T("account.pageTitle", "Mi Cuenta");
    public static string ProfileSection => GalnovexLocale.T("account.profileSection", "Información personal");
    public static string ProfileLead => GalnovexLocale.T("account.profileLead", "Datos visibles en tu espacio de trabajo.");
    public static string Photo => GalnovexLocale.T("account.photo", "Foto de perfil");
    /// <summary>
    /// The 2 MB figure exists here only as text, and PhotoTooLarge repeats it. Nothing in this
    /// class ties it to a size check, so changing the limit means editing both defaults and every
    /// translation of both keys.
    /// </summary>
    public static string PhotoHint => GalnovexLocale.T("account.photoHint", "PNG o JPG · máx. 2 MB");
    public static string FirstName => GalnovexLocale.T("account.firstName", "Nombre");
    public static string LastName => GalnovexLocale.T("account.lastName", "Apellido");
    public static string Username => GalnovexLocale.T("account.username", "Nombre de usuario");
    public static string Phone => GalnovexLocale.T("account.phone", "Teléfono");
    public static string Company => GalnovexLocale.T("account.company", "Empresa");
    public static string Role => GalnovexLocale.T("account.role", "Cargo");
    public static string BaseCurrency => GalnovexLocale.T("account.baseCurrency", "Moneda principal");
    public static string Language => GalnovexLocale.T("account.language", "Idioma");
    public static string Timezone => GalnovexLocale.T("account.timezone", "Zona horaria");
    public static string AccountStatus => GalnovexLocale.T("account.accountStatus", "Estado de la cuenta");
    public static string StorageUsed => GalnovexLocale.T("account.storageUsed", "Espacio ocupado");
    public static string QuickSummary => GalnovexLocale.T("account.quickSummary", "Resumen rápido");

    /// <summary>
    /// ChangePassword and PasswordChangeTitle share a Spanish default but use separate keys, so a
    /// translation may word the action and the dialog title differently. The same holds for
    /// LogoutCurrent and LogoutCurrentTitle, Preferences and TabPreferences, and TabSync and
    /// MetaSync.
    /// </summary>
    public static string ChangePassword => GalnovexLocale.T("account.changePassword", "Cambiar contraseña");
    public static string CurrentPassword => GalnovexLocale.T("account.currentPassword", "Contraseña actual");
    public static string NewPassword => GalnovexLocale.T("account.newPassword", "Nueva contraseña");
    public static string ConfirmNewPassword => GalnovexLocale.T("account.confirmNewPassword", "Confirmar nueva contraseña");
    public static string RecoveryKey => GalnovexLocale.T("account.recoveryKey", "Clave de Recuperación");
    public static string ActiveSessions => GalnovexLocale.T("account.activeSessions", "Sesiones activas");
    public static string SessionsLead => GalnovexLocale.T("account.sessionsLead", "Dispositivos donde tu cuenta está conectada.");
    public static string LogoutOthers => GalnovexLocale.T("account.logoutOthers", "Cerrar demás sesiones");
    public static string Preferences => GalnovexLocale.T("account.preferences", "Preferencias");
    public static string MoneyDisplay => GalnovexLocale.T("account.moneyDisplay", "Formato de montos");
    public static string DateFormat => GalnovexLocale.T("account.dateFormat", "Formato de fecha");
    public static string TimeFormat => GalnovexLocale.T("account.timeFormat", "Formato de hora");
    public static string NumberFormat => GalnovexLocale.T("account.numberFormat", "Formato numérico");
    public static string SaveProfile => GalnovexLocale.T("account.saveProfile", "Guardar perfil");
    public static string SavePreferences => GalnovexLocale.T("account.savePreferences", "Guardar preferencias");
    /// <summary>
    /// The tab keys add a nested "account.tab." segment that the property names drop, so search for
    /// a translation entry by the key string, not by the property name.
    /// </summary>
    public static string TabProfile => GalnovexLocale.T("account.tab.profile", "Perfil");
    public static string TabSecurity => GalnovexLocale.T("account.tab.security", "Seguridad");
    public static string TabSessions => GalnovexLocale.T("account.tab.sessions", "Sesiones");
    public static string TabPreferences => GalnovexLocale.T("account.tab.preferences", "Preferencias");
    public static string TabSync => GalnovexLocale.T("account.tab.sync", "Sincronización");
    public static string TabPrivacy => GalnovexLocale.T("account.tab.privacy", "Privacidad");
    /// <summary>
    /// The key is "account.linkMobile", which does not follow the property name, so neither can be
    /// derived from the other when adding or renaming entries.
    /// </summary>
    public static string LinkMobileDevice => GalnovexLocale.T("account.linkMobile", "Vincular dispositivo móvil");
    public static string DeleteAccount => GalnovexLocale.T("account.deleteAccount", "Eliminar cuenta");
    public static string ExportData => GalnovexLocale.T("account.exportData", "Exportar datos");
    /// <summary>
    /// Each language name defaults to its own spelling ("Español", "English") and still goes
    /// through T, so a translation can override it like any other entry.
    /// </summary>
    public static string LanguageEs => GalnovexLocale.T("account.language.es", "Español");
    public static string LanguageEn => GalnovexLocale.T("account.language.en", "English");
    public static string PageCategory => GalnovexLocale.T("account.pageCategory", "Cuenta");
    /// <summary>
    /// Long defaults are split across lines only for layout; the call still takes the same two
    /// arguments, key first and default second.
    /// </summary>
    public static string PageDescription => GalnovexLocale.T(
        "account.pageDescription",
        "Administra tu perfil, seguridad y preferencias de tu cuenta.");
    public static string ChangePhoto => GalnovexLocale.T("account.changePhoto", "Cambiar foto…");
    public static string SaveChanges => GalnovexLocale.T("account.saveChanges", "Guardar cambios");
    public static string UpdatePassword => GalnovexLocale.T("account.updatePassword", "Actualizar contraseña");
    public static string RecoveryHint => GalnovexLocale.T(
        "account.recoveryHint",
        "La generación, PDF/TXT y regeneración se gestionan junto con el cifrado de Copias de Seguridad.");
    public static string OpenBackups => GalnovexLocale.T("account.openBackups", "Abrir Copias de Seguridad");
    public static string LogoutOthersShort => GalnovexLocale.T("account.logoutOthersShort", "Cerrar las demás");
    public static string LicenseDevices => GalnovexLocale.T("account.licenseDevices", "Dispositivos de licencia");
    public static string LicenseDevicesLead => GalnovexLocale.T("account.licenseDevicesLead", "Cupos de tu licencia Finty365 (Desktop / Android / iOS).");
    public static string LogoutCurrent => GalnovexLocale.T("account.logoutCurrent", "Cerrar sesión actual");
    public static string Theme => GalnovexLocale.T("account.theme", "Tema");
    /// <summary>
    /// Light Mode and Dark Mode default to English text inside a Spanish set, and only a
    /// translation entry for their keys changes what they show.
    /// </summary>
    public static string LightMode => GalnovexLocale.T("account.lightMode", "Light Mode");
    public static string DarkMode => GalnovexLocale.T("account.darkMode", "Dark Mode");
    public static string Currency => GalnovexLocale.T("account.currency", "Moneda");
    public static string MoneyFull => GalnovexLocale.T("account.moneyFull", "Valor completo");
    public static string MoneyAbbreviated => GalnovexLocale.T("account.moneyAbbreviated", "Valor abreviado");
    public static string AdvancedCurrency => GalnovexLocale.T("account.advancedCurrency", "Tasas y moneda avanzada");
    public static string AppearanceAmounts => GalnovexLocale.T("account.appearanceAmounts", "Apariencia (importes)");
    /// <summary>
    /// The arrow in the default is literal text describing a menu path, not a separator that
    /// anything in this class parses.
    /// </summary>
    public static string SyncHint => GalnovexLocale.T(
        "account.syncHint",
        "Google Drive, OneDrive, respaldos locales, historial y restauración viven en el Centro de respaldos (mismo módulo que Configuración → Copias de Seguridad).");
    public static string OpenBackupCenter => GalnovexLocale.T("account.openBackupCenter", "Abrir Centro de respaldos");
    public static string ExportDataTitle => GalnovexLocale.T("account.exportDataTitle", "Exportar mis datos");
    public static string ExportDataLead => GalnovexLocale.T("account.exportDataLead", "Descarga un JSON con tu perfil y conteos de registros (paridad 1.x).");
    public static string DeleteAccountLead => GalnovexLocale.T(
        "account.deleteAccountLead",
        "Esta acción no se puede deshacer. Los respaldos en la nube no se eliminan automáticamente.");
    public static string DeleteConfirm => GalnovexLocale.T(
        "account.deleteConfirm",
        "Confirmo que deseo eliminar mi cuenta definitivamente");
    public static string FooterHint => GalnovexLocale.T(
        "account.footerHint",
        "Finty365 protege tu información local en SQLite. Más sobre seguridad → pestaña Privacidad.");
    /// <summary>
    /// The "account.meta." keys group plain labels with no placeholders, so translations can reword
    /// them freely.
    /// </summary>
    public static string MetaPlan => GalnovexLocale.T("account.meta.plan", "Plan actual");
    public static string MetaVersion => GalnovexLocale.T("account.meta.version", "Versión");
    public static string MetaDatabase => GalnovexLocale.T("account.meta.database", "Base de datos");
    public static string MetaSync => GalnovexLocale.T("account.meta.sync", "Sincronización");
    public static string MetaLastBackup => GalnovexLocale.T("account.meta.lastBackup", "Último respaldo");
    public static string MetaDaysUsing => GalnovexLocale.T("account.meta.daysUsing", "Días usando Finty365");
    /// <summary>
    /// The empty-list messages for sessions and license devices carry no placeholder, so no count
    /// can be inserted into them.
    /// </summary>
    public static string NoSessions => GalnovexLocale.T("account.noSessions", "No hay sesiones registradas en la base de datos.");
    public static string SessionCurrent => GalnovexLocale.T("account.sessionCurrent", "Actual");
    public static string NoLicenseDevices => GalnovexLocale.T("account.noLicenseDevices", "No hay dispositivos de licencia activos.");
    public static string UnlinkDevice => GalnovexLocale.T("account.unlinkDevice", "Desvincular");
    public static string ThisDevice => GalnovexLocale.T("account.thisDevice", "Este dispositivo");
    public static string DeviceActive => GalnovexLocale.T("account.deviceActive", "Activo");
    public static string LastActivity => GalnovexLocale.T("account.lastActivity", "Última actividad");
    /// <summary>
    /// LastActivityEmpty repeats the LastActivity label with a dash built into the text, so the
    /// label wording lives under two keys and a change to one should be mirrored in the other.
    /// </summary>
    public static string LastActivityEmpty => GalnovexLocale.T("account.lastActivityEmpty", "Última actividad: —");
    /// <summary>
    /// Three composite placeholders: a caller supplying 2 for {1} and 3 for {2} gets "… · 2/3
    /// dispositivos". If the text reaches string.Format, a translation must keep indices 0 to 2. An
    /// index beyond the supplied argument count makes string.Format throw a FormatException, and a
    /// dropped index silently hides that value.
    /// </summary>
    public static string DevicesCount => GalnovexLocale.T("account.devicesCount", "{0} · {1}/{2} dispositivos");
    /// <summary>
    /// Six placeholders, {0} through {5}, run in fixed order from income to projects. A translation
    /// may move the labels around, but each index must stay next to its own label, or the counts
    /// appear under the wrong headings.
    /// </summary>
    public static string StatsSummary => GalnovexLocale.T(
        "account.statsSummary",
        "Ingresos {0} · Gastos {1} · Deudas {2} · Activos {3} · Objetivos {4} · Proyectos {5}");
    /// <summary>
    /// Four placeholders stand for provider, mode, state and last sync, and the same index rules as
    /// DevicesCount apply to translations.
    /// </summary>
    public static string SyncSummary => GalnovexLocale.T(
        "account.syncSummary",
        "Proveedor: {0} · Modo: {1} · Estado: {2} · Última sync: {3}");
    /// <summary>
    /// The default adds only a prefix around {0}, so the whole visible message beyond "Error:"
    /// comes from whatever the caller supplies.
    /// </summary>
    public static string SyncError => GalnovexLocale.T("account.syncError", "Error: {0}");
    public static string PhotoTooLarge => GalnovexLocale.T("account.photoTooLarge", "La foto no puede superar 2 MB.");
    public static string PhotoSelected => GalnovexLocale.T("account.photoSelected", "Foto seleccionada. Pulsa Guardar cambios para aplicarla.");
    public static string PasswordMismatch => GalnovexLocale.T("account.passwordMismatch", "La confirmación no coincide.");
    /// <summary>
    /// The five strength levels run from Excellent down to VeryWeak. Each is a complete phrase that
    /// includes the "Fortaleza:" prefix, so a translation must repeat its own prefix in all five.
    /// </summary>
    public static string PasswordStrengthExcellent => GalnovexLocale.T("account.passwordStrength.excellent", "Fortaleza: Excelente");
    public static string PasswordStrengthStrong => GalnovexLocale.T("account.passwordStrength.strong", "Fortaleza: Fuerte");
    public static string PasswordStrengthFair => GalnovexLocale.T("account.passwordStrength.fair", "Fortaleza: Aceptable");
    public static string PasswordStrengthWeak => GalnovexLocale.T("account.passwordStrength.weak", "Fortaleza: Débil");
    public static string PasswordStrengthVeryWeak => GalnovexLocale.T("account.passwordStrength.veryWeak", "Fortaleza: Muy débil");
    public static string PasswordUpdated => GalnovexLocale.T("account.passwordUpdated", "Contraseña actualizada.");
    public static string PasswordChangeTitle => GalnovexLocale.T("account.passwordChangeTitle", "Cambiar contraseña");
    /// <summary>
    /// The default warns that active sessions will close. The text only states this and does not
    /// cause it, so the warning stays accurate only if the password change really does close them.
    /// </summary>
    public static string PasswordChangeConfirm => GalnovexLocale.T(
        "account.passwordChangeConfirm",
        "¿Deseas actualizar tu contraseña? Se cerrarán las sesiones activas.");
    public static string Update => GalnovexLocale.T("account.update", "Actualizar");
    public static string LogoutOthersTitle => GalnovexLocale.T("account.logoutOthersTitle", "Cerrar otras sesiones");
    public static string LogoutOthersConfirm => GalnovexLocale.T(
        "account.logoutOthersConfirm",
        "Se cerrará tu cuenta en los demás dispositivos conectados. Tu sesión actual permanecerá activa.");
    public static string LogoutOthersDone => GalnovexLocale.T("account.logoutOthersDone", "Se cerraron las demás sesiones.");
    public static string LogoutCurrentTitle => GalnovexLocale.T("account.logoutCurrentTitle", "Cerrar sesión actual");
    public static string LogoutCurrentConfirm => GalnovexLocale.T(
        "account.logoutCurrentConfirm",
        "¿Deseas cerrar la sesión en este dispositivo? Los datos locales permanecen.");
    public static string LinkMobileLoginRequired => GalnovexLocale.T("account.linkMobileLoginRequired", "Inicia sesión para vincular un dispositivo.");
    /// <summary>
    /// "FNTY" is literal text here and in the other linking strings, not a placeholder, so nothing
    /// substitutes it.
    /// </summary>
    public static string LinkMobileNoFnty => GalnovexLocale.T(
        "account.linkMobileNoFnty",
        "No hay Clave FNTY guardada en este PC. Ábrela en Backup → Clave de recuperación, confírmala, y vuelve a vincular.");
    /// <summary>
    /// {0} takes the expiry value, and the "single use" wording is fixed text that a translation
    /// should keep.
    /// </summary>
    public static string LinkMobileScanLead => GalnovexLocale.T(
        "account.linkMobileScanLead",
        "Escanea o pega este código en Mobile. Expira: {0}. Un solo uso.");
    public static string LinkMobileFntyIncluded => GalnovexLocale.T(
        "account.linkMobileFntyIncluded",
        "✓ Clave FNTY incluida (cifrada). Mobile no debería pedirla al sincronizar.");
    public static string CopyCode => GalnovexLocale.T("account.copyCode", "Copiar código");
    public static string Copied => GalnovexLocale.T("account.copied", "Copiado");
    /// <summary>
    /// The «» quotes around the button name are literal characters. The quoted name should match
    /// the CopyCode text in the same language, but nothing links the two keys.
    /// </summary>
    public static string LinkMobilePasteHint => GalnovexLocale.T(
        "account.linkMobilePasteHint",
        "Si el escaneo falla, usa «Copiar código» y pégalo en Mobile (el pegado conserva la FNTY completa).");
    public static string Done => GalnovexLocale.T("account.done", "Listo");
    public static string UnlinkDeviceTitle => GalnovexLocale.T("account.unlinkDeviceTitle", "Desvincular dispositivo");
    /// <summary>
    /// The default describes two effects of unlinking, a freed license slot and a required
    /// re-authorization. These are wording only and are not computed from any value.
    /// </summary>
    public static string UnlinkDeviceConfirm => GalnovexLocale.T(
        "account.unlinkDeviceConfirm",
        "Se liberará un cupo de tu licencia. El dispositivo deberá volver a autorizarse.");
    public static string DeviceUnlinked => GalnovexLocale.T("account.deviceUnlinked", "Dispositivo desvinculado.");
    public static string DeviceUnlinkFailed => GalnovexLocale.T("account.deviceUnlinkFailed", "No se pudo desvincular.");
    /// <summary>
    /// The wording refers to the confirmation phrase in DeleteConfirm. Nothing here links the two
    /// keys, so each translation has to keep them consistent.
    /// </summary>
    public static string DeleteMustConfirm => GalnovexLocale.T("account.deleteMustConfirm", "Debes confirmar la eliminación.");
    public static string DeleteAccountTitle => GalnovexLocale.T("account.deleteAccountTitle", "Eliminar cuenta definitivamente");
    /// <summary>
    /// The question repeats the irreversibility warning of DeleteAccountLead under a different key,
    /// so both need updating if that wording changes.
    /// </summary>
    public static string DeleteAccountConfirm => GalnovexLocale.T(
        "account.deleteAccountConfirm",
        "¿Eliminar definitivamente tu cuenta? Esta acción no se puede deshacer.");
}
