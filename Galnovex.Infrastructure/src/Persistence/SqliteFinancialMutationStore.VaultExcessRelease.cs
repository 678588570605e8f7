/*
 * Releases money held in a user's vaults when the vault total exceeds gross liquidity, working
 * inside the caller's connection and transaction. It sums the user's vault movements, takes the
 * excess over liquidity, then reads the positive balances of active vaults, largest first, and
 * inserts negative 'release' movements split in proportion to those balances. The last vault takes
 * whatever remains, up to its balance. Nothing is written when the excess or the active balance
 * total is 0.009 or less.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Mutaciones de movimientos y asignación justa de utilidad.
/// </summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    private static async Task ReleaseVaultExcessAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        CancellationToken ct,
        string description)
    {
        var grossLiquidity = await ComputeGrossLiquidityAsync(c, tx, userId, ct);

        // This sum covers every vault of the user regardless of status, unlike the active-balance
        // query below.
        var vaultMov = await ScalarDecAsync(
                c,
                tx,
                """
                SELECT COALESCE(SUM(m.amount), 0)
                FROM money_vault_movements m
                INNER JOIN money_vaults v ON v.id = m.money_vault_id
                WHERE v.user_id = $u;
                """,
                userId,
                ct);
        vaultMov = SnapshotIdentity.Round2(vaultMov);

        // Example: a vault total of 1000 and liquidity of 850 give an excess of 150. When
        // liquidity is above the vault total, the result clamps to 0 and the method returns.
        var movementSum = SnapshotIdentity.Round2(Math.Max(0, vaultMov - grossLiquidity));
        if (movementSum <= 0.009m)
            return;

        var activeBalances = new List<(long VaultId, decimal Balance)>();
        {
            await using var vc = c.CreateCommand();
            vc.Transaction = tx;
            vc.CommandText = """
                SELECT v.id, COALESCE(SUM(m.amount), 0) AS bal
                FROM money_vaults v
                LEFT JOIN money_vault_movements m ON m.money_vault_id = v.id
                WHERE v.user_id = $u
                  AND (v.status IS NULL OR v.status = 'active')
                GROUP BY v.id
                HAVING bal > 0.009
                ORDER BY bal DESC;
                """;
            vc.Parameters.AddWithValue("$u", userId);
            await using var vr = await vc.ExecuteReaderAsync(ct);
            while (await vr.ReadAsync(ct))
            {
                activeBalances.Add((Convert.ToInt64(vr.GetValue(0)), Convert.ToDecimal(vr.GetValue(1))));
            }
        }

        var sumBalances = SnapshotIdentity.Round2(activeBalances.Sum(v => v.Balance));
        if (sumBalances <= 0.009m)
            return;

        var remaining = movementSum;
        // One timestamp string is shared by all inserted rows, so a release batch has identical
        // occurred_at, created_at and updated_at values.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        for (var i = 0; i < activeBalances.Count; i++)
        {
            if (remaining <= 0.009m)
                break;

            var (vaultId, bal) = activeBalances[i];
            // Example: an excess of 150 with balances 600 and 400 (sum 1000) gives the first vault
            // Round2(150*0.6)=90 and the last vault min(400, 60)=60. Capping each share by the
            // vault balance keeps it from going below zero, and capping by remaining keeps the
            // total at or under the excess.
            var proportional = i == activeBalances.Count - 1
                ? Math.Min(bal, remaining)
                : Math.Min(bal, Math.Min(remaining, SnapshotIdentity.Round2(movementSum * (bal / sumBalances))));

            if (proportional <= 0.009m)
                continue;

            await using var ins = c.CreateCommand();
            ins.Transaction = tx;
            ins.CommandText = """
                INSERT INTO money_vault_movements (
                    money_vault_id, income_id, type, amount, description,
                    occurred_at, currency, created_at, updated_at
                ) VALUES ($v, NULL, 'release', $a, $d, $now, $ccy, $now, $now);
                """;
            ins.Parameters.AddWithValue("$v", vaultId);
            // Taking Abs and then negating forces the stored amount to be a debit whatever the
            // sign of the share.
            ins.Parameters.AddWithValue("$a", -Math.Abs(proportional));
            ins.Parameters.AddWithValue("$d", description);
            ins.Parameters.AddWithValue("$ccy", "COP");
            ins.Parameters.AddWithValue("$now", now);
            await ins.ExecuteNonQueryAsync(ct);

            // Rounding keeps remaining at two decimals, so the 0.009 stop check compares like
            // values.
            remaining = SnapshotIdentity.Round2(remaining - proportional);
        }
    }
}
