/*
 * Describes the backups screen and the reports from inspecting and restoring an archive.
 * BackupsBoardReadModel is a record, so two boards are equal when their properties are equal. Its
 * nested class and list properties compare by reference, though, so two boards built separately
 * are unequal even with the same content. BackupTableCount is shared: it is used for an archive's
 * TableCounts during inspection and for RestoredTables after a restore. Every status, summary and
 * count is stored as given, not computed from the lists beside it.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>Backups screen: sync status, provider cards, local settings, archives, cloud versions and activity.</summary>
public sealed record BackupsBoardReadModel
{
    /// <summary>
    /// Defaults to false, with DatabasePath empty and ErrorMessage null.
    /// </summary>
    public bool DatabaseFound { get; init; }
    public string DatabasePath { get; init; } = "";
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// The default status has Tone "warn" and HasActiveProvider false, so an unset board shows a
    /// warning state.
    /// </summary>
    public BackupsHeroStatus HeroStatus { get; init; } = new();
    /// <summary>
    /// Nullable, so a missing provider card (null) is different from a card that is present with
    /// Enabled set to false.
    /// </summary>
    public BackupsProviderCard? GoogleDrive { get; init; }
    public BackupsProviderCard? OneDrive { get; init; }
    public BackupsLocalSettings LocalSettings { get; init; } = new();
    /// <summary>
    /// Each list defaults to empty, never null.
    /// </summary>
    public IReadOnlyList<BackupArchiveRow> Archives { get; init; } = [];
    public IReadOnlyList<CloudVersionRow> Versions { get; init; } = [];
    public IReadOnlyList<ActivityEventRow> Activity { get; init; } = [];
}

/// <summary>Current sync provider and state; Tone is "ok" or "warn".</summary>
public sealed class BackupsHeroStatus
{
    public string Tone { get; init; } = "warn";
    public string Title { get; init; } = "";
    public string Lead { get; init; } = "";
    public string? ProviderName { get; init; }
    public string? LastSyncHuman { get; init; }
    public string? StatusLabel { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// Defaults to an empty string, while the other labels of the status are nullable.
    /// </summary>
    public string PendingLabel { get; init; } = "";
    public bool HasActiveProvider { get; init; }
}

/// <summary>Connection card of one cloud provider.</summary>
public sealed class BackupsProviderCard
{
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    public bool Enabled { get; init; }
    public string Account { get; init; } = "";
    public string? LastSyncHuman { get; init; }
    public string? LastError { get; init; }
    /// <summary>
    /// Nullable here, but CloudVersionRow.ConnectionId is a plain int that defaults to 0.
    /// </summary>
    public int? ConnectionId { get; init; }
    public string? FreeSpaceLabel { get; init; }
}

/// <summary>Local backup folder and schedule.</summary>
public sealed class BackupsLocalSettings
{
    public string Directory { get; init; } = "";
    public string? FreeSpaceLabel { get; init; }
    /// <summary>
    /// The default schedule is on, weekly, at "21:00". That time is plain text and is not parsed
    /// here.
    /// </summary>
    public bool ScheduleEnabled { get; init; } = true;
    public string Frequency { get; init; } = "weekly";
    public string ScheduleTime { get; init; } = "21:00";
    public bool BackupBeforeUpdate { get; init; } = true;
    public bool BackupOnClose { get; init; } = true;
    /// <summary>
    /// Defaults to false while RetentionCount defaults to 30, so the count is set even when history
    /// is off.
    /// </summary>
    public bool VersionHistoryEnabled { get; init; }
    public int RetentionCount { get; init; } = 30;
}

/// <summary>Local backup archive.</summary>
public sealed class BackupArchiveRow
{
    public int Id { get; init; }
    public string CreatedDisplay { get; init; } = "";
    public string Filename { get; init; } = "";
    public string TypeLabel { get; init; } = "";
    public string SizeLabel { get; init; } = "";
    public string StatusLabel { get; init; } = "";
    /// <summary>
    /// A separate flag from StatusLabel; both must be set to agree.
    /// </summary>
    public bool IsValid { get; init; }
    public string Path { get; init; } = "";
}

/// <summary>Backup copy stored in a cloud provider.</summary>
public sealed class CloudVersionRow
{
    public int Id { get; init; }
    public string ConnectionName { get; init; } = "";
    public string SyncedDisplay { get; init; } = "";
    public string SizeLabel { get; init; } = "";
    /// <summary>
    /// Defaults to 0 when unset, unlike the nullable BackupsProviderCard.ConnectionId.
    /// </summary>
    public int ConnectionId { get; init; }
    public string Provider { get; init; } = "";
    public string RemoteId { get; init; } = "";
}

/// <summary>Sync activity line.</summary>
public sealed class ActivityEventRow
{
    public string OccurredDisplay { get; init; } = "";
    public string Message { get; init; } = "";
}

/// <summary>What an inspected backup archive contains and whether it can be restored.</summary>
public sealed class BackupInspectionResult
{
    public bool Valid { get; init; }
    public string Message { get; init; } = "";
    public string Path { get; init; } = "";
    public string Filename { get; init; } = "";
    public long SizeBytes { get; init; }
    public string SizeLabel { get; init; } = "";
    public string Format { get; init; } = "";
    /// <summary>
    /// Defaults to 1, not 0.
    /// </summary>
    public int FormatVersion { get; init; } = 1;
    public string? AppVersion { get; init; }
    public string? CreatedAtIso { get; init; }
    public string? CreatedDisplay { get; init; }
    public string? Generator { get; init; }
    public string? Compatibility { get; init; }
    /// <summary>
    /// IntegrityOk, PayloadHashVerified and PayloadHashSkipped are separate flags that all default
    /// to false, so each one must be checked on its own.
    /// </summary>
    public bool IntegrityOk { get; init; }
    public bool PayloadHashVerified { get; init; }
    public bool PayloadHashSkipped { get; init; }
    public bool RecoveredPartial { get; init; }
    public IReadOnlyList<string> Warnings { get; init; } = [];
    /// <summary>
    /// Nullable, so a missing SHA-256 checksum is null rather than empty.
    /// </summary>
    public string? ChecksumSha256 { get; init; }
    public IReadOnlyList<BackupTableCount> TableCounts { get; init; } = [];
    /// <summary>
    /// Stored apart from TableCounts and not summed from it.
    /// </summary>
    public int TableCount { get; init; }
    public int TotalRows { get; init; }
}

/// <summary>Row count of one table inside a backup.</summary>
public sealed class BackupTableCount
{
    public string TableName { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public int RowCount { get; init; }
}

/// <summary>Outcome of restoring a backup, with what was restored, recovered or lost.</summary>
public sealed class BackupRestoreReport
{
    /// <summary>
    /// Defaults to false, so a report built without setting it reads as a failure.
    /// </summary>
    public bool Success { get; init; }
    public string Message { get; init; } = "";
    public string? SourcePath { get; init; }
    public string? SourceAppVersion { get; init; }
    public string? TargetAppVersion { get; init; }
    public string? Compatibility { get; init; }
    public string? SafetyBackupPath { get; init; }
    public string? LogPath { get; init; }
    public string? StartedAtIso { get; init; }
    public string? FinishedAtIso { get; init; }
    /// <summary>
    /// Each list defaults to empty, never null.
    /// </summary>
    public IReadOnlyList<string> MigrationsApplied { get; init; } = [];
    public IReadOnlyList<BackupTableCount> RestoredTables { get; init; } = [];
    public IReadOnlyList<string> RecoveredItems { get; init; } = [];
    public IReadOnlyList<string> UnrecoveredItems { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public bool FilesRestored { get; init; }
    /// <summary>
    /// An int count stored beside the FilesRestored flag, with no link between them.
    /// </summary>
    public int FilesCopied { get; init; }
}
