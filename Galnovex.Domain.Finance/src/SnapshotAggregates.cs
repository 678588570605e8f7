using System;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Raw snapshot aggregates.
/// </summary>
public sealed record SnapshotAggregates(
    Guid UserId,
    decimal TotalIncome,
    decimal PaidExpenses,
    decimal AssignedCapital,
    decimal ReservedInVaults,
    decimal CommittedObligations,
    decimal LiquidAccountsSum,
    decimal RawPendingUtility,
    decimal NetWorth,
    decimal TotalAssets,
    decimal TotalDebts,
    int ActiveFunds,
    int ActiveVaults,
    decimal VaultTarget);
