/*
 * Builds a read-only financial summary for one user from the SQLite database. It runs a series of
 * independent scalar queries over incomes, expenses, capital utilities, vaults, assets, debts and
 * funds on one connection, then packs the results into a SnapshotAggregates record. Each query
 * goes through ScalarDecAsync, which turns a SQL error or a NULL result into zero, so a missing
 * table lowers one figure instead of failing the whole load. Any other failure is logged and
 * yields null, as does a missing database file.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteSnapshotAggregateStore : ISnapshotAggregateStore
{
    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    private readonly ILogger<SqliteSnapshotAggregateStore> _logger;

    public SqliteSnapshotAggregateStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        ILogger<SqliteSnapshotAggregateStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _logger = logger;
    }

    /// <summary>
    /// Callers get null both when no database exists yet and when loading fails, so null means no
    /// snapshot rather than a zero balance.
    /// </summary>
    public async Task<SnapshotAggregates?> LoadAsync(long userId, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
            return null;

        try
        {
            await using var connection = _factory.OpenReadOnly();

            var totalIncome = await ScalarDecAsync(connection,
                "SELECT COALESCE(SUM(amount), 0) FROM incomes WHERE user_id = $u;", userId, cancellationToken);

            var paidExpenses = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(amount), 0) FROM expenses
                WHERE user_id = $u AND payment_status = 'paid';
                """, userId, cancellationToken);

            // Only income-sourced utility rows count, matched by a substring of sourceable_type,
            // and rows with zero or negative distribution are left out.
            var assigned = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(distributed_amount), 0) FROM capital_utilities
                WHERE user_id = $u
                  AND sourceable_type LIKE '%Income%'
                  AND distributed_amount > 0;
                """, userId, cancellationToken);

            decimal reserved;
            try
            {
                // The ledger projection is tried first; if it throws a SqliteException, the
                // reserved amount falls back to the plain sum of every movement in every vault the
                // user owns, whatever the vault's status.
                reserved = await SqliteVaultFundProjection.ComputeUserLedgerReservedInVaultsAsync(
                    connection, userId, cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // Compatibilidad: versión simple si la proyección contable no está disponible.
                reserved = await ScalarDecAsync(connection,
                    """
                    SELECT COALESCE(SUM(m.amount), 0)
                    FROM money_vault_movements m
                    INNER JOIN money_vaults v ON v.id = m.money_vault_id
                    WHERE v.user_id = $u;
                    """, userId, cancellationToken);
            }

            // Counts unpaid pending or scheduled expenses that commit liquidity and whose spend
            // date is on or before the last day of the current month, taken from SQLite's UTC
            // 'now'; overdue ones from earlier months are included too.
            var committed = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(amount), 0) FROM expenses
                WHERE user_id = $u
                  AND commits_liquidity = 1
                  AND payment_status IN ('pending', 'scheduled')
                  AND date(spent_at) <= date('now', 'start of month', '+1 month', '-1 day');
                """, userId, cancellationToken);

            // An asset counts as liquid if it is flagged so or its type is one of the three
            // listed; archived rows are excluded, and a NULL archive flag means not archived.
            var liquid = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(current_value), 0) FROM assets
                WHERE user_id = $u
                  AND (is_archived IS NULL OR is_archived = 0)
                  AND (is_liquid = 1 OR type IN ('cash', 'bank', 'liquid'));
                """, userId, cancellationToken);

            // Only leftovers above 0.009 are summed: net 100 with 60 distributed adds 40, while
            // net 100 with 99.995 distributed leaves 0.005 and adds nothing.
            var rawPending = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(CASE
                    WHEN (net_utility - distributed_amount) > 0.009
                    THEN (net_utility - distributed_amount)
                    ELSE 0 END), 0)
                FROM capital_utilities
                WHERE user_id = $u AND sourceable_type LIKE '%Income%';
                """, userId, cancellationToken);

            var totalAssets = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(current_value), 0) FROM assets
                WHERE user_id = $u AND (is_archived IS NULL OR is_archived = 0);
                """, userId, cancellationToken);

            var totalDebts = await ScalarDecAsync(connection,
                "SELECT COALESCE(SUM(remaining_balance), 0) FROM debts\nWHERE user_id = $u;", userId, cancellationToken);

            // COUNT comes back through the decimal helper and is narrowed to int here;
            // soft-deleted funds and non-active statuses are not counted.
            var activeFunds = (int)await ScalarDecAsync(connection,
                """
                SELECT COUNT(*) FROM capital_funds
                WHERE user_id = $u AND status = 'active' AND deleted_at IS NULL;
                """, userId, cancellationToken);

            // A NULL vault status is treated as active and the comparison ignores case, the same
            // filter the target sum below uses.
            var activeVaults = (int)await ScalarDecAsync(connection,
                """
                SELECT COUNT(*) FROM money_vaults
                WHERE user_id = $u AND lower(COALESCE(status, 'active')) = 'active';
                """, userId, cancellationToken);

            var vaultTarget = await ScalarDecAsync(connection,
                """
                SELECT COALESCE(SUM(target_amount), 0) FROM money_vaults
                WHERE user_id = $u AND lower(COALESCE(status, 'active')) = 'active';
                """, userId, cancellationToken);

            // The user id is left empty here; NetWorth is assets minus debts, so 1000 in
            // assets and 400 in debts give 600.
            return new SnapshotAggregates(
                UserId: Guid.Empty,
                TotalIncome: totalIncome,
                PaidExpenses: paidExpenses,
                AssignedCapital: assigned,
                ReservedInVaults: reserved,
                CommittedObligations: committed,
                LiquidAccountsSum: liquid,
                RawPendingUtility: rawPending,
                NetWorth: totalAssets - totalDebts,
                TotalAssets: totalAssets,
                TotalDebts: totalDebts,
                ActiveFunds: activeFunds,
                ActiveVaults: activeVaults,
                VaultTarget: vaultTarget);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Snapshot aggregate load failed for user {UserId}", userId);
            return null;
        }
    }

    /// <summary>
    /// Binds the user id to $u, the only parameter any query here uses, and returns the single
    /// scalar as a decimal; NULL, no row or a SqliteException all give 0.
    /// </summary>
    private static async Task<decimal> ScalarDecAsync(
        SqliteConnection connection, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var raw = await cmd.ExecuteScalarAsync(ct);
            return raw is null or DBNull ? 0m : Convert.ToDecimal(raw);
        }
        catch (SqliteException)
        {
            return 0m;
        }
    }
}
