using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Caso de uso: elimina un archivo de respaldo seleccionado.
/// </summary>
public sealed class DeleteBackupArchive
{
    private readonly IBackupsStore _store;

    public DeleteBackupArchive(IBackupsStore store) => _store = store;

    /// <summary>
    /// Deletes by archive id only, with no user check here.
    /// </summary>
    public Task ExecuteAsync(int archiveId, CancellationToken cancellationToken = default)
        => _store.DeleteArchiveAsync(archiveId, cancellationToken);
}
