using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Consolidated financial snapshot of a user, as the engine computes it.</summary>
public sealed class GetDashboardSnapshot
{
    private readonly IFinancialEngine _engine;

    public GetDashboardSnapshot(IFinancialEngine engine) => _engine = engine;

    public Task<FinancialSnapshot> ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _engine.SnapshotAsync(userId, ct);
}
