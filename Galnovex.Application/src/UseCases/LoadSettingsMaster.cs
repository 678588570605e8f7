using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Datos maestros de Ajustes (sin SQLite).</summary>
public sealed class LoadSettingsMaster
{
    /// <summary>
    /// Defaults to userId 1 when the caller gives none.
    /// </summary>
    private readonly ISettingsMasterStore _store;

    /// <summary>Construye el use case.</summary>
    public LoadSettingsMaster(ISettingsMasterStore store) => _store = store;

    /// <summary>Carga categorías, centros de costo, fondos, importación financiera e historial de nube.</summary>
    public Task<SettingsMasterReadModel> ExecuteAsync(long userId = 1, CancellationToken cancellationToken = default)
        => _store.LoadAsync(userId, cancellationToken);
}
