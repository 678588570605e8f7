/*
 * Passes the fund id straight to the engine's DeleteCapitalFundAsync. There is no user id
 * parameter and no checks of its own.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Deletes a capital fund.</summary>
public sealed class DeleteCapitalFund
{
    private readonly IFinancialEngine _engine;

    public DeleteCapitalFund(IFinancialEngine engine) => _engine = engine;

    public Task ExecuteAsync(long fundId, CancellationToken ct = default)
        => _engine.DeleteCapitalFundAsync(fundId, ct);
}
