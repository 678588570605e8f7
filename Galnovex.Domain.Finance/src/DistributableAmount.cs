/*
 * Immutable record holding raw, effective and consumed amounts, available capital and a warning
 * flag.
 */
namespace Galnovex.Domain.Finance;

public sealed record DistributableAmount(
    decimal Raw,
    decimal Effective,
    decimal Consumed,
    decimal AvailableCapital,
    bool Warning
);
