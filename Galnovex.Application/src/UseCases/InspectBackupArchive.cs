/*
 * Inspects a backup archive either from a file path or from a stored archive ID. Both calls are
 * passed straight to IBackupsStore, with no checks or changes in between.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

public sealed class InspectBackupArchive
{
    private readonly IBackupsStore _store;

    public InspectBackupArchive(IBackupsStore store)
    {
        _store = store;
    }

    public Task<BackupInspectionResult> ExecuteFromPathAsync(string path, CancellationToken cancellationToken = default)
        => _store.InspectArchiveAsync(path, cancellationToken);

    public Task<BackupInspectionResult> ExecuteAsync(int archiveId, CancellationToken cancellationToken = default)
        => _store.InspectArchiveByIdAsync(archiveId, cancellationToken);
}
