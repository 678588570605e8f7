using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Infrastructure.Persistence.Backup;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Backups live module.
///
/// Local backup engine: Galnovex365 2.0 writes a single canonical archive
/// that contains database.sqlite, files/ and preferences.json, with a
/// manifest.json. The filename is stable (Proyecto365.p365) so shared
/// folders do not accumulate noise. When version history is enabled, the
/// previous main archive becomes a historical version in versions/ before
/// a new snapshot replaces it.
///
/// Google Drive / OneDrive connection state is surfaced through
/// <see cref="BackupsHeroStatus"/> and the two <see cref="BackupsProviderCard"/> entries.
/// </summary>
public sealed class SqliteBackupsStore : IBackupsStore
{
    /// <summary>
    /// Name of the one main archive in the backup directory. Every backup overwrites this file.
    /// Retention skips it by comparing full paths, and ReadArchivesAsync shows it when a row has no
    /// filename.
    /// </summary>
    private const string ProjectFilename = "Proyecto365.p365";

    /// <summary>
    /// Culture used for every "dd/MM/yyyy HH:mm" display string built in this class: archive rows,
    /// cloud versions, activity entries and the created row returned by a backup.
    /// </summary>
    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");
    /// <summary>
    /// Written into manifest.json and backup_archives.app_version, and passed as the running
    /// version to every BackupArchiveInspector.Inspect call. Changing it changes what the inspector
    /// is asked to compare archives against.
    /// </summary>
    private const string AppVersion = "2.0.0";

    /// <summary>
    /// Each public operation opens its own connection from this factory and disposes it. No
    /// connection is held between calls, which lets restore clear pools and replace the database
    /// file.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    private readonly ICloudSyncStore _cloudSyncStore;
    /// <summary>
    /// Run after a restore so catalogs the UI needs exist in the swapped-in database. Its failures
    /// become warnings, not errors.
    /// </summary>
    private readonly OfficialCatalogSeeder _catalogSeeder;
    private readonly ILogger<SqliteBackupsStore> _logger;

