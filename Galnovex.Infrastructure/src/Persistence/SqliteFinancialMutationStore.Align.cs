using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>Releases vault reserves above gross liquidity inside the caller's transaction.</summary>
    private static Task AlignVaultReservesCoreAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, string reason, CancellationToken ct)
        => ReleaseVaultExcessAsync(c, tx, userId, ct, reason);

    /// <summary>Releases fund assignments above gross liquidity inside the caller's transaction.</summary>
    private static Task AlignCapitalFundAssignmentsCoreAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, string reason, CancellationToken ct)
        => RollbackCapitalDistributionForLiquidityAdjustmentAsync(c, tx, userId, reason, ct);
}
