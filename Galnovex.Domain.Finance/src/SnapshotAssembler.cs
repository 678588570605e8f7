/*
 * Builds a FinancialSnapshot from raw aggregates in one static pass with no shared state. Each
 * amount is rounded to two places by SnapshotIdentity.Round2, and income net of paid expenses and
 * vault reserves are floored at zero. Net income, assigned capital, vaults and commitments then
 * feed SnapshotIdentity.Compute, whose results set the free and available capital.
 */
using System;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Pure assembler that assembles the derived FinancialSnapshot from raw DB
/// aggregates. Holds the single derivation of every actionable field.
/// </summary>
public static class SnapshotAssembler
{
    /// <summary>Pure assembler: builds the FinancialSnapshot from the raw
    /// aggregates. No I/O; derives every actionable field from the identity.</summary>
    public static FinancialSnapshot Assemble(SnapshotAggregates a)
    {
        // The floor keeps overspending from going negative: income 1000 with 1200 paid gives 0,
        // not -200.
        var dbIncome = SnapshotIdentity.Round2(Math.Max(0m, a.TotalIncome - a.PaidExpenses));
        var assigned = SnapshotIdentity.Round2(a.AssignedCapital);
        var vaults = SnapshotIdentity.Round2(Math.Max(0m, a.ReservedInVaults));
        var committed = SnapshotIdentity.Round2(a.CommittedObligations);
        var liquid = SnapshotIdentity.Round2(a.LiquidAccountsSum);
        // The floor applies here too: net income 500 with 650 assigned gives 0.
        var unallocated = SnapshotIdentity.Round2(Math.Max(0m, dbIncome - assigned));
        var realCapital = dbIncome;

        var id = SnapshotIdentity.Compute(dbIncome, assigned, vaults, committed);

        var freeCapital = id.FreeBeforeCommitments;
        var free = id.AvailableCapital;
        var pendingRaw = SnapshotIdentity.Round2(a.RawPendingUtility);
        // Raw pending utility is clamped between zero and available capital: raw 300 with 120
        // available uses 120, and negative available capital uses 0.
        var pendingUsed = SnapshotIdentity.Round2(Math.Max(0m, Math.Min(pendingRaw, free)));
        var bd = UtilityCapitalBreakdown.Compute(
            rawPending: pendingRaw,
            availableToAssign: pendingUsed,
            assignedToFunds: assigned);
        var vaultTarget = SnapshotIdentity.Round2(a.VaultTarget);
        // A zero target yields 0 rather than dividing by zero. Otherwise the percentage is clamped
        // to 0–100 at one decimal: vaults 250 against a target of 800 gives 31.25, rounded to
        // 31.3.
        var vaultCoverage = vaultTarget > 0
            ? Math.Round(Math.Min(100m, Math.Max(0m, vaults / vaultTarget * 100m)), 1, MidpointRounding.AwayFromZero)
            : 0m;

        // NetWorth, assets, debts and counts pass through unrounded, and consistency needs a
        // balanced identity that is not over-allocated.
        return new FinancialSnapshot(
            UserId: a.UserId,
            GrossLiquidity: dbIncome,
            TotalIncome: SnapshotIdentity.Round2(a.TotalIncome),
            PaidExpenses: SnapshotIdentity.Round2(a.PaidExpenses),
            AssignedCapital: assigned,
            ConsolidatedBalance: realCapital,
            LiquidAccounts: liquid,
            OperationalCash: unallocated,
            ReservedInVaults: vaults,
            CommittedObligations: committed,
            FreeMoney: freeCapital,
            FreeCapitalSigned: id.FreeCapitalSigned,
            AvailableCapital: free,
            RawPendingUtility: pendingRaw,
            RegisteredUtility: bd.Registered,
            PendingUtility: pendingUsed,
            ConsumedUtility: bd.ConsumedByExpenses,
            UtilityAssignedToFunds: bd.AssignedToFunds,
            UtilityWarning: bd.Warning,
            NetWorth: a.NetWorth,
            TotalAssets: a.TotalAssets,
            TotalDebts: a.TotalDebts,
            ActiveFunds: a.ActiveFunds,
            ActiveVaults: a.ActiveVaults,
            VaultTarget: vaultTarget,
            VaultCompletion: vaultCoverage,
            Identity: id,
            IsConsistent: id.Balanced && !id.OverAllocated);
    }
}
