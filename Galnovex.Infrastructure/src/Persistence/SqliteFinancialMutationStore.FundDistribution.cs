/*
 * Splits the still-pending amount of one capital utility across several funds, each optionally
 * tied to a goal, inside a single SQLite transaction. The method cleans and checks the requested
 * percentages, then reads the utility row and the real sum of its earlier distributions to work
 * out what is still pending. It caps the amount by available capital and by a per-utility
 * assignable limit, and checks every fund and goal before any write. Only then does it insert a
 * distribution header, one item and one 'allocation' movement per allocation, update the utility's
 * counters and status, resync goal and vault projections per fund, and commit.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    public async Task<long> DistributeToFundsAsync(
        long userId,
        long utilityId,
        IReadOnlyList<FundAllocation> allocations,
        string notes,
        decimal availableCapital,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // Allocations with no fund id or a percentage of 0.009 or less are dropped without error.
        // Percentages are rounded here, so the total check and every later amount use the rounded
        // values.
        var validAllocations = allocations
            .Where(a => a.FundId > 0 && a.Percentage > 0.009m)
            .Select(a => a with { Percentage = SnapshotIdentity.Round2(a.Percentage) })
            .ToList();
        if (validAllocations.Count == 0)
            throw new InvalidOperationException("Debes asignar al menos un fondo con porcentaje mayor a cero.");

        var assignmentTotal = SnapshotIdentity.Round2(validAllocations.Sum(a => a.Percentage));
        DistributionPercentageRules.EnsureAssignmentTotal(assignmentTotal);
        // The remainder rule below applies only when the percentages add up to 100 within one
        // cent. Below that, only the named share of the total is assigned and the rest stays
        // pending.
        var applyPercentagePolicy = Math.Abs(assignmentTotal - 100m) <= 0.01m;

        await using var conn = _factory.OpenReadWrite();
        // Every read and write below runs in this transaction, so a throw at any point before the
        // commit leaves the database unchanged.
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        // Snapshot utility values (no DB writes here)
        long uid;
        decimal netUtility;
        decimal distributedAmount;
        await using (var cmd = conn.CreateCommand())
        {
            // Microsoft.Data.Sqlite rejects a command on a connection with an open transaction
            // unless the command is enlisted in it, so each command sets this.
            cmd.Transaction = tx;
            cmd.CommandText = """
                SELECT user_id, net_utility, COALESCE(distributed_amount, 0)
                FROM capital_utilities WHERE id = $id;
                """;
            cmd.Parameters.AddWithValue("$id", utilityId);
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
            if (!await reader.ReadAsync(cancellationToken))
                throw new InvalidOperationException($"Utilidad {utilityId} no encontrada.");
            // SQLite may hand back integer or real storage types, and Convert accepts either.
            uid = Convert.ToInt64(reader.GetValue(0));
            netUtility = Convert.ToDecimal(reader.GetValue(1));
            distributedAmount = Convert.ToDecimal(reader.GetValue(2));
        }

        // Rejects a utility that belongs to another user before any amount is worked out.
        if (uid != userId)
            throw new InvalidOperationException("La utilidad no pertenece al usuario.");

        // Canonical confirmed sum of existing distributions (DB truth, not stale counter)
        decimal confirmedSum;
        await using (var cmd = conn.CreateCommand())
        {
            cmd.Transaction = tx;
            cmd.CommandText = """
                SELECT COALESCE(SUM(total_utility), 0) FROM capital_distributions
                WHERE capital_utility_id = $id;
                """;
            cmd.Parameters.AddWithValue("$id", utilityId);
            var r = await cmd.ExecuteScalarAsync(cancellationToken);
            confirmedSum = Convert.ToDecimal(r ?? 0m);
        }

        // The larger of the stored counter and the real sum wins, so a counter that lags behind
        // cannot reopen capital. Example: counter 300, sum 450, net 1000 gives persisted 450 and
        // pending 550.
        var persistedDistributed = SnapshotIdentity.Round2(Math.Max(distributedAmount, confirmedSum));
        var pendingBefore = SnapshotIdentity.Round2(Math.Max(0m, netUtility - persistedDistributed));
        if (pendingBefore <= 0.009m)
            throw new InvalidOperationException("No hay utilidad pendiente por distribuir.");

        var distributable = DistributableFor.Compute(pendingBefore, availableCapital);
        // Whatever DistributableFor returns is clamped again to pending, so the total can never
        // exceed what is left.
        var total = SnapshotIdentity.Round2(Math.Min(distributable.Effective, pendingBefore));

        // Cap by what is currently assignable for this utility; a stale
        // available_capital must never allow over-assignment.
        var projectionLimit = await SqliteProjectAssignable.ForUtilityAsync(
            conn, tx, utilityId, cancellationToken).ConfigureAwait(false);
        // decimal.MaxValue means no projection limit. A negative limit becomes 0, which then fails
        // the check below.
        if (projectionLimit < decimal.MaxValue)
            total = SnapshotIdentity.Round2(Math.Min(total, Math.Max(0m, projectionLimit)));
        if (total <= 0.009m)
            throw new InvalidOperationException(
                "La utilidad fue consumida por movimientos posteriores. No hay liquidez disponible para asignar.");

        // Validate every fund/goal pair up front before ANY write.
        foreach (var a in validAllocations)
        {
            await using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = """
                    SELECT name FROM capital_funds
                    WHERE id = $id AND user_id = $u AND status = 'active'
                      AND (deleted_at IS NULL OR deleted_at = '');
                    """;
                cmd.Parameters.AddWithValue("$id", a.FundId);
                cmd.Parameters.AddWithValue("$u", userId);
                var r = await cmd.ExecuteScalarAsync(cancellationToken);
                if (r is null || r is DBNull)
                    throw new InvalidOperationException("Fondo de capital inválido o inactivo.");
            }

            // A goal id of zero or less means no goal. A real goal must be owned by the user and
            // linked to this same fund.
            if (a.GoalId is { } gid && gid > 0)
            {
                await using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = """
                    SELECT capital_fund_id FROM goals
                    WHERE id = $id AND user_id = $u
                      AND (deleted_at IS NULL OR deleted_at = '');
                    """;
                cmd.Parameters.AddWithValue("$id", gid);
                cmd.Parameters.AddWithValue("$u", userId);
                var r = await cmd.ExecuteScalarAsync(cancellationToken);
                if (r is null || r is DBNull || Convert.ToInt64(r) != a.FundId)
                    throw new InvalidOperationException(
                        "El objetivo seleccionado no pertenece a este fondo.");
            }
        }

        var amounts = new decimal[validAllocations.Count];
        decimal cumulative = 0m;
        for (var i = 0; i < validAllocations.Count; i++)
        {
            // The last allocation takes the remainder, so rounding drift does not lose or add
            // cents. Example: total 10.00 split 33.33/33.33/33.34 gives 3.33, 3.33 and 10.00 -
            // 6.66 = 3.34.
            if (applyPercentagePolicy && i == validAllocations.Count - 1)
                amounts[i] = SnapshotIdentity.Round2(total - cumulative);
            else
                amounts[i] = SnapshotIdentity.Round2(total * (validAllocations[i].Percentage / 100m));

            cumulative = SnapshotIdentity.Round2(cumulative + amounts[i]);
        }

        // A check after rounding: the summed amounts may not exceed pending by more than one cent.
        if (cumulative - pendingBefore > 0.01m)
            throw new InvalidOperationException(
                "No es posible asignar más capital del saldo pendiente de esta utilidad.");

        // A second guard against the utility's net value, using the same one-cent tolerance.
        var confirmedAfter = SnapshotIdentity.Round2(persistedDistributed + cumulative);
        if (confirmedAfter - netUtility > 0.01m)
            throw new InvalidOperationException(
                "Esta utilidad ya fue asignada completamente. No se puede duplicar el capital.");

        // One timestamp string is shared by every row written in this call.
        var nowIso = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        long distributionId;
        await using (var cmd = conn.CreateCommand())
        {
            cmd.Transaction = tx;
            cmd.CommandText = """
                INSERT INTO capital_distributions (
                    user_id, capital_utility_id, total_utility, distributed_at, notes, created_at, updated_at
                ) VALUES ($u, $util, $tot, $at, $notes, $now, $now);
                SELECT last_insert_rowid();
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$util", utilityId);
            // The header stores the amounts actually assigned, not the total. The two differ when
            // the percentages add up to less than 100.
            cmd.Parameters.AddWithValue("$tot", cumulative);
            cmd.Parameters.AddWithValue("$at", nowIso);
            cmd.Parameters.AddWithValue("$notes", (object?)notes ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$now", nowIso);
            var r = await cmd.ExecuteScalarAsync(cancellationToken);
            distributionId = Convert.ToInt64(r);
        }

        for (var i = 0; i < validAllocations.Count; i++)
        {
            var a = validAllocations[i];

            string? fundName;
            await using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                // The fund name is copied onto the item as a snapshot. The fund was already
                // checked earlier in the same transaction.
                cmd.CommandText = "SELECT name FROM capital_funds WHERE id = $id;";
                cmd.Parameters.AddWithValue("$id", a.FundId);
                var r = await cmd.ExecuteScalarAsync(cancellationToken);
                fundName = Convert.ToString(r) ?? $"Fondo {a.FundId}";
            }

            // Stays null when the allocation has no goal, which is written as a NULL goal_name.
            string? goalName = null;
            if (a.GoalId is { } gid && gid > 0)
            {
                await using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT title FROM goals WHERE id = $id AND user_id = $u;";
                cmd.Parameters.AddWithValue("$id", a.GoalId.Value);
                cmd.Parameters.AddWithValue("$u", userId);
                var r = await cmd.ExecuteScalarAsync(cancellationToken);
                goalName = Convert.ToString(r);
            }

            long itemId;
            await using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = """
                    INSERT INTO capital_distribution_items (
                        capital_distribution_id, capital_fund_id, goal_id,
                        fund_name, goal_name, percentage, amount, notes, created_at, updated_at
                    ) VALUES (
                        $d, $f, $g, $fn, $gn, $p, $a, NULL, $now, $now
                    );
                    SELECT last_insert_rowid();
                    """;
                cmd.Parameters.AddWithValue("$d", distributionId);
                cmd.Parameters.AddWithValue("$f", a.FundId);
                // Uses the same "greater than zero" test as the check above, so skipped goals are
                // stored as NULL.
                cmd.Parameters.AddWithValue("$g", a.GoalId is { } g && g > 0 ? (object)g : DBNull.Value);
                cmd.Parameters.AddWithValue("$fn", fundName);
                cmd.Parameters.AddWithValue("$gn", (object?)goalName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$p", a.Percentage);
                cmd.Parameters.AddWithValue("$a", amounts[i]);
                cmd.Parameters.AddWithValue("$now", nowIso);
                var r = await cmd.ExecuteScalarAsync(cancellationToken);
                itemId = Convert.ToInt64(r);
            }

            // One movement per item links the user, distribution, item and utility, for the item's
            // exact amount.
            await using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = """
                    INSERT INTO capital_movements (
                        user_id, capital_distribution_id, capital_distribution_item_id, capital_utility_id,
                        movement_type, amount, description, occurred_at, created_at, updated_at
                    ) VALUES (
                        $u, $d, $item, $util, 'allocation', $amt, $desc, $now, $now, $now
                    );
                    """;
                cmd.Parameters.AddWithValue("$u", userId);
                cmd.Parameters.AddWithValue("$d", distributionId);
                cmd.Parameters.AddWithValue("$item", itemId);
                cmd.Parameters.AddWithValue("$util", utilityId);
                cmd.Parameters.AddWithValue("$amt", amounts[i]);
                cmd.Parameters.AddWithValue("$desc", $"Asignación a fondo: {fundName}");
                cmd.Parameters.AddWithValue("$now", nowIso);
                await cmd.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        // Example: net 1000, persisted 450, assigned 300 gives confirmedAfter 750 and pendingAfter
        // 250.
        var pendingAfter = SnapshotIdentity.Round2(Math.Max(0m, netUtility - confirmedAfter));
        var finalStatus = ResolveUtilityStatus(pendingAfter, confirmedAfter, netUtility);

        await using (var cmd = conn.CreateCommand())
        {
            cmd.Transaction = tx;
            cmd.CommandText = """
                UPDATE capital_utilities SET
                    distributed_amount = $d,
                    pending_amount = $p,
                    status = $s,
                    updated_at = $now
                WHERE id = $id;
                """;
            // The counter is overwritten with the figure derived from the real sum, which removes
            // any earlier drift in the stored value.
            cmd.Parameters.AddWithValue("$d", confirmedAfter);
            cmd.Parameters.AddWithValue("$p", pendingAfter);
            cmd.Parameters.AddWithValue("$s", finalStatus);
            cmd.Parameters.AddWithValue("$now", nowIso);
            cmd.Parameters.AddWithValue("$id", utilityId);
            await cmd.ExecuteNonQueryAsync(cancellationToken);
        }

        await SqliteGoalFundProjection.EnsureSchemaAsync(conn, cancellationToken).ConfigureAwait(false);
        // Distinct makes a fund that appears in several allocations sync only once. Syncing runs
        // after every insert, so the projections see the new items and movements.
        foreach (var fundId in validAllocations.Select(a => a.FundId).Distinct())
        {
            await SqliteGoalFundProjection.SyncProjectionsForFundAsync(conn, tx, fundId, cancellationToken)
                .ConfigureAwait(false);
            await SqliteVaultFundProjection.SyncProjectionsForFundAsync(conn, tx, fundId, cancellationToken)
                .ConfigureAwait(false);
        }

        await tx.CommitAsync(cancellationToken);

        // Logged only after a successful commit, with the summed amount actually assigned.
        _logger.LogInformation(
            "Distributed utility {UtilityId} amount={Amount} distribution={DistributionId}",
            utilityId, cumulative, distributionId);

        // The header's row id, which callers can use to find the items and movements.
        return distributionId;
    }
}
