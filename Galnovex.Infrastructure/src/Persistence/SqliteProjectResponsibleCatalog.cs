/*
 * Keeps a per-user list of responsible-person names in SQLite, creating the table on first use and
 * seeding it from names already stored on projects and users. EnsureSchemaAsync does that setup
 * once per instance behind a one-slot semaphore, and both public operations call it before their
 * own query. ListActiveAsync reads active, non-blank names through a read-only connection, while
 * CreateAsync matches names case-insensitively and reactivates an existing row instead of
 * inserting a duplicate. The current user id is resolved separately on each opened connection.
 */
using System.Data.Common;
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <inheritdoc cref="IProjectResponsibleCatalog" />
public sealed class SqliteProjectResponsibleCatalog : IProjectResponsibleCatalog
{
    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    private readonly ILogger<SqliteProjectResponsibleCatalog> _logger;
    private readonly SemaphoreSlim _ensureGate = new(1, 1);
    /// <summary>
    /// Set only after the table, index and harvest all succeed, so a failed attempt is retried on
    /// the next call.
    /// </summary>
    private bool _ensured;

    /// <summary>
    ///   Creates the instance.
    /// </summary>
    public SqliteProjectResponsibleCatalog(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        ILogger<SqliteProjectResponsibleCatalog> logger)
    {
        _factory = factory;
        _paths = paths;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task EnsureSchemaAsync(CancellationToken cancellationToken = default)
    {
        // Fast path without the gate; when the database file is missing nothing is created and
        // _ensured stays false, so setup still runs once the file exists.
        if (_ensured || !_paths.DatabaseExists)
        {
            return;
        }

        await _ensureGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked again because another caller may have finished setup while this one waited
            // on the gate.
            if (_ensured)
            {
                return;
            }

            await using var c = _factory.OpenReadWrite();
            await using (var cmd = c.CreateCommand())
            {
                // The unique index on (user_id, name NOCASE) makes "Ana" and "ana" one entry per
                // user, which is what lets the INSERT OR IGNORE statements in HarvestAsync skip
                // names already present.
                cmd.CommandText = """
CREATE TABLE IF NOT EXISTS project_responsibles (
    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    user_id INTEGER NOT NULL,
    name TEXT NOT NULL,
    is_active INTEGER NOT NULL DEFAULT 1,
    created_at TEXT,
    updated_at TEXT
);
CREATE UNIQUE INDEX IF NOT EXISTS ux_project_responsibles_user_name
    ON project_responsibles (user_id, name COLLATE NOCASE);
""";
                await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            // The harvest reuses this read-write connection and the same user id as the table
            // setup.
            long uid = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
            await HarvestAsync(c, uid, cancellationToken).ConfigureAwait(false);
            _ensured = true;
            _logger.LogDebug(
                "project_responsibles ready for user {UserId} db={Db}",
                uid,
                _paths.DatabasePath);
        }
        finally
        {
            // Released in finally so an exception or cancellation does not leave the gate held for
            // later callers.
            _ensureGate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ProjectResponsibleRow>> ListActiveAsync(CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
        {
            return [];
        }

        await EnsureSchemaAsync(cancellationToken).ConfigureAwait(false);
        await using var c = _factory.OpenReadOnly();
        long uid = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
        var rows = new List<ProjectResponsibleRow>();
        await using (var cmd = c.CreateCommand())
        {
            // COALESCE counts a NULL is_active as active, and NOCASE sorting puts "ana" and "Ana"
            // side by side.
            cmd.CommandText = """
SELECT id, name
FROM project_responsibles
WHERE user_id = $u AND COALESCE(is_active, 1) = 1
ORDER BY name COLLATE NOCASE ASC;
""";
            cmd.Parameters.AddWithValue("$u", uid);
            await using var r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await r.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // Names are trimmed and blank ones skipped, so a stored whitespace-only name never
                // reaches callers.
                string n = r.GetString(1)?.Trim() ?? "";
                if (n.Length == 0)
                {
                    continue;
                }

                rows.Add(new ProjectResponsibleRow(r.GetInt64(0), n));
            }
        }

        return rows;
    }

    /// <inheritdoc />
    public async Task<long> CreateAsync(string name, CancellationToken cancellationToken = default)
    {
        // A null name is treated as empty; "  Ana " is stored and matched as "Ana".
        string n = (name ?? "").Trim();
        if (n.Length == 0)
        {
            throw new InvalidOperationException("El nombre del responsable es obligatorio.");
        }

        await EnsureSchemaAsync(cancellationToken).ConfigureAwait(false);
        await using var c = _factory.OpenReadWrite();
        long uid = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
        await using (var cmd = c.CreateCommand())
        {
            // Inactive rows match too: creating "ANA" when an inactive "Ana" exists reactivates
            // that row and returns its id, keeping its stored spelling.
            cmd.CommandText = """
SELECT id FROM project_responsibles
WHERE user_id = $u AND name = $n COLLATE NOCASE
LIMIT 1;
""";
            cmd.Parameters.AddWithValue("$u", uid);
            cmd.Parameters.AddWithValue("$n", n);
            object? x = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            if (x is not null and not DBNull)
            {
                long existing = Convert.ToInt64(x);
                await using var reactivate = c.CreateCommand();
                reactivate.CommandText = """
UPDATE project_responsibles
SET is_active = 1, updated_at = datetime('now')
WHERE id = $id;
""";
                reactivate.Parameters.AddWithValue("$id", existing);
                await reactivate.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                return existing;
            }
        }

        await using (var cmd = c.CreateCommand())
        {
            // The INSERT produces no rows, so ExecuteScalarAsync returns the id from the trailing
            // SELECT on the same connection.
            cmd.CommandText = """
INSERT INTO project_responsibles (user_id, name, is_active, created_at, updated_at)
VALUES ($u, $n, 1, datetime('now'), datetime('now'));
SELECT last_insert_rowid();
""";
            cmd.Parameters.AddWithValue("$u", uid);
            cmd.Parameters.AddWithValue("$n", n);
            object? id = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return Convert.ToInt64(id);
        }
    }

    /// <summary>
    ///   Merges distinct responsible names from <c>projects</c> and <c>users</c>.
    /// </summary>
    private static async Task HarvestAsync(SqliteConnection c, long uid, CancellationToken ct)
    {
        // Names are trimmed before insert so " Ana" on a project collides with an existing "Ana"
        // and is ignored; an ignored row that was inactive stays inactive.
        await using (var fromProjects = c.CreateCommand())
        {
            fromProjects.CommandText = """
INSERT OR IGNORE INTO project_responsibles (user_id, name, is_active, created_at, updated_at)
SELECT $u, TRIM(p.responsible), 1, datetime('now'), datetime('now')
FROM projects p
WHERE p.user_id = $u
  AND p.responsible IS NOT NULL
  AND TRIM(p.responsible) != '';
""";
            fromProjects.Parameters.AddWithValue("$u", uid);
            await fromProjects.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        // This statement takes every name in users, with no user filter, and files them all under
        // the current uid.
        try
        {
            await using var fromUsers = c.CreateCommand();
            fromUsers.CommandText = """
INSERT OR IGNORE INTO project_responsibles (user_id, name, is_active, created_at, updated_at)
SELECT $u, TRIM(u.name), 1, datetime('now'), datetime('now')
FROM users u
WHERE u.name IS NOT NULL AND TRIM(u.name) != '';
""";
            fromUsers.Parameters.AddWithValue("$u", uid);
            await fromUsers.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
        }
    }
}
