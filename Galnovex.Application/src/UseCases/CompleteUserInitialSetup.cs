using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Guarda el país + moneda elegidos en el wizard y marca como completada
/// la configuración inicial del usuario.
/// </summary>
public sealed class CompleteUserInitialSetup
{
    private readonly IAuthStore _store;

    public CompleteUserInitialSetup(IAuthStore store)
        => _store = store;

    /// <summary>
    /// Country and currency are passed through unchanged; any validation belongs to the store.
    /// </summary>
    public Task ExecuteAsync(
        long userId,
        string countryCode,
        string baseCurrency,
        CancellationToken ct = default)
        => _store.CompleteInitialSetupAsync(userId, countryCode, baseCurrency, ct);
}
