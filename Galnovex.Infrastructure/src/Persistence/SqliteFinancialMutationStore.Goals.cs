/*
 * Inserts a user-defined goal and, when the goal takes a share of a capital fund, refreshes that
 * fund's goal and vault projections. All of it runs inside one SQLite transaction, so the goal row
 * and the projections commit together.
 */
using System.Data.Common;
using System.Text.Json;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore
{
    /// <summary>
    /// Registra una meta <c>custom</c> en <c>goals</c>.
    /// </summary>
    public async Task<long> RegisterGoalAsync(long userId, GoalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = await c.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // The owning user is resolved from the open connection and bound as $u. Preparation runs
        // inside the transaction, so a failure here leaves nothing written.
        var uid = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
        var (resolved, paceJson) = await PrepareGoalWriteAsync(c, data, null, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        cmd.Transaction = (SqliteTransaction)tx;
        cmd.CommandText = """
INSERT INTO goals (
    user_id, capital_fund_id, fund_share_percentage, type, title, description,
    target_amount, current_amount, currency, target_date,
    status, color, icon, created_at, updated_at
) VALUES (
    $u, $fund, $share, 'custom', $title, $desc,
    $target, $current, $cur, $tdate,
    $st, $color, $icon, datetime('now'), datetime('now')
);
SELECT last_insert_rowid();
""";
        BindGoalParams(cmd, uid, resolved, paceJson);

        var goalId = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        // Shares of 0.009 or less count as no share. For example, 0.005 skips the projection sync
        // and 0.01 runs it.
        if (resolved.CapitalFundId is > 0 && resolved.FundSharePercentage > 0.009m)
        {
            await SqliteGoalFundProjection.SyncProjectionsForFundAsync(c, (SqliteTransaction)tx, resolved.CapitalFundId.Value, cancellationToken).ConfigureAwait(false);
            await SqliteVaultFundProjection.SyncProjectionsForFundAsync(c, (SqliteTransaction)tx, resolved.CapitalFundId.Value, cancellationToken).ConfigureAwait(false);
        }
        // Commit comes last. If any earlier step throws, the transaction is disposed uncommitted
        // and the insert is rolled back.
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return goalId;
    }
}
