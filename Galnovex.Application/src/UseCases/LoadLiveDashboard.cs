using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Dashboard vivo — KPIs desde capitales y movimientos en el motor.</summary>
public sealed class LoadLiveDashboard
{
    /// <summary>
    /// The dashboard only forwards to LoadDashboardKpis; period and cancellation pass through
    /// unchanged, so a null period means whatever default that class applies.
    /// </summary>
    private readonly LoadDashboardKpis _inner;

    /// <summary>Construye el caso de uso con KPIs en capa de aplicación.</summary>
    public LoadLiveDashboard(LoadDashboardKpis inner) => _inner = inner;

    /// <summary>KPIs del período dashboard o serie mensual.</summary>
    public Task<LiveDashboardReadModel> ExecuteAsync(FinancePeriodSelection? period = null, CancellationToken cancellationToken = default)
        => _inner.ExecuteAsync(period, cancellationToken);
}
