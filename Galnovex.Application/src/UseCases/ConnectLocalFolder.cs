using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Caso de uso: conecta una carpeta local como destino de sincronización.
/// </summary>
public sealed class ConnectLocalFolder
{
    private readonly IBackupsStore _store;

    public ConnectLocalFolder(IBackupsStore store) => _store = store;

    /// <summary>
    /// The user id defaults to 1; the path is passed to the store unchecked.
    /// </summary>
    public Task ExecuteAsync(string path, long userId = 1, CancellationToken cancellationToken = default)
        => _store.ConnectLocalFolderAsync(path, userId, cancellationToken);
}
