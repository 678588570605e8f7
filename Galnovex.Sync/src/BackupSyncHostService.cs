using System.Runtime.InteropServices;
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Galnovex.Sync;

/// <summary>
/// Programador único: copia local al guardar, backups diferidos y sync al inicio/cerrar/cambios —
/// reducción de bloqueo de la base de datos
/// </summary>
public sealed class BackupSyncHostService : IDisposable
{
    /// <summary>
    /// Cloud settings are always read and written for this id. Local backups use
    /// ResolveUserIdAsync, which falls back to it.
    /// </summary>
    private const long MainLedgerUserId = 1;

    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(2);

    /// <summary>Debounce para la copia local automática (no para nube — eso usa CloudUploadDebounce).</summary>
    private static readonly TimeSpan AutoBackupDebounce = TimeSpan.FromSeconds(5);

    private static readonly TimeSpan CloudUploadDebounce = TimeSpan.FromSeconds(1);

    private readonly IServiceProvider _services;
    private readonly IAppDataPaths _paths;
    private readonly IProjectChangeNotifier _changes;
    private readonly ILogger<BackupSyncHostService> _logger;
    private readonly object _gate = new();

    private System.Threading.Timer? _timer;
    private DateTime? _pendingAutoBackupAt;
    private DateTime? _pendingCloudUploadAt;
    private bool _started;
    private bool _syncOnStartDone;
    private bool _autoModeEnsured;
    private int _busy;
    private DateTime _lastDbWriteUtc = DateTime.MinValue;
    private long _lastDbLength = -1;

    public BackupSyncHostService(
        IServiceProvider services,
        IAppDataPaths paths,
        IProjectChangeNotifier changes,
        ILogger<BackupSyncHostService> logger)
    {
        _services = services;
        _paths = paths;
        _changes = changes;
        _logger = logger;
    }

    /// <summary>Orquesta backups y nube tras <see cref="IProjectChangeNotifier.NotifyChanged"/>.</summary>
    public void Start()
    {
        lock (_gate)
        {
            if (_started) return;
            _started = true;
            _changes.Changed += OnProjectChanged;
            // The hook swallows exceptions so a failing change handler never reaches the code that
            // has just written successfully.
            EngineWriteGate.AfterSuccessfulWrite = () => { try { _changes.NotifyChanged(); } catch { } };

            // Tick periódico: maneja backups programados y debouncos de sync.
            _timer = new System.Threading.Timer(
                state: null,
                callback: _ => _ = TickSafeAsync(),
                dueTime: TimeSpan.FromSeconds(2),
                period: TickInterval);
            _logger.LogInformation(
                "BackupSyncHostService started (tick={Tick}s, cloudDebounce={Debounce}s).",
                TickInterval.TotalSeconds, CloudUploadDebounce.TotalSeconds);
        }

        // Auto-ensure modo cloud al iniciar para que la nube siempre tenga la copia viva
        // de la base de datos (sync remoto en background, sin que el usuario tenga que abrir
        // Configuraciones → Sincronización → Comenzar).
        _ = EnsureAutoCloudModeAsync();
    }

