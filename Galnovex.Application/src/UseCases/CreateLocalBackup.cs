/*
 * Forwards a local backup request to the backups store, defaulting to user 1 and type "manual". It
 * returns the archive row the store creates.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Caso de uso: crea un respaldo local.
/// </summary>
public sealed class CreateLocalBackup
{
    private readonly IBackupsStore _store;

    public CreateLocalBackup(IBackupsStore store) => _store = store;

    public Task<BackupArchiveRow> ExecuteAsync(
        long userId = 1,
        string type = "manual",
        string? notes = null,
        CancellationToken cancellationToken = default)
        => _store.CreateLocalBackupAsync(userId, type, notes, cancellationToken);
}
