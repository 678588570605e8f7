/*
 * Enumerates four states for a distribution total: zero, partial, complete or over.
 */
namespace Galnovex.Domain.Finance;

public enum DistributionTotalStatus
{
    Zero,
    Partial,
    Complete,
    Over
}
