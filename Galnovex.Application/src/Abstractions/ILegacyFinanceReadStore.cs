using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Reads the live dashboard for a period.</summary>
public interface ILegacyFinanceReadStore
{
    Task<LiveDashboardReadModel> LoadDashboardAsync(FinancePeriodSelection? period = null, CancellationToken ct = default);
}
