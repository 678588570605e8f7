using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Reparte una distribución aprobada entre los fondos. Retorna el id de la distribución creada.
/// Tras la operación recalcula los snapshots del agregado.
/// </summary>
public sealed class AssignCapital
{
    private readonly IFinancialEngine _engine;

    /// <summary>
    /// The engine both writes the distribution and rebuilds the snapshots.
    /// </summary>
    public AssignCapital(IFinancialEngine engine)
        => _engine = engine;

    public async Task<long> ExecuteAsync(
        long utilityId,
        IReadOnlyList<FundAllocation> allocations,
        string? notes = null,
        long userId = 1L,
        CancellationToken cancellationToken = default)
    {
        // The distribution is persisted first; its id is returned only after the recalculation
        // succeeds.
        long distributionId = await _engine
            .DistributeToFundsAsync(userId, utilityId, allocations, notes, cancellationToken)
            .ConfigureAwait(false);

        // If the recalculation throws, the distribution stays written but its id never reaches the
        // caller.
        await _engine.RecalculateAsync(userId, cancellationToken).ConfigureAwait(false);
        return distributionId;
    }
}
