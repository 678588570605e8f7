/*
 * Prepares local storage in a fixed order: the database file must exist before the official
 * catalog is seeded, and locale setup runs last for user id 1. Any exception along the way becomes
 * a failed result that carries its message instead of being thrown. Success reports the database
 * source label.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Infrastructure.Persistence;

namespace Galnovex.Mobile.Infrastructure;

/// <summary>
/// Arranque local: asegura el archivo de base de datos, el catálogo oficial y la configuración regional.
/// </summary>
public sealed class MobileBootstrapService
{
    private readonly IAppDataPaths _paths;
    private readonly OfficialCatalogSeeder _catalogSeeder;
    private readonly UiLocaleBootstrap _localeBootstrap;

    public MobileBootstrapService(
        IAppDataPaths paths,
        OfficialCatalogSeeder catalogSeeder,
        UiLocaleBootstrap localeBootstrap)
    {
        _paths = paths;
        _catalogSeeder = catalogSeeder;
        _localeBootstrap = localeBootstrap;
    }

    public async Task<MobileBootstrapResult> InitializeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _paths.EnsureDatabaseFile();
            await _catalogSeeder.EnsureAsync(cancellationToken).ConfigureAwait(false);
            await _localeBootstrap.InitializeAsync(1L, cancellationToken).ConfigureAwait(false);

            return MobileBootstrapResult.Ok(_paths.DatabaseSourceLabel);
        }
        catch (Exception ex)
        {
            return MobileBootstrapResult.Fail(ex.Message);
        }
    }
}
