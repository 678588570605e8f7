/*
 * Guards how an expense records where its money came from. It adds the nullable capital_fund_id,
 * money_vault_id and goal_id columns to expenses when they are missing. It rejects write data that
 * names more than one source, or a goal without a capital fund. It records a vault withdrawal as a
 * negative 'release' movement. EnsureSchemaAsync relies on ColumnExistsAsync so each ALTER runs
 * only once per database, and ApplyVaultWithdrawalAsync joins the caller's transaction when one is
 * given.
 */
using System.Globalization;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Columnas y validaciones de fondeo en el gasto.</summary>
internal static class SqliteExpenseFunding
{
    public static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct = default)
    {
        // Each column is checked and added on its own, so a database that already has some of the
        // three only gets the missing ones.
        if (!await ColumnExistsAsync(c, "expenses", "capital_fund_id", ct).ConfigureAwait(false))
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "ALTER TABLE expenses ADD COLUMN capital_fund_id INTEGER NULL;";
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        if (!await ColumnExistsAsync(c, "expenses", "money_vault_id", ct).ConfigureAwait(false))
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "ALTER TABLE expenses ADD COLUMN money_vault_id INTEGER NULL;";
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        if (!await ColumnExistsAsync(c, "expenses", "goal_id", ct).ConfigureAwait(false))
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "ALTER TABLE expenses ADD COLUMN goal_id INTEGER NULL;";
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    public static void Validate(ExpenseWriteData data)
    {
        // Only positive ids count as a chosen source; null, zero and negative ids are treated as
        // unset. Example: CapitalFundId 3 with MoneyVaultId 5 gives sources = 2, so the write is
        // rejected, while naming no source at all passes.
        var sources = 0;
        if (data.CapitalFundId is > 0) sources++;
        if (data.MoneyVaultId is > 0) sources++;
        if (data.FinancialOriginId is > 0) sources++;
        if (sources > 1)
            throw new InvalidOperationException("Selecciona una sola fuente del dinero: fondo, bóveda o cuenta.");

        // A goal needs a positive CapitalFundId: GoalId 7 with CapitalFundId null or 0 throws,
        // even when a vault or account is the chosen source.
        if (data.GoalId is > 0 && data.CapitalFundId is not > 0)
            throw new InvalidOperationException(
                "El objetivo financiero solo aplica cuando el gasto sale de un fondo de capital.");
    }

    public static async Task ApplyVaultWithdrawalAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long userId,
        long expenseId,
        long vaultId,
        decimal amount,
        DateOnly spentAt,
        CancellationToken ct)
    {
        // Zero or negative amounts write no movement.
        if (amount <= 0)
            return;

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        var occurred = spentAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        await using var cmd = c.CreateCommand();
        if (tx is not null)
            cmd.Transaction = tx;

        // The amount is negated, so spending 150 from a vault records -150. The WHERE EXISTS turns
        // the insert into a silent no-op when the vault does not belong to userId: no row is
        // written and no error is raised.
        cmd.CommandText = """
            INSERT INTO money_vault_movements (
                money_vault_id, income_id, type, amount, description, occurred_at, created_at, updated_at
            )
            SELECT $vid, NULL, 'release', $amt * -1,
                   'Gasto #' || $eid || ' desde bóveda',
                   $occ, $now, $now
            WHERE EXISTS (
                SELECT 1 FROM money_vaults WHERE id = $vid AND user_id = $u
            );
            """;
        cmd.Parameters.AddWithValue("$vid", vaultId);
        cmd.Parameters.AddWithValue("$eid", expenseId);
        cmd.Parameters.AddWithValue("$amt", amount);
        cmd.Parameters.AddWithValue("$occ", occurred);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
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
