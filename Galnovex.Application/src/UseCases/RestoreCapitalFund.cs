using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Brings an archived or deleted capital fund back.</summary>
public sealed class RestoreCapitalFund
{
    private readonly IFinancialEngine _engine;

    public RestoreCapitalFund(IFinancialEngine engine) => _engine = engine;

    public Task ExecuteAsync(long fundId, CancellationToken ct = default)
        => _engine.RestoreCapitalFundAsync(fundId, ct);
}
