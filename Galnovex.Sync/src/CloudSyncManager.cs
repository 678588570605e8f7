/*
 * Keeps a user's ledger in step with cloud providers by uploading an encrypted local backup and
 * restoring a newer remote copy. Upload, pull and remote restore run one at a time behind a single
 * semaphore. The store holds the settings, connections, credentials, version rows and event log
 * that every path reads and writes. TargetsAsync turns enabled connections into provider/state
 * pairs, and EnsureOnlineAsync checks the network before remote work. Failures during a due sync
 * or a pull go through ReportAsync, which sets CurrentAdvisory and the stored error status instead
 * of throwing.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Events;
using Galnovex.Application.Localization;
using Galnovex.Sync.Crypto;
using Galnovex.Sync.OAuth;
using Galnovex.Sync.Recovery;
using Microsoft.Extensions.Logging;

namespace Galnovex.Sync;

/// <summary>
/// Cloud sync engine: encrypts the local backup with the recovery key, uploads it to every enabled
/// provider, and pulls and restores a remote copy this device has not seen yet.
/// </summary>
public sealed class CloudSyncManager : ICloudSyncService
{
    /// <summary>Stable remote name, so each provider keeps one live copy shared by every device.</summary>
    public const string RemoteName = "Proyecto365.p365";

    /// <summary>The store keeps times to the second, so a remote copy must be this much later to count as new.</summary>
    private static readonly TimeSpan ClockTolerance = TimeSpan.FromSeconds(2);

    private readonly ICloudSyncStore _store;
    private readonly IBackupsStore _backups;
    /// <summary>
    /// Copied once into a list; TargetsAsync looks providers up by Key and takes the first match.
    /// </summary>
    private readonly IReadOnlyList<ICloudStorageProvider> _providers;
    private readonly CloudEncryptionService _crypto;
    private readonly RecoveryKeyService _keys;
    private readonly CloudConnectivity _connectivity;
    private readonly CloudOAuthClient _oauth;
    private readonly ILogger<CloudSyncManager> _logger;
    private readonly ILedgerUserId? _ledger;
    /// <summary>
    /// A single permit: SyncIfDueAsync, PullIfRemoteNewerAsync and RestoreRemoteAsync all wait
    /// here, so an upload and a restore never overlap within one instance.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public CloudSyncManager(
        ICloudSyncStore store,
        IBackupsStore backups,
        IEnumerable<ICloudStorageProvider> providers,
        CloudEncryptionService crypto,
        RecoveryKeyService keys,
        CloudConnectivity connectivity,
        CloudOAuthClient oauth,
        ILogger<CloudSyncManager> logger,
        ILedgerUserId? ledger = null)
    {
        _store = store;
        _backups = backups;
        _providers = providers.ToList();
        _crypto = crypto;
        _keys = keys;
        _connectivity = connectivity;
        _oauth = oauth;
        _logger = logger;
        _ledger = ledger;
    }

    /// <summary>
    /// A message for the UI. It is set by a pull conflict or a reported failure and cleared after a
    /// successful upload or restore.
    /// </summary>
    public CloudSyncAdvisory? CurrentAdvisory { get; private set; }

    /// <summary>
    /// This only stamps the dirty time; the upload itself happens on a later SyncIfDueAsync.
    /// </summary>
    public async Task MarkDirtyAsync(CancellationToken ct = default) =>
        await _store.UpdateSettingsAsync(await UserAsync(ct).ConfigureAwait(false), new CloudSyncSettingsUpdate { SetDirty = true }, ct)
            .ConfigureAwait(false);

    /// <summary>Uploads when there are unsynced changes and the frequency is due; <paramref name="forceUpload"/> skips the wait.</summary>
    public async Task SyncIfDueAsync(bool forceUpload = false, CancellationToken ct = default)
    {
        var userId = await UserAsync(ct).ConfigureAwait(false);
        var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        // Cheap checks run before the gate is taken, so local mode, nothing unsynced, or a sync
        // not yet due returns at once. UploadAsync reads the settings again inside the gate, so a
        // caller that waited behind another upload finds nothing dirty and stops.
        if (settings.Mode == "local" || !IsDirty(settings) || !(forceUpload || IsDue(settings))) return;
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        // Cancellation propagates; any other failure is recorded rather than thrown.
        try { await UploadAsync(userId, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { await ReportAsync(userId, ex, ct).ConfigureAwait(false); }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Restores the newest remote copy when this device has not seen it. Unsynced local changes
    /// block it unless <paramref name="force"/>; with <paramref name="promptConflictIfLocalDirty"/>
    /// the conflict is shown as the current advisory. Failures are reported, never thrown.
    /// </summary>
    public async Task<bool> PullIfRemoteNewerAsync(long userId, bool promptConflictIfLocalDirty = false, CancellationToken ct = default, bool force = false)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // With no enabled connection backed by a registered provider, there is nothing to
            // pull.
            var targets = await TargetsAsync(userId, ct).ConfigureAwait(false);
            if (targets.Count == 0) return false;
            var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
            await EnsureOnlineAsync(targets, settings.WifiOnly, ct).ConfigureAwait(false);
            Target? from = null;
            CloudRemoteVersion? newest = null;
            // Each provider's newest version is compared, and only a strictly later time replaces
            // the current pick, so on equal times the earlier target in the list is kept.
            foreach (var t in targets)
            {
                var top = (await t.Provider.ListVersionsAsync(t.State, ct).ConfigureAwait(false)).MaxBy(v => v.ModifiedAt);
                if (top is not null && (newest is null || top.ModifiedAt > newest.ModifiedAt)) (from, newest) = (t, top);
            }
            if (from is null || newest is null) return false;
            // A copy already seen at that time or later is skipped; force restores even a known
            // copy.
            if (!force && !await IsUnseenAsync(from.Record.Id, newest, ct).ConfigureAwait(false)) return false;
            // Unsynced local changes win by default: the pull stops, and only with
            // promptConflictIfLocalDirty is the choice shown as an advisory.
            if (!force && IsDirty(settings))
            {
                if (promptConflictIfLocalDirty)
                    CurrentAdvisory = new CloudSyncAdvisory
                    {
                        Message = GalnovexLocale.T("sync.conflict",
                            "Hay una copia más reciente en la nube y cambios sin subir en este equipo. Elige cuál conservar en Copias de seguridad.")
                    };
                return false;
            }
            // The restore runs under the gate that is already held; a failure inside it is
            // reported by the catch below and returns false.
            await RestoreCoreAsync(from, newest.RemoteId, null, userId, ct).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            await ReportAsync(userId, ex, ct).ConfigureAwait(false);
            return false;
        }
        finally { _gate.Release(); }
    }

    /// <summary>Downloads, decrypts (typed key first, else the stored one) and restores a remote copy; throws on failure.</summary>
    public async Task RestoreRemoteAsync(int connectionId, string remoteId, string? recoveryKey, long userId, CancellationToken ct = default)
    {
        // Unlike the pull, errors here, cancellation included, are logged and rethrown for the
        // caller to show.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The connection must still be enabled and have a registered provider; otherwise this
            // throws before any download starts.
            var target = (await TargetsAsync(userId, ct).ConfigureAwait(false)).FirstOrDefault(t => t.Record.Id == connectionId)
                ?? throw new InvalidOperationException(GalnovexLocale.T("sync.connection.missing", "La conexión en la nube ya no está activa."));
            await RestoreCoreAsync(target, remoteId, recoveryKey, userId, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Cloud restore failed.");
            throw;
        }
        finally { _gate.Release(); }
    }

    public async Task RefreshConnectionStatusAsync(long userId, CancellationToken ct = default)
    {
        foreach (var t in await TargetsAsync(userId, ct).ConfigureAwait(false))
        {
            var ok = await t.Provider.TestConnectionAsync(t.State, ct).ConfigureAwait(false);
            // A passing test keeps "synced" if the connection was already synced and sets
            // "connected" otherwise. A failing test sets "error" with a localized message.
            await _store.SetConnectionStatusAsync(t.Record.Id, ok ? (t.Record.Status == "synced" ? "synced" : "connected") : "error", null,
                ok ? null : GalnovexLocale.T("sync.connection.failed", "No se pudo conectar con el proveedor."), ct).ConfigureAwait(false);
        }
    }

    /// <summary>Signs in to the provider, stores the connection and its tokens, and offers the newest remote copy.</summary>
    public async Task<CloudConnectResult> ConnectOAuthAsync(string provider, long userId, CancellationToken ct = default)
    {
        try
        {
            var (tokens, account, data) = await _oauth.AuthorizeInteractiveAsync(provider, ct).ConfigureAwait(false);
            // Any provider key other than "onedrive" is labelled Google Drive.
            var name = provider == "onedrive" ? "OneDrive" : "Google Drive";
            var id = await _store.UpsertConnectionAsync(new CloudConnectionUpsert
            {
                UserId = userId, Provider = provider, DisplayName = name, AccountIdentifier = account,
                IsEnabled = true, Status = "connected", Settings = data
            }, ct).ConfigureAwait(false);
            await _store.SaveCredentialsAsync(id, provider, userId,
                new CloudCredentials { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, ExpiresAt = tokens.ExpiresAt }, ct).ConfigureAwait(false);
            // First throws if the new connection's provider is not registered; the catch below
            // turns that into a failed result.
            var target = (await TargetsAsync(userId, ct).ConfigureAwait(false)).First(t => t.Record.Id == id);
            var versions = (await target.Provider.ListVersionsAsync(target.State, ct).ConfigureAwait(false))
                .OrderByDescending(v => v.ModifiedAt).ToList();
            // Versions are sorted newest first, and the top one becomes the offer, with the whole
            // list carried along. With no remote versions there is no offer.
            var offer = versions.FirstOrDefault() is { } top
                ? new CloudRemoteOffer(id, provider, name, account ?? "", top.RemoteId, top.Name, top.Size, top.ModifiedAt, versions)
                : null;
            await LogAsync(userId, "connect", name, ct).ConfigureAwait(false);
            return new CloudConnectResult(true, GalnovexLocale.T("sync.connected", "Cuenta conectada."), account, offer is null, offer);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates; any other failure comes back as a failed result carrying
            // its message.
            _logger.LogWarning(ex, "Cloud connect failed for {Provider}.", provider);
            return new CloudConnectResult(false, ex.Message);
        }
    }

    public async Task DisconnectAsync(int connectionId, CancellationToken ct = default)
    {
        // An unknown connection id is ignored.
        if (await _store.GetConnectionAsync(connectionId, ct).ConfigureAwait(false) is not { } c) return;
        await _store.DeleteCredentialsAsync(c.Id, c.Provider, c.UserId, ct).ConfigureAwait(false);
        await _store.SetConnectionStatusAsync(c.Id, "disconnected", false, null, ct).ConfigureAwait(false);
    }

    private async Task UploadAsync(long userId, CancellationToken ct)
    {
        var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        var targets = await TargetsAsync(userId, ct).ConfigureAwait(false);
        // Checked again inside the gate, because another upload may have finished while this
        // caller was waiting.
        if (!IsDirty(settings) || targets.Count == 0) return;
        await EnsureOnlineAsync(targets, settings.WifiOnly, ct).ConfigureAwait(false);
        // The key is required before the status changes or a backup is made, so a missing key
        // fails before any backup file exists.
        var secret = await _keys.RequireForSyncAsync(userId, ct).ConfigureAwait(false);
        await _store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate { Status = "syncing" }, ct).ConfigureAwait(false);
        var archive = await _backups.CreateLocalBackupAsync(userId, "automatic",
            GalnovexLocale.T("sync.upload.notes", "Copia para la nube"), ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException(GalnovexLocale.T("sync.upload.no_backup", "No se pudo crear la copia local para la nube."));
        var work = WorkDirectory();
        try
        {
            var encrypted = Path.Combine(work, RemoteName);
            // The backup is encrypted once on the thread pool, and that same file is uploaded to
            // every target.
            var result = await Task.Run(() => _crypto.EncryptFile(archive.Path, encrypted, secret), ct).ConfigureAwait(false);
            foreach (var t in targets)
            {
                var up = await t.Provider.UploadAsync(t.State, encrypted, RemoteName, ct).ConfigureAwait(false);
                // Each target gets its own version row linking the local backup, the remote id and
                // both checksums.
                await _store.UpsertVersionAsync(new CloudVersionUpsert
                {
                    ConnectionId = t.Record.Id, BackupArchiveId = archive.Id, VersionUuid = Guid.NewGuid().ToString(),
                    Filename = RemoteName, RemoteId = up.RemoteId, SizeBytes = up.Size,
                    SourceChecksumSha256 = result.Header.SourceSha256, EncryptedChecksumSha256 = up.ChecksumSha256
                }, ct).ConfigureAwait(false);
                // The quota is read per target and stored together with the synced mark.
                var quota = await t.Provider.QuotaAsync(t.State, ct).ConfigureAwait(false);
                await _store.SetConnectionSyncedAsync(t.Record.Id, quota.UsedBytes, quota.TotalBytes, ct).ConfigureAwait(false);
            }
        }
        finally { TryDelete(work); }

        // A change made during the upload keeps the ledger dirty, so the next pass uploads it.
        var unchanged = (await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false)).DirtyAt == settings.DirtyAt;
        // Example: DirtyAt read as 10:00 before the upload and 10:01 now leaves ClearDirty and
        // TouchLastSync false, while the status still becomes synced and the last error is
        // cleared.
        await _store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate
        {
            Status = "synced", ClearLastError = true, ClearDirty = unchanged, TouchLastSync = unchanged
        }, ct).ConfigureAwait(false);
        await LogAsync(userId, "upload", GalnovexLocale.T("sync.upload.done", "Copia cifrada subida a la nube."), ct).ConfigureAwait(false);
        // Reached only after the upload has succeeded for every target.
        await _store.MarkPendingEventsSyncedAsync(userId, ct).ConfigureAwait(false);
        CurrentAdvisory = null;
    }

    private async Task RestoreCoreAsync(Target target, string remoteId, string? recoveryKey, long userId, CancellationToken ct)
    {
        var work = WorkDirectory();
        try
        {
            // The download goes into a "download" subfolder, so the decrypted copy can take
            // RemoteName in the work directory without a clash.
            var archive = Path.Combine(work, "download", RemoteName);
            await target.Provider.DownloadAsync(target.State, remoteId, archive, ct).ConfigureAwait(false);
            string? secret = null;
            // A file the crypto service cannot inspect is treated as a plain backup and restored
            // exactly as downloaded.
            if (IsEncrypted(archive))
            {
                // ResolveForRestore chooses the secret from the typed key or this user's stored
                // one; decryption then runs on the thread pool.
                secret = _keys.ResolveForRestore(userId, recoveryKey);
                var plain = Path.Combine(work, RemoteName);
                await Task.Run(() => _crypto.DecryptFile(archive, plain, secret), ct).ConfigureAwait(false);
                archive = plain;
            }

            // The restored database carries the other device's cloud rows; this device's own
            // connections, tokens and sync settings are put back afterwards.
            var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
            // The snapshot is taken before the restore, because RestoreFromPathAsync replaces the
            // data these rows live in; each connection's credentials are loaded alongside it.
            var connections = new List<(CloudConnectionRecord Record, CloudCredentials? Credentials)>();
            foreach (var c in await _store.GetEnabledConnectionsAsync(userId, ct).ConfigureAwait(false))
                connections.Add((c, await _store.LoadCredentialsAsync(c.Id, c.Provider, c.UserId, ct).ConfigureAwait(false)));

            await _backups.RestoreFromPathAsync(archive, ct).ConfigureAwait(false);

            // Connections brought in by the restored data are marked disconnected when this device
            // had no connection for that provider.
            foreach (var c in await _store.GetEnabledConnectionsAsync(userId, ct).ConfigureAwait(false))
                if (!connections.Any(k => k.Record.Provider == c.Provider))
                    await _store.SetConnectionStatusAsync(c.Id, "disconnected", false, null, ct).ConfigureAwait(false);
            foreach (var (c, credentials) in connections)
            {
                // Each local connection is written back as synced, with the default folder when it
                // had none, and its saved tokens are restored.
                var id = await _store.UpsertConnectionAsync(new CloudConnectionUpsert
                {
                    UserId = userId, Provider = c.Provider, DisplayName = c.DisplayName, AccountIdentifier = c.AccountIdentifier,
                    RemoteFolder = c.RemoteFolder ?? "Proyecto365", IsEnabled = true, Status = "synced", Settings = c.Settings
                }, ct).ConfigureAwait(false);
                if (credentials is not null) await _store.SaveCredentialsAsync(id, c.Provider, userId, credentials, ct).ConfigureAwait(false);
                // Only the connection for the provider the copy came from records it as a restored
                // version with its remote id. The checksums are left empty, and the size is that
                // of the restored file, which is the decrypted file when the download was
                // encrypted.
                if (c.Provider == target.Record.Provider)
                    await _store.UpsertVersionAsync(new CloudVersionUpsert
                    {
                        ConnectionId = id, VersionUuid = Guid.NewGuid().ToString(), Filename = RemoteName, RemoteId = remoteId,
                        SizeBytes = new FileInfo(archive).Length, SourceChecksumSha256 = "", EncryptedChecksumSha256 = "", Status = "restored"
                    }, ct).ConfigureAwait(false);
            }
            // The pre-restore settings are put back and the ledger is marked clean and synced, so
            // IsDirty is false and the imported data is not uploaded as a local change.
            await _store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate
            {
                Mode = settings.Mode, Frequency = settings.Frequency, SyncOnStart = settings.SyncOnStart, WifiOnly = settings.WifiOnly,
                NotifyErrors = settings.NotifyErrors, RetentionCount = settings.RetentionCount,
                Status = "synced", ClearDirty = true, TouchLastSync = true, ClearLastError = true
            }, ct).ConfigureAwait(false);
            // A typed key that decrypted the file is saved for later use; a plain backup leaves
            // secret null, and nothing is saved.
            if (!string.IsNullOrWhiteSpace(recoveryKey) && secret is not null)
                await _keys.PersistLocalSecretAsync(userId, secret, ct).ConfigureAwait(false);
        }
        finally { TryDelete(work); }

        await LogAsync(userId, "restore", GalnovexLocale.T("sync.restore.done", "Copia de la nube restaurada."), ct).ConfigureAwait(false);
        CurrentAdvisory = null;
        // Logging, the advisory reset and the import notice happen only after a successful
        // restore, once the work directory has been removed.
        CloudDataImported.Notify();
    }

    /// <summary>True when the store holds no sighting of this remote copy as recent as its modification time.</summary>
    private async Task<bool> IsUnseenAsync(int connectionId, CloudRemoteVersion remote, CancellationToken ct)
    {
        // Only sightings with a SyncedAt value count, and the latest one is taken.
        var known = (await _store.ListVersionsAsync(connectionId, ct).ConfigureAwait(false))
            .Where(v => v.RemoteId == remote.RemoteId && v.SyncedAt is not null)
            .Select(v => (DateTime?)v.SyncedAt).Max();
        // Example: last seen at 10:00:00 and modified at 10:00:02 is not newer, because it must be
        // later than 10:00:02; modified at 10:00:03 is newer. No sighting at all counts as unseen.
        return known is null || remote.ModifiedAt > new DateTimeOffset(known.Value) + ClockTolerance;
    }

    private async Task<List<Target>> TargetsAsync(long userId, CancellationToken ct)
    {
        var list = new List<Target>();
        foreach (var c in await _store.GetEnabledConnectionsAsync(userId, ct).ConfigureAwait(false))
        {
            // Connections whose provider key has no registered implementation are skipped without
            // notice.
            if (_providers.FirstOrDefault(p => p.Key == c.Provider) is not { } provider) continue;
            // The folder provider reads no stored credentials; every other provider loads its
            // tokens into the state.
            var credentials = c.Provider == "folder" ? null : await _store.LoadCredentialsAsync(c.Id, c.Provider, c.UserId, ct).ConfigureAwait(false);
            // The settings dictionary is copied, so the state does not share the record's
            // instance.
            list.Add(new Target(c, provider, new CloudConnectionState
            {
                ConnectionId = c.Id, UserId = c.UserId, Provider = c.Provider, DisplayName = c.DisplayName,
                AccountIdentifier = c.AccountIdentifier, AccessToken = credentials?.AccessToken,
                RefreshToken = credentials?.RefreshToken, ExpiresAt = credentials?.ExpiresAt,
                RemoteFolder = string.IsNullOrWhiteSpace(c.RemoteFolder) ? "Proyecto365" : c.RemoteFolder,
                Settings = new Dictionary<string, string>(c.Settings)
            }));
        }
        return list;
    }

    /// <summary>The folder provider needs no network; any other provider needs the connectivity check to pass.</summary>
    private async Task EnsureOnlineAsync(List<Target> targets, bool wifiOnly, CancellationToken ct)
    {
        // This also returns for an empty list. Only a non-folder target triggers the connectivity
        // check, which honours the Wi-Fi-only setting.
        if (targets.All(t => t.Provider.Key == "folder")) return;
        var (ok, reason) = await _connectivity.CanSyncAsync(wifiOnly, ct).ConfigureAwait(false);
        // The dedicated exception type lets ReportAsync record "offline" instead of "error".
        if (!ok) throw new OfflineException(reason ?? GalnovexLocale.T("sync.offline", "Sin conexión."));
    }

    private async Task ReportAsync(long userId, Exception ex, CancellationToken ct)
    {
        _logger.LogWarning(ex, "Cloud sync failed.");
        var offline = ex is OfflineException;
        // The advisory is set first, so the UI sees the failure even if recording it below fails.
        CurrentAdvisory = new CloudSyncAdvisory { Message = ex.Message };
        try
        {
            var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
            await _store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate { Status = offline ? "offline" : "error", LastError = ex.Message }, ct)
                .ConfigureAwait(false);
            await LogAsync(userId, offline ? "offline" : "error", ex.Message, ct).ConfigureAwait(false);
            // Only failures other than going offline raise the notification, and only when the
            // settings ask for error notices.
            if (!offline && settings.NotifyErrors) CloudSyncErrorRaised.Notify(ex.Message);
        }
        catch (Exception inner) when (inner is not OperationCanceledException)
        {
            // A failure to record the error is logged and dropped, so reporting never throws
            // except on cancellation.
            _logger.LogDebug(inner, "Cloud sync error could not be recorded.");
        }
    }

    private async Task LogAsync(long userId, string type, string message, CancellationToken ct)
    {
        var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        // Each event carries the device id taken from the settings.
        await _store.LogEventAsync(userId, settings.DeviceId, type, message, null, ct).ConfigureAwait(false);
    }

    private async Task<long> UserAsync(CancellationToken ct) =>
        _ledger is null ? 1 : await _ledger.ResolveAsync(ct).ConfigureAwait(false);

    /// <summary>
    /// Example: DirtyAt 10:05 with LastSyncAt 10:00 is dirty. A null DirtyAt is never dirty. Any
    /// DirtyAt with no LastSyncAt is dirty.
    /// </summary>
    private static bool IsDirty(CloudSyncSettingsRecord s) => s.DirtyAt is { } dirty && (s.LastSyncAt is not { } last || dirty > last);

    private static bool IsDue(CloudSyncSettingsRecord s)
    {
        // Example: "15_minutes" with the last sync 10 minutes ago is not due, while 15 minutes or
        // more is. An unrecognised frequency also maps to null.
        var wait = s.Frequency switch
        {
            "" or "realtime" => TimeSpan.Zero,
            "5_minutes" => TimeSpan.FromMinutes(5),
            "15_minutes" => TimeSpan.FromMinutes(15),
            "hourly" => TimeSpan.FromHours(1),
            _ => (TimeSpan?)null // manual and on_close upload only when forced
        };
        // A null wait is never due. With no earlier sync, any mapped frequency is due at once.
        return wait is { } w && (s.LastSyncAt is not { } last || DateTime.Now - last >= w);
    }

    private bool IsEncrypted(string path)
    {
        // Any exception from Inspect, not only a format error, makes the file count as
        // unencrypted.
        try { _crypto.Inspect(path); return true; }
        catch (Exception) { return false; }
    }

    private static string WorkDirectory() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "galnovex365-cloud-" + Guid.NewGuid().ToString("N"))).FullName;

    private static void TryDelete(string directory)
    {
        // Only an IOException is swallowed, and a leftover directory is tolerated.
        try { Directory.Delete(directory, recursive: true); }
        catch (IOException) { }
    }

    private sealed record Target(CloudConnectionRecord Record, ICloudStorageProvider Provider, CloudConnectionState State);

    private sealed class OfflineException(string message) : InvalidOperationException(message);
}
