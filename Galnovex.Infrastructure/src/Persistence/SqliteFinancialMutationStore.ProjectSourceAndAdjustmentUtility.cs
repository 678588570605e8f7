/*
 * Finds or creates two per-user rows, using the caller's open SQLite connection and transaction,
 * and returns the row id. One is an income source labelled after a project. The other is a
 * zero-amount liquidity adjustment record in capital_utilities. Each method runs a lookup first
 * and only inserts when it finds nothing, so both steps share the caller's transaction.
 */
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    public async Task<long> EnsureProjectIncomeSourceAsync(SqliteConnection c, SqliteTransaction tx, long userId, string projectName, CancellationToken ct)
    {
        var label = $"Proyecto: {projectName}";
        // "Proyecto: " takes 10 characters, so project names longer than 110 characters are cut.
        // Cutting before the lookup keeps the lookup and the insert using the same label.
        if (label.Length > 120)
        {
            label = label.Substring(0, 120);
        }

        await using (var find = c.CreateCommand())
        {
            find.Transaction = tx;
            // Both sides are compared through lower(), so "Proyecto: Web" and "proyecto: web"
            // reuse one row.
            find.CommandText = @"SELECT id FROM income_sources
WHERE user_id = $u AND lower(name) = lower($n)
LIMIT 1;";
            find.Parameters.AddWithValue("$u", userId);
            find.Parameters.AddWithValue("$n", label);
            var o = await find.ExecuteScalarAsync(ct);
            // With no matching row the scalar is null, and control falls through to the insert.
            if (o != null && o is not DBNull)
            {
                return Convert.ToInt64(o);
            }
        }

        await using var ins = c.CreateCommand();
        ins.Transaction = tx;
        // The trailing SELECT makes the scalar result the new row's id.
        ins.CommandText = @"INSERT INTO income_sources (user_id, name, description, color, icon, is_active, sort_order, created_at, updated_at)
VALUES ($u, $n, $d, '#3B82F6', 'briefcase', 1, 0, datetime('now'), datetime('now'));
SELECT last_insert_rowid();";
        ins.Parameters.AddWithValue("$u", userId);
        ins.Parameters.AddWithValue("$n", label);
        ins.Parameters.AddWithValue("$d", "Ingresos vinculados a pagos de proyecto (workspace).");
        var newId = await ins.ExecuteScalarAsync(ct);
        return Convert.ToInt64(newId);
    }

    public static async Task<long> EnsureLiquidityAdjustmentUtilityAsync(SqliteConnection c, SqliteTransaction tx, long userId, CancellationToken ct)
    {
        // If several unlinked adjustment rows exist, the one with the highest id is reused.
        const string findAdjustSql = @"SELECT id FROM capital_utilities
WHERE user_id = $u
  AND source_kind = 'adjustment'
  AND sourceable_id IS NULL
ORDER BY id DESC
LIMIT 1;";

        await using (var find = c.CreateCommand())
        {
            find.Transaction = tx;
            find.CommandText = findAdjustSql;
            find.Parameters.AddWithValue("$u", userId);
            var o = await find.ExecuteScalarAsync(ct);
            if (o != null && o is not DBNull)
            {
                return Convert.ToInt64(o);
            }
        }

        // One UTC timestamp string fills occurred_at, created_at and updated_at.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        await using var ins = c.CreateCommand();
        ins.Transaction = tx;
        ins.CommandText = @"INSERT INTO capital_utilities (
    user_id, source_kind, sourceable_type, sourceable_id, origin_label,
    gross_amount, costs_amount, net_utility, distributed_amount, pending_amount,
    status, notes, occurred_at, currency, created_at, updated_at
) VALUES (
    $uid, 'adjustment', NULL, NULL, 'Ajuste automático de liquidez',
    0, 0, 0, 0, 0,
    'distributed', NULL, $now, 'COP', $now, $now
);
SELECT last_insert_rowid();";
        ins.Parameters.AddWithValue("$uid", userId);
        ins.Parameters.AddWithValue("$now", now);
        var newId = await ins.ExecuteScalarAsync(ct);
        return Convert.ToInt64(newId);
    }
}
