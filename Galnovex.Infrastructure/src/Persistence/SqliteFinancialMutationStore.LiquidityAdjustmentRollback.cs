/*
 * Releases allocated capital when the capital held in a user's non-deleted funds exceeds their
 * gross liquidity. It measures the excess and records one new distribution against the
 * liquidity-adjustment utility. It then walks the funds largest first, giving each a share in
 * proportion to its capital. For each fund it writes a negative item, rolls back the fund's goals,
 * and logs a 'release' movement. Every command runs on the caller's connection and transaction, so
 * the caller decides whether all these rows commit together.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Mutaciones financieras transaccionales contra la base local.</summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// The transaction must belong to the connection, because every command created here is bound
    /// to it.
    /// </summary>
    public static async Task RollbackCapitalDistributionForLiquidityAdjustmentAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        string? description,
        CancellationToken ct)
    {
        var grossLiquidity = await ComputeGrossLiquidityAsync(c, tx, userId, ct);
        var capital = await ScalarDecAsync(
            c,
            tx,
            """
            SELECT COALESCE(SUM(i.amount), 0)
            FROM capital_distribution_items i
            INNER JOIN capital_funds f ON f.id = i.capital_fund_id
            WHERE f.user_id = $u
              AND (f.deleted_at IS NULL OR f.deleted_at = '');
            """,
            userId,
            ct);
        // The excess is clamped at zero and rounded to cents. For example, capital 1000 and
        // liquidity 750 give 250, while liquidity of 1200 gives 0 and the method ends on the next
        // line.
        var amountToRelease = SnapshotIdentity.Round2(Math.Max(0, capital - grossLiquidity));
        // Amounts of 0.009 or less count as zero here and in the other checks, so sub-cent residue
        // never creates rows.
        if (amountToRelease <= 0.009m) return;

        var fundRows = new List<(long FundId, string FundName, decimal Amount)>();
        await using (var fundCmd = c.CreateCommand())
        {
            fundCmd.Transaction = tx;
            // Only funds whose net allocation is above a cent are read. Sorting by descending net
            // puts the largest fund first, and the last and smallest fund takes whatever is left.
            fundCmd.CommandText =
                """
                SELECT f.id, COALESCE(f.name, 'Fondo'), COALESCE(SUM(i.amount), 0)
                FROM capital_funds f
                INNER JOIN capital_distribution_items i ON i.capital_fund_id = f.id
                WHERE f.user_id = $u
                  AND (f.deleted_at IS NULL OR f.deleted_at = '')
                GROUP BY f.id, f.name
                HAVING SUM(i.amount) > 0.009
                ORDER BY SUM(i.amount) DESC;
                """;
            fundCmd.Parameters.AddWithValue("$u", userId);
            await using var r = await fundCmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                fundRows.Add((
                    Convert.ToInt64(r.GetValue(0)),
                    Convert.ToString(r.GetValue(1)) ?? "Fondo",
                    Convert.ToDecimal(r.GetValue(2))));
            }
        }

        if (fundRows.Count == 0) return;
        // Funds dropped by the HAVING filter are left out of this sum. So it can differ from the
        // capital total above, which includes every non-deleted fund.
        var totalCapital = SnapshotIdentity.Round2(fundRows.Sum(f => f.Amount));
        if (totalCapital <= 0.009m) return;

        var utilityId = await EnsureLiquidityAdjustmentUtilityAsync(c, tx, userId, ct);
        // One timestamp is shared by the distribution, its items and the movements, so the rows of
        // a single adjustment line up.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        long distributionId;
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            cmd.CommandText =
                """
                INSERT INTO capital_distributions (
                    user_id, capital_utility_id, total_utility, distributed_at, notes, created_at, updated_at
                ) VALUES ($u, $util, $tot, $now, $notes, $now, $now);
                SELECT last_insert_rowid();
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$util", utilityId);
            cmd.Parameters.AddWithValue("$tot", amountToRelease);
            cmd.Parameters.AddWithValue("$notes", (object?)description ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$now", now);
            // The insert and last_insert_rowid run in one command, so the id read back is the row
            // just written.
            distributionId = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct));
        }

        var remaining = amountToRelease;
        for (var i = 0; i < fundRows.Count && remaining > 0.009m; i++)
        {
            var (fundId, fundName, fundCapital) = fundRows[i];
            // For example, releasing 100 from funds of 300 and 100 (total 400): the first fund
            // gets min(300, min(100, 75)) = 75. The last fund gets min(100, 25) = 25. Giving the
            // last fund the remainder absorbs any rounding drift between the shares.
            var release = i == fundRows.Count - 1
                ? Math.Min(fundCapital, remaining)
                : Math.Min(fundCapital, Math.Min(remaining, SnapshotIdentity.Round2(amountToRelease * (fundCapital / totalCapital))));
            if (release <= 0.009m) continue;

            long itemId;
            await using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText =
                    """
                    INSERT INTO capital_distribution_items (
                        capital_distribution_id, capital_fund_id, goal_id,
                        fund_name, goal_name, percentage, amount, notes, created_at, updated_at
                    ) VALUES (
                        $d, $f, NULL, $fn, NULL, 0, $a, $notes, $now, $now
                    );
                    SELECT last_insert_rowid();
                    """;
                cmd.Parameters.AddWithValue("$d", distributionId);
                cmd.Parameters.AddWithValue("$f", fundId);
                cmd.Parameters.AddWithValue("$fn", fundName);
                // The item amount is negative, so summing a fund's items yields its capital after
                // the release.
                cmd.Parameters.AddWithValue("$a", -release);
                cmd.Parameters.AddWithValue("$notes", (object?)description ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$now", now);
                itemId = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct));
            }

            // This runs after the item insert. It passes both the amount released and the fund's
            // capital before the release.
            await RollbackGoalsForFundReleaseAsync(c, tx, userId, fundId, release, fundCapital, ct);

            await using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText =
                    """
                    INSERT INTO capital_movements (
                        user_id, capital_distribution_id, capital_distribution_item_id, capital_utility_id,
                        movement_type, amount, description, occurred_at, created_at, updated_at
                    ) VALUES (
                        $u, $d, $item, $util, 'release', $amt, $desc, $now, $now, $now
                    );
                    """;
                cmd.Parameters.AddWithValue("$u", userId);
                cmd.Parameters.AddWithValue("$d", distributionId);
                cmd.Parameters.AddWithValue("$item", itemId);
                cmd.Parameters.AddWithValue("$util", utilityId);
                cmd.Parameters.AddWithValue("$amt", -release);
                // The movement amount is also negative, matching the item it references through
                // $item.
                cmd.Parameters.AddWithValue("$desc", "Liberación de fondo: " + fundName);
                cmd.Parameters.AddWithValue("$now", now);
                await cmd.ExecuteNonQueryAsync(ct);
            }

            // Rounding after each step keeps the remainder in cents. The loop stops once less than
            // a cent is left.
            remaining = SnapshotIdentity.Round2(remaining - release);
        }
    }
}
