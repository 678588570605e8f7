namespace Galnovex.Application.Abstractions;

/// <summary>Cloud sync engine: connect providers, push due changes, pull and restore remote copies.</summary>
public interface ICloudSyncService
{
    /// <summary>Current warning for the user, or null when there is none.</summary>
    CloudSyncAdvisory? CurrentAdvisory { get; }
    Task<CloudConnectResult> ConnectOAuthAsync(string provider, long userId, CancellationToken ct = default);
    Task DisconnectAsync(int connectionId, CancellationToken ct = default);
    Task RefreshConnectionStatusAsync(long userId, CancellationToken ct = default);
    Task RestoreRemoteAsync(int connectionId, string remoteId, string? recoveryKey, long userId, CancellationToken ct = default);
    Task MarkDirtyAsync(CancellationToken ct = default);

    /// <summary>Pulls the remote copy when it is newer; true when one was pulled.</summary>
    Task<bool> PullIfRemoteNewerAsync(long userId, bool promptConflictIfLocalDirty = false, CancellationToken ct = default, bool force = false);

    /// <summary>Uploads unsynced changes when the frequency is due; <paramref name="forceUpload"/> skips the wait.</summary>
    Task SyncIfDueAsync(bool forceUpload = false, CancellationToken ct = default);
}
