/*
 * Declares the local persistence that cloud sync works on: per-user settings got or created on
 * read, provider connections with their status, sync stamps and quota, credentials keyed by
 * connection, provider and user, remote version records, pending events marked synced, and an
 * event log with optional metadata.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>Cloud sync settings, connections, credentials, versions and events kept locally.</summary>
public interface ICloudSyncStore
{
    Task<CloudSyncSettingsRecord> GetOrCreateSettingsAsync(long userId = 1, CancellationToken ct = default);
    Task UpdateSettingsAsync(long userId, CloudSyncSettingsUpdate update, CancellationToken ct = default);
    Task<IReadOnlyList<CloudConnectionRecord>> GetEnabledConnectionsAsync(long userId = 1, CancellationToken ct = default);
    /// <summary>
    /// Two lookups: by user and provider key, or by connection id (next overload), and both give a
    /// nullable record.
    /// </summary>
    Task<CloudConnectionRecord?> GetConnectionAsync(long userId, string provider, CancellationToken ct = default);
    Task<CloudConnectionRecord?> GetConnectionAsync(int connectionId, CancellationToken ct = default);
    Task<int> UpsertConnectionAsync(CloudConnectionUpsert data, CancellationToken ct = default);
    /// <summary>
    /// isEnabled and lastError are nullable, so a status change need not carry an enabled flag or
    /// an error.
    /// </summary>
    Task SetConnectionStatusAsync(int connectionId, string status, bool? isEnabled, string? lastError, CancellationToken ct = default);
    Task SetConnectionSyncedAsync(int connectionId, long? quotaUsed, long? quotaTotal, CancellationToken ct = default);
    /// <summary>
    /// Credentials are addressed by connection id, provider and user together, here and in the
    /// delete, save and sidecar calls, and the load result is nullable.
    /// </summary>
    Task<CloudCredentials?> LoadCredentialsAsync(int connectionId, string provider, long userId, CancellationToken ct = default);
    Task DeleteCredentialsAsync(int connectionId, string provider, long userId, CancellationToken ct = default);
    Task UpsertVersionAsync(CloudVersionUpsert data, CancellationToken ct = default);
    Task MarkPendingEventsSyncedAsync(long userId, CancellationToken ct = default);
    Task SaveCredentialsAsync(int connectionId, string provider, long userId, CloudCredentials credentials, CancellationToken ct = default);
    Task<bool> HasCredentialSidecarAsync(int connectionId, string provider, long userId, CancellationToken ct = default);
    Task<IReadOnlyList<CloudVersionRecord>> ListVersionsAsync(int connectionId, CancellationToken ct = default);
    Task LogEventAsync(
        long userId,
        string deviceId,
        string eventType,
        string message,
        IReadOnlyDictionary<string, object?>? metadata = null,
        CancellationToken ct = default);
}
