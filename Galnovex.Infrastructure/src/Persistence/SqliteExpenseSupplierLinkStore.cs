/*
 * Keeps the many-to-many link between expenses and suppliers in an expense_supplier table that is
 * created on demand. Both public methods first run EnsureTableAsync on its own read-write
 * connection and then open a second connection for the real work. This way a read through a
 * read-only connection never meets a missing table. SyncLinksAsync replaces an expense's whole
 * supplier set rather than merging into it.
 */
using System.Globalization;
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Relación gasto ↔ proveedor en la misma base (sin migraciones EF).</summary>
public sealed class SqliteExpenseSupplierLinkStore : IExpenseSupplierLinkStore
{
    private readonly SqliteConnectionFactory _factory;

    public SqliteExpenseSupplierLinkStore(SqliteConnectionFactory factory) => _factory = factory;

    public async Task<IReadOnlyList<long>> GetLinkedSupplierIdsAsync(long expenseId,
        CancellationToken cancellationToken = default)
    {
        await EnsureTableAsync(cancellationToken).ConfigureAwait(false);
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        // There is no ORDER BY, so ids come back in whatever order SQLite returns them; an expense
        // with no links yields an empty list.
        cmd.CommandText = "SELECT supplier_id FROM expense_supplier WHERE expense_id = $e;";
        cmd.Parameters.AddWithValue("$e", expenseId);
        var ids = new List<long>();
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            ids.Add(reader.GetInt64(0));
        return ids;
    }

    public async Task SyncLinksAsync(long expenseId, IReadOnlyList<long> supplierIds,
        CancellationToken cancellationToken = default)
    {
        await EnsureTableAsync(cancellationToken).ConfigureAwait(false);
        await using var c = _factory.OpenReadWrite();
        // One timestamp is shared by every row of this sync. Because the old rows are deleted
        // first, created_at is reset to now even for suppliers that were already linked.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // The delete and the inserts run in one transaction, so a failure partway leaves the
        // previous links in place.
        await using var tx = c.BeginTransaction();
        await using (var clear = c.CreateCommand())
        {
            clear.Transaction = tx;
            clear.CommandText = "DELETE FROM expense_supplier WHERE expense_id = $e;";
            clear.Parameters.AddWithValue("$e", expenseId);
            await clear.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // Non-positive ids are dropped and duplicates collapsed: [4, 0, 4, 9] inserts only 4 and
        // 9. An empty list leaves the expense with no suppliers after the delete.
        foreach (var sid in supplierIds.Where(id => id > 0).Distinct())
        {
            await using var ins = c.CreateCommand();
            // OR IGNORE skips a pair that already exists under the composite primary key instead
            // of failing the transaction.
            ins.CommandText = """
                INSERT OR IGNORE INTO expense_supplier (expense_id, supplier_id, created_at, updated_at)
                VALUES ($e, $s, $now, $now);
                """;
            ins.Parameters.AddWithValue("$e", expenseId);
            ins.Parameters.AddWithValue("$s", sid);
            ins.Parameters.AddWithValue("$now", now);
            ins.Transaction = tx;
            await ins.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task EnsureTableAsync(CancellationToken cancellationToken)
    {
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // The primary key on (expense_id, supplier_id) is what keeps each pair unique.
        cmd.CommandText = """
            CREATE TABLE IF NOT EXISTS expense_supplier (
                expense_id INTEGER NOT NULL,
                supplier_id INTEGER NOT NULL,
                created_at TEXT,
                updated_at TEXT,
                PRIMARY KEY (expense_id, supplier_id)
            );
            """;
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
