/*
 * Declares the backup operations: loading the backups board, creating an archive, running the
 * scheduled and on-close backups, saving local settings, connecting a local folder, and
 * validating, inspecting, restoring or deleting an archive chosen by database id or by file path.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Local backup archives: create, inspect, restore, delete, and the backup folder.</summary>
public interface IBackupsStore
{
    Task<BackupsBoardReadModel> LoadAsync(long userId = 1, CancellationToken ct = default);
    /// <summary>
    /// Defaults make a "manual" backup for user 1 with no notes, and the archive row is nullable,
    /// so callers must handle null.
    /// </summary>
    Task<BackupArchiveRow?> CreateLocalBackupAsync(long userId = 1, string type = "manual", string? notes = null, CancellationToken ct = default);
    Task<BackupArchiveRow?> RunScheduledIfDueAsync(CancellationToken ct = default);
    Task<BackupArchiveRow?> RunOnCloseIfEnabledAsync(CancellationToken ct = default);
    Task SaveLocalSettingsAsync(BackupsLocalSettings settings, CancellationToken ct = default);
    Task DeleteArchiveAsync(int archiveId, CancellationToken ct = default);
    /// <summary>
    /// Validation answers with a flag and a message, while inspection and restore return report
    /// objects.
    /// </summary>
    Task<(bool Valid, string Message)> ValidateArchiveAsync(int archiveId, CancellationToken ct = default);
    Task<BackupInspectionResult> InspectArchiveAsync(string path, CancellationToken ct = default);
    Task<BackupInspectionResult> InspectArchiveByIdAsync(int archiveId, CancellationToken ct = default);
    Task ConnectLocalFolderAsync(string path, long userId = 1, CancellationToken ct = default);
    Task<BackupRestoreReport> RestoreArchiveAsync(int archiveId, CancellationToken ct = default);
    Task<BackupRestoreReport> RestoreFromPathAsync(string path, CancellationToken ct = default);
}
