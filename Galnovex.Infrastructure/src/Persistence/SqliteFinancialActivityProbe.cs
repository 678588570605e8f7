/*
 * Answers whether a user has recorded any financial data by counting that user's rows in six
 * tables, stopping at the first table that has a row. A missing database file counts as empty
 * without opening a connection. A query that fails with a SqliteException, such as one on a table
 * not yet created, counts as zero rows.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteFinancialActivityProbe : IFinancialActivityProbe
{
    private readonly SqliteConnectionFactory _factory;

    public SqliteFinancialActivityProbe(SqliteConnectionFactory factory) => _factory = factory;

    public async Task<bool> IsFinanciallyEmptyAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        if (!_factory.DatabaseExists)
            return true;

        await using var connection = _factory.OpenReadOnly();

        // The array order decides the query order; the loop returns false at the first non-zero
        // count, so later tables are never queried.
        foreach (var sql in FinancialTables)
        {
            if (await CountAsync(connection, sql, userId, cancellationToken).ConfigureAwait(false) > 0)
                return false;
        }

        return true;
    }

    private static readonly string[] FinancialTables =
    [
        "SELECT COUNT(*) FROM incomes WHERE user_id = $u",
        "SELECT COUNT(*) FROM expenses WHERE user_id = $u",
        "SELECT COUNT(*) FROM debts WHERE user_id = $u",
        "SELECT COUNT(*) FROM money_vaults WHERE user_id = $u",
        "SELECT COUNT(*) FROM goals WHERE user_id = $u",
        "SELECT COUNT(*) FROM assets WHERE user_id = $u"
    ];

    private static async Task<int> CountAsync(SqliteConnection connection, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var value = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return value is null or DBNull ? 0 : Convert.ToInt32(value);
        }
        catch (SqliteException)
        {
            return 0;
        }
    }
}
