using Galnovex.Domain.Finance;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Immutable data bundle that describes create/update operations for goals.
/// </summary>
public sealed record GoalWriteData(
    string Title,
    string? Description,
    decimal TargetAmount,
    decimal CurrentAmount,
    string Currency,
    string? TargetDate,
    string Status,
    long? CapitalFundId,
    decimal FundSharePercentage,
    string? Color,
    string? Icon);
