/*
 * Persists cloud-sync state in SQLite and keeps per-connection OAuth tokens in encrypted files on
 * disk. Each public method that touches the database opens its own connection from the factory and
 * disposes it before returning, so no connection outlives a call. Most write paths first repair
 * the schema (unique indexes, newer settings columns) and resolve the user id, which can move rows
 * left behind by deleted users onto the live user. Settings, connections, uploaded versions and
 * audit events live in separate tables; tokens live in sidecar files whose presence is recorded by
 * a marker in the connection row. Timestamps are written as local time in one fixed text format
 * and parsed back with the same assumption.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// SQLite implementation of <see cref="ICloudSyncStore"/> — the cloud_* tables.
/// Token sidecars live in the <c>cloud/</c> directory under the app data root.
/// </summary>
public sealed class SqliteCloudSyncStore : ICloudSyncStore
{
    /// <summary>
    /// Source of connections; each call below asks it for a new one instead of holding one open.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    private readonly ILogger<SqliteCloudSyncStore> _logger;
    /// <summary>
    /// Folder that holds every token sidecar file; it is also passed to the secret protector on
    /// both encrypt and decrypt, so the two calls must use the same value.
    /// </summary>
    private readonly string _tokensDirectory;

    public SqliteCloudSyncStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        ILogger<SqliteCloudSyncStore> logger)
    {
        _factory = factory;
        _logger = logger;
        // Computed once here; the folder itself is only created when credentials are first saved.
        _tokensDirectory = Path.Combine(paths.RootDirectory, "cloud");
    }

    // ---------- settings ----------
    public async Task<CloudSyncSettingsRecord> GetOrCreateSettingsAsync(long userId = 1, CancellationToken ct = default)
    {
        // Opened read-write because the schema repair and user resolution below may write even
        // when a settings row already exists.
        await using var c = _factory.OpenReadWrite();
        // Indexes come first so the unique index on user_id exists before the INSERT OR IGNORE
        // below, which relies on it to reject a second row.
        await EnsureCloudSyncIndexesAsync(c, ct).ConfigureAwait(false);
        // Columns must exist before ReadSettingsAsync, whose SELECT names sync_on_start, wifi_only
        // and notify_errors and would fail on an older table without them.
        await EnsureExperienceColumnsAsync(c, ct).ConfigureAwait(false);
        // The requested id may be replaced by the live user's id if that account no longer exists;
        // all later reads and writes use the resolved id.
        var resolved = await ResolveUserIdAsync(c, userId, ct).ConfigureAwait(false);
        // Fast path: an existing row is returned unchanged, so the device id generated below is
        // only used for a brand-new row.
        var existing = await ReadSettingsAsync(c, resolved, ct).ConfigureAwait(false);
        if (existing is not null) return existing;
        // A fresh random id for this install's row; it only reaches the database if the insert
        // actually adds a row.
        var deviceId = Guid.NewGuid().ToString();
        // Insert a row; on a UNIQUE(user_id) conflict (e.g. a previous open already created one) the row is re-read below.
        await using (var cmd = c.CreateCommand())
        {
            // Defaults for a new row: local mode, manual frequency, keep 20 versions, status idle;
            // created_at and updated_at share one timestamp.
            cmd.CommandText = """
                INSERT OR IGNORE INTO cloud_sync_settings
                    (user_id, mode, frequency, retention_count, device_id, status, created_at, updated_at)
                VALUES
                    ($user, 'local', 'manual', 20, $device, 'idle', $now, $now);
                """;
            cmd.Parameters.AddWithValue("$user", resolved);
            cmd.Parameters.AddWithValue("$device", deviceId);
            cmd.Parameters.AddWithValue("$now", NowIso());
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        // Re-reads so the caller gets the stored row, including a row written by someone else; if
        // the read still finds nothing, an in-memory record with the resolved user and generated
        // device id is returned instead.
        return await ReadSettingsAsync(c, resolved, ct).ConfigureAwait(false)
               ?? new CloudSyncSettingsRecord { UserId = resolved, DeviceId = deviceId };
    }

    /// <summary>Ensures the UNIQUE indexes exist on databases created without them.</summary>
    private static async Task EnsureCloudSyncIndexesAsync(SqliteConnection c, CancellationToken ct)
    {
        // Duplicate settings rows must be removed before the unique index on user_id can be
        // created, otherwise CREATE UNIQUE INDEX would fail on existing duplicates.
        try
        {
            await using var dedupe = c.CreateCommand();
            // Keeps only the newest row per user. Example: user 1 with rows id 2 and id 5 keeps
            // row 5 and deletes row 2; a user with a single row is untouched.
            dedupe.CommandText = """
                DELETE FROM cloud_sync_settings
                WHERE id NOT IN (
                    SELECT MAX(id) FROM cloud_sync_settings GROUP BY user_id
                );
                """;
            await dedupe.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // Table may not exist yet.
        }

        // All four statements run as one batch; IF NOT EXISTS makes repeat calls cheap and
        // harmless once the indexes are in place.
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
        // A missing table makes the batch throw; the exception is swallowed so callers on a partly
        // created schema still proceed, and the indexes are retried on the next call.
        try
        {
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // Tables may not exist yet.
        }
    }

    /// <summary>Ensures the cloud experience columns exist on older databases.</summary>
    private static async Task EnsureExperienceColumnsAsync(SqliteConnection c, CancellationToken ct)
    {
        // Each ALTER carries a default so existing rows get a value at once: sync and Wi-Fi
        // restrictions off, error notifications on.
        var statements = new[]
        {
            "ALTER TABLE cloud_sync_settings ADD COLUMN sync_on_start INTEGER NOT NULL DEFAULT 0;",
            "ALTER TABLE cloud_sync_settings ADD COLUMN wifi_only INTEGER NOT NULL DEFAULT 0;",
            "ALTER TABLE cloud_sync_settings ADD COLUMN notify_errors INTEGER NOT NULL DEFAULT 1;"
        };
        // Each column is added in its own command so one that already exists, which throws, does
        // not stop the others from being added.
        foreach (var sql in statements)
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // Column already present — safe to ignore.
            }
        }
    }

    private static async Task<CloudSyncSettingsRecord?> ReadSettingsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        // COALESCE supplies the same defaults the ALTERs use, so NULLs in these three columns read
        // as off, off and on.
        cmd.CommandText = """
            SELECT user_id, mode, frequency, retention_count, device_id, status, dirty_at, last_sync_at, last_error,
                   recovery_key_fingerprint, recovery_key_created_at, recovery_key_confirmed_at,
                   COALESCE(sync_on_start, 0), COALESCE(wifi_only, 0), COALESCE(notify_errors, 1)
            FROM cloud_sync_settings
            WHERE user_id = $user
            LIMIT 1;
            """;
        cmd.Parameters.AddWithValue("$user", userId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await r.ReadAsync(ct).ConfigureAwait(false)) return null;
        // Every nullable column falls back to a fixed default instead of throwing. RetentionCount
        // goes through Convert because SQLite returns integers as long. NotifyErrors uses OR so a
        // NULL reads as true, matching its column default, while the other two flags read NULL as
        // false.
        return new CloudSyncSettingsRecord
        {
            UserId = r.GetInt64(0),
            Mode = r.IsDBNull(1) ? "local" : r.GetString(1),
            Frequency = r.IsDBNull(2) ? "manual" : r.GetString(2),
            RetentionCount = r.IsDBNull(3) ? 20 : Convert.ToInt32(r.GetValue(3)),
            DeviceId = r.IsDBNull(4) ? "" : r.GetString(4),
            Status = r.IsDBNull(5) ? "idle" : r.GetString(5),
            DirtyAt = r.IsDBNull(6) ? null : ParseDate(r.GetValue(6)),
            LastSyncAt = r.IsDBNull(7) ? null : ParseDate(r.GetValue(7)),
            LastError = r.IsDBNull(8) ? null : r.GetString(8),
            RecoveryKeyFingerprint = r.IsDBNull(9) ? null : r.GetString(9),
            RecoveryKeyCreatedAt = r.IsDBNull(10) ? null : ParseDate(r.GetValue(10)),
            RecoveryKeyConfirmedAt = r.IsDBNull(11) ? null : ParseDate(r.GetValue(11)),
            SyncOnStart = !r.IsDBNull(12) && Convert.ToInt64(r.GetValue(12)) != 0,
            WifiOnly = !r.IsDBNull(13) && Convert.ToInt64(r.GetValue(13)) != 0,
            NotifyErrors = r.IsDBNull(14) || Convert.ToInt64(r.GetValue(14)) != 0
        };
    }

    /// <summary>
    /// Builds one UPDATE from only the fields the caller set; fields left null or false keep their
    /// stored values, and updated_at is always refreshed.
    /// </summary>
    public async Task UpdateSettingsAsync(long userId, CloudSyncSettingsUpdate update, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        // Unlike GetOrCreateSettingsAsync, the user is resolved before the column repair; both
        // must finish before the UPDATE below.
        var resolved = await ResolveUserIdAsync(c, userId, ct).ConfigureAwait(false);
        await EnsureExperienceColumnsAsync(c, ct).ConfigureAwait(false);
        // Without a row the UPDATE would match nothing and the change would be lost without any
        // error, so a default row is created first.
        await EnsureSettingsRowAsync(c, resolved, ct).ConfigureAwait(false);
        // Starts the SET list with updated_at so the joined list is never empty, even when the
        // update carries no fields.
        var sets = new List<string> { "updated_at = $now" };
        await using var cmd = c.CreateCommand();
        cmd.Parameters.AddWithValue("$now", NowIso());
        // Each optional field adds one SET clause and its parameter together. Example: only Mode
        // and SetDirty set gives SET updated_at = $now, mode = $mode, dirty_at = $now.
        if (update.Mode is not null) { sets.Add("mode = $mode"); cmd.Parameters.AddWithValue("$mode", update.Mode); }
        if (update.Frequency is not null) { sets.Add("frequency = $freq"); cmd.Parameters.AddWithValue("$freq", update.Frequency); }
        if (update.SyncOnStart is { } sos) { sets.Add("sync_on_start = $sos"); cmd.Parameters.AddWithValue("$sos", sos ? 1 : 0); }
        if (update.WifiOnly is { } wifi) { sets.Add("wifi_only = $wifi"); cmd.Parameters.AddWithValue("$wifi", wifi ? 1 : 0); }
        if (update.NotifyErrors is { } notify) { sets.Add("notify_errors = $notify"); cmd.Parameters.AddWithValue("$notify", notify ? 1 : 0); }
        if (update.RetentionCount is { } retention) { sets.Add("retention_count = $retention"); cmd.Parameters.AddWithValue("$retention", retention); }
        if (update.Status is not null) { sets.Add("status = $status"); cmd.Parameters.AddWithValue("$status", update.Status); }
        // Dirty flags are exclusive in this order: ClearDirty wins over SetDirty, which wins over
        // SetDirtyIfUnset. The last keeps an earlier dirty time and only fills it when it is NULL.
        if (update.ClearDirty) sets.Add("dirty_at = NULL");
        else if (update.SetDirty) sets.Add("dirty_at = $now");
        else if (update.SetDirtyIfUnset) sets.Add("dirty_at = COALESCE(dirty_at, $now)");
        // Uses the same $now as updated_at, so both columns get an identical timestamp.
        if (update.TouchLastSync) sets.Add("last_sync_at = $now");
        // ClearLastError wins; a LastError text is only written when no clear was requested.
        if (update.ClearLastError) sets.Add("last_error = NULL");
        else if (update.LastError is not null) { sets.Add("last_error = $lastError"); cmd.Parameters.AddWithValue("$lastError", update.LastError); }
        if (update.ClearRecoveryKey)
        {
            // "Turn off protection": drop the recovery-key material too, so a re-enable generates
            // a fresh key and invalidates any archive still encrypted with the old one.
            sets.Add("recovery_key_fingerprint = NULL");
            sets.Add("recovery_key_created_at = NULL");
            sets.Add("recovery_key_confirmed_at = NULL");
        }
        else
        {
            if (update.RecoveryKeyFingerprint is not null) { sets.Add("recovery_key_fingerprint = $fingerprint"); cmd.Parameters.AddWithValue("$fingerprint", update.RecoveryKeyFingerprint); }
            // COALESCE keeps the first creation time once set, while the confirmation time is
            // overwritten on every request.
            if (update.SetRecoveryKeyCreatedNow) sets.Add("recovery_key_created_at = COALESCE(recovery_key_created_at, $now)");
            if (update.SetRecoveryKeyConfirmedNow) sets.Add("recovery_key_confirmed_at = $now");
        }
        cmd.Parameters.AddWithValue("$user", resolved);
        // Column names come only from the fixed strings above and all values are bound as
        // parameters; $user is bound last but its position does not matter.
        cmd.CommandText = $"UPDATE cloud_sync_settings SET {string.Join(", ", sets)} WHERE user_id = $user;";
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Ensures a settings row exists for the already-resolved user id (dirty/status updates).</summary>
    private static async Task EnsureSettingsRowAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        // Reads first so an existing row is left alone and no new device id is generated.
        if (await ReadSettingsAsync(c, userId, ct).ConfigureAwait(false) is not null) return;
        await using var cmd = c.CreateCommand();
        // Same defaults as the insert in GetOrCreateSettingsAsync, with its own fresh device id.
        cmd.CommandText = """
            INSERT OR IGNORE INTO cloud_sync_settings
                (user_id, mode, frequency, retention_count, device_id, status, created_at, updated_at)
            VALUES
                ($user, 'local', 'manual', 20, $device, 'idle', $now, $now);
            """;
        cmd.Parameters.AddWithValue("$user", userId);
        cmd.Parameters.AddWithValue("$device", Guid.NewGuid().ToString());
        cmd.Parameters.AddWithValue("$now", NowIso());
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    // ---------- connections ----------
    public async Task<IReadOnlyList<CloudConnectionRecord>> GetEnabledConnectionsAsync(long userId = 1, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        // Uses the tolerant resolver because this connection may not accept the writes that
        // resolution can make.
        var resolved = await ResolveUserIdReadOnlyAsync(c, userId, ct).ConfigureAwait(false);
        var rows = new List<CloudConnectionRecord>();
        await using var cmd = c.CreateCommand();
        // Only enabled connections are returned, in creation order by id; an empty list means none
        // are enabled.
        cmd.CommandText = """
            SELECT id, user_id, provider, display_name, account_identifier, remote_folder, credentials, settings,
                   status, is_enabled, quota_used_bytes, quota_total_bytes, last_sync_at, last_error
            FROM cloud_storage_connections
            WHERE user_id = $user AND is_enabled = 1
            ORDER BY id ASC;
            """;
        cmd.Parameters.AddWithValue("$user", resolved);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false)) rows.Add(MapConnection(r));
        return rows;
    }

    /// <summary>
    /// Looks up by primary key alone, with no user resolution, and returns null when the id does
    /// not exist.
    /// </summary>
    public async Task<CloudConnectionRecord?> GetConnectionAsync(int connectionId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, user_id, provider, display_name, account_identifier, remote_folder, credentials, settings,
                   status, is_enabled, quota_used_bytes, quota_total_bytes, last_sync_at, last_error
            FROM cloud_storage_connections
            WHERE id = $id
            LIMIT 1;
            """;
        cmd.Parameters.AddWithValue("$id", connectionId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        return await r.ReadAsync(ct).ConfigureAwait(false) ? MapConnection(r) : null;
    }

    /// <summary>
    /// Returns at most one row; the unique index on (user_id, provider) normally keeps that pair to
    /// a single connection.
    /// </summary>
    public async Task<CloudConnectionRecord?> GetConnectionAsync(long userId, string provider, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        var resolved = await ResolveUserIdReadOnlyAsync(c, userId, ct).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, user_id, provider, display_name, account_identifier, remote_folder, credentials, settings,
                   status, is_enabled, quota_used_bytes, quota_total_bytes, last_sync_at, last_error
            FROM cloud_storage_connections
            WHERE user_id = $user AND provider = $provider
            LIMIT 1;
            """;
        cmd.Parameters.AddWithValue("$user", resolved);
        cmd.Parameters.AddWithValue("$provider", provider);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        return await r.ReadAsync(ct).ConfigureAwait(false) ? MapConnection(r) : null;
    }

    /// <summary>
    /// Column ordinals match the SELECT lists of the three connection queries, so a column added to
    /// those lists must be mapped at the same position here.
    /// </summary>
    private CloudConnectionRecord MapConnection(SqliteDataReader r)
    {
        var provider = r.IsDBNull(2) ? "" : r.GetString(2);
        var settings = ParseSettingsJson(r.IsDBNull(7) ? null : r.GetString(7));
        // The credentials column holds only a marker. Tokens are kept in the sidecar file. Any
        // JSON whose "galnovex2" property is true counts as having a sidecar.
        var hasMarker = HasGalnovex2Marker(r.IsDBNull(6) ? null : r.GetString(6));
        // DisplayName falls back to the provider name and Status to disconnected; quota columns
        // stay null when unknown, rather than reading as zero.
        return new CloudConnectionRecord
        {
            Id = Convert.ToInt32(r.GetValue(0)),
            UserId = r.GetInt64(1),
            Provider = provider,
            DisplayName = r.IsDBNull(3) ? provider : r.GetString(3),
            AccountIdentifier = r.IsDBNull(4) ? null : r.GetString(4),
            RemoteFolder = r.IsDBNull(5) ? null : r.GetString(5),
            IsEnabled = !r.IsDBNull(9) && r.GetInt64(9) != 0,
            Status = r.IsDBNull(8) ? "disconnected" : r.GetString(8),
            LastError = r.IsDBNull(13) ? null : r.GetString(13),
            LastSyncAt = r.IsDBNull(12) ? null : ParseDate(r.GetValue(12)),
            QuotaUsedBytes = r.IsDBNull(10) ? null : Convert.ToInt64(r.GetValue(10)),
            QuotaTotalBytes = r.IsDBNull(11) ? null : Convert.ToInt64(r.GetValue(11)),
            Settings = settings,
            HasCredentialSidecar = hasMarker
        };
    }

    /// <summary>
    /// Returns the connection id either way: the existing row's id after an update or the new rowid
    /// after an insert.
    /// </summary>
    public async Task<int> UpsertConnectionAsync(CloudConnectionUpsert data, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        // The unique (user_id, provider) index is ensured before the lookup-then-insert sequence
        // below.
        await EnsureCloudSyncIndexesAsync(c, ct).ConfigureAwait(false);
        var userId = await ResolveUserIdAsync(c, data.UserId, ct).ConfigureAwait(false);
        // Settings are stored as JSON text and read back by ParseSettingsJson as a
        // string-to-string map.
        var settingsJson = JsonSerializer.Serialize(data.Settings);
        var now = NowIso();
        // One connection row per user per provider: update the existing row, otherwise insert.
        await using (var find = c.CreateCommand())
        {
            find.CommandText = """
                SELECT id FROM cloud_storage_connections
                WHERE user_id = $user AND provider = $provider LIMIT 1;
                """;
            find.Parameters.AddWithValue("$user", userId);
            find.Parameters.AddWithValue("$provider", data.Provider);
            var existingId = await find.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // DBNull is checked as well as null because ExecuteScalar can return either for no
            // value.
            if (existingId is not null and not DBNull)
            {
                var id = Convert.ToInt32(existingId);
                await using var upd = c.CreateCommand();
                // The credentials column is left out, so updating a connection keeps its sidecar
                // marker intact.
                upd.CommandText = """
                    UPDATE cloud_storage_connections SET
                        display_name = $display, account_identifier = $account,
                        remote_folder = $folder, settings = $settings,
                        status = $status, is_enabled = $enabled, updated_at = $now
                    WHERE id = $id;
                    """;
                BindConnectionParams(upd, userId, data, settingsJson, now);
                upd.Parameters.AddWithValue("$id", id);
                await upd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                return id;
            }
        }
        await using (var ins = c.CreateCommand())
        {
            // Insert and id fetch run in one command; ExecuteScalar returns the result of the
            // trailing SELECT, the new row's id.
            ins.CommandText = """
                INSERT INTO cloud_storage_connections
                    (user_id, provider, display_name, account_identifier, remote_folder, settings,
                     status, is_enabled, created_at, updated_at)
                VALUES
                    ($user, $provider, $display, $account, $folder, $settings, $status, $enabled, $now, $now);
                SELECT last_insert_rowid();
                """;
            BindConnectionParams(ins, userId, data, settingsJson, now);
            return Convert.ToInt32(await ins.ExecuteScalarAsync(ct).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Binds the shared parameters for both the update and the insert, so the two statements can
    /// use the same names.
    /// </summary>
    private static void BindConnectionParams(
        SqliteCommand cmd, long userId, CloudConnectionUpsert data, string settingsJson, string now)
    {
        cmd.Parameters.AddWithValue("$user", userId);
        cmd.Parameters.AddWithValue("$provider", data.Provider);
        cmd.Parameters.AddWithValue("$display", data.DisplayName);
        // A null account identifier is stored as SQL NULL; the cast to object is needed for ?? to
        // mix a string with DBNull.
        cmd.Parameters.AddWithValue("$account", (object?)data.AccountIdentifier ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$folder", data.RemoteFolder);
        cmd.Parameters.AddWithValue("$settings", settingsJson);
        cmd.Parameters.AddWithValue("$status", data.Status);
        cmd.Parameters.AddWithValue("$enabled", data.IsEnabled ? 1 : 0);
        cmd.Parameters.AddWithValue("$now", now);
    }

    /// <summary>
    /// Status and updated_at are always written. isEnabled is only written when given, but
    /// lastError is always written: passing null clears any stored error.
    /// </summary>
    public async Task SetConnectionStatusAsync(int connectionId, string status, bool? isEnabled, string? lastError, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        var sets = new List<string> { "status = $status", "updated_at = $now" };
        cmd.Parameters.AddWithValue("$status", status);
        cmd.Parameters.AddWithValue("$now", NowIso());
        if (isEnabled is { } enabled) { sets.Add("is_enabled = $enabled"); cmd.Parameters.AddWithValue("$enabled", enabled ? 1 : 0); }
        if (lastError is null) sets.Add("last_error = NULL");
        else { sets.Add("last_error = $lastError"); cmd.Parameters.AddWithValue("$lastError", lastError); }
        cmd.Parameters.AddWithValue("$id", connectionId);
        cmd.CommandText = $"UPDATE cloud_storage_connections SET {string.Join(", ", sets)} WHERE id = $id;";
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Marks a successful sync: sets status to synced, stamps last_sync_at, clears last_error and
    /// overwrites both quota columns, with nulls stored as SQL NULL.
    /// </summary>
    public async Task SetConnectionSyncedAsync(int connectionId, long? quotaUsed, long? quotaTotal, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE cloud_storage_connections
            SET status = 'synced', last_sync_at = $now, last_error = NULL,
                quota_used_bytes = $used, quota_total_bytes = $total, updated_at = $now
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$used", quotaUsed ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$total", quotaTotal ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$id", connectionId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    // ---------- credentials sidecar ----------
    public Task SaveCredentialsAsync(int connectionId, string provider, long userId, CloudCredentials credentials, CancellationToken ct = default)
    {
        // Creates the tokens folder on first save; it does nothing if the folder already exists.
        Directory.CreateDirectory(_tokensDirectory);
        // The file name ties the file to user, provider and connection, so loading must pass the
        // same three values.
        var path = SidecarPath(connectionId, provider, userId);
        // Only access token, refresh token and expiry are persisted; the JSON is encrypted before
        // it touches disk.
        var payload = JsonSerializer.Serialize(new StoredCredentials(
            credentials.AccessToken, credentials.RefreshToken, credentials.ExpiresAt));
        // The encrypted bytes are written to the file, and the plain JSON is never written.
        var cipher = DeviceLocalSecretProtector.Protect(Encoding.UTF8.GetBytes(payload), _tokensDirectory);
        // Overwrites any earlier sidecar for the same connection in one call.
        File.WriteAllBytes(path, cipher);
        // The marker is written only after the file, so a failed file write leaves the row
        // unmarked.
        return MarkCredentialMarkerAsync(connectionId, ct);
    }

    /// <summary>
    /// Returns null for a missing file, an unreadable or undecryptable file, or JSON that
    /// deserializes to null; the caller cannot tell these cases apart.
    /// </summary>
    public Task<CloudCredentials?> LoadCredentialsAsync(int connectionId, string provider, long userId, CancellationToken ct = default)
    {
        var path = SidecarPath(connectionId, provider, userId);
        // A missing file is the normal tokenless case and is not logged.
        if (!File.Exists(path)) return Task.FromResult<CloudCredentials?>(null);
        try
        {
            var plain = DeviceLocalSecretProtector.Unprotect(File.ReadAllBytes(path), _tokensDirectory);
            var stored = JsonSerializer.Deserialize<StoredCredentials>(plain);
            // Maps the stored record back to the public credentials type field by field.
            return Task.FromResult(stored is null
                ? null
                : new CloudCredentials { AccessToken = stored.AccessToken, RefreshToken = stored.RefreshToken, ExpiresAt = stored.ExpiresAt });
        }
        catch (Exception ex)
        {
            // Any failure, from file access, decryption or JSON, is logged and turned into null
            // instead of being thrown.
            _logger.LogWarning(ex, "Failed to read cloud token sidecar for connection {ConnectionId}", connectionId);
            return Task.FromResult<CloudCredentials?>(null);
        }
    }

    /// <summary>
    /// Checks the file itself, unlike CloudConnectionRecord.HasCredentialSidecar, which comes from
    /// the marker in the database row.
    /// </summary>
    public Task<bool> HasCredentialSidecarAsync(int connectionId, string provider, long userId, CancellationToken ct = default)
        => Task.FromResult(File.Exists(SidecarPath(connectionId, provider, userId)));

    public async Task DeleteCredentialsAsync(int connectionId, string provider, long userId, CancellationToken ct = default)
    {
        var path = SidecarPath(connectionId, provider, userId);
        if (File.Exists(path))
        {
            // Only IOException is swallowed; the column is cleared below even if the file could
            // not be removed.
            try { File.Delete(path); } catch (IOException) { }
        }
        // Clearing credentials removes the marker, so the connection reads as having no sidecar
        // afterwards.
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE cloud_storage_connections SET credentials = NULL, updated_at = $now WHERE id = $id;";
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$id", connectionId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Stores a small JSON marker in the credentials column in place of any tokens.
    /// </summary>
    private async Task MarkCredentialMarkerAsync(int connectionId, CancellationToken ct)
    {
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE cloud_storage_connections SET credentials = $marker, updated_at = $now WHERE id = $id;";
        // Sets the marker property to the JSON literal true, which HasGalnovex2Marker checks.
        cmd.Parameters.AddWithValue("$marker", "{\"galnovex2\":true,\"sidecar\":true}");
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$id", connectionId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Example: user 7, provider drive, connection 3 gives tokens-7-drive-3.dpapi inside the cloud
    /// folder.
    /// </summary>
    private string SidecarPath(int connectionId, string provider, long userId)
        => Path.Combine(_tokensDirectory, $"tokens-{userId}-{provider}-{connectionId}.dpapi");

    /// <summary>
    /// Decides whether a credentials value is the sidecar marker written by
    /// MarkCredentialMarkerAsync.
    /// </summary>
    private static bool HasGalnovex2Marker(string? credentialsJson)
    {
        // NULL, empty or whitespace-only values mean no marker.
        if (string.IsNullOrWhiteSpace(credentialsJson)) return false;
        try
        {
            using var doc = JsonDocument.Parse(credentialsJson);
            // Only the JSON literal true counts; a string "true" or the number 1 in that property
            // returns false.
            return doc.RootElement.TryGetProperty("galnovex2", out var marker) && marker.ValueKind == JsonValueKind.True;
        }
        catch (JsonException)
        {
            // Broken JSON → a tokenless connection, not a marker.
            return false;
        }
    }

    // ---------- versions ----------
    public async Task UpsertVersionAsync(CloudVersionUpsert data, CancellationToken ct = default)
    {
        // Adds or refreshes one version row keyed by connection and remote id.
        await using var c = _factory.OpenReadWrite();
        // The ON CONFLICT target needs a unique index on exactly these two columns, so the indexes
        // are ensured first.
        await EnsureCloudSyncIndexesAsync(c, ct).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        // UNIQUE(cloud_storage_connection_id, remote_id) — idempotent re-upload / list refresh.
        cmd.CommandText = """
            INSERT INTO cloud_sync_versions
                (cloud_storage_connection_id, backup_archive_id, version_uuid, filename, remote_id, app_version,
                 size_bytes, source_checksum_sha256, encrypted_checksum_sha256, status, synced_at, created_at, updated_at)
            VALUES
                ($conn, $archive, $uuid, $filename, $remote, $appVersion, $size, $srcSum, $encSum, $status, $now, $now, $now)
            ON CONFLICT(cloud_storage_connection_id, remote_id) DO UPDATE SET
                backup_archive_id = excluded.backup_archive_id,
                version_uuid = excluded.version_uuid,
                filename = excluded.filename,
                app_version = excluded.app_version,
                size_bytes = excluded.size_bytes,
                source_checksum_sha256 = excluded.source_checksum_sha256,
                encrypted_checksum_sha256 = excluded.encrypted_checksum_sha256,
                status = excluded.status,
                synced_at = excluded.synced_at,
                updated_at = excluded.updated_at;
            """;
        // created_at is only used on insert; the conflict update leaves it untouched, so a version
        // keeps its first-seen time.
        cmd.Parameters.AddWithValue("$conn", data.ConnectionId);
        cmd.Parameters.AddWithValue("$archive", (object?)data.BackupArchiveId ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$uuid", data.VersionUuid);
        cmd.Parameters.AddWithValue("$filename", data.Filename);
        cmd.Parameters.AddWithValue("$remote", data.RemoteId);
        cmd.Parameters.AddWithValue("$appVersion", (object?)data.AppVersion ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$size", data.SizeBytes);
        cmd.Parameters.AddWithValue("$srcSum", data.SourceChecksumSha256);
        cmd.Parameters.AddWithValue("$encSum", data.EncryptedChecksumSha256);
        cmd.Parameters.AddWithValue("$status", data.Status);
        cmd.Parameters.AddWithValue("$now", NowIso());
        try
        {
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        // 1 (SQLITE_ERROR) can surface when ON CONFLICT UPSERT fails against legacy schema.
        // 19 (SQLITE_CONSTRAINT) covers a genuine UNIQUE index violation.
        catch (SqliteException ex) when (ex.SqliteErrorCode is 1 or 19)
        {
            // The fallback reuses the same open connection and does the same work in two steps:
            // look up the key, then update or insert.
            _logger.LogWarning(ex, "UpsertVersion ON CONFLICT path failed — select/update/insert fallback");
            // Stays null when no row matches, which selects the insert branch below.
            long? existingId = null;
            await using (var find = c.CreateCommand())
            {
                find.CommandText = """
                    SELECT id FROM cloud_sync_versions
                    WHERE cloud_storage_connection_id = $conn AND remote_id = $remote LIMIT 1;
                    """;
                find.Parameters.AddWithValue("$conn", data.ConnectionId);
                find.Parameters.AddWithValue("$remote", data.RemoteId);
                var found = await find.ExecuteScalarAsync(ct).ConfigureAwait(false);
                // DBNull is checked alongside null because ExecuteScalar can return either for no
                // value.
                if (found is not null and not DBNull)
                    existingId = Convert.ToInt64(found);
            }

            if (existingId is { } id)
            {
                await using var upd = c.CreateCommand();
                // The key columns, connection id and remote id, are not changed, mirroring the ON
                // CONFLICT update.
                upd.CommandText = """
                    UPDATE cloud_sync_versions SET
                        backup_archive_id = $archive,
                        version_uuid = $uuid,
                        filename = $filename,
                        app_version = $appVersion,
                        size_bytes = $size,
                        source_checksum_sha256 = $srcSum,
                        encrypted_checksum_sha256 = $encSum,
                        status = $status,
                        synced_at = $now,
                        updated_at = $now
                    WHERE id = $id;
                    """;
                upd.Parameters.AddWithValue("$id", id);
                upd.Parameters.AddWithValue("$archive", (object?)data.BackupArchiveId ?? DBNull.Value);
                upd.Parameters.AddWithValue("$uuid", data.VersionUuid);
                upd.Parameters.AddWithValue("$filename", data.Filename);
                upd.Parameters.AddWithValue("$appVersion", (object?)data.AppVersion ?? DBNull.Value);
                upd.Parameters.AddWithValue("$size", data.SizeBytes);
                upd.Parameters.AddWithValue("$srcSum", data.SourceChecksumSha256);
                upd.Parameters.AddWithValue("$encSum", data.EncryptedChecksumSha256);
                upd.Parameters.AddWithValue("$status", data.Status);
                upd.Parameters.AddWithValue("$now", NowIso());
                await upd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
            else
            {
                // Binds the same values as the main INSERT, including both key columns.
                await using var ins = c.CreateCommand();
                ins.CommandText = """
                    INSERT INTO cloud_sync_versions
                        (cloud_storage_connection_id, backup_archive_id, version_uuid, filename, remote_id, app_version,
                         size_bytes, source_checksum_sha256, encrypted_checksum_sha256, status, synced_at, created_at, updated_at)
                    VALUES
                        ($conn, $archive, $uuid, $filename, $remote, $appVersion, $size, $srcSum, $encSum, $status, $now, $now, $now);
                    """;
                ins.Parameters.AddWithValue("$conn", data.ConnectionId);
                ins.Parameters.AddWithValue("$archive", (object?)data.BackupArchiveId ?? DBNull.Value);
                ins.Parameters.AddWithValue("$uuid", data.VersionUuid);
                ins.Parameters.AddWithValue("$filename", data.Filename);
                ins.Parameters.AddWithValue("$remote", data.RemoteId);
                ins.Parameters.AddWithValue("$appVersion", (object?)data.AppVersion ?? DBNull.Value);
                ins.Parameters.AddWithValue("$size", data.SizeBytes);
                ins.Parameters.AddWithValue("$srcSum", data.SourceChecksumSha256);
                ins.Parameters.AddWithValue("$encSum", data.EncryptedChecksumSha256);
                ins.Parameters.AddWithValue("$status", data.Status);
                ins.Parameters.AddWithValue("$now", NowIso());
                await ins.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Returns every version of one connection, newest first; the list is empty when there are
    /// none.
    /// </summary>
    public async Task<IReadOnlyList<CloudVersionRecord>> ListVersionsAsync(int connectionId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        // synced_at is text in a fixed year-month-day hour:minute:second format, so text order
        // equals time order; rows with NULL synced_at sort last in DESC order.
        cmd.CommandText = """
            SELECT id, cloud_storage_connection_id, remote_id, filename, size_bytes,
                   source_checksum_sha256, encrypted_checksum_sha256, synced_at, restored_at
            FROM cloud_sync_versions
            WHERE cloud_storage_connection_id = $id
            ORDER BY synced_at DESC;
            """;
        cmd.Parameters.AddWithValue("$id", connectionId);
        var rows = new List<CloudVersionRecord>();
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            // Nullable columns fall back to empty strings or zero size, while RemoteId is read
            // directly.
            rows.Add(new CloudVersionRecord(
                Id: Convert.ToInt32(r.GetValue(0)),
                ConnectionId: Convert.ToInt32(r.GetValue(1)),
                RemoteId: r.GetString(2),
                Filename: r.IsDBNull(3) ? "" : r.GetString(3),
                SizeBytes: r.IsDBNull(4) ? 0 : Convert.ToInt64(r.GetValue(4)),
                SourceChecksumSha256: r.IsDBNull(5) ? "" : r.GetString(5),
                EncryptedChecksumSha256: r.IsDBNull(6) ? "" : r.GetString(6),
                SyncedAt: r.IsDBNull(7) ? null : ParseDate(r.GetValue(7)),
                RestoredAt: r.IsDBNull(8) ? null : ParseDate(r.GetValue(8))));
        }
        return rows;
    }

    /// <summary>
    /// The versions that fall outside the newest keep entries, based on the newest-first order
    /// above.
    /// </summary>
    public async Task<IReadOnlyList<CloudVersionRecord>> ListObsoleteVersionsAsync(int connectionId, int keep, CancellationToken ct = default)
    {
        var versions = await ListVersionsAsync(connectionId, ct).ConfigureAwait(false);
        // At least one version is always kept. Example: 5 versions with keep 3 returns the 2
        // oldest; keep 0 or a negative keep acts as 1 and returns all but the newest.
        return versions.Skip(Math.Max(1, keep)).ToList();
    }

    /// <summary>
    /// Deletes only the database row; the remote file is not touched here.
    /// </summary>
    public async Task DeleteVersionAsync(int versionId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM cloud_sync_versions WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", versionId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// True only when a row with this source checksum has status synced; rows with any other status
    /// do not count.
    /// </summary>
    public async Task<bool> HasSyncedVersionAsync(int connectionId, string sourceChecksumSha256, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT COUNT(*) FROM cloud_sync_versions
            WHERE cloud_storage_connection_id = $id AND source_checksum_sha256 = $sum AND status = 'synced';
            """;
        cmd.Parameters.AddWithValue("$id", connectionId);
        cmd.Parameters.AddWithValue("$sum", sourceChecksumSha256);
        // A null scalar counts as zero; Convert handles SQLite's long result.
        var count = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0L);
        return count > 0;
    }

    // ---------- events ----------
    public async Task LogEventAsync(long userId, string deviceId, string eventType, string message,
        IReadOnlyDictionary<string, object?>? metadata = null, CancellationToken ct = default)
    {
        // Read-write because user resolution may write and the event insert needs it.
        await using var c = _factory.OpenReadWrite();
        var resolved = await ResolveUserIdAsync(c, userId, ct).ConfigureAwait(false);
        // The caller's metadata is copied and message is added under the key message, replacing
        // any message entry the caller supplied.
        var metaJson = JsonSerializer.Serialize(new Dictionary<string, object?>(metadata ?? new Dictionary<string, object?>())
        {
            ["message"] = message
        });
        // One timestamp is used for the fingerprint and for occurred_at, created_at and
        // updated_at.
        var ts = NowIso();
        // The fingerprint uses the deviceId as passed, even when the stored device id below is
        // replaced by a new GUID.
        var fingerprint = ComputeFingerprint(deviceId, eventType, ts, metaJson);
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT INTO cloud_sync_events
                (user_id, device_id, event_type, fingerprint, metadata, occurred_at, created_at, updated_at)
            VALUES
                ($user, $device, $type, $fingerprint, $metadata, $now, $now, $now);
            """;
        cmd.Parameters.AddWithValue("$user", resolved);
        // An empty or null device id is stored as a new random GUID, so such events get a
        // different device id each time.
        cmd.Parameters.AddWithValue("$device", string.IsNullOrEmpty(deviceId) ? Guid.NewGuid().ToString() : deviceId);
        cmd.Parameters.AddWithValue("$type", eventType);
        cmd.Parameters.AddWithValue("$fingerprint", fingerprint);
        cmd.Parameters.AddWithValue("$metadata", metaJson);
        cmd.Parameters.AddWithValue("$now", ts);
        // Only SqliteException is caught and logged at debug level; other exceptions still reach
        // the caller.
        try
        {
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException ex)
        {
            // Never let an event log failure break the user-facing operation.
            _logger.LogDebug(ex, "cloud_sync_events insert skipped");
        }
    }

    /// <summary>
    /// Stamps every still-unsynced event of the resolved user with one shared time; events that
    /// already have a synced_at keep it.
    /// </summary>
    public async Task MarkPendingEventsSyncedAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        var resolved = await ResolveUserIdAsync(c, userId, ct).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        // The IS NULL filter makes repeat calls harmless, since already-marked events are not
        // touched again.
        cmd.CommandText = "UPDATE cloud_sync_events SET synced_at = $now WHERE user_id = $user AND synced_at IS NULL;";
        cmd.Parameters.AddWithValue("$now", NowIso());
        cmd.Parameters.AddWithValue("$user", resolved);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    // ---------- helpers ----------
    private static string ComputeFingerprint(string deviceId, string eventType, string timestamp, string metadataJson)
    {
        // Fields are joined with pipes and hashed with SHA-256; the result is 64 lowercase hex
        // characters, and any change to a field changes it.
        var raw = $"{deviceId}|{eventType}|{timestamp}|{metadataJson}";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw))).ToLowerInvariant();
    }

    /// <summary>
    /// Reads a connection's settings JSON as a flat string-to-string map; null, blank or
    /// unparseable input gives an empty map.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ParseSettingsJson(string? json)
    {
        // Blank input returns an empty map without invoking the parser.
        if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, string>();
        try
        {
            // A non-string value such as a number or nested object makes deserialization throw
            // JsonException, so the whole map comes back empty.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
        }
        catch (JsonException)
        {
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Self-healing user resolution. If the requested account no longer exists, the live one from
    /// <see cref="SqliteCurrentUser"/> is used, and sync rows belonging to missing users are moved onto it.
    /// </summary>
    private static async Task<long> ResolveUserIdAsync(SqliteConnection c, long requested, CancellationToken ct)
    {
        // Ensures a default user exists first, so the fallback below has an account to resolve to.
        await SqliteCurrentUser.EnsureDefaultUserAsync(c, ct).ConfigureAwait(false);
        // The requested id is kept only if that user exists; a failed lookup counts as missing and
        // also leads to the fallback.
        var resolved = await UserExistsAsync(c, requested, ct).ConfigureAwait(false)
            ? requested
            : await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        // Runs on every resolution. Example: if user 1 was deleted and the live user is 4, every
        // settings and connection row pointing at a missing user moves to user 4.
        await ReassignOrphanSyncRowsAsync(c, resolved, ct).ConfigureAwait(false);
        return resolved;
    }

    /// <summary>
    /// Moves settings and connection rows whose user_id has no users row onto the given id;
    /// versions and events are not moved here.
    /// </summary>
    private static async Task ReassignOrphanSyncRowsAsync(SqliteConnection c, long liveUserId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            // Both UPDATEs run as one batch with one bound parameter.
            cmd.CommandText = """
                UPDATE cloud_sync_settings
                SET user_id = $live
                WHERE user_id NOT IN (SELECT id FROM users);
                UPDATE cloud_storage_connections
                SET user_id = $live
                WHERE user_id NOT IN (SELECT id FROM users);
                """;
            cmd.Parameters.AddWithValue("$live", liveUserId);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // Table may not exist in very old databases; ignore.
        }
    }

    /// <summary>
    /// Read paths try the full resolution; if the connection rejects it (e.g. because it cannot write),
    /// the requested id is used as is.
    /// </summary>
    private async Task<long> ResolveUserIdReadOnlyAsync(SqliteConnection c, long requested, CancellationToken ct)
    {
        // Only SqliteException triggers the fallback; the orphan reassignment and user lookup
        // already swallow their own SQLite errors, so only the default-user and current-user steps
        // can reach this catch.
        try
        {
            return await ResolveUserIdAsync(c, requested, ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // The requested id is used as given, with no check that the user exists.
            return requested;
        }
    }

    /// <summary>
    /// Returns false both when the user is absent and when the lookup itself fails.
    /// </summary>
    private static async Task<bool> UserExistsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using var find = c.CreateCommand();
            find.CommandText = "SELECT COUNT(*) FROM users WHERE id = $id;";
            find.Parameters.AddWithValue("$id", userId);
            var count = Convert.ToInt64(await find.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0L);
            return count > 0;
        }
        catch (SqliteException)
        {
            return false;
        }
    }

    /// <summary>
    /// Accepts a DateTime or a text value; any other stored type, or text that cannot be parsed,
    /// gives null.
    /// </summary>
    private static DateTime? ParseDate(object? value)
    {
        if (value is DateTime dt) return dt;
        // Invariant culture with AssumeLocal matches NowIso, which writes local time without an
        // offset.
        if (value is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var parsed))
            return parsed;
        return null;
    }

    /// <summary>
    /// Local time with seconds precision and no zone; the fixed pattern keeps text sorting in time
    /// order, which ListVersionsAsync depends on.
    /// </summary>
    private static string NowIso() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>
    /// The JSON shape of a sidecar; SaveCredentialsAsync serializes and LoadCredentialsAsync
    /// deserializes this same record, so renaming its properties would stop existing files from
    /// loading.
    /// </summary>
    private sealed record StoredCredentials(string? AccessToken, string? RefreshToken, DateTimeOffset? ExpiresAt);
}
