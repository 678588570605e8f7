/*
 * Shapes for stored cloud connections and per-user sync settings, plus the write-side objects used
 * to create or change them. All but the settings update use init-only properties and carry
 * defaults such as disabled, local mode, manual frequency and a retention count of 20. The upsert
 * starts in a connecting status, while the read record defaults to disconnected. The settings
 * update is mutable; it holds optional values in nullable fields and separate boolean flags such
 * as ClearDirty and SetRecoveryKeyCreatedNow.
 */
namespace Galnovex.Application.Abstractions;

public sealed class CloudConnectionRecord
{
    public int Id { get; init; }
    public long UserId { get; init; }
    public required string Provider { get; init; }
    public string DisplayName { get; init; } = "";
    public string? AccountIdentifier { get; init; }
    public string RemoteFolder { get; init; }
    public bool IsEnabled { get; init; }
    public string Status { get; init; } = "disconnected";
    public string? LastError { get; init; }
    public DateTime? LastSyncAt { get; init; }
    public long? QuotaUsedBytes { get; init; }
    public long? QuotaTotalBytes { get; init; }
    public bool HasCredentialSidecar { get; init; }
    /// <summary>
    /// Each instance gets its own empty dictionary, so Settings is not null unless it is set to
    /// null explicitly.
    /// </summary>
    public IReadOnlyDictionary<string, string> Settings { get; init; } = new Dictionary<string, string>();
}

public sealed class CloudConnectionUpsert
{
    public long UserId { get; init; } = 1;
    public required string Provider { get; init; }
    public required string DisplayName { get; init; }
    public string? AccountIdentifier { get; init; }
    public string RemoteFolder { get; init; } = "Proyecto365";
    public bool IsEnabled { get; init; }
    public string Status { get; init; } = "connecting";
    /// <summary>
    /// Unlike the read record, Settings here defaults to null, so an upsert built without it
    /// carries no settings map.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Settings { get; init; }
}

public sealed class CloudSyncSettingsRecord
{
    public long UserId { get; init; }
    public string Mode { get; init; } = "local";
    public string Frequency { get; init; } = "manual";
    public int RetentionCount { get; init; } = 20;
    public string DeviceId { get; init; } = "";
    public string Status { get; init; } = "idle";
    public DateTime? DirtyAt { get; init; }
    public DateTime? LastSyncAt { get; init; }
    public string? LastError { get; init; }
    public string? RecoveryKeyFingerprint { get; init; }
    public DateTime? RecoveryKeyCreatedAt { get; init; }
    public DateTime? RecoveryKeyConfirmedAt { get; init; }
    public bool SyncOnStart { get; init; }
    public bool WifiOnly { get; init; }
    public bool NotifyErrors { get; init; } = true;
}

public sealed class CloudSyncSettingsUpdate
{
    public string? Mode { get; set; }
    public string? Frequency { get; set; }
    public int? RetentionCount { get; set; }
    public string? Status { get; set; }
    public bool? SyncOnStart { get; set; }
    public bool? WifiOnly { get; set; }
    public bool? NotifyErrors { get; set; }
    /// <summary>
    /// The boolean flags default to false, so a newly built update requests none of these actions
    /// until they are set.
    /// </summary>
    public bool ClearDirty { get; set; }
    public bool SetDirtyIfUnset { get; set; }
    public bool SetDirty { get; set; }
    public bool TouchLastSync { get; set; }
    public string? LastError { get; set; }
    public bool ClearLastError { get; set; }
    public string? RecoveryKeyFingerprint { get; set; }
    public bool SetRecoveryKeyCreatedNow { get; set; }
    public bool SetRecoveryKeyConfirmedNow { get; set; }
    public bool ClearRecoveryKey { get; set; }
}
