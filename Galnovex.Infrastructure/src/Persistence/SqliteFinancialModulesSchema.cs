/*
 * Brings the goal, vault and capital-fund tables up to the columns that reads expect, adding each
 * missing one with ALTER TABLE. Each public method opens its own read-write connection, runs its
 * steps in sequence and swallows every exception. A failure at one step therefore skips the
 * remaining steps of that method without reaching the caller. The goal and vault methods also
 * delegate to projection EnsureSchemaAsync methods, and both of them call
 * SqliteGoalVaultProjection's.
 */
namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Columnas añadidas después del shell inicial; se ejecuta antes de cada lectura agregada.
/// </summary>
internal static class SqliteFinancialModulesSchema
{
    public static async Task EnsureGoalReadSchemasAsync(SqliteConnectionFactory factory, CancellationToken ct = default)
    {
        try
        {
            await using var c = factory.OpenReadWrite();
            // The projection schemas run before the goals columns, so an exception from them
            // leaves these three columns unadded until the next call.
            await SqliteGoalFundProjection.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
            await SqliteGoalVaultProjection.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
            await EnsureColumnAsync(c, "goals", "capital_fund_id", "INTEGER NULL", ct).ConfigureAwait(false);
            // Existing goal rows receive the 'COP' default because the column is NOT NULL with a
            // DEFAULT; SQLite refuses to add a NOT NULL column that has no non-null default.
            await EnsureColumnAsync(c, "goals", "currency", "TEXT NOT NULL DEFAULT 'COP'", ct).ConfigureAwait(false);
            await EnsureColumnAsync(c, "goals", "deleted_at", "TEXT NULL", ct).ConfigureAwait(false);
        }
        catch
        {
            // Sin tablas o columnas aún: las lecturas devolverán listas vacías.
        }
    }

    public static async Task EnsureVaultReadSchemasAsync(SqliteConnectionFactory factory, CancellationToken ct = default)
    {
        try
        {
            await using var c = factory.OpenReadWrite();
            await SqliteVaultFundProjection.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
            await SqliteGoalVaultProjection.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
            await EnsureColumnAsync(c, "money_vaults", "currency", "TEXT NOT NULL DEFAULT 'COP'", ct).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Añade las columnas <c>deleted_at</c> y <c>financial_purpose_id</c> a <c>capital_funds</c>
    /// si aún no existen. Tolerante a fallos.
    /// </summary>
    public static async Task EnsureFundReadSchemasAsync(SqliteConnectionFactory factory, CancellationToken ct = default)
    {
        try
        {
            await using var c = factory.OpenReadWrite();
            await EnsureColumnAsync(c, "capital_funds", "deleted_at", "TEXT NULL", ct).ConfigureAwait(false);
            await EnsureColumnAsync(c, "capital_funds", "financial_purpose_id", "INTEGER NULL", ct).ConfigureAwait(false);
        }
        catch
        {
            // si la tabla todavía no existe o el esquema viene incompleto,
            // seguimos: las lecturas defensivas establecen los defaults.
        }
    }

    private static async Task EnsureColumnAsync(
        Microsoft.Data.Sqlite.SqliteConnection c, string table, string column, string sqlType,
        CancellationToken ct)
    {
        if (await ColumnExistsAsync(c, table, column, ct).ConfigureAwait(false))
            return;
        await using var cmd = c.CreateCommand();
        // Table, column and type are spliced into the SQL text because ALTER TABLE takes no bound
        // parameters for identifiers; every caller here passes fixed literals.
        cmd.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {sqlType};";
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    private static async Task<bool> ColumnExistsAsync(
        Microsoft.Data.Sqlite.SqliteConnection c, string table, string column, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM pragma_table_info($t) WHERE name = $c LIMIT 1;";
        cmd.Parameters.AddWithValue("$t", table);
        cmd.Parameters.AddWithValue("$c", column);
        var v = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return v is not null;
    }
}
