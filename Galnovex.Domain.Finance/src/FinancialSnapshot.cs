/*
 * Holds one user's financial figures as an immutable positional record: liquidity, income,
 * expenses, balances, utility amounts, net worth, fund and vault counts, an identity result and a
 * consistency flag.
 */
namespace Galnovex.Domain.Finance;

/// <summary>
/// Being a record, two snapshots are equal only when every field matches, with Identity compared
/// through its own Equals, and a with-expression copies a snapshot with selected figures changed.
/// </summary>
public sealed record FinancialSnapshot(
    Guid UserId,
    decimal GrossLiquidity,
    decimal TotalIncome,
    decimal PaidExpenses,
    decimal AssignedCapital,
    decimal ConsolidatedBalance,
    decimal LiquidAccounts,
    decimal OperationalCash,
    decimal ReservedInVaults,
    decimal CommittedObligations,
    decimal FreeMoney,
    decimal FreeCapitalSigned,
    decimal AvailableCapital,
    decimal RawPendingUtility,
    decimal RegisteredUtility,
    decimal PendingUtility,
    decimal ConsumedUtility,
    decimal UtilityAssignedToFunds,
    bool UtilityWarning,
    decimal NetWorth,
    decimal TotalAssets,
    decimal TotalDebts,
    int ActiveFunds,
    int ActiveVaults,
    decimal VaultTarget,
    decimal VaultCompletion,
    SnapshotIdentityResult Identity,
    bool IsConsistent);
