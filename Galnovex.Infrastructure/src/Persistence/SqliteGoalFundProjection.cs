using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Proyección SQLite de objetivos sobre un fondo de capital (<c>capital_funds</c>).
/// Campos: <c>fund_share_percentage</c> (0–100) y saldo del fondo derivado del ledger.
/// </summary>
public static class SqliteGoalFundProjection
{
    /// <summary>
    /// Repeated calls do nothing once the column exists. NOT NULL DEFAULT 0 gives existing rows a
    /// share of 0, which the 0.009 filters elsewhere treat as no share.
    /// </summary>
    public static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct = default)
    {
        if (!await ColumnExistsAsync(c, "goals", "fund_share_percentage", ct).ConfigureAwait(false))
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                ALTER TABLE goals
                ADD COLUMN fund_share_percentage REAL NOT NULL DEFAULT 0;
                """;
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returned by LoadContextAsync. AllocatedPercent is the sum of the other goals' shares,
    /// leaving out excludeGoalId when it is set. AvailablePercent is what remains of 100, floored
    /// at zero.
    /// </summary>
    public sealed record FundShareContext(
        long FundId,
        string FundName,
        decimal FundBalance,
        decimal AllocatedPercent,
        decimal AvailablePercent);

    /// <summary>
    /// Returns null when no undeleted fund has this id. COALESCE turns a null name into 'Fondo', so
    /// an existing row gives null only when its stored name is blank or whitespace.
    /// </summary>
    public static async Task<FundShareContext?> LoadContextAsync(
        SqliteConnection c,
        long fundId,
        long? excludeGoalId,
        CancellationToken ct = default)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT COALESCE(name, 'Fondo')
            FROM capital_funds
            WHERE id = $id AND deleted_at IS NULL
            LIMIT 1;
            """;
        cmd.Parameters.AddWithValue("$id", fundId);
        var name = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) as string;
        if (string.IsNullOrWhiteSpace(name))
            return null;

        var balance = await ComputeFundBalanceAsync(c, fundId, ct).ConfigureAwait(false);
        var allocated = await SumSharePercentagesAsync(c, fundId, excludeGoalId, ct).ConfigureAwait(false);
        // Shares summing to 70 leave 30 available. A sum of 120 gives max(0, -20) = 0 rather than
        // a negative figure.
        var available = GoalFundShareRules.RoundShare(Math.Max(0m, 100m - allocated));

        return new FundShareContext(fundId, name, balance, allocated, available);
    }

    /// <summary>
    /// Throws InvalidOperationException with ValidateFundShareTotal's message when that check
    /// returns one. excludeGoalId keeps the edited goal's old share out of the sum, so an update
    /// does not count that goal twice.
    /// </summary>
    public static async Task ValidateNewShareAsync(
        SqliteConnection c,
        long fundId,
        decimal newSharePercent,
        long? excludeGoalId,
        CancellationToken ct = default)
    {
        // A missing fund, or a share of at most 0.009, counts as no share and is not validated.
        // This matches the > 0.009 filter in the sync queries.
        if (fundId <= 0 || newSharePercent <= 0.009m)
            return;

        var existing = await SumSharePercentagesAsync(c, fundId, excludeGoalId, ct).ConfigureAwait(false);
        var error = GoalFundShareRules.ValidateFundShareTotal(
            GoalFundShareRules.RoundTotal(new[] { existing, GoalFundShareRules.RoundShare(newSharePercent) }));
        if (error is not null)
            throw new InvalidOperationException(error);
    }

    /// <summary>
    /// Reads the fund balance once, then updates every non-deleted, non-archived goal on the fund
    /// with a share above 0.009, not only one user's goals. The amount comes from
    /// ComputeAllocatedAmount. The status comes from GoalProgress.ResolveStatus, given the previous
    /// status, that amount and the target.
    /// </summary>
    public static async Task SyncProjectionsForFundAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long fundId,
        CancellationToken ct = default)
    {
        if (fundId <= 0)
            return;

        var balance = await ComputeFundBalanceAsync(c, fundId, ct, tx).ConfigureAwait(false);
        // All goals are read into this list first, so the reader is disposed before the UPDATEs
        // run on the same connection.
        var goals = new List<(long Id, decimal Share, decimal Target, string Status)>();

        await using (var q = c.CreateCommand())
        {
            // Microsoft.Data.Sqlite requires a command to carry the connection's active
            // transaction, so each command here is enlisted when tx is given.
            if (tx is not null)
                q.Transaction = tx;
            q.CommandText = """
                SELECT id,
                       COALESCE(fund_share_percentage, 0),
                       COALESCE(target_amount, 0),
                       COALESCE(status, 'active')
                FROM goals
                WHERE capital_fund_id = $f
                  AND deleted_at IS NULL
                  AND lower(COALESCE(status, 'active')) != 'archived'
                  AND COALESCE(fund_share_percentage, 0) > 0.009;
                """;
            q.Parameters.AddWithValue("$f", fundId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                goals.Add((
                    Convert.ToInt64(r.GetValue(0)),
                    Convert.ToDecimal(r.GetValue(1)),
                    Convert.ToDecimal(r.GetValue(2)),
                    r.GetValue(3)?.ToString() ?? "active"));
        }

        foreach (var (goalId, share, target, previousStatus) in goals)
        {
            var currentAmount = GoalFundShareRules.ComputeAllocatedAmount(balance, share);
            // The status is fed the stored status, which falls back to 'active' both in SQL and
            // when read.
            var status = GoalProgress.ResolveStatus(previousStatus, currentAmount, target);

            await using var upd = c.CreateCommand();
            if (tx is not null)
                upd.Transaction = tx;
            // updated_at is set to SQLite's UTC datetime('now') for every synced goal, even when
            // the amount and status are unchanged.
            upd.CommandText = """
                UPDATE goals
                SET current_amount = $cur,
                    status = $st,
                    updated_at = datetime('now')
                WHERE id = $id;
                """;
            upd.Parameters.AddWithValue("$cur", currentAmount);
            upd.Parameters.AddWithValue("$st", status);
            upd.Parameters.AddWithValue("$id", goalId);
            await upd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Collects each distinct fund that the user's non-deleted goals hold a share of above 0.009.
    /// It then syncs those funds one by one within the same transaction. Archived goals are not
    /// filtered out here, so a fund linked only through archived goals is still visited, and the
    /// fund sync then skips those goals.
    /// </summary>
    public static async Task SyncProjectionsForUserAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long userId,
        CancellationToken ct = default)
    {
        var fundIds = new List<long>();
        await using (var q = c.CreateCommand())
        {
            if (tx is not null)
                q.Transaction = tx;
            q.CommandText = """
                SELECT DISTINCT capital_fund_id
                FROM goals
                WHERE user_id = $u
                  AND capital_fund_id IS NOT NULL
                  AND capital_fund_id > 0
                  AND deleted_at IS NULL
                  AND COALESCE(fund_share_percentage, 0) > 0.009;
                """;
            q.Parameters.AddWithValue("$u", userId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                fundIds.Add(Convert.ToInt64(r.GetValue(0)));
        }

        foreach (var fundId in fundIds)
            await SyncProjectionsForFundAsync(c, tx, fundId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The balance is assigned distribution amounts, minus movements whose type contains 'debt',
    /// minus value loss, floored at zero and passed through Round2. For example, 1000 assigned, 200
    /// in debt payments and 50 of loss give 750. If debt and loss together exceed 1000, the result
    /// is 0.
    /// </summary>
    public static async Task<decimal> ComputeFundBalanceAsync(
        SqliteConnection c,
        long fundId,
        CancellationToken ct = default,
        SqliteTransaction? tx = null)
    {
        var assigned = await ScalarDecAsync(c, tx, """
            SELECT COALESCE(SUM(amount), 0)
            FROM capital_distribution_items
            WHERE capital_fund_id = $f;
            """, ("$f", fundId), ct).ConfigureAwait(false);

        // Lowercasing before LIKE '%debt%' matches any movement type containing 'debt' in any
        // case, such as 'Debt_Payment'.
        var debtPayments = await ScalarDecAsync(c, tx, """
            SELECT COALESCE(SUM(m.amount), 0)
            FROM capital_movements m
            INNER JOIN capital_distribution_items i ON i.id = m.capital_distribution_item_id
            WHERE i.capital_fund_id = $f
              AND lower(COALESCE(m.movement_type, '')) LIKE '%debt%';
            """, ("$f", fundId), ct).ConfigureAwait(false);

        var valueLoss = await ComputeValueLossAsync(c, fundId, ct, tx).ConfigureAwait(false);
        return SnapshotIdentity.Round2(Math.Max(0m, assigned - debtPayments - valueLoss));
    }

    /// <summary>
    /// null, zero or negative excludeGoalId values mean no goal is left out. Goals with a zero
    /// share are included, but they add nothing.
    /// </summary>
    private static async Task<decimal> SumSharePercentagesAsync(
        SqliteConnection c,
        long fundId,
        long? excludeGoalId,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = excludeGoalId is > 0
            ? """
              SELECT COALESCE(SUM(fund_share_percentage), 0)
              FROM goals
              WHERE capital_fund_id = $f
                AND id != $gid
                AND deleted_at IS NULL
                AND lower(COALESCE(status, 'active')) != 'archived';
              """
            : """
              SELECT COALESCE(SUM(fund_share_percentage), 0)
              FROM goals
              WHERE capital_fund_id = $f
                AND deleted_at IS NULL
                AND lower(COALESCE(status, 'active')) != 'archived';
              """;
        cmd.Parameters.AddWithValue("$f", fundId);
        if (excludeGoalId is > 0)
            cmd.Parameters.AddWithValue("$gid", excludeGoalId.Value);

        // COALESCE already turns an empty set into 0. The ?? 0m covers a null scalar.
        var raw = Convert.ToDecimal(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0m);
        return GoalFundShareRules.RoundTotal([raw]);
    }

    /// <summary>
    /// For each asset or goal funded from this fund by 'asset_increase' or 'goal_increase'
    /// movements, this counts the funded amount that its current value no longer covers. Rows are
    /// grouped by target type and id, and each group's amounts are summed before the comparison.
    /// </summary>
    private static async Task<decimal> ComputeValueLossAsync(
        SqliteConnection c,
        long fundId,
        CancellationToken ct,
        SqliteTransaction? tx)
    {
        var lossRows = new List<(string Target, long Id, decimal Amount)>();
        await using (var cmd = c.CreateCommand())
        {
            if (tx is not null)
                cmd.Transaction = tx;
            cmd.CommandText = """
                SELECT COALESCE(m.target_type, ''),
                       COALESCE(m.target_id, 0),
                       COALESCE(m.amount, 0)
                FROM capital_movements m
                INNER JOIN capital_distribution_items i ON i.id = m.capital_distribution_item_id
                WHERE i.capital_fund_id = $f
                  AND lower(COALESCE(m.movement_type, '')) IN ('asset_increase', 'goal_increase');
                """;
            cmd.Parameters.AddWithValue("$f", fundId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                lossRows.Add((
                    r.GetValue(0)?.ToString() ?? "",
                    Convert.ToInt64(r.GetValue(1)),
                    Convert.ToDecimal(r.GetValue(2))));
        }

        if (lossRows.Count == 0)
            return 0m;

        // Only targets whose type contains 'Asset' or 'Goal' and whose id is positive are looked
        // up. All other rows fall back to their own amount below and so add no loss.
        var assetIds = lossRows
            .Where(x => x.Target.Contains("Asset", StringComparison.OrdinalIgnoreCase) && x.Id > 0)
            .Select(x => x.Id)
            .Distinct()
            .ToList();
        var goalIds = lossRows
            .Where(x => x.Target.Contains("Goal", StringComparison.OrdinalIgnoreCase) && x.Id > 0)
            .Select(x => x.Id)
            .Distinct()
            .ToList();

        var assetCurrent = await LoadDecimalByIdAsync(c, "assets", "current_value", assetIds, ct, tx).ConfigureAwait(false);
        var goalCurrent = await LoadDecimalByIdAsync(c, "goals", "current_amount", goalIds, ct, tx).ConfigureAwait(false);

        decimal total = 0m;
        foreach (var group in lossRows.GroupBy(x => $"{x.Target}#{x.Id}"))
        {
            var first = group.First();
            var amount = group.Sum(x => x.Amount);
            // When the target row is not found, the default is the funded amount itself, which
            // makes that group's loss zero.
            var current = first.Target.Contains("Asset", StringComparison.OrdinalIgnoreCase)
                ? assetCurrent.GetValueOrDefault(first.Id, amount)
                : first.Target.Contains("Goal", StringComparison.OrdinalIgnoreCase)
                    ? goalCurrent.GetValueOrDefault(first.Id, amount)
                    : amount;
            // The loss is the amount minus current, with current clamped into 0..amount. For 500
            // funded, a current value of 320 gives 180, 700 gives 0, and -50 counts as 0 and gives
            // the full 500.
            total += Math.Max(0m, amount - Math.Min(amount, Math.Max(0m, current)));
        }

        return SnapshotIdentity.Round2(total);
    }

    /// <summary>
    /// Sends one IN query with a numbered parameter per id ($id0, $id1, …) and returns a map from
    /// id to value. Ids with no matching row are left out of the map. An empty list returns at
    /// once, so the query never has an empty IN ().
    /// </summary>
    private static async Task<Dictionary<long, decimal>> LoadDecimalByIdAsync(
        SqliteConnection c,
        string table,
        string column,
        IReadOnlyList<long> ids,
        CancellationToken ct,
        SqliteTransaction? tx)
    {
        var map = new Dictionary<long, decimal>();
        if (ids.Count == 0)
            return map;

        await using var cmd = c.CreateCommand();
        if (tx is not null)
            cmd.Transaction = tx;
        var parameters = new List<string>(ids.Count);
        for (var i = 0; i < ids.Count; i++)
        {
            var p = $"$id{i}";
            parameters.Add(p);
            cmd.Parameters.AddWithValue(p, ids[i]);
        }

        cmd.CommandText = $"""
            SELECT id, COALESCE({column}, 0)
            FROM {table}
            WHERE id IN ({string.Join(", ", parameters)});
            """;
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
            map[Convert.ToInt64(r.GetValue(0))] = Convert.ToDecimal(r.GetValue(1));
        return map;
    }

    /// <summary>
    /// Runs a query with one bound parameter and converts its scalar to decimal, reading a null
    /// result as 0.
    /// </summary>
    private static async Task<decimal> ScalarDecAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        string sql,
        (string Name, object Value) param,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        if (tx is not null)
            cmd.Transaction = tx;
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue(param.Name, param.Value);
        return Convert.ToDecimal(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0m);
    }

    private static async Task<bool> ColumnExistsAsync(
        SqliteConnection c,
        string table,
        string column,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = $"PRAGMA table_info({table});";
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            if (string.Equals(r.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
