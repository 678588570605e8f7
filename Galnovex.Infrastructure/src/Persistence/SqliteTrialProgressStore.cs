/*
 * Gathers usage counts, the total of recorded income and a currency code for one user from the
 * SQLite database into a TrialProgressSnapshot. LoadAsync runs each query on one read-only
 * connection through three small helpers. Each helper swallows any exception and returns 0 or
 * null, so a missing table only zeroes its own field. When no database file exists, an empty
 * snapshot is returned without opening a connection.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteTrialProgressStore : ITrialProgressStore
{
    private readonly SqliteConnectionFactory _factory;

    public SqliteTrialProgressStore(SqliteConnectionFactory factory) => _factory = factory;

    public async Task<TrialProgressSnapshot> LoadAsync(
        long userId,
        CancellationToken ct = default)
    {
        if (!_factory.DatabaseExists)
            return new TrialProgressSnapshot();

        await using var c = _factory.OpenReadOnly();

        var incomes = await CountAsync(c, "SELECT COUNT(*) FROM incomes WHERE user_id = $u;", userId, ct)
            .ConfigureAwait(false);
        var expenses = await CountAsync(c, "SELECT COUNT(*) FROM expenses WHERE user_id = $u;", userId, ct)
            .ConfigureAwait(false);
        // FundCount is taken from the money_vaults table, not from capital funds, and includes
        // vaults in every status.
        var funds = await CountAsync(c, "SELECT COUNT(*) FROM money_vaults WHERE user_id = $u;", userId, ct)
            .ConfigureAwait(false);
        var goals = await CountAsync(c, "SELECT COUNT(*) FROM goals WHERE user_id = $u;", userId, ct)
            .ConfigureAwait(false);
        var assets = await CountAsync(c, "SELECT COUNT(*) FROM assets WHERE user_id = $u;", userId, ct)
            .ConfigureAwait(false);

        var incomeTotal = await SumAsync(
            c,
            "SELECT COALESCE(SUM(amount),0) FROM incomes WHERE user_id = $u;",
            userId,
            ct).ConfigureAwait(false);

        // Uses the first non-empty currency found on any of the user's incomes, in no set order,
        // and defaults to COP; the extra fallback covers a failed query, where the helper returns
        // null.
        var currency = await ScalarStringAsync(
                c,
                """
                SELECT COALESCE((SELECT currency FROM incomes WHERE user_id = $u AND currency IS NOT NULL AND currency != '' LIMIT 1), 'COP');
                """,
                userId,
                ct)
            .ConfigureAwait(false) ?? "COP";

        // Movements are incomes plus expenses only, so 3 incomes and 5 expenses give 8 regardless
        // of vaults, goals or assets.
        var movements = incomes + expenses;

        return new TrialProgressSnapshot
        {
            IncomeCount = incomes,
            ExpenseCount = expenses,
            FundCount = funds,
            GoalCount = goals,
            AssetCount = assets,
            MovementCount = movements,
            IncomeTotal = incomeTotal,
            Currency = currency.Trim().ToUpperInvariant()
        };
    }

    private static async Task<int> CountAsync(
        SqliteConnection c,
        string sql,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // SQLite returns COUNT as a long, which is narrowed directly; any other type goes
            // through Convert, with a null result counting as 0.
            return o is long l ? (int)l : Convert.ToInt32(o ?? 0);
        }
        catch
        {
            return 0;
        }
    }

    private static async Task<decimal> SumAsync(
        SqliteConnection c,
        string sql,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return o is null or DBNull ? 0m : Convert.ToDecimal(o);
        }
        catch
        {
            return 0m;
        }
    }

    private static async Task<string?> ScalarStringAsync(
        SqliteConnection c,
        string sql,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // A non-string result, such as a number, gives null just as an error does.
            return o as string;
        }
        catch
        {
            return null;
        }
    }
}
