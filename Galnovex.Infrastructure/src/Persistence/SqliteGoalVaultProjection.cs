/*
 * Keeps goals that are linked to a money vault in step with that vault's balance. Each linked goal
 * holds a percentage share, and its current amount is derived from that share of the vault
 * balance. EnsureSchemaAsync adds the two linking columns. LoadContextAsync and
 * ValidateNewShareAsync check how much of a vault other goals already claim before a share is
 * saved. The sync methods rewrite current_amount and status from the resolved balance, which is
 * the summed movement ledger, replaced through VaultReservedBalanceRules when fund allocations
 * exist. LoadGoalLinksAsync builds display rows. Every method works on an open connection that the
 * caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Recalculates derived amounts for bóveda-linked goals (ledger = fuente de verdad).
/// </summary>
public static class SqliteGoalVaultProjection
{
    public static async Task<bool> HasVaultShareSchemaAsync(SqliteConnection c,
        CancellationToken ct = default)
        => await ColumnExistsAsync(c, "goals", "money_vault_id", ct).ConfigureAwait(false)
           && await ColumnExistsAsync(c, "goals", "vault_share_percentage", ct).ConfigureAwait(false);

    /// <summary>
    /// Each column is checked and added on its own, so repeated calls do nothing, and a table that
    /// has only one of the columns is completed. No transaction is used.
    /// </summary>
    public static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct = default)
    {
        if (!await ColumnExistsAsync(c, "goals", "money_vault_id", ct).ConfigureAwait(false))
        {
            await using var add = c.CreateCommand();
            add.CommandText =
                """
ALTER TABLE goals
ADD COLUMN money_vault_id INTEGER NULL REFERENCES money_vaults(id);
""";
            await add.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        // NOT NULL DEFAULT 0 gives existing rows a zero share, and the queries below that require
        // a share above 0.009 then treat those rows as unlinked.
        if (!await ColumnExistsAsync(c, "goals", "vault_share_percentage", ct).ConfigureAwait(false))
        {
            await using var add = c.CreateCommand();
            add.CommandText =
                """
ALTER TABLE goals
ADD COLUMN vault_share_percentage REAL NOT NULL DEFAULT 0;
""";
            await add.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The percentages are on a 0–100 scale. AvailablePercent is what is left for the goal being
    /// created or edited.
    /// </summary>
    public sealed record VaultShareContext(
        long VaultId,
        string VaultName,
        decimal VaultBalance,
        decimal AllocatedPercent,
        decimal AvailablePercent);

    /// <summary>
    /// Pass the goal being edited as excludeGoalId so that its own stored share does not count
    /// against it.
    /// </summary>
    public static async Task<VaultShareContext?> LoadContextAsync(
        SqliteConnection c,
        long vaultId,
        long? excludeGoalId,
        CancellationToken ct = default)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText =
            """
SELECT COALESCE(name, 'Bóveda')
FROM money_vaults
WHERE id = $id
LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$id", vaultId);
        // A vault id with no row gives a null scalar. COALESCE replaces a NULL name, but an empty
        // or blank name still comes back. All of these cases return null.
        var name = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) as string;
        if (string.IsNullOrWhiteSpace(name))
            return null;

        var balance = await ComputeVaultBalanceAsync(c, vaultId, ct).ConfigureAwait(false);
        var allocated = await SumSharePercentagesAsync(c, vaultId, excludeGoalId, ct).ConfigureAwait(false);
        // For example, 70 already allocated leaves 30 available. A total above 100 is clamped to 0
        // instead of going negative.
        var available = GoalVaultShareRules.RoundShare(Math.Max(0m, 100m - allocated));
        return new VaultShareContext(vaultId, name, balance, allocated, available);
    }

    public static async Task ValidateNewShareAsync(
        SqliteConnection c,
        long vaultId,
        decimal newSharePercent,
        long? excludeGoalId,
        CancellationToken ct = default)
    {
        // A non-positive vault id, or a share at or below 0.009 (the same cutoff the sync queries
        // use for "linked"), skips validation entirely.
        if (vaultId <= 0 || newSharePercent <= 0.009m)
            return;

        var otherTotal = await SumSharePercentagesAsync(c, vaultId, excludeGoalId, ct).ConfigureAwait(false);
        // The others' rounded total plus the rounded new share is checked as one total, for
        // example 60 + 50 = 110. A non-null message from the rules becomes the exception.
        var err = GoalVaultShareRules.ValidateVaultShareTotal(
            GoalVaultShareRules.RoundTotal([otherTotal, GoalVaultShareRules.RoundShare(newSharePercent)]));
        if (err is not null)
            throw new InvalidOperationException(err);
    }

    /// <summary>
    /// Microsoft.Data.Sqlite requires every command on a connection with a pending transaction to
    /// carry that transaction, which is why each command here sets tx when it is given.
    /// </summary>
    public static async Task SyncProjectionsForVaultAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long vaultId,
        CancellationToken ct = default)
    {
        if (vaultId <= 0) return;

        var balance = await ComputeResolvedVaultBalanceAsync(c, vaultId, ct, tx).ConfigureAwait(false);
        // All rows are buffered first, so the reader is closed before the UPDATE commands run on
        // the same connection.
        var goals = new List<(long id, decimal share, decimal target, string? status)>();
        await using (var q = c.CreateCommand())
        {
            if (tx is not null)
                q.Transaction = tx;
            // Goals that are deleted, archived or have no real share are not touched, so they keep
            // whatever current_amount they last had.
            q.CommandText =
                """
SELECT id,
       COALESCE(vault_share_percentage, 0),
       COALESCE(target_amount, 0),
       COALESCE(status, 'active')
FROM goals
WHERE money_vault_id = $v
  AND deleted_at IS NULL
  AND lower(COALESCE(status, 'active')) != 'archived'
  AND COALESCE(vault_share_percentage, 0) > 0.009;
""";
            q.Parameters.AddWithValue("$v", vaultId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                goals.Add((
                    Convert.ToInt64(r.GetValue(0)),
                    Convert.ToDecimal(r.GetValue(1)),
                    Convert.ToDecimal(r.GetValue(2)),
                    r.GetValue(3)?.ToString()));
            }
        }

        foreach (var (id, share, target, status) in goals)
        {
            var amount = GoalVaultShareRules.ComputeAllocatedAmount(balance, share);
            // The status is recomputed from the new amount against the target, so a goal can enter
            // or leave completion as the vault balance moves.
            var st = GoalProgress.ResolveStatus(status, amount, target);
            await using var upd = c.CreateCommand();
            if (tx is not null)
                upd.Transaction = tx;
            upd.CommandText =
                """
UPDATE goals
SET current_amount = $cur,
    status = $st,
    updated_at = datetime('now')
WHERE id = $id;
""";
            upd.Parameters.AddWithValue("$cur", amount);
            upd.Parameters.AddWithValue("$st", st);
            upd.Parameters.AddWithValue("$id", id);
            await upd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// One sync per vault that the user's linked goals reference, all on the same connection and
    /// transaction.
    /// </summary>
    public static async Task SyncProjectionsForUserAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long userId,
        CancellationToken ct = default)
    {
        var vaultIds = new List<long>();
        await using (var q = c.CreateCommand())
        {
            if (tx is not null)
                q.Transaction = tx;
            // This query does not filter archived goals. An archived goal can only add its vault
            // to the list, and the per-vault sync then skips that goal. DISTINCT syncs each vault
            // once.
            q.CommandText =
                """
SELECT DISTINCT money_vault_id
FROM goals
WHERE user_id = $u
  AND money_vault_id IS NOT NULL
  AND money_vault_id > 0
  AND deleted_at IS NULL
  AND COALESCE(vault_share_percentage, 0) > 0.009;
""";
            q.Parameters.AddWithValue("$u", userId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                vaultIds.Add(Convert.ToInt64(r.GetValue(0)));
        }

        foreach (var vaultId in vaultIds)
            await SyncProjectionsForVaultAsync(c, tx, vaultId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// An empty ledger sums to 0 through COALESCE. A negative total is clamped to 0 before it is
    /// rounded with Round2.
    /// </summary>
    public static async Task<decimal> ComputeVaultBalanceAsync(
        SqliteConnection c,
        long vaultId,
        CancellationToken ct = default,
        SqliteTransaction? tx = null)
    {
        var ledger = await ScalarDecAsync(c, tx,
            """
SELECT COALESCE(SUM(amount), 0)
FROM money_vault_movements
WHERE money_vault_id = $v;
""",
            ("$v", vaultId),
            ct).ConfigureAwait(false);

        return SnapshotIdentity.Round2(Math.Max(0m, ledger));
    }

    /// <summary>
    /// Reservado informado por el motor de fondos; si falta schema/datos, deriva del ledger.
    /// </summary>
    public static async Task<decimal> ComputeResolvedVaultBalanceAsync(
        SqliteConnection c,
        long vaultId,
        CancellationToken ct = default,
        SqliteTransaction? tx = null)
    {
        // The ledger total is always computed. When the fund schema or this vault's fund
        // allocations are missing, the rules get a fund value of 0 and the flag false.
        var ledger = await ComputeVaultBalanceAsync(c, vaultId, ct, tx).ConfigureAwait(false);
        var hasSchema = await SqliteVaultFundProjection.HasSchemaAsync(c, ct).ConfigureAwait(false);
        if (!hasSchema
            || !await SqliteVaultFundProjection.VaultHasFundAllocationsAsync(c, vaultId, ct).ConfigureAwait(false))
        {
            return VaultReservedBalanceRules.ResolveVaultReserved(ledger, 0m, false);
        }

        var fund = await SqliteVaultFundProjection.ComputeVaultReservedAsync(c, vaultId, ct).ConfigureAwait(false);
        return VaultReservedBalanceRules.ResolveVaultReserved(ledger, fund, true);
    }

    /// <summary>
    /// Sums the shares of non-deleted, non-archived goals without the 0.009 cutoff. A goal is
    /// excluded only when excludeGoalId is positive. With no matching goals the result is 0.
    /// </summary>
    private static async Task<decimal> SumSharePercentagesAsync(
        SqliteConnection c,
        long vaultId,
        long? excludeGoalId,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = excludeGoalId.HasValue && excludeGoalId.Value > 0
            ? """
SELECT COALESCE(SUM(vault_share_percentage), 0)
FROM goals
WHERE money_vault_id = $v
  AND id != $gid
  AND deleted_at IS NULL
  AND lower(COALESCE(status, 'active')) != 'archived';
"""
            : """
SELECT COALESCE(SUM(vault_share_percentage), 0)
FROM goals
WHERE money_vault_id = $v
  AND deleted_at IS NULL
  AND lower(COALESCE(status, 'active')) != 'archived';
""";
        cmd.Parameters.AddWithValue("$v", vaultId);
        // This uses the same condition that chose the SQL containing $gid. Change both together,
        // or the query will reference an unbound parameter.
        if (excludeGoalId.HasValue && excludeGoalId.Value > 0)
            cmd.Parameters.AddWithValue("$gid", excludeGoalId.Value);

        var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return GoalVaultShareRules.RoundTotal([Convert.ToDecimal(raw ?? 0m)]);
    }

    /// <summary>
    /// Runs a scalar query with one parameter, enlisted in tx when one is given. The SQL passed in
    /// should COALESCE its result, since only a null result maps to 0.
    /// </summary>
    private static async Task<decimal> ScalarDecAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        string sql,
        (string, object) param,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        if (tx is not null)
            cmd.Transaction = tx;
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue(param.Item1, param.Item2);
        var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return Convert.ToDecimal(raw ?? 0m);
    }

    /// <summary>
    /// ReservedAmount is recomputed from the vaultBalance the caller passes, while progress and
    /// completion use the stored current_amount and target.
    /// </summary>
    public static async Task<IReadOnlyList<VaultGoalLinkRow>> LoadGoalLinksAsync(
        SqliteConnection c,
        long vaultId,
        decimal vaultBalance,
        string currency,
        CancellationToken ct = default)
    {
        var links = new List<VaultGoalLinkRow>();
        await using var cmd = c.CreateCommand();
        cmd.CommandText =
            """
SELECT id,
       COALESCE(title, ''),
       COALESCE(vault_share_percentage, 0),
       COALESCE(current_amount, 0),
       COALESCE(target_amount, 0),
       lower(COALESCE(status, 'active'))
FROM goals
WHERE money_vault_id = $v
  AND deleted_at IS NULL
  AND lower(COALESCE(status, 'active')) != 'archived'
  AND COALESCE(vault_share_percentage, 0) > 0.009
ORDER BY title ASC;
""";
        cmd.Parameters.AddWithValue("$v", vaultId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            var share = Convert.ToDecimal(r.GetValue(2));
            var current = Convert.ToDecimal(r.GetValue(3));
            var target = Convert.ToDecimal(r.GetValue(4));
            // Status is already lowercased in the SQL, so completion checks see a normalized
            // value.
            var status = r.GetValue(5)?.ToString() ?? "active";
            var reserved = GoalVaultShareRules.ComputeAllocatedAmount(vaultBalance, share);
            var pct = GoalProgress.Percentage(current, target);
            links.Add(new VaultGoalLinkRow
            {
                GoalId = Convert.ToInt64(r.GetValue(0)),
                Title = r.GetString(1) ?? "",
                SharePercent = share,
                ShareLabel = GoalVaultShareRules.FormatShare(share),
                ReservedAmount = reserved,
                ReservedLabel = FormatMoney(reserved, currency),
                GoalProgressPercent = pct,
                GoalProgressLabel = GoalProgress.FormatPercent(pct),
                IsCompleted = GoalProgress.IsCompleted(status, current, target)
            });
        }

        return links;
    }

    /// <summary>
    /// Uses the es-CO culture's currency format with zero decimal places.
    /// </summary>
    private static string FormatMoney(decimal amount, string currency) =>
        amount.ToString("C0", CultureInfo.GetCultureInfo("es-CO"));

    private static async Task<bool> ColumnExistsAsync(SqliteConnection c, string table, string column,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA table_info(" + table + ");";
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            if (string.Equals(r.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
