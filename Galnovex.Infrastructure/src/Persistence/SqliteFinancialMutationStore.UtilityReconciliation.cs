/*
 * Recomputes the distributed amount, pending amount and status of a user's capital utilities, and
 * gets or creates habit categories by name. The reconciliation runs inside a connection and
 * transaction supplied by the caller. It lists the matching utility ids first, then reads each row
 * and the sum of its payouts from capital_distributions. It writes a row back only when the
 * derived values differ from the stored ones, and returns the count of rows written. The habit
 * category method opens its own connection and resolves the current user. It returns an existing
 * id when the name matches, otherwise it inserts a new row.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Primitivas del motor sobre el modelo SQLite actual.
/// </summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Recalcula distribuido/pendiente/estado de las utilidades del usuario
    /// (todas, o solo las pendientes o parcialmente distribuidas) dentro de la
    /// conexión y transacción dadas. Devuelve cuántas utilidades cambiaron.
    /// </summary>
    internal static async Task<int> ReconcileUtilitiesCoreAsync(SqliteConnection c, SqliteTransaction tx, long userId, bool onlyPendingStatuses = false, CancellationToken ct = default)
    {
        // All ids are read and the reader is disposed before any per-row command runs, so no
        // update executes while this reader is still open.
        var ids = new List<long>();
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            cmd.CommandText = onlyPendingStatuses
                ? @"SELECT id FROM capital_utilities
WHERE user_id = $u
  AND status IN ('pending', 'partially_distributed')
ORDER BY id;"
                : @"SELECT id FROM capital_utilities
WHERE user_id = $u
ORDER BY id;";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                ids.Add(Convert.ToInt64(r.GetValue(0)));
            }
        }

        var changed = 0;
        // One timestamp is shared by every row updated in this call.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        foreach (var id in ids)
        {
            decimal utility;
            decimal currentDist, currentPending;
            string currentStatus;

            await using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = @"SELECT net_utility, COALESCE(distributed_amount,0), COALESCE(pending_amount,0), COALESCE(status,'pending')
FROM capital_utilities WHERE id = $id;";
                cmd.Parameters.AddWithValue("$id", id);
                await using var r = await cmd.ExecuteReaderAsync(ct);
                if (!await r.ReadAsync(ct))
                {
                    // A row that no longer exists when it is read again is skipped and not
                    // counted.
                    continue;
                }

                utility = Convert.ToDecimal(r.GetValue(0));
                currentDist = Convert.ToDecimal(r.GetValue(1));
                currentPending = Convert.ToDecimal(r.GetValue(2));
                currentStatus = Convert.ToString(r.GetValue(3)) ?? "pending";
            }

            decimal sumPayouts;
            await using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = @"SELECT COALESCE(SUM(total_utility), 0) FROM capital_distributions
WHERE capital_utility_id = $id;";
                cmd.Parameters.AddWithValue("$id", id);
                var scalar = await cmd.ExecuteScalarAsync(ct);
                // SUM over no distributions yields 0 through COALESCE, so a utility with no
                // payouts reconciles against zero.
                sumPayouts = Convert.ToDecimal(scalar ?? 0m);
            }

            // The distributed amount never goes down. With 30 stored and payouts of 45, it becomes
            // 45; with payouts of 20, it stays 30. Pending is floored at zero, so utility 100 with
            // 45 distributed gives 55, while utility 40 gives 0.
            var newDist = SnapshotIdentity.Round2(Math.Max(currentDist, sumPayouts));
            var newPending = SnapshotIdentity.Round2(Math.Max(0m, utility - newDist));
            var newStatus = ResolveUtilityStatus(newPending, newDist, utility);

            // Differences of at most 0.001 and status changes that differ only in letter case are
            // treated as unchanged, so the row is not rewritten.
            if (Math.Abs(newDist - currentDist) <= 0.001m
                && Math.Abs(newPending - currentPending) <= 0.001m
                && string.Equals(newStatus, currentStatus, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            await using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = @"UPDATE capital_utilities SET
    distributed_amount = $d,
    pending_amount = $p,
    status = $s,
    updated_at = $now
WHERE id = $id;";
                cmd.Parameters.AddWithValue("$d", newDist);
                cmd.Parameters.AddWithValue("$p", newPending);
                cmd.Parameters.AddWithValue("$s", newStatus);
                cmd.Parameters.AddWithValue("$now", now);
                cmd.Parameters.AddWithValue("$id", id);
                await cmd.ExecuteNonQueryAsync(ct);
            }

            changed++;
        }

        return changed;
    }
    /// <summary>
    /// Devuelve el id de la categoría de hábitos por nombre, creándola
    /// (get-or-create, idempotente) cuando no existe.
    /// </summary>
    public async Task<long> EnsureHabitCategoryAsync(string name, CancellationToken cancellationToken = default)
    {
        // The write gate is checked before validation or any database access.
        Galnovex.Domain.Finance.EngineWriteGate.EnsureInside();

        // A null name becomes empty. The 1–60 length rule applies after trimming, so a name of
        // only spaces is rejected.
        var nombre = (name ?? "").Trim();
        if (nombre.Length == 0 || nombre.Length > 60)
        {
            throw new InvalidOperationException("El nombre de la categoría es obligatorio (máx. 60).");
        }

        // Lookup and insert run on this connection without a transaction, as two separate
        // commands.
        await using var c = _factory.OpenReadWrite();
        var userId = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);

        await using (var find = c.CreateCommand())
        {
            // Matching ignores case through LOWER, so "Salud" finds an existing "salud".
            find.CommandText = "SELECT id FROM habit_categories WHERE user_id = $u AND LOWER(name) = LOWER($n) LIMIT 1;";
            find.Parameters.AddWithValue("$u", userId);
            find.Parameters.AddWithValue("$n", nombre);
            var has = await find.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            if (has is not null and not DBNull)
            {
                return Convert.ToInt64(has);
            }
        }

        await using var cmd = c.CreateCommand();
        // sort_order is the user's current category count, so a user with 3 categories gets 3. The
        // same command returns the new row id through last_insert_rowid.
        cmd.CommandText = @"INSERT INTO habit_categories (user_id, name, color, icon, sort_order, created_at, updated_at)
VALUES (
    $u, $n, '#6D5DF6', 'target',
    (SELECT COALESCE(COUNT(*),0) FROM habit_categories WHERE user_id = $u),
    datetime('now'), datetime('now')
);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", nombre);
        var id = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        var newId = Convert.ToInt64(id);
        return newId;
    }
}
