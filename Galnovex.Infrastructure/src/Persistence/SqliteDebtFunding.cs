/*
 * Adds the nullable capital_fund_id column to the debts table when it is missing, so
 * EnsureSchemaAsync can run on every start without failing the second time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence
{
    public static class SqliteDebtFunding
    {
        public static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct = default)
        {
            if (!await ColumnExistsAsync(c, "debts", "capital_fund_id", ct).ConfigureAwait(false))
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = "ALTER TABLE debts ADD COLUMN capital_fund_id INTEGER NULL;";
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
        }

        private static async Task<bool> ColumnExistsAsync(SqliteConnection c, string table, string column, CancellationToken ct)
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT name FROM pragma_table_info($table);";
            cmd.Parameters.AddWithValue("$table", table);

            await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await reader.ReadAsync(ct).ConfigureAwait(false))
            {
                if (string.Equals(reader.GetString(0), column, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
