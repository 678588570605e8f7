namespace Galnovex.Application.Abstractions;

/// <summary>
/// Puerto para abrir la distribución actual de la app en la tienda.
/// </summary>
public interface IUpdateStoreNavigator
{
    /// <summary>Abre la ficha de la app en la tienda para revisar actualizaciones.</summary>
    Task OpenUpdateAsync(AppUpdateRelease release, CancellationToken cancellationToken = default);
}
