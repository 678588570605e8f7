/*
 * Rebuilds a user's financial engine state in SQLite and manages income sources. The transactional
 * public methods each open a read-write connection, start one transaction, run core steps on that
 * connection and transaction, and commit, so a failure before the commit leaves none of the steps
 * applied. The shared synchronisation runs in a fixed order: purge income utilities whose income
 * row is gone, reconcile utilities, align capital fund assignments, then align vault reserves.
 * Recalculate and rebuild also resync goal and vault projections inside the same transaction.
 * Income source writes reject a name that matches another source of the same user, ignoring case.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Reconstrucción financiera manual:
/// - <see cref="RebuildBalancesAsync"/>: reparación completa (utilidades + reservas).
/// - <see cref="RecalculateAsync"/>: mismo modelo.
/// Gasto "pagado": el dinero ya salió de liquidez y <b>siempre</b> resta en el libro.
/// </summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Reconciles only utilities in pending statuses. Funds, vault reserves and projections are
    /// left as they are.
    /// </summary>
    public async Task ReconcilePendingUtilitiesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        // The cast is needed because BeginTransactionAsync returns a general DbTransaction, while
        // the core helpers take a SqliteTransaction.
        await using var tx = (SqliteTransaction)(await c.BeginTransactionAsync(cancellationToken));
        await ReconcileUtilitiesCoreAsync(c, tx, userId, onlyPendingStatuses: true, cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Runs the full synchronisation without reconciling pending utilities first and without
    /// touching the goal or vault projections. The reason text is passed through to the fund and
    /// vault alignment steps.
    /// </summary>
    public async Task RealignCapitalFundsAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)(await c.BeginTransactionAsync(cancellationToken));
        await SyncFinancialStateCoreAsync(c, tx, userId,
            "Realineación: fondos según ingresos y gastos pagados", cancellationToken);
        await tx.CommitAsync(cancellationToken);

        _logger.LogInformation("Realigned capital funds for user {UserId}", userId);
    }

    /// <summary>
    /// Reconciles pending utilities first, then runs the full synchronisation, which reconciles
    /// every status again. Unlike RebuildBalancesAsync, the result of the reconcile step is not
    /// used.
    /// </summary>
    public async Task RecalculateAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)(await c.BeginTransactionAsync(cancellationToken));
        await ReconcileUtilitiesCoreAsync(c, tx, userId, onlyPendingStatuses: true, cancellationToken);
        await SyncFinancialStateCoreAsync(c, tx, userId,
            "Reconstrucción: alinear reservas con liquidez", cancellationToken);
        // The projection schema is ensured without the transaction argument. Projections are
        // synced after the fund and vault alignment so that they read the aligned rows.
        await SqliteGoalFundProjection.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);
        await SqliteGoalFundProjection.SyncProjectionsForUserAsync(c, tx, userId, cancellationToken)
            .ConfigureAwait(false);
        await SqliteVaultFundProjection.SyncProjectionsForUserAsync(c, tx, userId, cancellationToken)
            .ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken);

        _logger.LogInformation("Recalculated engine for user {UserId}", userId);
    }

    public async Task RebuildBalancesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)(await c.BeginTransactionAsync(cancellationToken));

        // Reconciles every status, not only pending ones, and keeps the step's result, which is
        // used only in the log line.
        var repaired = await ReconcileUtilitiesCoreAsync(c, tx, userId, onlyPendingStatuses: false, cancellationToken);
        await SyncFinancialStateCoreAsync(c, tx, userId,
            "Reconstrucción: alinear reservas con liquidez", cancellationToken);
        await SqliteGoalFundProjection.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);
        await SqliteGoalFundProjection.SyncProjectionsForUserAsync(c, tx, userId, cancellationToken)
            .ConfigureAwait(false);
        await SqliteVaultFundProjection.SyncProjectionsForUserAsync(c, tx, userId, cancellationToken)
            .ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken);

        _logger.LogInformation("Rebuild balances for user {UserId} repaired={Repaired}", userId, repaired);
    }

    /// <summary>
    /// Looks up at most one utility for the income. LIKE '%Income' matches types that end in
    /// "Income", while the orphan purge matches '%Income%' anywhere in the type. When no utility
    /// exists, nothing is reversed.
    /// </summary>
    private static async Task ReverseIncomeCapitalAssignmentsCoreAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, long incomeId, CancellationToken ct)
    {
        long? utilityId = null;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
                SELECT id FROM capital_utilities
                WHERE user_id = $u
                  AND sourceable_type LIKE '%Income'
                  AND sourceable_id = $id
                LIMIT 1;
                """;
            q.Parameters.AddWithValue("$u", userId);
            q.Parameters.AddWithValue("$id", incomeId);
            var scalar = await q.ExecuteScalarAsync(ct);
            // ExecuteScalarAsync gives null when no row matches and DBNull when the column is
            // NULL. Both cases leave utilityId unset.
            if (scalar is not null and not DBNull)
                utilityId = Convert.ToInt64(scalar);
        }

        if (utilityId is null)
            return;

        await ReverseCapitalUtilityAssignmentsCoreAsync(c, tx, userId, utilityId.Value, ct);
    }

    /// <summary>
    /// Undoes everything recorded for one utility. First it lowers each goal by its distributed
    /// amounts, then it deletes movements, distribution items, distributions and finally the
    /// utility itself. The goal amounts must be read before the items are deleted, or there would
    /// be nothing left to roll back.
    /// </summary>
    private static async Task ReverseCapitalUtilityAssignmentsCoreAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, long utilityIdVal, CancellationToken ct)
    {
        // Every goal rollback is collected into a list first, so the reader is finished before the
        // update commands run on the same connection.
        var goalRollbacks = new List<(long GoalId, decimal Amount)>();
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
                SELECT i.goal_id, i.amount
                FROM capital_distribution_items i
                INNER JOIN capital_distributions d ON d.id = i.capital_distribution_id
                WHERE d.capital_utility_id = $util
                  AND i.goal_id IS NOT NULL
                  AND i.goal_id > 0
                  AND i.amount > 0;
                """;
            q.Parameters.AddWithValue("$util", utilityIdVal);
            await using var r = await q.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                goalRollbacks.Add((Convert.ToInt64(r.GetValue(0)), Convert.ToDecimal(r.GetValue(1))));
            }
        }

        // Each item row is subtracted separately, and the goal is clamped at zero. For example, a
        // goal at 500 with items of 400 and 300 becomes 100 and then 0.
        foreach (var (goalId, amount) in goalRollbacks)
        {
            await using var q = c.CreateCommand();
            q.Transaction = tx;
            q.CommandText = """
                UPDATE goals
                SET current_amount = MAX(0, COALESCE(current_amount, 0) - $amt),
                    updated_at = datetime('now')
                WHERE id = $gid AND user_id = $u;
                """;
            q.Parameters.AddWithValue("$amt", amount);
            q.Parameters.AddWithValue("$gid", goalId);
            q.Parameters.AddWithValue("$u", userId);
            await q.ExecuteNonQueryAsync(ct);
        }

        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = "DELETE FROM capital_movements WHERE capital_utility_id = $util;";
            q.Parameters.AddWithValue("$util", utilityIdVal);
            await q.ExecuteNonQueryAsync(ct);
        }

        // The subquery finds items through capital_distributions, so this delete must run before
        // the distributions are deleted below. Otherwise the items would no longer be reachable.
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
                DELETE FROM capital_distribution_items
                WHERE capital_distribution_id IN (
                    SELECT id FROM capital_distributions WHERE capital_utility_id = $util
                );
                """;
            q.Parameters.AddWithValue("$util", utilityIdVal);
            await q.ExecuteNonQueryAsync(ct);
        }

        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = "DELETE FROM capital_distributions WHERE capital_utility_id = $util;";
            q.Parameters.AddWithValue("$util", utilityIdVal);
            await q.ExecuteNonQueryAsync(ct);
        }

        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = "DELETE FROM capital_utilities WHERE id = $util;";
            q.Parameters.AddWithValue("$util", utilityIdVal);
            await q.ExecuteNonQueryAsync(ct);
        }
    }

    /// <summary>
    /// The LEFT JOIN keeps utilities whose sourceable_id has no matching incomes row, meaning the
    /// income was deleted. Each such utility is reversed in full, which also lowers its goals. The
    /// join matches on the income id alone.
    /// </summary>
    private static async Task PurgeOrphanIncomeCapitalCoreAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, CancellationToken ct)
    {
        var orphanUtilityIds = new List<long>();
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
                SELECT u.id
                FROM capital_utilities u
                LEFT JOIN incomes i ON i.id = u.sourceable_id
                WHERE u.user_id = $u
                  AND u.sourceable_type LIKE '%Income%'
                  AND u.sourceable_id IS NOT NULL
                  AND i.id IS NULL;
                """;
            q.Parameters.AddWithValue("$u", userId);
            await using var r = await q.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                orphanUtilityIds.Add(Convert.ToInt64(r.GetValue(0)));
            }
        }

        foreach (var utilityId in orphanUtilityIds)
        {
            await ReverseCapitalUtilityAssignmentsCoreAsync(c, tx, userId, utilityId, ct);
        }
    }

    /// <summary>
    /// The purge runs first, so that the reconcile and alignment steps no longer see utilities for
    /// deleted incomes. The reason text is given only to the two alignment steps.
    /// </summary>
    private static async Task SyncFinancialStateCoreAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, string reason, CancellationToken ct)
    {
        await PurgeOrphanIncomeCapitalCoreAsync(c, tx, userId, ct);
        await ReconcileUtilitiesCoreAsync(c, tx, userId, onlyPendingStatuses: false, ct);
        await AlignCapitalFundAssignmentsCoreAsync(c, tx, userId, reason, ct);
        await AlignVaultReservesCoreAsync(c, tx, userId, reason, ct);
    }

    /// <summary>
    /// Computes total income minus paid expenses, clamps the result at zero, and passes it through
    /// Round2. For example, income 1000 and paid expenses 1200 give 0, and income 1000 with paid
    /// expenses 250 give 750. Unpaid expenses do not count.
    /// </summary>
    private static async Task<decimal> ComputeGrossLiquidityAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, CancellationToken ct)
    {
        var income = await ScalarDecAsync(c, tx,
            """
            SELECT COALESCE(SUM(amount), 0) FROM incomes WHERE user_id = $u;
            """, userId, ct);
        var paidExpenses = await ScalarDecAsync(c, tx,
            """
            SELECT COALESCE(SUM(amount), 0) FROM expenses
            WHERE user_id = $u AND payment_status = 'paid';
            """, userId, ct);
        return SnapshotIdentity.Round2(Math.Max(0m, income - paidExpenses));
    }

    /// <summary>
    /// Takes a released amount away from goals in proportion to each goal's share of the fund's
    /// distribution items. Amounts at or below 0.009 count as zero, which also prevents a division
    /// by a zero fundAssigned.
    /// </summary>
    private static async Task RollbackGoalsForFundReleaseAsync(
        SqliteConnection c, SqliteTransaction tx, long userId, long fundId,
        decimal releaseAmount, decimal fundAssigned, CancellationToken ct)
    {
        if (fundAssigned <= 0.009m || releaseAmount <= 0.009m)
            return;

        var goals = new List<(long GoalId, decimal FundPortion)>();
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
                SELECT goal_id, COALESCE(SUM(amount), 0)
                FROM capital_distribution_items
                WHERE capital_fund_id = $f
                  AND goal_id IS NOT NULL
                  AND goal_id > 0
                  AND amount > 0
                GROUP BY goal_id;
                """;
            q.Parameters.AddWithValue("$f", fundId);
            await using var r = await q.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                goals.Add((Convert.ToInt64(r.GetValue(0)), Convert.ToDecimal(r.GetValue(1))));
            }
        }

        foreach (var (goalId, fundPortion) in goals)
        {
            // Example: releaseAmount 200, fundAssigned 1000 and fundPortion 300 give 200 × 0.3 =
            // 60 subtracted from that goal. A share that rounds to a cent or less is skipped.
            var goalShare = SnapshotIdentity.Round2(releaseAmount * (fundPortion / fundAssigned));
            if (goalShare <= 0.009m)
                continue;

            await using var q = c.CreateCommand();
            q.Transaction = tx;
            q.CommandText = """
                UPDATE goals
                SET current_amount = MAX(0, COALESCE(current_amount, 0) - $amt),
                    updated_at = datetime('now')
                WHERE id = $gid AND user_id = $u;
                """;
            q.Parameters.AddWithValue("$amt", goalShare);
            q.Parameters.AddWithValue("$gid", goalId);
            q.Parameters.AddWithValue("$u", userId);
            await q.ExecuteNonQueryAsync(ct);
        }
    }

    /// <summary>
    /// Binds only the $u parameter, so the SQL passed in may reference no other parameter. A null
    /// or DBNull result becomes 0.
    /// </summary>
    private static async Task<decimal> ScalarDecAsync(SqliteConnection c, SqliteTransaction tx, string sql, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);
        var o = await cmd.ExecuteScalarAsync(ct);
        return o is null or DBNull ? 0m : Convert.ToDecimal(o);
    }

    /// <summary>
    /// Chooses the status from the remaining amount. Pending 0.005 gives "distributed". Net 100,
    /// distributed 40 and pending 60 give "partially_distributed". Distributed 0 and pending 100
    /// give "pending". A pending amount at or above net also gives "pending", even when something
    /// was distributed.
    /// </summary>
    private static string ResolveUtilityStatus(decimal pending, decimal distributed, decimal net)
    {
        if (pending <= 0.009m)
            return "distributed";
        if (distributed > 0.009m && pending < net)
            return "partially_distributed";
        return "pending";
    }

    /// <summary>
    /// The duplicate check and the insert run in the same transaction. The name is trimmed for
    /// both, so " Salary " conflicts with an existing "salary". SQLite's built-in lower() folds
    /// only ASCII letters, so accented names that differ only in case are not caught.
    /// </summary>
    public async Task<long> RegisterIncomeSourceAsync(long userId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)(await c.BeginTransactionAsync(cancellationToken));

        await using (var check = c.CreateCommand())
        {
            check.Transaction = tx;
            check.CommandText = """
                SELECT COUNT(1) FROM income_sources
                WHERE user_id = $u AND lower(name) = lower($n);
                """;
            check.Parameters.AddWithValue("$u", userId);
            check.Parameters.AddWithValue("$n", data.Name.Trim());
            // COUNT always returns one row. The null fallback only guards the conversion.
            var exists = Convert.ToInt64(await check.ExecuteScalarAsync(cancellationToken) ?? 0L);
            if (exists > 0)
                throw new InvalidOperationException("Ya existe una fuente con ese nombre.");
        }

        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = """
            INSERT INTO income_sources
                (user_id, name, description, color, icon, is_active, sort_order, created_at, updated_at)
            VALUES
                ($u, $n, $d, $c, $i, $a, $s, datetime('now'), datetime('now'));
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        // A null description is stored as NULL. A description made only of spaces is trimmed to an
        // empty string, not NULL.
        cmd.Parameters.AddWithValue("$d", data.Description?.Trim() ?? (object)DBNull.Value);
        // A blank or whitespace-only color or icon falls back to a fixed default. Any other value
        // is stored trimmed.
        cmd.Parameters.AddWithValue("$c", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(data.Icon) ? "wallet" : data.Icon.Trim());
        // Only an explicit false stores 0. Any other value stores 1.
        cmd.Parameters.AddWithValue("$a", data.IsActive != false ? 1 : 0);
        cmd.Parameters.AddWithValue("$s", data.SortOrder);
        // The INSERT returns no rows, so the scalar comes from the following SELECT
        // last_insert_rowid(), which is the new source's id.
        var id = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        await tx.CommitAsync(cancellationToken);
        return id;
    }

    /// <summary>
    /// The duplicate check looks up the owner through the row's own id and excludes that row, so
    /// saving a source under its current name passes. For an unknown id, the subquery yields NULL,
    /// the count is 0, and the UPDATE changes no rows without raising an error.
    /// </summary>
    public async Task UpdateIncomeSourceAsync(long incomeSourceId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)(await c.BeginTransactionAsync(cancellationToken));

        await using (var check = c.CreateCommand())
        {
            check.Transaction = tx;
            check.CommandText = """
                SELECT COUNT(1) FROM income_sources
                WHERE user_id = (SELECT user_id FROM income_sources WHERE id = $id)
                  AND lower(name) = lower($n) AND id <> $id;
                """;
            check.Parameters.AddWithValue("$n", data.Name.Trim());
            check.Parameters.AddWithValue("$id", incomeSourceId);
            var exists = Convert.ToInt64(await check.ExecuteScalarAsync(cancellationToken) ?? 0L);
            if (exists > 0)
                throw new InvalidOperationException("Ya existe una fuente con ese nombre.");
        }

        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = """
            UPDATE income_sources SET
                name = $n,
                description = $d,
                color = $c,
                icon = $i,
                is_active = $a,
                sort_order = $s,
                updated_at = datetime('now')
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$id", incomeSourceId);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", data.Description?.Trim() ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$c", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(data.Icon) ? "wallet" : data.Icon.Trim());
        cmd.Parameters.AddWithValue("$a", data.IsActive != false ? 1 : 0);
        cmd.Parameters.AddWithValue("$s", data.SortOrder);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Runs a single delete without a transaction or a duplicate check. An unknown id deletes
    /// nothing. The capital tables are not touched here.
    /// </summary>
    public async Task DeleteIncomeSourceAsync(long incomeSourceId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM income_sources WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", incomeSourceId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }
}
