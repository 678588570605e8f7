/*
 * Records a debt payment drawn from a capital fund as a ledger entry inside a transaction the
 * caller supplies. TryCreateLedgerLinkAsync checks that the fund belongs to the user and is not
 * deleted. It then finds or creates the user's synthetic adjustment utility and inserts a
 * distribution header plus one distribution item that carries the amount. It returns the ids of
 * those rows and the fund name. Every command built here is bound to tx, so the caller's commit or
 * rollback covers the whole entry.
 */
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Crea el item del ledger liquidado cuando se paga una deuda desde un fondo, reutilizando
/// el ajuste sintético del usuario.
/// </summary>
public static class SqliteDebtPaymentFunding
{
    /// <summary>
    /// Ids the caller can store to link the debt payment to its ledger rows; UtilityId may refer to
    /// an existing row rather than a new one.
    /// </summary>
    public sealed record FundLedgerLink(
        long DistributionId,
        long ItemId,
        long UtilityId,
        string FundName);

    public static async Task<FundLedgerLink?> TryCreateLedgerLinkAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        long fundId,
        decimal amount,
        string creditor,
        string? notes,
        string occurredAt,
        CancellationToken ct = default)
    {
        // Writes nothing and returns null when no fund is assigned or the amount is 0.009 or less:
        // 0.009 gives null, while 0.01 goes on.
        if (fundId <= 0 || amount <= 0.009m) return null;

        await SqliteDebtFunding.EnsureSchemaAsync(c, ct).ConfigureAwait(false);

        string fundName;
        await using (var fq = c.CreateCommand())
        {
            fq.Transaction = tx;
            fq.CommandText = """
SELECT name FROM capital_funds
WHERE id = $id AND user_id = $u AND deleted_at IS NULL
LIMIT 1;
""";
            fq.Parameters.AddWithValue("$id", fundId);
            fq.Parameters.AddWithValue("$u", userId);
            var obj = await fq.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // A fund that is missing, owned by another user or soft-deleted throws instead of
            // returning null, so the caller can abort its transaction with this message.
            if (obj is null || obj is DBNull)
                throw new InvalidOperationException("El fondo asignado a esta deuda ya no existe.");
            // Falls back to a generated label if the name converts to null.
            fundName = Convert.ToString(obj) ?? $"Fondo {fundId}";
        }

        var utilityId = await EnsureAdjustmentUtilityAsync(c, tx, userId, ct).ConfigureAwait(false);
        // created_at and updated_at get the current UTC time, while distributed_at keeps the
        // caller's occurredAt text unchanged.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        // Example: creditor "Bank" and notes " fee " give "Pago deuda: Bank — fee"; blank notes
        // give "Pago deuda: Bank".
        var description = string.IsNullOrWhiteSpace(notes)
            ? $"Pago deuda: {creditor}"
            : $"Pago deuda: {creditor} — {notes.Trim()}";

        long distributionId;
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // The header's total_utility is 0 because the amount is stored only on the item;
            // last_insert_rowid in the same batch returns the new header id.
            cmd.CommandText = """
INSERT INTO capital_distributions (
    user_id, capital_utility_id, total_utility, distributed_at, notes, created_at, updated_at
) VALUES ($u, $util, 0, $occ, $notes, $now, $now);
SELECT last_insert_rowid();
""";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$util", utilityId);
            cmd.Parameters.AddWithValue("$occ", occurredAt);
            cmd.Parameters.AddWithValue("$notes", description);
            cmd.Parameters.AddWithValue("$now", now);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            distributionId = Convert.ToInt64(o);
        }

        long itemId;
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // One item per payment, with no goal and percentage 0, holding the full amount under
            // the fund's current name.
            cmd.CommandText = """
INSERT INTO capital_distribution_items (
    capital_distribution_id, capital_fund_id, goal_id,
    fund_name, goal_name, percentage, amount, notes, created_at, updated_at
) VALUES (
    $d, $f, NULL, $fn, NULL, 0, $amt, $notes, $now, $now
);
SELECT last_insert_rowid();
""";
            cmd.Parameters.AddWithValue("$d", distributionId);
            cmd.Parameters.AddWithValue("$f", fundId);
            cmd.Parameters.AddWithValue("$fn", fundName);
            cmd.Parameters.AddWithValue("$amt", amount);
            cmd.Parameters.AddWithValue("$notes", description);
            cmd.Parameters.AddWithValue("$now", now);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            itemId = Convert.ToInt64(o);
        }

        return new FundLedgerLink(distributionId, itemId, utilityId, fundName);
    }

    /// <summary>
    /// Reuses the user's newest adjustment utility that has no sourceable_id and inserts one only
    /// when none exists, so repeated payments share a single row.
    /// </summary>
    private static async Task<long> EnsureAdjustmentUtilityAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        CancellationToken ct)
    {
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
SELECT id FROM capital_utilities
WHERE user_id = $u
  AND source_kind = 'adjustment'
  AND sourceable_id IS NULL
ORDER BY id DESC
LIMIT 1;
""";
            q.Parameters.AddWithValue("$u", userId);
            var obj = await q.ExecuteScalarAsync(ct).ConfigureAwait(false);
            if (obj is not null and not DBNull)
                return Convert.ToInt64(obj);
        }

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        await using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // The new utility has every amount at 0 and status 'distributed' in COP.
            cmd.CommandText = """
INSERT INTO capital_utilities (
    user_id, source_kind, sourceable_type, sourceable_id, origin_label,
    gross_amount, costs_amount, net_utility, distributed_amount, pending_amount,
    status, notes, occurred_at, currency, created_at, updated_at
) VALUES (
    $uid, 'adjustment', NULL, NULL, 'Ajuste automático de liquidez',
    0, 0, 0, 0, 0,
    'distributed', NULL, $now, 'COP', $now, $now
);
SELECT last_insert_rowid();
""";
            cmd.Parameters.AddWithValue("$uid", userId);
            cmd.Parameters.AddWithValue("$now", now);
            var obj = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return Convert.ToInt64(obj);
        }
    }
}
