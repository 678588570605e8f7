/*
 * Gives the backup and sync screens their texts as read-only static properties, and keeps no
 * fields or other state, so the properties can be read in any order and from any place. Each
 * property passes a key starting with "backups." to GalnovexLocale.T, together with a Spanish
 * fallback. The properties run in screen-section order: header and status, the restore panel,
 * quick settings, the primary file card, cloud versions and activity, advanced and local
 * scheduling, the provider connection, and last the frequency choices. Three of the texts hold a
 * {0} placeholder, which the caller has to fill in.
 */
using Galnovex.Application.Localization;

namespace Galnovex.Application.Localization.UiStrings;

/// <summary>Textos de navegación y centro de copias de seguridad y sincronización.</summary>
public static class BackupsUiStrings
{
    /// <summary>
    /// Every property calls GalnovexLocale.T on each read, with no caching here, so a language switch
    /// shows up the next time a property is read. The first argument is the lookup key and the
    /// second is the Spanish text used when the active language has no entry.
    /// </summary>
    public static string PageTitle => GalnovexLocale.T("backups.pageTitle", "Copias de Seguridad");
    /// <summary>
    /// PageLead and PageDescription (further down) are separate keys with different fallback
    /// sentences, so the subtitle a view shows depends on which of the two it binds.
    /// </summary>
    public static string PageLead => GalnovexLocale.T("backups.pageLead", "Respalda y sincroniza tus datos locales.");
    /// <summary>
    /// SyncNow, CreateBackup, CreateNow and CreateCopy are each their own key, so a translation can
    /// word each button differently even where their meaning overlaps.
    /// </summary>
    public static string SyncNow => GalnovexLocale.T("backups.syncNow", "Sincronizar ahora");
    public static string LocalStorage => GalnovexLocale.T("backups.localStorage", "Almacenamiento local");
    public static string CloudStorage => GalnovexLocale.T("backups.cloudStorage", "Almacenamiento en la nube");
    /// <summary>
    /// NotConnected and NotConnectedHint have the same fallback, "No conectado", but separate keys,
    /// so changing one fallback or translation leaves the other unchanged.
    /// </summary>
    public static string NotConnected => GalnovexLocale.T("backups.notConnected", "No conectado");
    public static string Connected => GalnovexLocale.T("backups.connected", "Conectado");
    /// <summary>
    /// LastSync is written in sentence case, while LastSyncLabel further down is an uppercase
    /// column label with a different key, so each needs its own translation entry.
    /// </summary>
    public static string LastSync => GalnovexLocale.T("backups.lastSync", "Última sincronización");
    /// <summary>
    /// Never is a single word and is not joined with LastSync here, so any caller that wants both
    /// has to combine them.
    /// </summary>
    public static string Never => GalnovexLocale.T("backups.never", "Nunca");
    public static string CreateBackup => GalnovexLocale.T("backups.createBackup", "Crear copia local");
    public static string RestoreBackup => GalnovexLocale.T("backups.restoreBackup", "Restaurar copia");
    /// <summary>
    /// The fallback is fixed text without a placeholder, so nothing is formatted into it.
    /// </summary>
    public static string RecoveryKey => GalnovexLocale.T("backups.recoveryKey", "Clave de recuperación FNTY");
    /// <summary>
    /// Authenticating and Syncing end in the single ellipsis character "…", not three periods, so
    /// comparing the result with "..." will not match.
    /// </summary>
    public static string Authenticating => GalnovexLocale.T("backups.authenticating", "Autenticando…");
    public static string Syncing => GalnovexLocale.T("backups.syncing", "Sincronizando…");
    public static string ShowQr => GalnovexLocale.T("backups.showQr", "Mostrar QR de vinculación");
    public static string PageDescription => GalnovexLocale.T("backups.pageDescription", "Protege automáticamente tu información y sincroniza el proyecto entre tus dispositivos.");
    public static string Back => GalnovexLocale.T("backups.back", "Volver");
    public static string CreateNow => GalnovexLocale.T("backups.createNow", "Crear copia ahora");
    public static string GeneralStatus => GalnovexLocale.T("backups.generalStatus", "Estado general");
    /// <summary>
    /// Provider through StatusLabel have uppercase fallbacks, so the casing lives in the text
    /// itself and nothing here converts it; a translation must also be written in uppercase to look
    /// the same.
    /// </summary>
    public static string Provider => GalnovexLocale.T("backups.provider", "PROVEEDOR");
    public static string File => GalnovexLocale.T("backups.file", "ARCHIVO");
    public static string LastSyncLabel => GalnovexLocale.T("backups.lastSyncLabel", "ÚLTIMA SYNC");
    public static string Encryption => GalnovexLocale.T("backups.encryption", "CIFRADO");
    public static string StatusLabel => GalnovexLocale.T("backups.statusLabel", "ESTADO");
    public static string Recovery => GalnovexLocale.T("backups.recovery", "Recuperación");
    public static string RestoreProject => GalnovexLocale.T("backups.restoreProject", "Restaurar proyecto");
    /// <summary>
    /// RestoreLead and SelectP365 write the file extension as literal text, so if the extension
    /// changes these fallbacks and every translation have to be edited.
    /// </summary>
    public static string RestoreLead => GalnovexLocale.T("backups.restoreLead", "Recupera tu información desde la nube o desde un archivo .p365.");
    public static string LocalFile => GalnovexLocale.T("backups.localFile", "Archivo local");
    public static string SelectP365 => GalnovexLocale.T("backups.selectP365", "Seleccionar un archivo .p365");
    public static string BrowseFile => GalnovexLocale.T("backups.browseFile", "Examinar archivo…");
    public static string NoFileSelected => GalnovexLocale.T("backups.noFileSelected", "Ningún archivo seleccionado todavía");
    public static string Preferences => GalnovexLocale.T("backups.preferences", "Preferencias");
    public static string QuickSettings => GalnovexLocale.T("backups.quickSettings", "Configuración rápida");
    public static string QuickSettingsLead => GalnovexLocale.T("backups.quickSettingsLead", "Opciones esenciales para mantener tu información protegida.");
    /// <summary>
    /// Each quick-settings option is a pair of a title property and a "Desc" property whose key is
    /// the title key plus "Desc", for example backups.autoSync and backups.autoSyncDesc; a new
    /// option needs both halves.
    /// </summary>
    public static string AutoSync => GalnovexLocale.T("backups.autoSync", "Sincronización automática");
    public static string AutoSyncDesc => GalnovexLocale.T("backups.autoSyncDesc", "Sube y descarga cambios sin intervención.");
    public static string BackupBeforeSync => GalnovexLocale.T("backups.backupBeforeSync", "Crear copia antes de sincronizar");
    public static string BackupBeforeSyncDesc => GalnovexLocale.T("backups.backupBeforeSyncDesc", "Respaldo local previo a la nube.");
    public static string NotifyErrors => GalnovexLocale.T("backups.notifyErrors", "Avisarme si ocurre un error");
    public static string NotifyErrorsDesc => GalnovexLocale.T("backups.notifyErrorsDesc", "Alertas visibles cuando falle la sync.");
    public static string SyncOnStart => GalnovexLocale.T("backups.syncOnStart", "Sincronizar al iniciar Proyecto365");
    public static string SyncOnStartDesc => GalnovexLocale.T("backups.syncOnStartDesc", "Comprueba cambios pendientes al abrir la app.");
    public static string WifiOnly => GalnovexLocale.T("backups.wifiOnly", "Solo Wi‑Fi");
    public static string WifiOnlyDesc => GalnovexLocale.T("backups.wifiOnlyDesc", "No sincroniza en redes móviles o medidas.");
    public static string ShowCopyKey => GalnovexLocale.T("backups.showCopyKey", "Mostrar / copiar");
    public static string Regenerate => GalnovexLocale.T("backups.regenerate", "Regenerar");
    public static string SaveSettings => GalnovexLocale.T("backups.saveSettings", "Guardar configuración");
    /// <summary>
    /// PrimaryFile and PrimaryFileLead title the card, and the label properties after them
    /// (LastModified, Size, Type, Location) are plain nouns with no values built in.
    /// </summary>
    public static string PrimaryFile => GalnovexLocale.T("backups.primaryFile", "Archivo principal");
    public static string PrimaryFileLead => GalnovexLocale.T("backups.primaryFileLead", "Información del archivo del proyecto.");
    public static string LastModified => GalnovexLocale.T("backups.lastModified", "Última modificación");
    public static string Size => GalnovexLocale.T("backups.size", "Tamaño");
    public static string Type => GalnovexLocale.T("backups.type", "Tipo");
    public static string Location => GalnovexLocale.T("backups.location", "Ubicación");
    public static string LocalDisk => GalnovexLocale.T("backups.localDisk", "Disco local");
    public static string OpenFolder => GalnovexLocale.T("backups.openFolder", "Abrir carpeta");
    public static string CreateCopy => GalnovexLocale.T("backups.createCopy", "Crear copia");
    public static string Restore => GalnovexLocale.T("backups.restore", "Restaurar");
    public static string ViewProperties => GalnovexLocale.T("backups.viewProperties", "Ver propiedades");
    public static string CloudVersions => GalnovexLocale.T("backups.cloudVersions", "Versiones en la nube");
    public static string CloudVersionsLead => GalnovexLocale.T("backups.cloudVersionsLead", "Historial de copias guardadas.");
    public static string Refresh => GalnovexLocale.T("backups.refresh", "Actualizar");
    public static string LastSyncedCopy => GalnovexLocale.T("backups.lastSyncedCopy", "Última copia sincronizada");
    /// <summary>
    /// NoCloudVersions is a full sentence for the empty case, separate from the CloudVersionsLead
    /// subtitle.
    /// </summary>
    public static string NoCloudVersions => GalnovexLocale.T("backups.noCloudVersions", "Aún no hay versiones en la nube. Conecta un proveedor y sincroniza.");
    public static string ViewFullHistory => GalnovexLocale.T("backups.viewFullHistory", "Ver historial completo");
    public static string CloudActivity => GalnovexLocale.T("backups.cloudActivity", "Actividad Cloud");
    public static string CloudActivityLead => GalnovexLocale.T("backups.cloudActivityLead", "Registro de eventos de sincronización y copias.");
    public static string ViewAll => GalnovexLocale.T("backups.viewAll", "Ver todo");
    public static string NoCloudActivity => GalnovexLocale.T("backups.noCloudActivity", "Sin actividad cloud reciente.");
    public static string AdvancedSettings => GalnovexLocale.T("backups.advancedSettings", "Configuración avanzada");
    public static string AdvancedSettingsLead => GalnovexLocale.T("backups.advancedSettingsLead", "Frecuencia, historial, programación local y opciones técnicas");
    /// <summary>
    /// Cloud and CloudGeneric (further down) both fall back to "Nube" but use different keys, so
    /// translations of the two can differ.
    /// </summary>
    public static string Cloud => GalnovexLocale.T("backups.cloud", "Nube");
    public static string SyncSettings => GalnovexLocale.T("backups.syncSettings", "Configuración de sincronización");
    public static string Administration => GalnovexLocale.T("backups.administration", "Administración");
    public static string LocalSchedule => GalnovexLocale.T("backups.localSchedule", "Programación local");
    public static string LocalScheduleLead => GalnovexLocale.T("backups.localScheduleLead", "Ubicación, frecuencia y retención en este equipo.");
    public static string SaveLocation => GalnovexLocale.T("backups.saveLocation", "Ubicación de guardado");
    public static string SaveLocationPlaceholder => GalnovexLocale.T("backups.saveLocationPlaceholder", "Carpeta local, disco externo o red");
    public static string ScheduledBackup => GalnovexLocale.T("backups.scheduledBackup", "Backup programado");
    public static string ScheduledBackupDesc => GalnovexLocale.T("backups.scheduledBackupDesc", "Actualiza el archivo según frecuencia.");
    public static string Frequency => GalnovexLocale.T("backups.frequency", "Frecuencia");
    public static string Time => GalnovexLocale.T("backups.time", "Hora");
    /// <summary>
    /// BeforeUpdate and OnClose have the same fallbacks as BeforeUpdateFreq and OnCloseFreq at the
    /// end of the class, but the keys differ, so the toggle titles and the frequency options can be
    /// translated apart.
    /// </summary>
    public static string BeforeUpdate => GalnovexLocale.T("backups.beforeUpdate", "Antes de actualizar");
    public static string BeforeUpdateDesc => GalnovexLocale.T("backups.beforeUpdateDesc", "Protege al instalar versiones nuevas.");
    public static string OnClose => GalnovexLocale.T("backups.onClose", "Al cerrar la aplicación");
    public static string OnCloseDesc => GalnovexLocale.T("backups.onCloseDesc", "Actualiza el archivo al salir.");
    public static string VersionHistory => GalnovexLocale.T("backups.versionHistory", "Historial de versiones local");
    public static string VersionHistoryDesc => GalnovexLocale.T("backups.versionHistoryDesc", "Conserva versiones limitadas.");
    public static string RetentionLimit => GalnovexLocale.T("backups.retentionLimit", "Límite de versiones");
    public static string NoPrimaryFile => GalnovexLocale.T("backups.noPrimaryFile", "Aún no existe Proyecto365.p365.");
    /// <summary>
    /// The «Crear copia» inside this sentence is literal text and does not read the CreateCopy
    /// property, so changing CreateCopy's wording or translation leaves this message quoting the
    /// old label.
    /// </summary>
    public static string UseCreateCopy => GalnovexLocale.T("backups.useCreateCopy", "Usa «Crear copia» para generar el archivo principal.");
    public static string Disconnected => GalnovexLocale.T("backups.disconnected", "Desconectado");
    public static string Configured => GalnovexLocale.T("backups.configured", "Configurado");
    public static string NoFolder => GalnovexLocale.T("backups.noFolder", "Sin carpeta");
    public static string SelectFolder => GalnovexLocale.T("backups.selectFolder", "Seleccionar carpeta");
    public static string Account => GalnovexLocale.T("backups.account", "Cuenta");
    public static string AuthorizedApp => GalnovexLocale.T("backups.authorizedApp", "Aplicación autorizada");
    public static string ManageConnection => GalnovexLocale.T("backups.manageConnection", "Gestionar conexión");
    /// <summary>
    /// ConnectProvider, ConnectLead and LastCopy hold a {0} placeholder, so the caller has to
    /// format the result; string.Format(LastCopy, "hoy") gives "Última copia: hoy". A translation
    /// that leaves out {0} drops the argument, and one that uses {1} makes string.Format throw
    /// FormatException because only one argument is passed.
    /// </summary>
    public static string ConnectProvider => GalnovexLocale.T("backups.connectProvider", "Conectar {0}");
    public static string ConnectLead => GalnovexLocale.T("backups.connectLead", "Conecta tu cuenta para sincronizar Proyecto365.p365 desde {0}.");
    /// <summary>
    /// Unlike ConnectLead, this text has the file name written in and no placeholder, so it is
    /// shown as it is.
    /// </summary>
    public static string LocalStorageLead => GalnovexLocale.T("backups.localStorageLead", "Guarda Proyecto365.p365 en una carpeta de este equipo, disco externo o red.");
    public static string LastCopy => GalnovexLocale.T("backups.lastCopy", "Última copia: {0}");
    public static string NotConnectedHint => GalnovexLocale.T("backups.notConnectedHint", "No conectado");
    public static string LatestCopy => GalnovexLocale.T("backups.latestCopy", "Última copia");
    public static string CloudGeneric => GalnovexLocale.T("backups.cloudGeneric", "Nube");
    public static string Path => GalnovexLocale.T("backups.path", "Ruta");
    public static string Space => GalnovexLocale.T("backups.space", "Espacio");
    public static string Validate => GalnovexLocale.T("backups.validate", "Validar");
    /// <summary>
    /// Delete has the same fallback as CommonUiStrings.Delete but uses its own key, backups.delete.
    /// </summary>
    public static string Delete => GalnovexLocale.T("backups.delete", "Eliminar");
    public static string P365File => GalnovexLocale.T("backups.p365File", "Archivo P365");
    /// <summary>
    /// Correct, Review and NoFile are short status words; nothing here decides which one fits a
    /// given state.
    /// </summary>
    public static string Correct => GalnovexLocale.T("backups.correct", "Correcto");
    public static string Review => GalnovexLocale.T("backups.review", "Revisar");
    public static string NoFile => GalnovexLocale.T("backups.noFile", "Sin archivo");
    /// <summary>
    /// Daily through OnCloseFreq are separate properties and not an enum, so any code that maps a
    /// frequency setting to its label has to pick the property itself.
    /// </summary>
    public static string Daily => GalnovexLocale.T("backups.daily", "Diario");
    public static string Weekly => GalnovexLocale.T("backups.weekly", "Semanal");
    public static string Monthly => GalnovexLocale.T("backups.monthly", "Mensual");
    public static string BeforeUpdateFreq => GalnovexLocale.T("backups.beforeUpdateFreq", "Antes de actualizar");
    public static string OnCloseFreq => GalnovexLocale.T("backups.onCloseFreq", "Al cerrar la aplicación");
}