    /// <summary>Copia de seguridad + sync al cerrar la app.</summary>
    public async Task RunOnCloseAsync()
    {
        try
        {
            var backups = _services.GetRequiredService<IBackupsStore>();

            // Si hay copia automática al cerrar habilitada, créala.
            await backups.RunOnCloseIfEnabledAsync().ConfigureAwait(false);

            // Si hay cambios pendientes de subir, genera una copia local antes de cerrar.
            var store = _services.GetRequiredService<ICloudSyncStore>();
            var settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
            // A local copy is made only when changes are pending, since those are not yet in the
            // cloud.
            if (settings.DirtyAt != null && (settings.LastSyncAt == null || settings.DirtyAt > settings.LastSyncAt))
            {
                try
                {
                    var userId = await ResolveUserIdAsync().ConfigureAwait(false);
                    await backups.CreateLocalBackupAsync(userId, "on_close", "Copia al cerrar (cambios pendientes)")
                        .ConfigureAwait(false);
                }
                catch (Exception ex) { _logger.LogDebug(ex, "Dirty on-close local backup skipped."); }
            }

            var cloud = _services.GetRequiredService<ICloudSyncService>();
            // Settings are read again after the backups have run, before deciding on the
            // close-time sync.
            var syncSettings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
            // Only on_close and realtime push on close. Other frequencies leave pending changes
            // for the next start.
            if (syncSettings.Mode != "local" &&
                (syncSettings.Frequency == "on_close" ||
                 syncSettings.Frequency == "realtime"))
            {
                // Sync-on-close: forzar el envío independientemente del debounce — el usuario espera
                // que la última escritura llegue a la nube antes de cerrar.
                await cloud.SyncIfDueAsync(forceUpload: true).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Backup/sync on close failed.");
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _changes.Changed -= OnProjectChanged;
            EngineWriteGate.AfterSuccessfulWrite = null;
            // This stops future ticks, but a tick that is already running still completes.
            _timer?.Dispose();
            _timer = null;
            _started = false;
        }
    }

    /// <summary>
    /// Si hay proyecto vinculado pero sync_mode está apagado, activa local_cloud/tiempo real una vez.
    /// El servidor es la fuente de verdad: la vinculación de escritorio inicializa en el servidor.
    /// </summary>
    private async Task EnsureAutoCloudModeAsync()
    {
        // The flag is set only at the end of a full pass. The early returns for "no provider"
        // leave it false, so every tick and every change retries until a provider appears.
        if (_autoModeEnsured) return;
        try
        {
            var store = _services.GetRequiredService<ICloudSyncStore>();
            var settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
            var linked = _services.GetService<Galnovex.Application.DeviceLink.DeviceLinkService>()?.GetLinkedProfile();

            // Vinculado: la app está y se mantiene en línea con el servidor — la nube es su espejo
            // continuo. Si el modo quedó en local (la vinculación no llegó a activarlo), lo volvemos a poner.
            if (linked is not null && settings.Mode == "local")
            {
                await store.UpdateSettingsAsync(
                    settings.UserId,
                    new CloudSyncSettingsUpdate
                    {
                        Mode = "local_cloud",
                        Frequency = "realtime",
                        SyncOnStart = true,
                        Status = "connecting",
                        ClearLastError = true
                    }).ConfigureAwait(false);
                // Re-read so the checks below see the mode that was just written.
                settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
            }

            var connections = await store.GetEnabledConnectionsAsync(MainLedgerUserId).ConfigureAwait(false);
            var hasProvider = connections.Any(c => c.Provider == "google_drive"
                || c.Provider == "onedrive"
                || c.Provider == "folder");
            if (!hasProvider && linked is null) return;
            // Nube única: cualquier proveedor enlazado (Google Drive o cuenta propia) es válido.
            if (!hasProvider && linked is not null)
            {
                var bootstrap = _services.GetService<ILinkedDeviceCloudBootstrap>();
                if (bootstrap is not null)
                {
                    await bootstrap.TryBootstrapAsync(settings.UserId).ConfigureAwait(false);
                    // Re-query after bootstrapping, since it may have added a connection.
                    connections = await store.GetEnabledConnectionsAsync(MainLedgerUserId).ConfigureAwait(false);
                    hasProvider = connections.Any(c => c.Provider == "google_drive"
                        || c.Provider == "onedrive"
                        || c.Provider == "folder");
                }
            }
            if (!hasProvider && linked is not null)
            {
                // Hay proyecto Desktop pero no hay proveedor cloud — mostrar estado claro en lugar de
                // dejarlo en "local" con todo en cero.
                await store.UpdateSettingsAsync(
                    settings.UserId,
                    new CloudSyncSettingsUpdate
                    {
                        Status = "connecting",
                        LastError = "Conecta Google Drive para sincronizar con Desktop."
                    }).ConfigureAwait(false);
                return;
            }
            // Con proveedor activo: si el modo quedó en "local" o la frecuencia no es automática
            // (vacía, manual o al cerrar), escalamos a local_cloud en tiempo real.
            var freq = settings.Frequency ?? "";
            if (settings.Mode == "local"
                || freq == ""
                || freq == "manual"
                || freq == "on_close")
            {
                await store.UpdateSettingsAsync(
                    settings.UserId,
                    new CloudSyncSettingsUpdate
                    {
                        Mode = "local_cloud",
                        Frequency = "realtime",
                        Status = settings.Status == "error" || settings.Status == "offline" ? settings.Status : "idle"
                    }).ConfigureAwait(false);
                _logger.LogInformation("BackupSyncHost: auto mode local_cloud/realtime enabled.");
            }
            _autoModeEnsured = true;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "EnsureAutoCloudMode failed.");
        }
    }

    private void OnProjectChanged(object? sender, EventArgs e)
    {
        lock (_gate)
        {
            // Each change pushes both deadlines forward, so a burst yields one backup and one
            // upload. For example, changes at t=0 s and t=3 s give a backup due at 8 s and an
            // upload due at 4 s. Ticks only check every 2 s, so either can run up to 2 s late.
            _pendingAutoBackupAt = DateTime.UtcNow.Add(AutoBackupDebounce);
            _pendingCloudUploadAt = DateTime.UtcNow.Add(CloudUploadDebounce);
        }
        _ = MarkDirtySafeAsync();
    }

