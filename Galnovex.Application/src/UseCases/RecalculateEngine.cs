/*
 * Forwards three balance-rebuilding operations to IFinancialEngine for one user, with user 1 as
 * the default when no id is given. Each method returns the engine's task without awaiting it, so
 * exceptions and cancellation reach the caller through that task.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Re-deriva balances de bolsillo y fondos de capital desde los movimientos.
/// </summary>
public sealed class RecalculateEngine
{
    private readonly IFinancialEngine _engine;

    public RecalculateEngine(IFinancialEngine engine)
    {
        _engine = engine;
    }

    public Task RecalculateAsync(long userId = 1, CancellationToken cancellationToken = default)
        => _engine.RecalculateAsync(userId, cancellationToken);

    public Task RebuildBalancesAsync(long userId = 1, CancellationToken cancellationToken = default)
        => _engine.RebuildBalancesAsync(userId, cancellationToken);

    public Task RealignCapitalFundsAsync(long userId = 1, CancellationToken cancellationToken = default)
        => _engine.RealignCapitalFundsAsync(userId, cancellationToken);
}