    public SqliteBackupsStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        ICloudSyncStore cloudSyncStore,
        OfficialCatalogSeeder catalogSeeder,
        ILogger<SqliteBackupsStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _cloudSyncStore = cloudSyncStore;
        _catalogSeeder = catalogSeeder;
        _logger = logger;
    }

    /// <summary>
    /// Returns a complete board even on failure: a missing database or any exception yields
    /// DefaultBoard with a message instead of a thrown error. userId selects connection,
    /// sync-settings, pending-event and activity rows. Archives and cloud versions are read for all
    /// users.
    /// </summary>
    public async Task<BackupsBoardReadModel> LoadAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        // Checked before opening a connection, so no SQLite file is created or touched when the
        // database is absent.
        if (!_paths.DatabaseExists)
        {
            return DefaultBoard("No se encontró la base de datos de Galnovex365 2.0.");
        }

        try
        {
            // Read-only, so unlike the backup paths this load never adds indexes or columns.
            // Readers below tolerate the legacy shapes that would otherwise be upgraded.
            await using var c = _factory.OpenReadOnly();

            // A null result means the table is missing, a queried column is missing, or there is
            // no row. The in-memory Defaults row has Id 0, so nothing is persisted from it.
            var settings = await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false) ?? BackupSettingsRow.Defaults(DefaultDirectory());
            var archives = await ReadArchivesAsync(c, cancellationToken).ConfigureAwait(false);

            // The hero provider is the first row found in this fixed order: google_drive, google,
            // onedrive, microsoft, folder, custom_folder. ReadConnectionAsync does not filter on
            // is_enabled, so a disconnected Google row still wins over an active local folder, and
            // its status drives the hero.
            var current = await ReadConnectionAsync(c, "google_drive", userId, cancellationToken).ConfigureAwait(false)
                          ?? await ReadConnectionAsync(c, "google", userId, cancellationToken).ConfigureAwait(false)
                          ?? await ReadConnectionAsync(c, "onedrive", userId, cancellationToken).ConfigureAwait(false)
                          ?? await ReadConnectionAsync(c, "microsoft", userId, cancellationToken).ConfigureAwait(false)
                          ?? await ReadConnectionAsync(c, "folder", userId, cancellationToken).ConfigureAwait(false)
                          ?? await ReadConnectionAsync(c, "custom_folder", userId, cancellationToken).ConfigureAwait(false);

            // The cards query the same providers again. The legacy keys "google" and "microsoft"
            // are accepted as aliases when the current keys have no row.
            var gd = await ReadConnectionAsync(c, "google_drive", userId, cancellationToken).ConfigureAwait(false)
                     ?? await ReadConnectionAsync(c, "google", userId, cancellationToken).ConfigureAwait(false);
            var od = await ReadConnectionAsync(c, "onedrive", userId, cancellationToken).ConfigureAwait(false)
                     ?? await ReadConnectionAsync(c, "microsoft", userId, cancellationToken).ConfigureAwait(false);

            // Only its LastSyncAt is used, as the fallback for the hero's last-sync text when the
            // current connection has none.
            var settingsRow = await ReadCloudSyncSettingsAsync(c, userId, cancellationToken).ConfigureAwait(false);
            var pendingCount = await CountPendingEventsAsync(c, userId, cancellationToken).ConfigureAwait(false);

            var versions = await ReadCloudVersionsAsync(c, cancellationToken).ConfigureAwait(false);
            var activity = await ReadActivityAsync(c, userId, cancellationToken).ConfigureAwait(false);

            // Blank stored directories display as DefaultDirectory. FreeSpaceLabel still gets the
            // raw value, so a blank directory shows no free-space label even though a default
            // folder is listed.
            var local = new BackupsLocalSettings
            {
                Directory = string.IsNullOrWhiteSpace(settings.Directory) ? DefaultDirectory() : settings.Directory,
                FreeSpaceLabel = FreeSpaceLabel(settings.Directory),
                ScheduleEnabled = settings.ScheduleEnabled,
                Frequency = settings.Frequency,
                ScheduleTime = settings.ScheduleTime,
                BackupBeforeUpdate = settings.BackupBeforeUpdate,
                BackupOnClose = settings.BackupOnClose,
                VersionHistoryEnabled = settings.VersionHistoryEnabled,
                RetentionCount = settings.RetentionCount,
            };

            // The third argument equals "row exists", so a card is enabled exactly when a row was
            // found and its is_enabled flag is set.
            var gCard = ToProviderCard("Google Drive", gd, gd is not null);
            var oCard = ToProviderCard("OneDrive", od, od is not null);

            var hasActive = current is not null;
            var status = current?.Status ?? "disconnected";
            // A connection whose display name is "Carpeta local" (any case) is shown under the
            // local-storage title. The lead text further down checks for that title to choose its
            // message.
            var providerName = current is null
                ? "Sin proveedor"
                : string.Equals(current.DisplayName, "Carpeta local", StringComparison.OrdinalIgnoreCase)
                    ? "Almacenamiento local"
                    : current.DisplayName;

            // Offline wins over every other state. IsNetworkAvailable returns true when the OS
            // query throws, so a failed check never forces offline on its own.
            var isOffline = string.Equals(status, "offline", StringComparison.OrdinalIgnoreCase) || !IsNetworkAvailable();
            // Tone is "ok" only when not offline, a current row exists, it has no LastError, and
            // its status is "synced" in any case. For example, status "synced" with LastError
            // "timeout" gives "warn".
            var heroStatus = new BackupsHeroStatus
            {
                Tone = isOffline ? "warn" : hasActive && current!.LastError is null && string.Equals(status, "synced", StringComparison.OrdinalIgnoreCase) ? "ok" : "warn",
                Title = providerName,
                Lead = current is null
                    ? "Selecciona Google Drive, OneDrive o conserva los respaldos locales."
                    : string.Equals(providerName, "Almacenamiento local", StringComparison.OrdinalIgnoreCase)
                        ? "Respaldos protegidos en una carpeta elegida en este equipo."
                        : "Respaldos sincronizados en la nube protegida con tu recuperación.",
                ProviderName = providerName,
                LastSyncHuman = HumanDiff(current?.LastSyncAt ?? settingsRow.LastSyncAt),
                StatusLabel = ResolveHeroStatusLabel(isOffline, hasActive, status, current?.LastError is not null, current?.LastSyncAt),
                ErrorMessage = current?.LastError,
                PendingLabel = pendingCount == 0 ? "Sin cambios pendientes" : $"{pendingCount} cambio{(pendingCount == 1 ? "" : "s")} pendiente{(pendingCount == 1 ? "" : "s")}",
                HasActiveProvider = hasActive,
            };

            return new BackupsBoardReadModel
            {
                DatabaseFound = true,
                DatabasePath = _paths.DatabasePath,
                HeroStatus = heroStatus,
                GoogleDrive = gCard,
                OneDrive = oCard,
                LocalSettings = local,
                Archives = archives,
                Versions = versions,
                Activity = activity,
            };
        }
        catch (Exception ex)
        {
            // Errors from any reader or from date and number conversion end up here. The exception
            // message is shown on the board, so users see raw provider text.
            _logger.LogError(ex, "Backups load failed");
            return DefaultBoard($"No se pudieron cargar los respaldos: {ex.Message}");
        }
    }

    /// <summary>
    /// Build a real on-disk backup archive from the live SQLite database.
    /// The resulting .p365 file is a deflate-compressed ZIP that contains:
    /// <list type="bullet">
    /// <item><c>database.sqlite</c> — checkpointed copy of the live database.</item>
    /// <item><c>files/</c> — local avatars and private files when present.</item>
    /// <item><c>manifest.json</c> / <c>preferences.json</c> — archive metadata and backup preferences.</item>
    /// </list>
    /// The main archive is always <c>Proyecto365.p365</c>; historical copies go to <c>versions/</c>.
    /// </summary>
    public async Task<BackupArchiveRow?> CreateLocalBackupAsync(long userId = 1, string type = "manual", string? notes = null, CancellationToken cancellationToken = default)
    {
        // Refuses to run when the database is missing or zero bytes. A snapshot of an empty file
        // would still overwrite the main archive, which the message says is being protected.
        if (!_paths.DatabaseExists || !File.Exists(_paths.DatabasePath) || new FileInfo(_paths.DatabasePath).Length == 0)
        {
            throw new InvalidOperationException(
                "No se encontró la base de datos activa. Se canceló el respaldo para proteger el archivo del proyecto.");
        }

        // Unknown or differently cased types collapse to one of five known types ("manual" by
        // default). Blank notes take the per-type default text; other notes are trimmed.
        var backupType = NormalizeBackupType(type);
        var backupNotes = string.IsNullOrWhiteSpace(notes) ? DefaultNotes(backupType) : notes.Trim();

        // Read-write is needed for the index and column upgrades, inserting default settings,
        // healing the directory, and the archive upsert.
        await using var c = _factory.OpenReadWrite();
        // Creates the unique index on backup_archives(path) that the ON CONFLICT(path) upsert
        // below depends on. Failures on legacy databases are swallowed.
        await EnsureBackupRelatedIndexesAsync(c, cancellationToken).ConfigureAwait(false);
        // Folds WAL pages into the main file so the plain File.Copy of the database below captures
        // committed data without the -wal sidecar.
        await CheckpointAsync(c, cancellationToken).ConfigureAwait(false);

        // Resolve settings: prefer an existing row, otherwise mint a default.
        var settings = await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false) ?? await InsertDefaultSettingsAsync(c, DefaultDirectory(), cancellationToken).ConfigureAwait(false);
        // A stored directory that cannot be created and written here, such as a Windows drive path
        // on another OS, is replaced by RootDirectory/backups and saved back so later runs skip
        // the detour.
        var directory = ResolveWritableBackupDirectory(settings.Directory);
        if (!PathsEqual(settings.Directory, directory))
        {
            await PersistBackupDirectoryAsync(c, settings.Id, directory, cancellationToken).ConfigureAwait(false);
            // Keeps the in-memory row in step, so preferences.json and retention both use the
            // healed directory.
            settings = settings with { Directory = directory };
            _logger.LogInformation("Backup directory healed to device-local path: {Directory}", directory);
        }

        Directory.CreateDirectory(directory);

        // staging is unique per run under the temp folder. built sits next to the target, so the
        // final File.Move is a rename within one directory.
        var target = Path.Combine(directory, ProjectFilename);
        var staging = Path.Combine(Path.GetTempPath(), "galnovex365-backup-" + Guid.NewGuid().ToString("N"));
        var built = target + ".new";

        Directory.CreateDirectory(staging);
        try
        {
            // The previous main archive is copied to versions/ before anything overwrites it. This
            // happens only when history is enabled and a main archive already exists.
            if (settings.VersionHistoryEnabled && File.Exists(target))
            {
                await PreserveHistoricalVersionAsync(c, target, directory, cancellationToken).ConfigureAwait(false);
            }

            // Only the main database file is copied. Its contents rely on the checkpoint above; a
            // failed checkpoint leaves newer pages in the WAL, outside the copy.
            File.Copy(_paths.DatabasePath, Path.Combine(staging, "database.sqlite"), overwrite: true);

            Directory.CreateDirectory(Path.Combine(staging, "files"));
            // Copies avatars and the private store. Errors inside are logged at debug level and
            // skipped, so the backup still succeeds with a partial or empty files/ folder.
            CopyLocalFilesIntoStaging(Path.Combine(staging, "files"));

            await File.WriteAllTextAsync(Path.Combine(staging, "preferences.json"), BuildPreferencesJson(settings), cancellationToken).ConfigureAwait(false);

            // Hashed before manifest.json exists, so the manifest is never part of the hash it
            // records. The archive-level checksum stored in the database is computed separately,
            // after zipping.
            var payloadSha = BackupArchiveInspector.HashTree(staging, Array.Empty<string>());
            await File.WriteAllTextAsync(
                Path.Combine(staging, "manifest.json"),
                BuildManifestJson(payloadSha, type: backupType, notes: backupNotes),
                cancellationToken).ConfigureAwait(false);

            // ZipFile.CreateFromDirectory throws if the destination exists, so a leftover ".new"
            // from an interrupted run must be removed first.
            if (File.Exists(built))
            {
                File.Delete(built);
            }

            // includeBaseDirectory false puts database.sqlite, files/, preferences.json and
            // manifest.json at the archive root, which is where restore and inspection look for
            // them.
            ZipFile.CreateFromDirectory(staging, built, CompressionLevel.Optimal, includeBaseDirectory: false);

            // SHA-256 of the whole zip file, stored in backup_archives.checksum_sha256. It differs
            // from the payload hash inside the manifest.
            var checksum = ComputeSha256(built);
            var size = new FileInfo(built).Length;

            // File.Move without overwrite fails when the destination exists. The old main archive
            // is deleted first, so between these two calls no main archive is on disk.
            if (File.Exists(target))
            {
                File.Delete(target);
            }

            File.Move(built, target);

            // Keyed on the full path, so the main archive keeps a single row whose type, size,
            // checksum, notes and timestamps are refreshed on every backup, while its created_at
            // stays from the first insert.
            var archiveId = await UpsertArchiveAsync(
                c,
                target: target,
                size: size,
                checksum: checksum,
                type: backupType,
                notes: backupNotes,
                cancellationToken: cancellationToken).ConfigureAwait(false);

            // last_success_at is the fallback reference in IsScheduleDue when last_scheduled_at is
            // null.
            await TouchLastSuccessAsync(c, settings.Id, cancellationToken).ConfigureAwait(false);
            // Runs after the upsert so the new main row exists. Retention always excludes it by
            // path.
            await EnforceRetentionAsync(c, target, settings, cancellationToken).ConfigureAwait(false);

            // Built from local values, not re-read from the table. CreatedDisplay is the current
            // time, even though the stored row may keep an older created_at.
            return new BackupArchiveRow
            {
                Id = archiveId,
                CreatedDisplay = DateTime.Now.ToString("dd/MM/yyyy HH:mm", EsCo),
                Filename = ProjectFilename,
                TypeLabel = BackupTypeLabel(backupType),
                SizeLabel = HumanSize(size),
                StatusLabel = "Correcta",
                IsValid = true,
                Path = target,
            };
        }
        finally
        {
            // Runs on both success and failure. Only IOException is swallowed, so a cleanup
            // problem of that kind never hides the result or the original exception.
            if (Directory.Exists(staging))
            {
                try { Directory.Delete(staging, recursive: true); } catch (IOException) { }
            }
            // A ".new" file is left only when a step between zipping and the move failed. It is
            // deleted here so the next run starts clean.
            if (File.Exists(built))
            {
                try { File.Delete(built); } catch (IOException) { }
            }
        }
    }

    /// <summary>
    /// Returns null when settings are missing, the schedule is off, the frequency is event-driven,
    /// or the time is not yet due. Otherwise it returns the created archive row.
    /// </summary>
    public async Task<BackupArchiveRow?> RunScheduledIfDueAsync(CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();
        // Also adds the sync_on_start, wifi_only and notify_errors columns when missing. A
        // settings read before this could fail on a legacy table.
        await EnsureBackupRelatedIndexesAsync(c, cancellationToken).ConfigureAwait(false);
        var settings = await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false);
        if (settings is null || !settings.ScheduleEnabled) return null;

        // These frequencies are triggered by updates or shutdown, not by the clock, so the timed
        // scheduler ignores them.
        if (settings.Frequency is "before_update" or "on_close") return null;

        if (!IsScheduleDue(settings)) return null;

        // last_scheduled_at is stamped before the backup runs. A backup that throws still counts
        // as the run for this window: with "daily", the next attempt comes tomorrow.
        await using var touch = c.CreateCommand();
        touch.CommandText = "UPDATE backup_settings SET last_scheduled_at = $now, updated_at = $now WHERE id = $id;";
        touch.Parameters.AddWithValue("$now", NowIso());
        touch.Parameters.AddWithValue("$id", settings.Id);
        await touch.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

        // CreateLocalBackupAsync opens a second read-write connection while this one is still
        // open. It takes the default user id and re-reads settings itself.
        return await CreateLocalBackupAsync(type: "scheduled", notes: "Copia programada", cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null unless a settings row exists with backup_on_close set. A missing table also
    /// reads as null and skips the backup.
    /// </summary>
    public async Task<BackupArchiveRow?> RunOnCloseIfEnabledAsync(CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadOnly();

        var settings = await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false);
        if (settings is null || !settings.BackupOnClose) return null;

        return await CreateLocalBackupAsync(type: "on_close", notes: "Copia al cerrar la aplicación", cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A blank directory goes straight to the default folder without a write probe. A non-blank one
    /// is probed and silently replaced by the default when it is not writable, so the saved
    /// directory can differ from the one requested.
    /// </summary>
    public async Task SaveLocalSettingsAsync(BackupsLocalSettings settings, CancellationToken cancellationToken = default)
    {
        var directory = string.IsNullOrWhiteSpace(settings.Directory)
            ? DefaultDirectory()
            : ResolveWritableBackupDirectory(settings.Directory);

        Directory.CreateDirectory(directory);

        await using var c = _factory.OpenReadWrite();
        // The UPDATE below changes an existing row only, so a default row is inserted first on a
        // fresh table.
        if (await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false) is null)
        {
            await InsertDefaultSettingsAsync(c, directory, cancellationToken).ConfigureAwait(false);
        }

        await using var cmd = c.CreateCommand();
        // Updates a single row chosen by LIMIT 1, the one the settings readers also expect to be
        // the only row. last_success_at and last_scheduled_at are left untouched.
        cmd.CommandText = """
            UPDATE backup_settings SET
                directory = $dir,
                schedule_enabled = $se,
                frequency = $freq,
                schedule_time = $time,
                backup_before_update = $bbu,
                backup_on_close = $boc,
                version_history_enabled = $vhe,
                retention_count = $rc,
                updated_at = $now
            WHERE id = (SELECT id FROM backup_settings LIMIT 1);
            """;
        cmd.Parameters.AddWithValue("$dir", directory);
        cmd.Parameters.AddWithValue("$se", settings.ScheduleEnabled ? 1 : 0);
        cmd.Parameters.AddWithValue("$freq", settings.Frequency);
        cmd.Parameters.AddWithValue("$time", settings.ScheduleTime);
        cmd.Parameters.AddWithValue("$bbu", settings.BackupBeforeUpdate ? 1 : 0);
        cmd.Parameters.AddWithValue("$boc", settings.BackupOnClose ? 1 : 0);
        cmd.Parameters.AddWithValue("$vhe", settings.VersionHistoryEnabled ? 1 : 0);
        // Retention is clamped to 1..100: 0 is stored as 1, 500 as 100. EnforceRetentionAsync
        // clamps again when reading.
        cmd.Parameters.AddWithValue("$rc", Math.Clamp(settings.RetentionCount, 1, 100));
        cmd.Parameters.AddWithValue("$now", NowIso());
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The file is deleted first, as a best effort. The row is removed even when the path was
    /// blank, the file was already gone, or its deletion threw an IOException.
    /// </summary>
    public async Task DeleteArchiveAsync(int archiveId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();

        // ScalarTextAsync returns null both for an unknown id and for a NULL path. Both cases skip
        // the file step.
        var path = await ScalarTextAsync(c, "SELECT path FROM backup_archives WHERE id = $id;", archiveId, cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
        {
            try { File.Delete(path); } catch (IOException) { }
        }

        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM backup_archives WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", archiveId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets the stored status from the inspector's verdict: "valid", "invalid" when integrity
    /// passed but the archive was still rejected, or "corrupted" when integrity failed. It returns
    /// the inspector's message.
    /// </summary>
    public async Task<(bool Valid, string Message)> ValidateArchiveAsync(int archiveId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();
        var path = await ScalarTextAsync(c, "SELECT path FROM backup_archives WHERE id = $id;", archiveId, cancellationToken).ConfigureAwait(false);
        // An unknown id also lands here. SetArchiveStatusAsync then updates zero rows, and the
        // caller still gets the "no longer exists" message.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            await SetArchiveStatusAsync(c, archiveId, "invalid", cancellationToken).ConfigureAwait(false);
            return (false, "El archivo ya no existe en disco.");
        }

        var inspection = BackupArchiveInspector.Inspect(path, AppVersion);

        await SetArchiveStatusAsync(
            c,
            archiveId,
            inspection.Valid ? "valid" : (inspection.IntegrityOk ? "invalid" : "corrupted"),
            cancellationToken).ConfigureAwait(false);

        return (inspection.Valid, inspection.Message);
    }

    /// <summary>
    /// Inspection runs synchronously on the calling thread. Cancellation is only checked before it
    /// starts.
    /// </summary>
    public Task<BackupInspectionResult> InspectArchiveAsync(string path, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(BackupArchiveInspector.Inspect(path, AppVersion));
    }

    /// <summary>
    /// The connection is closed before inspecting, so the archive is read without holding the
    /// database open.
    /// </summary>
    public async Task<BackupInspectionResult> InspectArchiveByIdAsync(int archiveId, CancellationToken cancellationToken = default)
    {
        string? path;
        await using (var c = _factory.OpenReadOnly())
        {
            path = await ScalarTextAsync(c, "SELECT path FROM backup_archives WHERE id = $id;", archiveId, cancellationToken).ConfigureAwait(false);
        }

        // Only a missing or blank path short-circuits. An existing row whose file was deleted is
        // passed on to Inspect, which reports the problem itself.
        if (string.IsNullOrWhiteSpace(path))
        {
            return new BackupInspectionResult
            {
                Valid = false,
                Message = "El archivo de la copia ya no existe en disco.",
            };
        }

        return BackupArchiveInspector.Inspect(path, AppVersion);
    }

    /// <summary>
    /// Trims whitespace and trailing separators, so "D:\Backups\" and "D:\Backups" store the same
    /// value. The folder must already exist; unlike SaveLocalSettingsAsync, no write probe runs and
    /// no fallback is used.
    /// </summary>
    public async Task ConnectLocalFolderAsync(string path, long userId = 1, CancellationToken cancellationToken = default)
    {
        var folder = (path ?? "").Trim().TrimEnd('\\', '/');
        if (folder.Length == 0 || !Directory.Exists(folder))
        {
            throw new InvalidOperationException("La carpeta seleccionada no está disponible. Verifica que exista y que tengas acceso.");
        }

        await using var c = _factory.OpenReadWrite();

        // Persist the chosen directory in the local settings row so the
        // module no longer falls back to a missing default path.
        var settings = await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false);
        // A fresh table gets a default row pointing at the chosen folder. Otherwise only directory
        // and updated_at change, leaving the schedule and retention as they were.
        if (settings is null)
        {
            await InsertDefaultSettingsAsync(c, folder, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await using var u = c.CreateCommand();
            u.CommandText = """
                UPDATE backup_settings SET directory = $dir, updated_at = $now WHERE id = $id;
                """;
            u.Parameters.AddWithValue("$dir", folder);
            u.Parameters.AddWithValue("$now", NowIso());
            u.Parameters.AddWithValue("$id", settings.Id);
            await u.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // Try to mark a “cloud_storage_connections” local provider row for the UX.
        // A missing table/column is tolerated — the directory is
        // persisted via backup_settings, which is the authoritative state.
        try
        {
            // The marker row is written for the user SqliteCurrentUser resolves from the database,
            // which decides whose connection list shows the local provider.
            var resolvedUserId = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
            await using var cmd = c.CreateCommand();
            // Needs the unique index on (user_id, provider) that EnsureBackupRelatedIndexesAsync
            // creates. Without it SQLite rejects the ON CONFLICT target, and the SqliteException
            // is caught below. Reconnecting re-enables the row and clears last_error.
            cmd.CommandText = """
                INSERT INTO cloud_storage_connections
                    (user_id, provider, display_name, account_identifier, remote_folder, status, is_enabled, created_at, updated_at)
                VALUES
                    ($user, 'custom_folder', 'Almacenamiento local', 'Este equipo', 'Proyecto365', 'synced', 1, $now, $now)
                ON CONFLICT(user_id, provider) DO UPDATE SET
                    status = 'synced', is_enabled = 1, last_error = NULL, updated_at = $now;
                """;
            cmd.Parameters.AddWithValue("$user", resolvedUserId);
            cmd.Parameters.AddWithValue("$now", NowIso());
            await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (SqliteException ex)
        {
            // Logged at debug level only. The folder choice has already been saved in
            // backup_settings before this block runs.
            _logger.LogDebug(ex, "cloud_storage_connections marker skipped (directory already persisted in backup_settings)");
        }
    }

    /// <summary>
    /// The row is kept, with is_enabled 0 and status "disconnected". LoadAsync still finds it as
    /// the current provider, showing "Desconectado" with a warn tone, and its card turns disabled.
    /// </summary>
    public async Task DisconnectProviderAsync(int connectionId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();

        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE cloud_storage_connections
            SET is_enabled = 0, status = 'disconnected', last_error = NULL, updated_at = $now
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$id", connectionId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks up the stored path, then delegates. A blank path throws before any restore step. An
    /// existing path whose file is gone is left for the inspector to reject.
    /// </summary>
    public async Task<BackupRestoreReport> RestoreArchiveAsync(int archiveId, CancellationToken cancellationToken = default)
    {
        string? path;
        await using (var c = _factory.OpenReadOnly())
        {
            path = await ScalarTextAsync(c, "SELECT path FROM backup_archives WHERE id = $id;", archiveId, cancellationToken).ConfigureAwait(false);
        }

        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException("El archivo de la copia ya no existe en disco.");
        }

        return await RestoreFromPathAsync(path, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a report on success and always throws InvalidOperationException on failure. Steps:
    /// inspect, extract, check or salvage the database, safety backup, pre-restore copy, file swap,
    /// schema upgrade, seeding, files restore, directory heal, archive-status update.
    /// </summary>
    public async Task<BackupRestoreReport> RestoreFromPathAsync(string path, CancellationToken cancellationToken = default)
    {
        var started = DateTimeOffset.Now;
        // Collected throughout and written to the logs directory by WriteRestoreLog on success and
        // on failure once the main try block is entered.
        var logLines = new List<string>
        {
            $"[{started:O}] Restore start: {path}",
        };

        // Runs before the try block. An invalid archive throws here with the inspector's message,
        // with no log file, no rollback and nothing on disk changed.
        var inspection = BackupArchiveInspector.Inspect(path, AppVersion);

        logLines.Add($"Inspect: valid={inspection.Valid} version={inspection.AppVersion} compat={inspection.Compatibility} rows={inspection.TotalRows}");
        foreach (var w in inspection.Warnings)
        {
            logLines.Add($"WARN: {w}");
        }

        if (!inspection.Valid)
        {
            throw new InvalidOperationException(inspection.Message);
        }

        // A fresh temp folder per restore. The finally block removes it whether the restore
        // succeeds or fails.
        var staging = Path.Combine(Path.GetTempPath(), "galnovex365-restore-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(staging);
        string? safetyBackupPath = null;
        string? preRestoreDb = null;
        var migrations = new List<string>();
        var recovered = new List<string>();
        var unrecovered = new List<string>();
        var warnings = new List<string>(inspection.Warnings);
        var filesCopied = 0;
        var filesRestored = false;

        try
        {
            // The whole archive is unpacked up front, so later steps work on the extracted copy
            // even if the source archive is overwritten.
            ZipFile.ExtractToDirectory(path, staging, overwriteFiles: true);

            // The inspector locates the database inside the extracted tree. An archive without one
            // stops the restore before the live database is touched.
            var dbSource = BackupArchiveInspector.FindDatabaseFile(staging);
            if (dbSource is null)
            {
                throw new InvalidOperationException("La copia no contiene base de datos.");
            }

            // An unhealthy database is salvaged into database.recovered.sqlite. The salvage notes
            // go to the recovered or unrecovered list, and a failed salvage aborts the restore
            // while the live file is still untouched.
            if (!BackupArchiveInspector.SqliteLooksHealthy(dbSource))
            {
                var salvaged = Path.Combine(staging, "database.recovered.sqlite");
                if (BackupArchiveInspector.TryRecoverSqlite(dbSource, salvaged, out var moves))
                {
                    recovered.AddRange(moves);
                    dbSource = salvaged;
                    logLines.Add("DB recovered via salvage path.");
                }
                else
                {
                    unrecovered.AddRange(moves);
                    throw new InvalidOperationException("La base de datos de la copia no superó la verificación de integridad.");
                }
            }

            // Always snapshot the current live state before swapping in place.
            try
            {
                // This overwrites the main archive with the current state, moving the previous
                // main into versions/ when history is on. Extraction has already finished, so this
                // is still correct when the main archive is the one being restored. A failure is
                // recorded as a warning and the restore continues.
                var safety = await CreateLocalBackupAsync(type: "automatic", notes: "Antes de restaurar", cancellationToken: cancellationToken).ConfigureAwait(false);
                safetyBackupPath = safety?.Path;
                logLines.Add($"Safety backup: {safetyBackupPath}");
            }
            catch (Exception ex)
            {
                warnings.Add($"No se pudo crear el respaldo de seguridad previo: {ex.Message}");
                logLines.Add($"WARN safety backup failed: {ex.Message}");
            }

            // The target for the swap. Its parent folder is created so the restore also works when
            // no database existed yet.
            var liveDb = _paths.DatabasePath;
            Directory.CreateDirectory(Path.GetDirectoryName(liveDb)!);

            // Flush the SQLite WAL before we touch the file.
            if (File.Exists(liveDb))
            {
                try
                {
                    // A separate short-lived connection is used for the checkpoint. Its failure is
                    // logged, and the copy below then misses any pages still in the WAL.
                    await using var checkpointConn = _factory.OpenReadWrite();
                    await CheckpointAsync(checkpointConn, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logLines.Add($"WARN checkpoint: {ex.Message}");
                }

                // Clears pooled connections and finalizes stray handles. On Windows an open handle
                // would block the copy and the later delete or replace.
                ReleaseSqliteFileHandles();
                preRestoreDb = liveDb + ".pre-restore-" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                File.Copy(liveDb, preRestoreDb, overwrite: true);
                logLines.Add($"Pre-restore DB copy: {preRestoreDb}");
            }

            // Removes the old -wal and -shm so the new file is not paired with sidecars from the
            // replaced database. Locked sidecars are skipped silently.
            RemoveSqliteSidecars(liveDb);

            // Write restored DB under a temporary name, then promote it.
            var restoredDb = liveDb + ".restoring";
            RemoveSqliteSidecars(restoredDb);
            TryDeleteFileWithRetry(restoredDb, logLines);

            // The health check runs again on the copy at its final location. A failing copy is
            // removed, and the throw leads to rollback from the pre-restore copy.
            File.Copy(dbSource, restoredDb, overwrite: true);
            if (!BackupArchiveInspector.SqliteLooksHealthy(restoredDb))
            {
                RemoveSqliteSidecars(restoredDb);
                TryDeleteFileWithRetry(restoredDb, logLines);
                throw new InvalidOperationException("La base de datos de la copia no superó la verificación de integridad.");
            }

            // Releases handles the health check may have left open on the ".restoring" file, then
            // drops any sidecars it created, before the move.
            ReleaseSqliteFileHandles();
            RemoveSqliteSidecars(restoredDb);

            // The live file is deleted with up to eight retries and growing pauses. If the last
            // attempt fails, its IOException propagates and triggers rollback.
            if (File.Exists(liveDb))
            {
                TryDeleteFileWithRetry(liveDb, logLines);
            }

            // Promotes the restored file with overwrite and the same retry scheme. From here on,
            // connections opened through the factory see the restored data.
            TryMoveFileWithRetry(restoredDb, liveDb, logLines);
            logLines.Add("Live database replaced.");

            // Upgrade legacy tables to the current schema.
            var donor = FindSchemaDonorPath();
            var upgrader = new BackupSchemaUpgrader(_logger);
            migrations.AddRange(upgrader.UpgradeToCurrentSchema(liveDb, donor));
            foreach (var m in migrations)
            {
                logLines.Add($"MIG: {m}");
            }

            // Idempotent seeds for catalogs that the 2.0 UI requires.
            try
            {
                // A seeding failure does not undo the restore. It is reported as a warning, and
                // the seeder name is added to the migrations only when it succeeds.
                await _catalogSeeder.EnsureAsync(cancellationToken).ConfigureAwait(false);
                migrations.Add("OfficialCatalogSeeder.EnsureAsync");
                logLines.Add("Catalog seeder OK.");
            }
            catch (Exception catchEx)
            {
                warnings.Add($"Catálogos oficiales: {catchEx.Message}");
                logLines.Add($"WARN catalog: {catchEx.Message}");
            }

            // Restore non-DB payload (avatars, files/ tree).
            var filesRoot = Path.Combine(staging, "files");
            // filesRestored is also true when files/ holds only empty folders or entries that
            // could not be copied, not only when filesCopied is above zero.
            if (Directory.Exists(filesRoot))
            {
                filesCopied = RestoreIncludedFiles(filesRoot);
                filesRestored = filesCopied > 0 || Directory.EnumerateFileSystemEntries(filesRoot).Any();
                logLines.Add($"Files restored: {filesCopied}");
            }

            // Point backup_settings at a writable folder on this device.
            await HealBackupDirectoryAfterRestoreAsync(cancellationToken).ConfigureAwait(false);
            logLines.Add("Backup directory healed for this device.");

            // Record restore metadata when the schema still carries backup_archives.
            try
            {
                // This update runs against the restored database, so it marks the row for this
                // archive's path inside the restored data set. Paths must match exactly as stored,
                // and a missing table or column is tolerated.
                await using var log = _factory.OpenReadWrite();
                await using var cmd = log.CreateCommand();
                cmd.CommandText = "UPDATE backup_archives SET status = 'restored', restored_at = $now WHERE path = $path;";
                cmd.Parameters.AddWithValue("$now", NowIso());
                cmd.Parameters.AddWithValue("$path", path);
                await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException ex)
            {
                _logger.LogDebug(ex, "backup_archives status update skipped after restore");
                logLines.Add("WARN archive status update skipped.");
            }

            // Row counts are read from the live file after all upgrades and seeding, so the report
            // reflects the final state.
            var tableCounts = BackupArchiveInspector.ReadTableCountsPublic(liveDb);

            var finished = DateTimeOffset.Now;
            logLines.Add($"[{finished:O}] Restore success.");
            var logPath = WriteRestoreLog(logLines, success: true);

            // SafetyBackupPath is the main archive written by the safety backup, or the
            // pre-restore copy when that backup failed or returned no path.
            return new BackupRestoreReport
            {
                Success = true,
                Message = "Proyecto restaurado correctamente.",
                SourcePath = path,
                SourceAppVersion = inspection.AppVersion,
                TargetAppVersion = AppVersion,
                Compatibility = inspection.Compatibility,
                SafetyBackupPath = safetyBackupPath ?? preRestoreDb,
                LogPath = logPath,
                StartedAtIso = started.ToString("O"),
                FinishedAtIso = finished.ToString("O"),
                MigrationsApplied = migrations,
                RestoredTables = tableCounts,
                RecoveredItems = recovered,
                UnrecoveredItems = unrecovered,
                Warnings = warnings,
                FilesRestored = filesRestored,
                FilesCopied = filesCopied,
            };
        }
        catch (Exception ex)
        {
            // Everything thrown inside the main try block comes here, including failures in
            // extraction and salvage that happen before the live file is touched.
            logLines.Add($"ERROR: {ex.Message}");
            // Attempt rollback from the pre-restore copy.
            try
            {
                // Rollback only happens when a pre-restore copy was made. Failures before the swap
                // leave the live database as it was, so there is nothing to copy back.
                if (!string.IsNullOrWhiteSpace(preRestoreDb) && File.Exists(preRestoreDb))
                {
                    ReleaseSqliteFileHandles();
                    RemoveSqliteSidecars(_paths.DatabasePath);
                    // Handles and sidecars are cleared before the copy so the rolled-back file is
                    // not paired with WAL data from the failed restore. A rollback failure is only
                    // logged.
                    File.Copy(preRestoreDb, _paths.DatabasePath, overwrite: true);
                    logLines.Add($"Rolled back live DB from {preRestoreDb}");
                }
            }
            catch (Exception rollbackEx)
            {
                logLines.Add($"WARN rollback failed: {rollbackEx.Message}");
            }

            // The thrown message includes the log path when the log was written. WriteRestoreLog
            // returns an empty string on failure, which the check below treats as absent.
            var logPath = WriteRestoreLog(logLines, success: false);
            _logger.LogError(ex, "Backup restore failed for {Path}", path);
            throw new InvalidOperationException($"Falló la restauración: {ex.Message}" +
                                                (string.IsNullOrWhiteSpace(logPath) ? "" : $" Informe: {logPath}"), ex);
        }
        finally
        {
            // Only IOException is swallowed here, so cleanup problems of that kind never mask the
            // restore exception.
            if (Directory.Exists(staging))
            {
                try { Directory.Delete(staging, recursive: true); } catch (IOException) { }
            }
        }
    }

    // MARK: - Local file copy helpers

    /// <summary>
    /// Captures the local avatars folder and the private store
    /// into the archive staging <c>files/</c> tree before zipping.
    /// Called on every local backup by <see cref="CreateLocalBackupAsync"/>.
    /// </summary>
    private void CopyLocalFilesIntoStaging(string filesStagingRoot)
    {
        // One try block covers both copies, so a failure in the avatars copy also skips the
        // private store, yet the backup still goes on.
        try
        {
            var localApp = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Galnovex365-2.0",
                "avatars");
            if (Directory.Exists(localApp))
            {
                CopyDirectory(localApp, Path.Combine(filesStagingRoot, "avatars"));
            }

            var appData = Path.Combine(_paths.RootDirectory, "private");
            if (Directory.Exists(appData))
            {
                CopyDirectory(appData, Path.Combine(filesStagingRoot, "private"));
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Optional files/ staging for backup skipped");
        }
    }

    /// <summary>
    /// Materializes the optional <c>files/</c> tree from a verified archive onto
    /// this device. Avatars return to the local application data folder;
    /// unknown roots land under <c>restored-files/</c> in the app data root.
    /// </summary>
    private int RestoreIncludedFiles(string filesRoot)
    {
        // Returns the number of files copied. Any exception stops further copying and returns the
        // count so far, with a warning logged, rather than failing the restore.
        var copied = 0;
        try
        {
            var avatars = Path.Combine(filesRoot, "avatars");
            if (Directory.Exists(avatars))
            {
                var destAvatars = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Galnovex365-2.0",
                    "avatars");
                copied += CopyDirectory(avatars, destAvatars);
            }

            // Candidates are tried in order, and both "storage/app/private" and "private" land in
            // RootDirectory/private. Because File.Copy overwrites, the plain "private" tree wins
            // when both contain the same relative file.
            foreach (var candidate in new[]
            {
                Path.Combine("storage", "app", "private"),
                Path.Combine("storage", "app", "public"),
                "private",
                "public",
            })
            {
                var srcPath = Path.Combine(filesRoot, candidate);
                if (!Directory.Exists(srcPath)) continue;

                // Path.GetFileName takes the last segment, so "storage/app/public" maps to
                // RootDirectory/public. The default arm is never chosen for the four listed
                // candidates.
                var destBase = candidate switch
                {
                    var c when c.StartsWith("storage", StringComparison.OrdinalIgnoreCase)
                        => Path.Combine(_paths.RootDirectory, Path.GetFileName(candidate)),
                    "private" => Path.Combine(_paths.RootDirectory, "private"),
                    "public" => Path.Combine(_paths.RootDirectory, "public"),
                    _ => _paths.RootDirectory,
                };

                copied += CopyDirectory(srcPath, destBase);
            }

            // Any other uploads go here — preserved but not mounted.
            var unknown = Path.Combine(_paths.RootDirectory, "restored-files");
            // Top-level entries other than the four known names go under restored-files/, whether
            // they are loose files or folders. Known names are skipped because the steps above
            // handle them.
            foreach (var stray in Directory.EnumerateFileSystemEntries(filesRoot))
            {
                var name = Path.GetFileName(stray);
                if (name is "avatars" or "private" or "public" or "storage") continue;
                var dest = Path.Combine(unknown, name);
                if (Directory.Exists(stray))
                {
                    copied += CopyDirectory(stray, dest);
                }
                else if (File.Exists(stray))
                {
                    Directory.CreateDirectory(unknown);
                    File.Copy(stray, dest, overwrite: true);
                    copied++;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "files/ restore partial failure");
        }

        return copied;
    }

    /// <summary>
    /// Copies all files recursively, overwriting existing ones, and returns the number of files
    /// copied. Empty subfolders are not recreated, but destDir itself always is, even for an empty
    /// source.
    /// </summary>
    private static int CopyDirectory(string sourceDir, string destDir)
    {
        Directory.CreateDirectory(destDir);
        var count = 0;
        foreach (var file in Directory.EnumerateFiles(sourceDir, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(sourceDir, file);
            var target = Path.Combine(destDir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
            count++;
        }

        return count;
    }

    // MARK: - Restore engine helpers

    private static void RemoveSqliteSidecars(string liveDb)
    {
        foreach (var sidecar in new[] { "-wal", "-shm" })
        {
            var path = liveDb + sidecar;
            if (File.Exists(path))
            {
                try { File.Delete(path); } catch (IOException) { }
            }
        }
    }

    /// <summary>
    /// Returns pooled connections to the OS and finalizes unreferenced
    /// handle wrappers so Windows can delete/replace the database file.
    /// </summary>
    private static void ReleaseSqliteFileHandles()
    {
        try
        {
            SqliteConnection.ClearAllPools();
        }
        catch
        {
            // Provider without pooling — nothing else to do.
        }

        // A forced collection plus waiting for finalizers closes SQLite handles that were never
        // disposed, and that ClearAllPools cannot reach.
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Up to eight tries, pausing 120 ms × the try number (120, 240 … 840 ms, about 3.4 s in total)
    /// and clearing handles between them. The last try's IOException is not caught and propagates
    /// to the caller.
    /// </summary>
    private static void TryDeleteFileWithRetry(string path, List<string> logLines, int attempts = 8)
    {
        if (!File.Exists(path)) return;

        for (var i = 1; i <= attempts; i++)
        {
            try
            {
                File.Delete(path);
                return;
            }
            catch (IOException ex) when (i < attempts)
            {
                logLines.Add($"WARN delete retry {i}/{attempts}: {Path.GetFileName(path)} — {ex.Message}");
                ReleaseSqliteFileHandles();
                Thread.Sleep(120 * i);
            }
        }

        File.Delete(path);
    }

    /// <summary>
    /// Same retry scheme as the delete. The move always uses overwrite, so an existing destination
    /// is replaced rather than causing a failure.
    /// </summary>
    private static void TryMoveFileWithRetry(string source, string destination, List<string> logLines, int attempts = 8)
    {
        for (var i = 1; i <= attempts; i++)
        {
            try
            {
                File.Move(source, destination, overwrite: true);
                return;
            }
            catch (IOException ex) when (i < attempts)
            {
                logLines.Add($"WARN move retry {i}/{attempts}: {Path.GetFileName(source)} — {ex.Message}");
                ReleaseSqliteFileHandles();
                Thread.Sleep(120 * i);
            }
        }

        File.Move(source, destination, overwrite: true);
    }

    /// <summary>
    /// Search order: BaseDirectory/schema, then BaseDirectory itself (both must be non-empty), then
    /// a packaging/schema copy five levels up, then database/database.sqlite six levels up. Returns
    /// null when none exists.
    /// </summary>
    private static string? FindSchemaDonorPath()
    {
        foreach (var candidate in new[]
        {
            Path.Combine(AppContext.BaseDirectory, "schema", "schema-donor.sqlite"),
            Path.Combine(AppContext.BaseDirectory, "schema-donor.sqlite"),
        })
        {
            if (File.Exists(candidate) && new FileInfo(candidate).Length > 0) return candidate;
        }

        var upstream = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory, "..", "..", "..", "..", "..", "packaging", "schema", "schema-donor.sqlite"));
        if (File.Exists(upstream)) return upstream;

        var lastResort = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory, "..", "..", "..", "..", "..", "..", "database", "database.sqlite"));
        return File.Exists(lastResort) ? lastResort : null;
    }

    /// <summary>
    /// Writes a ".log" text file and a ".json" copy with the same base name, for example
    /// restore-ok-20240101-120000.log. Two restores in the same second overwrite each other. On
    /// failure it returns an empty string, not null.
    /// </summary>
    private string? WriteRestoreLog(List<string> lines, bool success)
    {
        try
        {
            Directory.CreateDirectory(_paths.LogsDirectory);
            var name = $"restore-{(success ? "ok" : "fail")}-{DateTime.Now:yyyyMMdd-HHmmss}.log";
            var target = Path.Combine(_paths.LogsDirectory, name);
            File.WriteAllLines(target, lines);
            var json = Path.ChangeExtension(target, ".json");
            File.WriteAllText(json,
                JsonSerializer.Serialize(new { success, lines, timestamp = DateTimeOffset.Now.ToString("O") },
                    new JsonSerializerOptions { WriteIndented = true }));
            return target;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not write restore log");
            return string.Empty;
        }
    }

    // MARK: - Database readers

    private static async Task<BackupSettingsRow?> ReadBackupSettingsAsync(SqliteConnection c, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT id, directory, schedule_enabled, frequency, schedule_time, backup_before_update,
                       backup_on_close, COALESCE(version_history_enabled, 0), retention_count,
                       last_success_at, last_scheduled_at
                FROM backup_settings
                ORDER BY id ASC
                LIMIT 1;
                """;
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await r.ReadAsync(ct).ConfigureAwait(false)) return null;

            return new BackupSettingsRow(
                Id: r.GetInt64(0),
                Directory: r.IsDBNull(1) ? string.Empty : r.GetString(1),
                ScheduleEnabled: !r.IsDBNull(2) && r.GetInt64(2) != 0,
                Frequency: r.IsDBNull(3) ? "weekly" : r.GetString(3),
                ScheduleTime: r.IsDBNull(4) ? "21:00" : r.GetString(4),
                BackupBeforeUpdate: !r.IsDBNull(5) && r.GetInt64(5) != 0,
                BackupOnClose: !r.IsDBNull(6) && r.GetInt64(6) != 0,
                VersionHistoryEnabled: !r.IsDBNull(7) && r.GetInt64(7) != 0,
                RetentionCount: r.IsDBNull(8) ? 30 : Convert.ToInt32(r.GetValue(8)),
                LastSuccessAt: r.IsDBNull(9) ? null : ParseDate(r.GetValue(9)),
                LastScheduledAt: r.IsDBNull(10) ? null : ParseDate(r.GetValue(10)));
        }
        catch (SqliteException)
        {
            return null;
        }
    }

    /// <summary>
    /// Inserts a row with schedule on, weekly at 21:00, backup before update on, on-close off,
    /// history off and retention 30. It returns a record with the same values and the id from
    /// last_insert_rowid().
    /// </summary>
    private static async Task<BackupSettingsRow> InsertDefaultSettingsAsync(SqliteConnection c, string directory, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT INTO backup_settings
                (directory, project_filename, schedule_enabled, frequency, schedule_time,
                 backup_before_update, backup_on_close, version_history_enabled, retention_count, created_at, updated_at)
            VALUES
                ($dir, $proj, 1, 'weekly', '21:00', 1, 0, 0, 30, $now, $now);
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$dir", directory);
        cmd.Parameters.AddWithValue("$proj", ProjectFilename);
        cmd.Parameters.AddWithValue("$now", NowIso());
        var id = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false));

        return new BackupSettingsRow(id, directory, true, "weekly", "21:00", true, false, false, 30, null, null);
    }

    /// <summary>
    /// Tries three shapes in turn: the full column set for this user, then the legacy five-column
    /// set for this user if the full query throws, then the full set from the most recently updated
    /// row of any user. It ends with SyncSettingsRow.Default.
    /// </summary>
    private static async Task<SyncSettingsRow> ReadCloudSyncSettingsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var fullSchema = true;
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT mode, status, last_sync_at, last_error, recovery_key_confirmed_at,
                       COALESCE(frequency, 'manual'),
                       COALESCE(sync_on_start, 0),
                       COALESCE(wifi_only, 0),
                       COALESCE(notify_errors, 1)
                FROM cloud_sync_settings WHERE user_id = $u LIMIT 1;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            // A successful query with no row for this user skips the legacy branch and falls to
            // the any-user lookup below.
            if (await r.ReadAsync(ct).ConfigureAwait(false)) return MapSyncSettingsRow(r);
        }
        catch (SqliteException)
        {
            // Fall through to the historical column shape.
            fullSchema = false;
        }

        if (!fullSchema)
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = """
                    SELECT mode, status, last_sync_at, last_error, recovery_key_confirmed_at
                    FROM cloud_sync_settings WHERE user_id = $u LIMIT 1;
                    """;
                cmd.Parameters.AddWithValue("$u", userId);
                await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                if (await r.ReadAsync(ct).ConfigureAwait(false))
                {
                    var mode = r.IsDBNull(0) ? "local" : r.GetString(0);
                    var status = r.IsDBNull(1) ? "idle" : r.GetString(1);
                    var lastSync = r.IsDBNull(2) ? (DateTime?)null : ParseDate(r.GetValue(2));
                    var lastError = r.IsDBNull(3) ? null : r.GetString(3);
                    var recovery = r.IsDBNull(4) ? (DateTime?)null : ParseDate(r.GetValue(4));
                    // The legacy shape has no newer columns, so these defaults are filled in:
                    // frequency "manual", sync on start and Wi-Fi only off, error notifications
                    // on.
                    return new SyncSettingsRow(mode, status, lastSync, lastError, recovery, "manual", false, false, true);
                }
            }
            catch (SqliteException)
            {
                return SyncSettingsRow.Default;
            }
        }

        // No row for this user: fall back to the most recently updated row.
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT mode, status, last_sync_at, last_error, recovery_key_confirmed_at,
                       COALESCE(frequency, 'manual'),
                       COALESCE(sync_on_start, 0),
                       COALESCE(wifi_only, 0),
                       COALESCE(notify_errors, 1)
                FROM cloud_sync_settings ORDER BY updated_at DESC LIMIT 1;
                """;
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (await r.ReadAsync(ct).ConfigureAwait(false)) return MapSyncSettingsRow(r);
        }
        catch (SqliteException)
        {
            // Fall through to the global default row.
        }

        return SyncSettingsRow.Default;
    }

    /// <summary>
    /// Convert.ToInt64 accepts flags stored as integers or numeric text. NotifyErrors is true when
    /// NULL, while the other two flags are false when NULL.
    /// </summary>
    private static SyncSettingsRow MapSyncSettingsRow(SqliteDataReader r) =>
        new(
            Mode: r.IsDBNull(0) ? "local" : r.GetString(0),
            Status: r.IsDBNull(1) ? "idle" : r.GetString(1),
            LastSyncAt: r.IsDBNull(2) ? null : ParseDate(r.GetValue(2)),
            LastError: r.IsDBNull(3) ? null : r.GetString(3),
            RecoveryKeyConfirmedAt: r.IsDBNull(4) ? null : ParseDate(r.GetValue(4)),
            Frequency: r.IsDBNull(5) ? "manual" : r.GetString(5),
            SyncOnStart: !r.IsDBNull(6) && Convert.ToInt64(r.GetValue(6)) != 0,
            WifiOnly: !r.IsDBNull(7) && Convert.ToInt64(r.GetValue(7)) != 0,
            NotifyErrors: r.IsDBNull(8) || Convert.ToInt64(r.GetValue(8)) != 0);

    /// <summary>
    /// Counts this user's events with a NULL synced_at. A missing table or column reads as zero,
    /// which shows "Sin cambios pendientes".
    /// </summary>
    private static async Task<int> CountPendingEventsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM cloud_sync_events WHERE user_id = $u AND synced_at IS NULL;";
            cmd.Parameters.AddWithValue("$u", userId);
            var t = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return Convert.ToInt32(t ?? 0);
        }
        catch (SqliteException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns the 50 newest rows by created_at. NowIso's "yyyy-MM-dd HH:mm:ss" text sorts
    /// chronologically. The upsert never changes created_at, so the main archive sorts by its first
    /// creation.
    /// </summary>
    private static async Task<IReadOnlyList<BackupArchiveRow>> ReadArchivesAsync(SqliteConnection c, CancellationToken ct)
    {
        var output = new List<BackupArchiveRow>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT id, created_at, filename, type, status, size_bytes, path
                FROM backup_archives
                ORDER BY created_at DESC
                LIMIT 50;
                """;
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);

            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                // A NULL status counts as valid, and IsValid is true only for exactly "valid".
                // "restored", "pending" and the rest show their label but are not valid.
                var status = r.IsDBNull(4) ? "valid" : r.GetString(4);
                output.Add(new BackupArchiveRow
                {
                    Id = Convert.ToInt32(r.GetValue(0)),
                    CreatedDisplay = r.IsDBNull(1) ? "" : ParseDate(r.GetValue(1))?.ToString("dd/MM/yyyy HH:mm", EsCo) ?? "",
                    Filename = r.IsDBNull(2) ? ProjectFilename : r.GetString(2),
                    TypeLabel = BackupTypeLabel(r.IsDBNull(3) ? "manual" : r.GetString(3)),
                    SizeLabel = HumanSize(r.IsDBNull(5) ? 0 : Convert.ToInt64(r.GetValue(5))),
                    StatusLabel = BackupStatusLabel(status),
                    IsValid = status == "valid",
                    Path = r.IsDBNull(6) ? "" : r.GetString(6),
                });
            }
        }
        catch (SqliteException)
        {
            // backup_archives may be missing on legacy databases; the view falls back gracefully.
        }

        return output;
    }

    /// <summary>
    /// Takes the highest-id row for this provider and user, whether enabled or not. Returns null
    /// when there is none or the table or columns are missing, and the provider key becomes the
    /// display name when none is stored.
    /// </summary>
    private static async Task<ConnectionRow?> ReadConnectionAsync(SqliteConnection c, string provider, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT id, user_id, display_name, account_identifier, is_enabled, last_sync_at, last_error, status,
                       quota_used_bytes, quota_total_bytes
                FROM cloud_storage_connections
                WHERE provider = $p AND user_id = $u
                ORDER BY id DESC
                LIMIT 1;
                """;
            cmd.Parameters.AddWithValue("$p", provider);
            cmd.Parameters.AddWithValue("$u", userId);

            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await r.ReadAsync(ct).ConfigureAwait(false)) return null;

            return new ConnectionRow(
                Id: Convert.ToInt32(r.GetValue(0)),
                UserId: Convert.ToInt64(r.GetValue(1)),
                DisplayName: r.IsDBNull(2) ? provider : r.GetString(2),
                AccountIdentifier: r.IsDBNull(3) ? "" : r.GetString(3),
                IsEnabled: !r.IsDBNull(4) && r.GetInt64(4) != 0,
                LastSyncAt: r.IsDBNull(5) ? null : ParseDate(r.GetValue(5)),
                LastError: r.IsDBNull(6) ? null : r.GetString(6),
                Status: r.IsDBNull(7) ? "disconnected" : r.GetString(7),
                QuotaUsedBytes: r.IsDBNull(8) ? null : Convert.ToInt64(r.GetValue(8)),
                QuotaTotalBytes: r.IsDBNull(9) ? null : Convert.ToInt64(r.GetValue(9)));
        }
        catch (SqliteException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the eight most recent versions across all users and connections. The inner join
    /// drops versions whose connection row no longer exists.
    /// </summary>
    private static async Task<IReadOnlyList<CloudVersionRow>> ReadCloudVersionsAsync(SqliteConnection c, CancellationToken ct)
    {
        var output = new List<CloudVersionRow>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT v.id, con.display_name, v.synced_at, v.size_bytes, v.cloud_storage_connection_id,
                       con.provider, v.remote_id
                FROM cloud_sync_versions v
                JOIN cloud_storage_connections con ON con.id = v.cloud_storage_connection_id
                ORDER BY v.synced_at DESC
                LIMIT 8;
                """;
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);

            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                output.Add(new CloudVersionRow
                {
                    Id = Convert.ToInt32(r.GetValue(0)),
                    ConnectionName = r.IsDBNull(1) ? "" : r.GetString(1),
                    SyncedDisplay = r.IsDBNull(2) ? "" : ParseDate(r.GetValue(2))?.ToString("dd/MM/yyyy HH:mm", EsCo) ?? "",
                    SizeLabel = HumanSize(r.IsDBNull(3) ? 0 : Convert.ToInt64(r.GetValue(3))),
                    ConnectionId = Convert.ToInt32(r.GetValue(4)),
                    Provider = r.IsDBNull(5) ? "" : r.GetString(5),
                    RemoteId = r.IsDBNull(6) ? "" : r.GetString(6),
                });
            }
        }
        catch (SqliteException)
        {
            // cloud_sync_versions may be missing; the view renders the empty state.
        }

        return output;
    }

    /// <summary>
    /// Returns this user's 20 latest events of six listed types. An event's text is the "message"
    /// string from its JSON metadata when present; otherwise the raw event_type, such as "synced",
    /// is shown.
    /// </summary>
    private static async Task<IReadOnlyList<ActivityEventRow>> ReadActivityAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var output = new List<ActivityEventRow>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT occurred_at, event_type, metadata
                FROM cloud_sync_events
                WHERE user_id = $u
                  AND event_type IN ('connected','synced','offline','restored','disconnected','configured')
                ORDER BY occurred_at DESC
                LIMIT 20;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);

            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                var message = r.IsDBNull(1) ? "" : r.GetString(1);
                if (!r.IsDBNull(2))
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(r.GetString(2));
                        var root = doc.RootElement;
                        if (root.TryGetProperty("message", out var m) && m.ValueKind == JsonValueKind.String)
                        {
                            message = m.GetString() ?? message;
                        }
                    }
                    catch (JsonException) { /* metadata is free-form */ }
                }

                output.Add(new ActivityEventRow
                {
                    OccurredDisplay = r.IsDBNull(0) ? "" : ParseDate(r.GetValue(0))?.ToString("dd/MM/yyyy HH:mm", EsCo) ?? "",
                    Message = message,
                });
            }
        }
        catch (SqliteException)
        {
            // The activity feed is best-effort; missing events just leave a quiet card.
        }

        return output;
    }

    /// <summary>
    /// Insert-or-update keyed on path. On conflict, filename, user_id and created_at keep their
    /// first values while the rest is refreshed. The id is read back by path because
    /// last_insert_rowid is not reliable after an update.
    /// </summary>
    private static async Task<int> UpsertArchiveAsync(
        SqliteConnection c,
        string target,
        long size,
        string checksum,
        string type,
        string notes,
        CancellationToken cancellationToken)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT INTO backup_archives
                (user_id, filename, path, type, status, app_version, format_version, size_bytes,
                 checksum_sha256, created_by_name, notes, validated_at, created_at, updated_at)
            VALUES
                (NULL, $filename, $path, $type, 'valid', $appVersion, '1', $size,
                 $checksum, 'Galnovex365 2.0', $notes, $now, $now, $now)
            ON CONFLICT(path) DO UPDATE SET
                type = excluded.type,
                status = excluded.status,
                app_version = excluded.app_version,
                size_bytes = excluded.size_bytes,
                checksum_sha256 = excluded.checksum_sha256,
                notes = excluded.notes,
                validated_at = excluded.validated_at,
                updated_at = excluded.updated_at;
            """;
        cmd.Parameters.AddWithValue("$filename", Path.GetFileName(target));
        cmd.Parameters.AddWithValue("$path", target);
        cmd.Parameters.AddWithValue("$type", type);
        cmd.Parameters.AddWithValue("$appVersion", AppVersion);
        cmd.Parameters.AddWithValue("$size", size);
        cmd.Parameters.AddWithValue("$checksum", checksum);
        cmd.Parameters.AddWithValue("$notes", notes);
        cmd.Parameters.AddWithValue("$now", NowIso());
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

        await using var select = c.CreateCommand();
        select.CommandText = "SELECT id FROM backup_archives WHERE path = $path;";
        select.Parameters.AddWithValue("$path", target);
        var t = await select.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        // Convert.ToInt32 of null returns 0, so a missing row after the upsert yields id 0 rather
        // than an exception.
        return Convert.ToInt32(t);
    }

    /// <summary>
    /// Before the main Proyecto365.p365 is replaced, store the previous
    /// main file under versions/ with a timestamp + random suffix.  Retention
    /// still trims old versions up to retention_count.
    /// </summary>
    private async Task PreserveHistoricalVersionAsync(SqliteConnection c, string mainPath, string directory, CancellationToken ct)
    {
        var versionsDir = Path.Combine(directory, "versions");
        Directory.CreateDirectory(versionsDir);
        // Produces names like Proyecto365_2024-01-31_21-00-05_a1b2c3.p365. The six random hex
        // characters keep two backups in the same second from colliding, because File.Copy below
        // refuses to overwrite.
        var spill = $"Proyecto365_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{Guid.NewGuid().ToString("N")[..6]}.p365";
        var historical = Path.Combine(versionsDir, spill);
        File.Copy(mainPath, historical, false);

        // A historical copy that fails inspection is deleted and not kept as a version; the backup
        // goes on, so the damaged main archive is replaced by the new snapshot.
        var inspection = BackupArchiveInspector.Inspect(historical, AppVersion);
        if (!inspection.Valid)
        {
            try { File.Delete(historical); } catch (IOException) { }
            return;
        }

        // Valid copies are recorded as "automatic" rows under versions/. EnforceRetentionAsync
        // finds these by path prefix when history is later turned off.
        var checksum = ComputeSha256(historical);
        var size = new FileInfo(historical).Length;
        await UpsertArchiveAsync(c, historical, size, checksum, "automatic", "Versión histórica anterior", ct).ConfigureAwait(false);
    }

    private static async Task EnforceRetentionAsync(SqliteConnection c, string mainPath, BackupSettingsRow settings, CancellationToken ct)
    {
        // Uses the settings directory without trailing separators, or the main archive's folder
        // when the setting is blank, so the versions prefix matches the paths
        // PreserveHistoricalVersionAsync wrote.
        var directory = string.IsNullOrWhiteSpace(settings.Directory)
            ? Path.GetDirectoryName(mainPath) ?? settings.Directory
            : settings.Directory.TrimEnd('/', '\\');

        // The trailing separator keeps "versions" from also matching siblings such as
        // "versions-old". With directory C:\B the prefix is "C:\B\versions\".
        var versionsPrefix = Path.Combine(directory, "versions").TrimEnd('/', '\\') + Path.DirectorySeparatorChar;

        // With version history off, drop every historical copy left in backup_archives.
        if (!settings.VersionHistoryEnabled)
        {
            await using var versionsCmd = c.CreateCommand();
            // Queried once with forward slashes and once with the native separators, for example
            // "C:/B/versions/%" and "C:\B\versions\%", so rows stored in either form are found.
            // The second list is merged by id without duplicates.
            versionsCmd.CommandText = "SELECT id, path FROM backup_archives WHERE path LIKE $prefix;";
            versionsCmd.Parameters.AddWithValue("$prefix", versionsPrefix.Replace('\\', '/') + "%");

            var versions = new List<(int id, string path)>();
            await using (var r = await versionsCmd.ExecuteReaderAsync(ct).ConfigureAwait(false))
            {
                while (await r.ReadAsync(ct).ConfigureAwait(false))
                {
                    versions.Add((r.GetInt32(0), r.GetString(1)));
                }
            }

            await using var rawCmd = c.CreateCommand();
            rawCmd.CommandText = "SELECT id, path FROM backup_archives WHERE path LIKE $prefix;";
            rawCmd.Parameters.AddWithValue("$prefix", versionsPrefix + "%");
            await using (var r = await rawCmd.ExecuteReaderAsync(ct).ConfigureAwait(false))
            {
                while (await r.ReadAsync(ct).ConfigureAwait(false))
                {
                    var id = r.GetInt32(0);
                    if (versions.All(x => x.id != id)) versions.Add((id, r.GetString(1)));
                }
            }

            // Each file is deleted as a best effort, and its row is removed even when the delete
            // throws IOException.
            foreach (var (id, path) in versions)
            {
                try { if (File.Exists(path)) File.Delete(path); } catch (IOException) { }
                await using var del = c.CreateCommand();
                del.CommandText = "DELETE FROM backup_archives WHERE id = $id;";
                del.Parameters.AddWithValue("$id", id);
                await del.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }

            return;
        }

        // Same clamp as when saving: a stored 0 keeps 1 and 500 keeps 100.
        var keep = Math.Clamp(settings.RetentionCount, 1, 100);

        await using var cmd = c.CreateCommand();
        // Every archive row other than the main path counts, not only versions/. Rows are ordered
        // newest first, and LIMIT -1 OFFSET keep returns all rows after the first keep. With keep
        // 30 and 35 other rows, the 5 oldest are deleted.
        cmd.CommandText = """
            SELECT id, path FROM backup_archives
            WHERE path != $main
            ORDER BY created_at DESC
            LIMIT -1 OFFSET $keep;
            """;
        cmd.Parameters.AddWithValue("$main", mainPath);
        cmd.Parameters.AddWithValue("$keep", keep);

        var rows = new List<(int id, string path)>();
        await using (var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false))
        {
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                rows.Add((r.GetInt32(0), r.GetString(1)));
            }
        }

        foreach (var (id, path) in rows)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch (IOException) { }
            await using var del = c.CreateCommand();
            del.CommandText = "DELETE FROM backup_archives WHERE id = $id;";
            del.Parameters.AddWithValue("$id", id);
            await del.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Due only after today's target time has passed and the last run is old enough for the
    /// frequency. The reference is last_scheduled_at, or last_success_at when that is null; a null
    /// reference means due.
    /// </summary>
    private static bool IsScheduleDue(BackupSettingsRow settings)
    {
        // Accepts "21:00" exactly, or any TimeSpan text such as "9:30". An unreadable value falls
        // back to 21:00.
        if (!TimeSpan.TryParseExact(settings.ScheduleTime, "hh\\:mm", CultureInfo.InvariantCulture, out var target)
            && !TimeSpan.TryParse(settings.ScheduleTime, CultureInfo.InvariantCulture, out target))
        {
            target = new TimeSpan(21, 0, 0);
        }

        var now = DateTime.Now;
        var todayTarget = now.Date + target;

        if (now < todayTarget) return false;

        var lastReference = settings.LastScheduledAt ?? settings.LastSuccessAt;

        // Weekly is measured from now, not from the target time. With a last run Monday 21:05 and
        // target 21:00, the next Monday at 21:00 is not due, but 21:06 is. Monthly means 28 days,
        // and any unlisted frequency behaves like daily.
        return settings.Frequency switch
        {
            "daily" => lastReference is null || lastReference.Value.Date < now.Date,
            "weekly" => lastReference is null || lastReference.Value < now.AddDays(-7),
            "monthly" => lastReference is null || lastReference.Value < now.AddDays(-28),
            _ => lastReference is null || lastReference.Value.Date < now.Date,
        };
    }

    /// <summary>
    /// Trims and lowercases first, so " Scheduled " becomes "scheduled". Any unlisted value is
    /// stored and labelled as "manual".
    /// </summary>
    private static string NormalizeBackupType(string type)
    {
        return type.Trim().ToLowerInvariant() switch
        {
            "automatic" => "automatic",
            "scheduled" => "scheduled",
            "pre_update" => "pre_update",
            "on_close" => "on_close",
            _ => "manual",
        };
    }

    private static string DefaultNotes(string type) => type switch
    {
        "automatic" => "Actualización automática del archivo principal",
        "scheduled" => "Copia programada",
        "pre_update" => "Copia antes de actualizar",
        "on_close" => "Copia al cerrar la aplicación",
        _ => "Copia manual (Galnovex365 2.0)",
    };

    /// <summary>
    /// Stamps the settings row after a successful archive. IsScheduleDue uses it when no scheduled
    /// run has been recorded.
    /// </summary>
    private static async Task TouchLastSuccessAsync(SqliteConnection c, long settingsId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE backup_settings SET last_success_at = $now, updated_at = $now WHERE id = $id;";
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$id", settingsId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Also stamps validated_at. A SqliteException, for example from a legacy table without these
    /// columns, is swallowed, so validation still returns its verdict.
    /// </summary>
    private static async Task SetArchiveStatusAsync(SqliteConnection c, int id, string status, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "UPDATE backup_archives SET status = $status, validated_at = $now WHERE id = $id;";
            cmd.Parameters.AddWithValue("$status", status);
            cmd.Parameters.AddWithValue("$now", NowIso());
            cmd.Parameters.AddWithValue("$id", id);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // Columns optional.
        }
    }

    private static async Task CheckpointAsync(SqliteConnection c, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA wal_checkpoint(FULL);";
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // FULL checkpoint can fail if a reader is still active; the pages still get folded back later.
        }
    }

    /// <summary>
    /// The SQL must use the $id parameter. Returns null for no row, a NULL value or a non-text
    /// value, because "as string" does not convert.
    /// </summary>
    private static async Task<string?> ScalarTextAsync(SqliteConnection c, string sql, int id, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$id", id);
        var t = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return t as string;
    }

    /// <summary>
    /// The card is enabled only when the row exists, is_enabled is set and hasCredentialSidecar is
    /// true. The account shows the identifier when non-empty, otherwise a generic authorized text,
    /// and "Sin conectar" when disabled. Any name other than "Google Drive" gets the "onedrive"
    /// key.
    /// </summary>
    private static BackupsProviderCard ToProviderCard(string name, ConnectionRow? row, bool hasCredentialSidecar)
    {
        var enabled = (row?.IsEnabled ?? false) && hasCredentialSidecar;
        return new BackupsProviderCard
        {
            Key = name == "Google Drive" ? "google_drive" : "onedrive",
            Name = name,
            Enabled = enabled,
            Account = enabled ? row?.AccountIdentifier is { Length: > 0 } email ? email : "Aplicación autorizada" : "Sin conectar",
            LastSyncHuman = HumanDiff(row?.LastSyncAt),
            LastError = row?.LastError,
            ConnectionId = row?.Id,
            FreeSpaceLabel = QuotaLabel(row?.QuotaUsedBytes, row?.QuotaTotalBytes),
        };
    }

    /// <summary>
    /// Returns null when both values are null, "X usados" when the total is missing or not
    /// positive, otherwise "X de Y". For example, 1610612736 of 16106127360 bytes gives "1.5 GB de
    /// 15 GB" under an invariant culture.
    /// </summary>
    private static string? QuotaLabel(long? used, long? total)
    {
        if (used is null && total is null) return null;
        if (total is not > 0) return $"{HumanSize(used ?? 0)} usados";
        return $"{HumanSize(used ?? 0)} de {HumanSize(total!.Value)}";
    }

    // MARK: - Encoding helpers

    private static string BuildPreferencesJson(BackupSettingsRow settings)
    {
        var doc = new
        {
            preferences = new
            {
                directory = settings.Directory,
                schedule_enabled = settings.ScheduleEnabled,
                frequency = settings.Frequency,
                schedule_time = settings.ScheduleTime,
                backup_before_update = settings.BackupBeforeUpdate,
                backup_on_close = settings.BackupOnClose,
                retention_count = settings.RetentionCount,
            },
            meta = new
            {
                app = "Galnovex365",
                source = "Galnovex365 2.0",
                exported_at = DateTimeOffset.Now.ToString("O"),
            },
        };
        return JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// payload_sha256 is added only for a non-blank hash. Null notes are serialized as JSON null,
    /// not left out.
    /// </summary>
    private static string BuildManifestJson(string? payloadSha256 = null, string type = "manual", string? notes = null)
    {
        var payload = new Dictionary<string, object?>
        {
            ["format"] = "p365",
            ["format_version"] = 1,
            ["app_version"] = AppVersion,
            ["created_at"] = DateTimeOffset.Now.ToString("O"),
            ["type"] = type,
            ["generator"] = "Galnovex365 2.0 (WinUI 3)",
            ["includes"] = new Dictionary<string, bool>
            {
                ["database"] = true,
                ["storage"] = true,
                ["preferences"] = true,
            },
            ["notes"] = notes,
        };

        if (!string.IsNullOrWhiteSpace(payloadSha256))
        {
            payload["payload_sha256"] = payloadSha256;
        }

        return JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Streams the file, so large archives are never fully loaded into memory. Returns 64 lowercase
    /// hex characters.
    /// </summary>
    private static string ComputeSha256(string path)
    {
        using var sha = SHA256.Create();
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
    }

    // MARK: - Format helpers

    private static string HumanSize(long bytes)
    {
        double value = bytes;
        foreach (var suffix in new[] { "B", "KB", "MB", "GB" })
        {
            if (value < 1024 || suffix == "GB")
            {
                return suffix == "B" ? $"{Math.Round(value)} {suffix}" : $"{Math.Round(value, 1)} {suffix}";
            }
            value /= 1024.0;
        }
        return $"{bytes} B";
    }

    /// <summary>
    /// Free space is read for the drive that holds the directory and rounded to whole GB. It
    /// returns null for a blank or missing directory, a drive that is not ready, or any exception.
    /// </summary>
    private static string? FreeSpaceLabel(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory)) return null;
        try
        {
            var driveRoot = Path.GetPathRoot(directory);
            if (string.IsNullOrWhiteSpace(driveRoot)) return null;
            var info = new DriveInfo(driveRoot);
            if (!info.IsReady) return null;
            var gb = Math.Round(info.AvailableFreeSpace / (1024.0 * 1024 * 1024));
            return $"{gb} GB libres";
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Future timestamps clamp to zero and read "hace unos segundos". Rounding is to even: 90
    /// minutes is 1.5 hours and rounds to "hace 2 horas", while 59.6 minutes shows "hace 60
    /// minutos". Months are 30 days and years 365.
    /// </summary>
    private static string HumanDiff(DateTime? at)
    {
        if (at is null) return "Nunca";
        var diff = DateTime.Now - at.Value;
        if (diff < TimeSpan.Zero) diff = TimeSpan.Zero;

        if (diff.TotalSeconds < 45) return "hace unos segundos";
        if (diff.TotalMinutes < 60) return $"hace {Math.Max(1, (int)Math.Round(diff.TotalMinutes))} minuto{(Math.Max(1, (int)Math.Round(diff.TotalMinutes)) == 1 ? "" : "s")}";
        if (diff.TotalHours < 24) return $"hace {(int)Math.Round(diff.TotalHours)} hora{(Math.Round(diff.TotalHours) == 1 ? "" : "s")}";
        if (diff.TotalDays < 30) return $"hace {(int)Math.Round(diff.TotalDays)} día{(Math.Round(diff.TotalDays) == 1 ? "" : "s")}";
        if (diff.TotalDays < 365) return $"hace {(int)Math.Round(diff.TotalDays / 30)} mes{(Math.Round(diff.TotalDays / 30) == 1 ? "" : "es")}";
        return $"hace {(int)Math.Round(diff.TotalDays / 365)} año{(Math.Round(diff.TotalDays / 365) == 1 ? "" : "s")}";
    }

    /// <summary>
    /// SQLite values usually arrive as text, which is parsed with the invariant culture and treated
    /// as local time. Numeric values, such as Unix seconds, return null.
    /// </summary>
    private static DateTime? ParseDate(object? value)
    {
        if (value is DateTime t) return t;
        if (value is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var i)) return i;
        return null;
    }

    private static bool IsNetworkAvailable()
    {
        try { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); }
        catch (Exception) { return true; }
    }

    /// <summary>
    /// The four indexes run as one command, so the first failing statement, such as a missing table
    /// or duplicate paths, stops the ones after it. The ALTERs run one by one, so each existing
    /// column fails alone and is skipped.
    /// </summary>
    private static async Task EnsureBackupRelatedIndexesAsync(SqliteConnection c, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            CREATE UNIQUE INDEX IF NOT EXISTS cloud_sync_settings_user_id_unique
                ON cloud_sync_settings(user_id);
            CREATE UNIQUE INDEX IF NOT EXISTS cloud_storage_connections_user_id_provider_unique
                ON cloud_storage_connections(user_id, provider);
            CREATE UNIQUE INDEX IF NOT EXISTS cloud_sync_versions_cloud_storage_connection_id_remote_id_unique
                ON cloud_sync_versions(cloud_storage_connection_id, remote_id);
            CREATE UNIQUE INDEX IF NOT EXISTS backup_archives_path_unique
                ON backup_archives(path);
            """;
        try { await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false); } catch (SqliteException) { /* legacy database */ }

        foreach (var alter in new[]
        {
            "ALTER TABLE cloud_sync_settings ADD COLUMN sync_on_start INTEGER NOT NULL DEFAULT 0;",
            "ALTER TABLE cloud_sync_settings ADD COLUMN wifi_only INTEGER NOT NULL DEFAULT 0;",
            "ALTER TABLE cloud_sync_settings ADD COLUMN notify_errors INTEGER NOT NULL DEFAULT 1;",
        })
        {
            try
            {
                await using var alterCmd = c.CreateCommand();
                alterCmd.CommandText = alter;
                await alterCmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // Column already exists.
            }
        }
    }

    /// <summary>
    /// Local time in a fixed sortable text form. Every ORDER BY on these timestamps and every
    /// ParseDate round trip depend on this format.
    /// </summary>
    private static string NowIso()
    {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// App-owned fallback folder. ResolveWritableBackupDirectory returns it without probing whether
    /// it is writable.
    /// </summary>
    private string DefaultDirectory() => Path.Combine(_paths.RootDirectory, "backups");

    /// <summary>
    /// After a restore the snapshot's backup directory may come from another PC
    /// and must not be used on this device unless it is writable here.
    /// </summary>
    private async Task HealBackupDirectoryAfterRestoreAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Opens a new connection, so it reads the settings row from the restored database, not
            // from the one it replaced.
            await using var c = _factory.OpenReadWrite();
            var settings = await ReadBackupSettingsAsync(c, cancellationToken).ConfigureAwait(false);
            if (settings is null) return;

            var healed = ResolveWritableBackupDirectory(settings.Directory);
            if (!PathsEqual(settings.Directory, healed))
            {
                await PersistBackupDirectoryAsync(c, settings.Id, healed, cancellationToken).ConfigureAwait(false);
                _logger.LogInformation("Post-restore backup directory healed: {Directory}", healed);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Post-restore backup directory heal skipped.");
        }
    }

    /// <summary>
    /// Returns the given folder when it is usable and writable, else the
    /// app-owned default backup folder.
    /// </summary>
    private string ResolveWritableBackupDirectory(string? directory)
    {
        var fallback = DefaultDirectory();
        if (string.IsNullOrWhiteSpace(directory))
        {
            return fallback;
        }

        var raw = directory.Trim().TrimEnd('\\', '/');
        if (!TryPrepareBackupDirectory(raw))
        {
            return fallback;
        }

        return raw;
    }

    /// <summary>
    /// Compares after trimming whitespace and trailing separators, ignoring case. A blank a is
    /// never equal, so a blank stored directory always leads callers to persist the resolved one.
    /// </summary>
    private static bool PathsEqual(string? a, string b)
    {
        if (string.IsNullOrWhiteSpace(a)) return false;
        return string.Equals(
            a.Trim().TrimEnd('\\', '/'),
            b.Trim().TrimEnd('\\', '/'),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// On non-Windows systems, rejects Windows-looking paths such as "D:\Backups", anything with
    /// both ':' and '\', and paths starting "/C:" through "/F:". Then it proves the folder can be
    /// created and written with a probe file. Any exception means false.
    /// </summary>
    private static bool TryPrepareBackupDirectory(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory)) return false;

        // Windows drive paths from another machine are not usable on other platforms.
        if (!OperatingSystem.IsWindows())
        {
            if (directory.Length >= 2 && char.IsLetter(directory[0]) && directory[1] == ':') return false;
            if (directory.Contains(':') && directory.Contains('\\')) return false;
            foreach (var bad in new[] { "/D:", "/C:", "/E:", "/F:" })
            {
                if (directory.StartsWith(bad, StringComparison.OrdinalIgnoreCase)) return false;
            }
        }

        try
        {
            Directory.CreateDirectory(directory);
            var probe = Path.Combine(directory, ".galnovex-write-probe");
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A settingsId of 0 or less does nothing, so the in-memory Defaults row (Id 0) is never
    /// written through this method.
    /// </summary>
    private static async Task PersistBackupDirectoryAsync(
        SqliteConnection c,
        long settingsId,
        string directory,
        CancellationToken ct)
    {
        if (settingsId <= 0) return;

        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE backup_settings SET directory = $dir, updated_at = $now WHERE id = $id;";
        cmd.Parameters.AddWithValue("$dir", directory);
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$id", settingsId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Any unlisted type is labelled "Manual", matching what NormalizeBackupType stores for unknown
    /// input.
    /// </summary>
    private static string BackupTypeLabel(string type) => type switch
    {
        "automatic" => "Automática",
        "manual" => "Manual",
        "scheduled" => "Programada",
        "pre_update" => "Antes de actualizar",
        "on_close" => "Al cerrar",
        _ => "Manual",
    };

    /// <summary>
    /// Unknown statuses show "Correcta", though ReadArchivesAsync marks only exactly "valid" as
    /// IsValid.
    /// </summary>
    private static string BackupStatusLabel(string status) => status switch
    {
        "valid" => "Correcta",
        "invalid" => "Inválida",
        "corrupted" => "Dañada",
        "pending" => "Pendiente",
        "restored" => "Restaurada",
        "failed" => "Fallida",
        _ => "Correcta",
    };

    /// <summary>
    /// Precedence: offline, then no provider, then errors, then status. A stored error with status
    /// "token_expired" gives "Token expirado", any other error gives "Error", and "synced" without
    /// a timestamp gives "Conectado".
    /// </summary>
    private static string ResolveHeroStatusLabel(bool isOffline, bool hasActive, string status, bool hasError, DateTime? lastSyncAt)
    {
        if (isOffline) return "Sin conexión";
        if (!hasActive) return "Desconectado";
        if (hasError || status == "error")
        {
            return status == "token_expired" ? "Token expirado" : "Error";
        }
        if (status == "synced" && lastSyncAt is null) return "Conectado";
        return CloudStatusLabel(status);
    }

    /// <summary>
    /// Unlisted statuses, like "idle", read as "Conectado".
    /// </summary>
    private static string CloudStatusLabel(string status) => status switch
    {
        "connecting" => "Conectando",
        "authenticating" => "Autenticando",
        "syncing" => "Sincronizando",
        "offline" => "Sin conexión",
        "error" => "Error",
        "token_expired" => "Token expirado",
        "disconnected" => "Desconectado",
        "connected" => "Conectado",
        "synced" => "Sincronizado",
        "idle" => "Conectado",
        _ => "Conectado",
    };

    /// <summary>
    /// Used when the database is missing or loading fails. Only the hero and the default directory
    /// are set, so archives, versions, activity and the provider cards keep the read model's own
    /// defaults.
    /// </summary>
    private BackupsBoardReadModel DefaultBoard(string errorMessage) => new()
    {
        DatabaseFound = false,
        ErrorMessage = errorMessage,
        HeroStatus = new BackupsHeroStatus
        {
            Tone = "warn",
            Title = "Sin sincronizar",
            Lead = "Conecta un proveedor para proteger tu proyecto automáticamente.",
            ProviderName = "Sin proveedor",
            LastSyncHuman = "Nunca",
            StatusLabel = "Desconectado",
            PendingLabel = "Sin cambios pendientes",
            HasActiveProvider = false,
        },
        LocalSettings = new BackupsLocalSettings { Directory = DefaultDirectory() },
    };

    /// <summary>
    /// One backup_settings row, with NULL columns already replaced by defaults. Directory may be
    /// empty, and every consumer resolves it through DefaultDirectory or
    /// ResolveWritableBackupDirectory.
    /// </summary>
    private sealed record BackupSettingsRow(
        long Id,
        string Directory,
        bool ScheduleEnabled,
        string Frequency,
        string ScheduleTime,
        bool BackupBeforeUpdate,
        bool BackupOnClose,
        bool VersionHistoryEnabled,
        int RetentionCount,
        DateTime? LastSuccessAt,
        DateTime? LastScheduledAt)
    {
        /// <summary>
        /// Id 0 marks an unsaved row, so PersistBackupDirectoryAsync ignores it. Its values only
        /// drive the read-only board.
        /// </summary>
        public static BackupSettingsRow Defaults(string directory) => new(
            0, directory, true, "weekly", "21:00", true, true, false, 30, null, null);
    }

    /// <summary>
    /// One cloud_storage_connections row. Status defaults to "disconnected" and DisplayName to the
    /// provider key when NULL. The quota values stay nullable so QuotaLabel can tell "unknown" from
    /// zero.
    /// </summary>
    private sealed record ConnectionRow(
        int Id,
        long UserId,
        string DisplayName,
        string AccountIdentifier,
        bool IsEnabled,
        DateTime? LastSyncAt,
        string? LastError,
        string Status,
        long? QuotaUsedBytes,
        long? QuotaTotalBytes);

    private sealed record SyncSettingsRow(
        string Mode,
        string Status,
        DateTime? LastSyncAt,
        string? LastError,
        DateTime? RecoveryKeyConfirmedAt,
        string Frequency,
        bool SyncOnStart,
        bool WifiOnly,
        bool NotifyErrors)
    {
        /// <summary>
        /// Local mode, idle status, no timestamps and manual frequency, with only error
        /// notifications on. It is returned whenever no row can be read in any supported shape.
        /// </summary>
        public static SyncSettingsRow Default { get; } = new("local", "idle", null, null, null, "manual", false, false, true);
    }
}