    private async Task MarkDirtySafeAsync()
    {
        try
        {
            await EnsureAutoCloudModeAsync().ConfigureAwait(false);
            var cloud = _services.GetRequiredService<ICloudSyncService>();
            await cloud.MarkDirtyAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "MarkDirty after project change failed.");
        }
    }

    private async Task TickSafeAsync()
    {
        // The timer fires every 2 s whether or not the previous tick has finished. A tick that
        // finds another still running is dropped, not queued, so ticks never overlap.
        if (Interlocked.Exchange(ref _busy, 1) == 1) return;
        try { await TickAsync().ConfigureAwait(false); }
        catch (Exception ex) { _logger.LogWarning(ex, "BackupSyncHost tick failed."); }
        finally { Interlocked.Exchange(ref _busy, 0); }
    }

    private async Task TickAsync()
    {
        // 0) Detectar mutaciones directas a la BD (procesos que no pasan por el gate del MAUI).
        DetectDatabaseMutation();

        await EnsureAutoCloudModeAsync().ConfigureAwait(false);

        DateTime? pendingBackup = null;
        var forceCloudUpload = false;
        lock (_gate)
        {
            // A deadline is cleared under the lock before its work runs, so a change arriving
            // during the backup sets a fresh deadline instead of being lost.
            if (_pendingAutoBackupAt is { } bAt && bAt <= DateTime.UtcNow)
            {
                pendingBackup = bAt;
                _pendingAutoBackupAt = null;
            }
            if (_pendingCloudUploadAt is { } cAt && cAt <= DateTime.UtcNow)
            {
                forceCloudUpload = true;
                _pendingCloudUploadAt = null;
            }
        }

        if (pendingBackup is not null)
        {
            try
            {
                var userId = await ResolveUserIdAsync().ConfigureAwait(false);
                await _services.GetRequiredService<IBackupsStore>().CreateLocalBackupAsync(
                    userId, "automatic", "Actualización automática del archivo principal").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Automatic local backup failed.");
            }
        }

        try
        {
            await _services.GetRequiredService<IBackupsStore>().RunScheduledIfDueAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Scheduled local backup failed.");
        }

        var cloud = _services.GetRequiredService<ICloudSyncService>();
        var store = _services.GetRequiredService<ICloudSyncStore>();
        var settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);

        // Una vez por sesión, al primer tick que detecta settings.SyncOnStart=true:
        // - Asegurar que el modo SOPORTE iniciar sincronía (Mode != local)
        // - Marcar dirty para empujar lo pendiente
        // - Forzar SyncIfDueAsync para que no espere al próximo debounce
        // Primera corrida "PULL-FIRST": antes de empujar corremos PullIfRemoteNewerAsync
        // para que un ledger local recién creado pero VACÍO NO sobreescriba la copia en la nube.
        if (!_syncOnStartDone && settings.SyncOnStart && settings.Mode != "local")
        {
            // Set before the work so that a failing start sync is not retried on every tick. It
            // runs at most once per session.
            _syncOnStartDone = true;
            try
            {
                var probe = _services.GetRequiredService<IFinancialActivityProbe>();
                var isEmpty = await probe.IsFinanciallyEmptyAsync(MainLedgerUserId).ConfigureAwait(false);
                if (isEmpty)
                {
                    _logger.LogInformation("BackupSyncHost: cold-start PULL (local financially empty).");
                    await cloud.PullIfRemoteNewerAsync(MainLedgerUserId, force: true).ConfigureAwait(false);
                    // Re-chequear: si aún está vacío y la nube también, no marcar dirty (evita push).
                    isEmpty = await probe.IsFinanciallyEmptyAsync(MainLedgerUserId).ConfigureAwait(false);
                }
                // Recargar settings (pull pudo haber ya hecho MarkApplied).
                settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
                // Dirty means DirtyAt is set and is later than LastSyncAt, or there has never been
                // a sync. The same rule is used on close and before the tick's upload.
                var dirty = settings.DirtyAt != null && (settings.LastSyncAt == null || settings.DirtyAt > settings.LastSyncAt);
                // Push only when something is pending and the local ledger holds data. An empty
                // ledger that is still dirty is left for the regular tick path.
                if (dirty && !isEmpty)
                {
                    _logger.LogInformation(
                        "BackupSyncHost: cold-start PUSH (dirty_at={Dirty} last_sync={Last})",
                        settings.DirtyAt, settings.LastSyncAt);
                    await cloud.SyncIfDueAsync(forceUpload: true).ConfigureAwait(false);
                    settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
                }
                else if (dirty && isEmpty)
                {
                    _logger.LogInformation(
                        "BackupSyncHost: cold-start push skipped — local still empty (cloud copy protected).");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Sync on start (pull-first) failed.");
            }
        }
        else if (!_syncOnStartDone)
        {
            // If the first tick finds SyncOnStart off or the mode local, the start sync is given
            // up for the session. Turning it on later does not trigger it.
            _syncOnStartDone = true;
        }

        // Detectar cambios REMOTOS (otro dispositivo, ej. Drive de otra PC, web, móvil)
        // y re-cargar la BD local para mostrar los cambios sin necesidad de restart.
        // El polling de pull mira cada tick si el archivo remoto es más nuevo y reaplica
        // automáticamente. El push se hace en SyncIfDueAsync (forceUpload o debounce).
        try
        {
            var freq = settings.Frequency ?? "";
            // Pulling is checked on every 2 s tick for every automatic frequency, not at that
            // frequency's interval. Empty counts as realtime. Manual and on_close never poll.
            if (settings.Mode != "local"
                && (freq == "realtime"
                    || freq == "5_minutes"
                    || freq == "15_minutes"
                    || freq == "hourly"
                    || freq == "" /* default realtime */))
            {
                await cloud.PullIfRemoteNewerAsync(MainLedgerUserId).ConfigureAwait(false);
                settings = await store.GetOrCreateSettingsAsync(MainLedgerUserId).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "PullIfRemoteNewer tick failed.");
        }

        // Si el ledger tiene dirty pendiente (caso típico reinicio con sync bloqueado por
        // debounce previo), forzar el upload en lugar de esperar al siguiente intervalo.
        if (!forceCloudUpload
            && settings.Mode != "local"
            && settings.DirtyAt != null
            && (settings.LastSyncAt == null || settings.DirtyAt > settings.LastSyncAt))
        {
            forceCloudUpload = true;
        }

        try
        {
            await cloud.SyncIfDueAsync(forceUpload: forceCloudUpload).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "SyncIfDue tick failed.");
        }

        // Tras un sync (sea pull o push) el archivo cambió — refrescar baseline para
        // que el siguiente ciclo no se confunda creyendo que "alguien" mutó la BD sin notify.
        RefreshDatabaseBaseline();
    }

    /// <summary>Snapshot del mtime/size de la BD para detectar mutaciones fuera del MAUI (procesos
    /// cruzados, escaneo del antivirus, etc.).</summary>
    private void RefreshDatabaseBaseline()
    {
        try
        {
            if (!_paths.DatabaseExists || !File.Exists(_paths.DatabasePath)) return;
            var info = new FileInfo(_paths.DatabasePath);
            _lastDbLength = info.Length;
            _lastDbWriteUtc = info.LastWriteTimeUtc;
        }
        catch (Exception ex) { _logger.LogDebug(ex, "DB baseline refresh failed."); }
    }

    /// <summary>
    /// Si el mtime/tamaño del archivo cambió sin haber pasado por el Notify del MAUI, disparamos
    /// Changed manualmente — eso forza copia local + dirty + push cloud. Cubre writes desde:
    /// herramientas externas del cliente, otros procesos con la DLL, restauración manual del archivo.
    /// </summary>
    private void DetectDatabaseMutation()
    {
        try
        {
            if (!_paths.DatabaseExists || !File.Exists(_paths.DatabasePath)) return;
            var info = new FileInfo(_paths.DatabasePath);
            var writeUtc = info.LastWriteTimeUtc;
            var length = info.Length;
            // A length of -1 means there is no baseline yet. The first look only records the file.
            if (_lastDbLength < 0)
            {
                // Primera corrida — solo capturar baseline, NO disparar (sería falso positivo).
                _lastDbLength = length;
                _lastDbWriteUtc = writeUtc;
                return;
            }
            // Only a newer timestamp or a different length counts as a change. A rewrite that
            // keeps the length and does not move the timestamp forward is not detected.
            if (writeUtc <= _lastDbWriteUtc && length == _lastDbLength) return;

            // Cambio fuera del gate — disparar Notify para que copia local + cloud se enteren.
            _lastDbWriteUtc = writeUtc;
            _lastDbLength = length;
            // Raising Changed here goes through OnProjectChanged, which rearms both debounces and
            // marks the ledger dirty, just as an in-app write does.
            _changes.NotifyChanged();
        }
        catch (Exception ex) { _logger.LogDebug(ex, "DB mtime poll failed."); }
    }

    /// <summary>
    /// Falls back to the main ledger id when no ILedgerUserId is registered.
    /// </summary>
    private async Task<long> ResolveUserIdAsync()
    {
        var userScope = _services.GetService<ILedgerUserId>();
        if (userScope is not null)
            return await userScope.ResolveAsync().ConfigureAwait(false);
        return MainLedgerUserId;
    }
}
