/*
 * Immutable record pairing a total with its status plus remaining and excess amounts.
 */
namespace Galnovex.Domain.Finance;

public sealed record DistributionTotalEvaluation(
    decimal Total,
    DistributionTotalStatus Status,
    decimal Remaining,
    decimal Excess
);
