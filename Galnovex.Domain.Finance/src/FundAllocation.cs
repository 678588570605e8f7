/*
 * Immutable record tying a fund id to a percentage and an optional goal id.
 */
namespace Galnovex.Domain.Finance;

public sealed record FundAllocation(
    long FundId,
    decimal Percentage,
    long? GoalId
);
