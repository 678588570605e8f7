/*
 * Restores a backup through IBackupsStore, either by a stored archive id or from a file path, and
 * returns the store's report. Both entry points delegate directly, with no checks of their own.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

public sealed class RestoreLocalBackup
{
    private readonly IBackupsStore _store;

    public RestoreLocalBackup(IBackupsStore store) => _store = store;

    public Task<BackupRestoreReport> ExecuteAsync(int archiveId,
        CancellationToken cancellationToken = default)
        => _store.RestoreArchiveAsync(archiveId, cancellationToken);

    public Task<BackupRestoreReport> ExecuteFromPathAsync(string path,
        CancellationToken cancellationToken = default)
        => _store.RestoreFromPathAsync(path, cancellationToken);
}
