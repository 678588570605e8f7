/*
 * Stores how much of each capital fund a money vault claims as a share percentage, and derives
 * reserved amounts from those shares in SQLite. The allocation table is created lazily by
 * EnsureSchemaAsync on the first save, and the methods that read it check HasSchemaAsync first,
 * returning empty, zero or false while it is absent. Loaders combine stored shares with live fund
 * balances from SqliteGoalFundProjection and share math from VaultFundShareRules. User totals
 * combine money_vault_movements sums through VaultReservedBalanceRules. Saving validates, replaces
 * a vault's rows wholesale, then calls SqliteGoalVaultProjection so dependent totals are
 * refreshed; the Sync methods do only that refresh when balances move.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public static class SqliteVaultFundProjection
{
    /// <summary>
    /// Returns true when sqlite_master lists the allocation table; the query yields one row or
    /// none, so ExecuteScalar gives null when the table is missing.
    /// </summary>
    public static async Task<bool> HasSchemaAsync(SqliteConnection c, CancellationToken ct = default)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT 1 FROM sqlite_master
WHERE type = 'table' AND name = 'money_vault_fund_allocations'
LIMIT 1;
""";
        var v = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return v != null;
    }

    public static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct = default)
    {
        await using var cmd = c.CreateCommand();
        // IF NOT EXISTS on the table and both indexes makes this safe to run before every save.
        // UNIQUE(money_vault_id, capital_fund_id) lets a vault hold at most one row per fund,
        // which is why saving deletes before inserting and validation rejects repeated funds.
        cmd.CommandText = """
CREATE TABLE IF NOT EXISTS money_vault_fund_allocations (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    user_id INTEGER NOT NULL,
    money_vault_id INTEGER NOT NULL,
    capital_fund_id INTEGER NOT NULL,
    share_percentage REAL NOT NULL DEFAULT 0,
    created_at TEXT,
    updated_at TEXT,
    UNIQUE(money_vault_id, capital_fund_id)
);
CREATE INDEX IF NOT EXISTS idx_mvfa_user_fund
    ON money_vault_fund_allocations(user_id, capital_fund_id);
CREATE INDEX IF NOT EXISTS idx_mvfa_vault
    ON money_vault_fund_allocations(money_vault_id);
""";
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Lists the user's funds that can be picked for a vault, with a live balance and an es-CO
    /// money label for each.
    /// </summary>
    public static async Task<IReadOnlyList<Galnovex.Application.ReadModels.VaultFundOptionRow>> LoadFundOptionsAsync(
        SqliteConnection c,
        long userId,
        string currency,
        CancellationToken ct = default)
    {
        var list = new List<Galnovex.Application.ReadModels.VaultFundOptionRow>();
        await using var cmd = c.CreateCommand();
        // Soft-deleted funds are excluded, as is any status equal to archived ignoring case; a
        // null status counts as active.
        cmd.CommandText = """
SELECT id, COALESCE(name, 'Fondo')
FROM capital_funds
WHERE user_id = $u
  AND deleted_at IS NULL
  AND lower(COALESCE(status, 'active')) != 'archived'
ORDER BY sort_order ASC, name ASC;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            var id = Convert.ToInt64(r.GetValue(0));
            var name = r.GetString(1) ?? "Fondo";
            // Each balance is computed by another command issued while this reader is still open
            // on the same connection, one lookup per fund.
            var bal = await SqliteGoalFundProjection
                .ComputeFundBalanceAsync(c, id, ct)
                .ConfigureAwait(false);
            list.Add(
                new Galnovex.Application.ReadModels.VaultFundOptionRow
                {
                    Id = id,
                    Name = name,
                    Balance = bal,
                    BalanceLabel = FormatMoney(bal, currency),
                    Currency = currency,
                });
        }

        return list;
    }

    /// <summary>
    /// Returns the stored allocations in the shape SaveAllocationsForVaultAsync accepts, in
    /// insertion order (id ascending). Rows with a share of 0.009 or less are left out, matching
    /// the filter the save applies.
    /// </summary>
    public static async Task<IReadOnlyList<Galnovex.Application.ReadModels.VaultFundAllocationWrite>> LoadWritesForVaultAsync(
        SqliteConnection c,
        long vaultId,
        CancellationToken ct = default)
    {
        if (!await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return Array.Empty<Galnovex.Application.ReadModels.VaultFundAllocationWrite>();
        }

        var list = new List<Galnovex.Application.ReadModels.VaultFundAllocationWrite>();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT capital_fund_id, COALESCE(share_percentage, 0)
FROM money_vault_fund_allocations
WHERE money_vault_id = $v
  AND COALESCE(share_percentage, 0) > 0.009
ORDER BY id ASC;
""";
        cmd.Parameters.AddWithValue("$v", vaultId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            list.Add(new Galnovex.Application.ReadModels.VaultFundAllocationWrite
            {
                CapitalFundId = Convert.ToInt64(r.GetValue(0)),
                SharePercentage = Convert.ToDecimal(r.GetValue(1)),
            });
        }

        return list;
    }

    public static async Task<IReadOnlyList<Galnovex.Application.ReadModels.VaultFundAllocationRow>> LoadAllocationRowsAsync(
        SqliteConnection c,
        long vaultId,
        string currency,
        CancellationToken ct = default)
    {
        if (!await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return Array.Empty<Galnovex.Application.ReadModels.VaultFundAllocationRow>();
        }

        var list = new List<Galnovex.Application.ReadModels.VaultFundAllocationRow>();
        await using var cmd = c.CreateCommand();
        // The LEFT JOIN keeps an allocation whose fund row no longer exists; its name falls back
        // to 'Fondo' and it still gets a balance lookup. Rows are ordered by fund name, unlike the
        // id order of LoadWritesForVaultAsync.
        cmd.CommandText = """
SELECT a.capital_fund_id,
       COALESCE(f.name, 'Fondo'),
       COALESCE(a.share_percentage, 0)
FROM money_vault_fund_allocations a
LEFT JOIN capital_funds f ON f.id = a.capital_fund_id
WHERE a.money_vault_id = $v
  AND COALESCE(a.share_percentage, 0) > 0.009
ORDER BY f.name ASC;
""";
        cmd.Parameters.AddWithValue("$v", vaultId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            var fundId = Convert.ToInt64(r.GetValue(0));
            var name = r.GetString(1) ?? "Fondo";
            var share = Convert.ToDecimal(r.GetValue(2));
            var balance = await SqliteGoalFundProjection
                .ComputeFundBalanceAsync(c, fundId, ct)
                .ConfigureAwait(false);
            // The reserved amount is recomputed from the fund's current balance and the stored
            // share on every load; it is never stored.
            var reserved = VaultFundShareRules.ComputeReservedAmount(balance, share);
            list.Add(
                new Galnovex.Application.ReadModels.VaultFundAllocationRow
                {
                    FundId = fundId,
                    FundName = name,
                    SharePercent = share,
                    ShareLabel = VaultFundShareRules.FormatShare(share),
                    FundBalance = balance,
                    FundBalanceLabel = FormatMoney(balance, currency),
                    ReservedAmount = reserved,
                    ReservedLabel = FormatMoney(reserved, currency),
                });
        }

        return list;
    }

    public static async Task<decimal> ComputeVaultReservedAsync(
        SqliteConnection c,
        long vaultId,
        CancellationToken ct = default)
    {
        // The currency argument only shapes the labels; only each row's ReservedAmount is summed,
        // through RoundTotal.
        var rows = await LoadAllocationRowsAsync(c, vaultId, "COP", ct).ConfigureAwait(false);
        // This also covers the missing-table case, because LoadAllocationRowsAsync returns an
        // empty list then.
        if (rows.Count == 0)
        {
            return 0m;
        }

        return VaultFundShareRules.RoundTotal(rows.Select(static r => r.ReservedAmount));
    }

    /// <summary>
    /// Uses the same 0.009 threshold as the loaders, so a vault whose rows all hold near-zero
    /// shares reports false and is treated as unallocated.
    /// </summary>
    public static async Task<bool> VaultHasFundAllocationsAsync(
        SqliteConnection c,
        long vaultId,
        CancellationToken ct = default)
    {
        if (!await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return false;
        }

        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT 1 FROM money_vault_fund_allocations
WHERE money_vault_id = $v
  AND COALESCE(share_percentage, 0) > 0.009
LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$v", vaultId);
        var v = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return v != null;
    }

    /// <summary>
    /// Source-of-truth sum for engine reserved: Σ money_vault_movements.amount per user vaults.
    /// </summary>
    public static async Task<decimal> ComputeUserLedgerReservedInVaultsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct = default)
    {
        await using var cmd = c.CreateCommand();
        // Allocations play no part here; COALESCE turns the no-movement case into 0 rather than
        // NULL, and the sum covers every vault the user owns.
        cmd.CommandText = """
SELECT COALESCE(SUM(m.amount), 0)
FROM money_vault_movements m
INNER JOIN money_vaults v ON v.id = m.money_vault_id
WHERE v.user_id = $u;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        // The single total is passed as a one-element collection so it goes through the same
        // SumUserReserved as the per-vault list in ComputeUserDisplayReservedInVaultsAsync.
        return VaultReservedBalanceRules.SumUserReserved(
            [Convert.ToDecimal(raw ?? 0m)]);
    }

    /// <summary>
    /// Per-vault reserved for engine display — fund allocation sum when configured,
    /// else ledger integrity sum of <c>money_vault_movements</c> for that vault.
    /// </summary>
    public static async Task<decimal> ComputeUserDisplayReservedInVaultsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct = default)
    {
        // Checked once; when false, the && below short-circuits and no vault runs the allocation
        // check.
        var hasFundSchema = await HasSchemaAsync(c, ct).ConfigureAwait(false);
        var perVault = new List<decimal>();

        await using var vaultCmd = c.CreateCommand();
        // The correlated subquery gives each vault its ledger sum, or 0 when it has no movements,
        // so every vault of the user yields exactly one row.
        vaultCmd.CommandText = """
SELECT v.id,
       COALESCE((SELECT SUM(m.amount) FROM money_vault_movements m WHERE m.money_vault_id = v.id), 0)
FROM money_vaults v
WHERE v.user_id = $u;
""";
        vaultCmd.Parameters.AddWithValue("$u", userId);
        await using var r = await vaultCmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            var vaultId = Convert.ToInt64(r.GetValue(0));
            var ledger = Convert.ToDecimal(r.GetValue(1));
            // These per-vault queries run while this reader is open; an allocated vault costs an
            // existence check plus a balance lookup per allocation row.
            if (hasFundSchema && await VaultHasFundAllocationsAsync(c, vaultId, ct).ConfigureAwait(false))
            {
                var fundReserved = await ComputeVaultReservedAsync(c, vaultId, ct).ConfigureAwait(false);
                // Both branches pass the ledger sum to ResolveVaultReserved, which picks the
                // result; the else branch passes 0 as projected with the flag false.
                perVault.Add(
                    VaultReservedBalanceRules.ResolveVaultReserved(
                        ledger: ledger,
                        projected: fundReserved,
                        hasFundAllocations: true));
            }
            else
            {
                perVault.Add(
                    VaultReservedBalanceRules.ResolveVaultReserved(
                        ledger: ledger,
                        projected: 0m,
                        hasFundAllocations: false));
            }
        }

        return VaultReservedBalanceRules.SumUserReserved(perVault);
    }

    /// <summary>
    /// Forwards to the ledger sum, not the display sum.
    /// </summary>
    [Obsolete("Use ComputeUserLedgerReservedInVaultsAsync for engine metrics.")]
    public static Task<decimal> ComputeUserReservedInVaultsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct = default)
        => ComputeUserLedgerReservedInVaultsAsync(c, userId, ct);

    public static async Task SaveAllocationsForVaultAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long userId,
        long vaultId,
        IReadOnlyList<Galnovex.Application.ReadModels.VaultFundAllocationWrite> allocations,
        CancellationToken ct = default)
    {
        // The schema is created first so the validation's share sums can query the table on a
        // first save. Validation runs before the delete, so a rejected request throws with the
        // vault's existing rows untouched.
        await EnsureSchemaAsync(c, ct).ConfigureAwait(false);
        await ValidateAllocationsAsync(c, userId, vaultId, allocations, ct).ConfigureAwait(false);

        // One UTC timestamp is shared by every inserted row; created_at equals updated_at because
        // rows are recreated rather than updated.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        // This is a wholesale replacement: a fund missing from allocations loses its share in this
        // vault.
        await using (var del = c.CreateCommand())
        {
            if (tx is not null)
            {
                del.Transaction = tx;
            }

            del.CommandText = "DELETE FROM money_vault_fund_allocations WHERE money_vault_id = $v;";
            del.Parameters.AddWithValue("$v", vaultId);
            await del.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        // This is the same filter ValidateAllocationsAsync skips on, so rows with no fund id or
        // with a share of 0.009 or less are dropped rather than stored as zero.
        foreach (var alloc in allocations.Where(static a =>
                     a.CapitalFundId > 0 &&
                     a.SharePercentage > 0.009m))
        {
            await using var ins = c.CreateCommand();
            if (tx is not null)
            {
                ins.Transaction = tx;
            }

            ins.CommandText = """
INSERT INTO money_vault_fund_allocations (
    user_id, money_vault_id, capital_fund_id, share_percentage, created_at, updated_at
) VALUES ($u, $v, $f, $p, $now, $now);
""";
            ins.Parameters.AddWithValue("$u", userId);
            ins.Parameters.AddWithValue("$v", vaultId);
            ins.Parameters.AddWithValue("$f", alloc.CapitalFundId);
            // RoundShare is applied here, and validation summed the same rounded value.
            ins.Parameters.AddWithValue("$p", VaultFundShareRules.RoundShare(alloc.SharePercentage));
            ins.Parameters.AddWithValue("$now", now);
            await ins.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        // Runs on the same transaction so goal and vault totals reflect the new shares.
        await SqliteGoalVaultProjection
            .SyncProjectionsForVaultAsync(c, tx, vaultId, ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Refreshes goal + vault dashboard totals for every vault linked to <paramref name="fundId"/>.
    /// Call after account/fund balance changes without moving allocation rows.
    /// </summary>
    public static async Task SyncProjectionsForFundAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long fundId,
        CancellationToken ct = default)
    {
        // A non-positive fund id or an absent table means no vault can be linked, so nothing is
        // synced.
        if (fundId <= 0 || !await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return;
        }

        var vaultIds = new List<long>();
        // Vault ids are gathered and this reader disposed before any sync runs.
        await using (var q = c.CreateCommand())
        {
            if (tx is not null)
            {
                q.Transaction = tx;
            }

            // Only vaults where this fund holds a share above 0.009 are refreshed; the unique
            // constraint already makes each vault appear once.
            q.CommandText = """
SELECT DISTINCT money_vault_id
FROM money_vault_fund_allocations
WHERE capital_fund_id = $f
  AND COALESCE(share_percentage, 0) > 0.009;
""";
            q.Parameters.AddWithValue("$f", fundId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                vaultIds.Add(Convert.ToInt64(r.GetValue(0)));
            }
        }

        foreach (var vaultId in vaultIds)
        {
            await SqliteGoalVaultProjection
                .SyncProjectionsForVaultAsync(c, tx, vaultId, ct)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Refreshes goal + vault dashboard totals for every vault that has fund allocations
    /// for <paramref name="userId"/>. Call after account or fund balance changes.
    /// </summary>
    public static async Task SyncProjectionsForUserAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long userId,
        CancellationToken ct = default)
    {
        // Unlike the fund variant there is no id guard; a user with no rows simply matches
        // nothing.
        if (!await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return;
        }

        var vaultIds = new List<long>();
        await using (var q = c.CreateCommand())
        {
            if (tx is not null)
            {
                q.Transaction = tx;
            }

            // DISTINCT matters here because a vault with several funds has one row per fund.
            q.CommandText = """
SELECT DISTINCT money_vault_id
FROM money_vault_fund_allocations
WHERE user_id = $u
  AND COALESCE(share_percentage, 0) > 0.009;
""";
            q.Parameters.AddWithValue("$u", userId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                vaultIds.Add(Convert.ToInt64(r.GetValue(0)));
            }
        }

        foreach (var vaultId in vaultIds)
        {
            await SqliteGoalVaultProjection
                .SyncProjectionsForVaultAsync(c, tx, vaultId, ct)
                .ConfigureAwait(false);
        }
    }

    public static async Task DeleteAllocationsForVaultAsync(
        SqliteConnection c,
        long vaultId,
        CancellationToken ct = default)
    {
        if (!await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return;
        }

        await using var cmd = c.CreateCommand();
        // This only removes the rows; SyncProjectionsForVaultAsync is not called here.
        cmd.CommandText = "DELETE FROM money_vault_fund_allocations WHERE money_vault_id = $v;";
        cmd.Parameters.AddWithValue("$v", vaultId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks each submitted row against the rules the save enforces, throwing
    /// InvalidOperationException with a user-facing message on the first violation.
    /// </summary>
    private static async Task ValidateAllocationsAsync(
        SqliteConnection c,
        long userId,
        long vaultId,
        IReadOnlyList<Galnovex.Application.ReadModels.VaultFundAllocationWrite> allocations,
        CancellationToken ct)
    {
        var seen = new HashSet<long>();
        foreach (var row in allocations)
        {
            // Rows the save would drop are not validated at all.
            if (row.CapitalFundId <= 0 || row.SharePercentage <= 0.009m)
            {
                continue;
            }

            if (!seen.Add(row.CapitalFundId))
            {
                throw new InvalidOperationException("No puedes asignar el mismo fondo dos veces a una bóveda.");
            }

            // Allows 0.01 above 100, so 100.005 passes while 100.02 throws.
            if (row.SharePercentage > 100.01m)
            {
                throw new InvalidOperationException("El porcentaje por fondo no puede superar el 100%.");
            }

            // Ownership checks deleted_at but not status, so an archived fund the user owns passes
            // here.
            await EnsureFundOwnedAsync(c, userId, row.CapitalFundId, ct).ConfigureAwait(false);
            // Leaves out this vault's current rows because they are about to be replaced. For
            // example, a fund holding 60 in another vault and 40 here, saved again at 50, is
            // checked as 60 + 50 = 110, not 150.
            var otherTotal = await SumShareForFundAsync(
                    c,
                    userId,
                    row.CapitalFundId,
                    excludeVaultId: vaultId,
                    ct)
                .ConfigureAwait(false);
            // ValidateFundShareTotal returns an error message or null; any message becomes the
            // exception text.
            var err = VaultFundShareRules.ValidateFundShareTotal(
                VaultFundShareRules.RoundTotal([otherTotal, VaultFundShareRules.RoundShare(row.SharePercentage)]));
            if (err is not null)
            {
                throw new InvalidOperationException(err);
            }
        }
    }

    private static async Task<decimal> SumShareForFundAsync(
        SqliteConnection c,
        long userId,
        long fundId,
        long? excludeVaultId,
        CancellationToken ct)
    {
        if (!await HasSchemaAsync(c, ct).ConfigureAwait(false))
        {
            return 0m;
        }

        await using var cmd = c.CreateCommand();
        // A null or non-positive exclusion selects the second query, which sums every vault, and
        // $v is bound only for the first. This sum has no 0.009 threshold, so near-zero rows still
        // count.
        cmd.CommandText = excludeVaultId is > 0
            ? """
SELECT COALESCE(SUM(share_percentage), 0)
FROM money_vault_fund_allocations
WHERE user_id = $u
  AND capital_fund_id = $f
  AND money_vault_id != $v;
"""
            : """
SELECT COALESCE(SUM(share_percentage), 0)
FROM money_vault_fund_allocations
WHERE user_id = $u
  AND capital_fund_id = $f;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$f", fundId);
        if (excludeVaultId is > 0)
        {
            cmd.Parameters.AddWithValue("$v", excludeVaultId.Value);
        }

        var raw = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        // COALESCE yields 0 when the fund has no rows, and the scalar goes through RoundTotal like
        // the total it is later combined with.
        return VaultFundShareRules.RoundTotal([Convert.ToDecimal(raw ?? 0m)]);
    }

    private static async Task EnsureFundOwnedAsync(
        SqliteConnection c,
        long userId,
        long fundId,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        // The fund must exist, belong to userId and not be soft-deleted; otherwise the save is
        // rejected before any row is touched.
        cmd.CommandText = """
SELECT 1 FROM capital_funds
WHERE id = $id AND user_id = $u AND deleted_at IS NULL
LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$id", fundId);
        cmd.Parameters.AddWithValue("$u", userId);
        var ok = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        if (ok is null)
        {
            throw new InvalidOperationException("El fondo de capital seleccionado no está disponible.");
        }
    }

    /// <summary>
    /// Uses the es-CO culture's currency pattern with C0, which rounds to whole units with no
    /// decimal digits.
    /// </summary>
    private static string FormatMoney(decimal amount, string currency)
        => amount.ToString("C0", System.Globalization.CultureInfo.GetCultureInfo("es-CO"));
}
