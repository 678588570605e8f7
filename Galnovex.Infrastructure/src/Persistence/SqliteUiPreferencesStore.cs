/*
 * Keeps per-user interface preferences as text keyed by user id and preference key, in a table it
 * creates on demand. GetAsync and SetAsync each open their own read-write connection, which may
 * create the database. Both run EnsureSchemaAsync first, so either one can be the first call.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteUiPreferencesStore : IUiPreferencesStore
{
    private readonly SqliteConnectionFactory _factory;

    public SqliteUiPreferencesStore(SqliteConnectionFactory factory) => _factory = factory;

    public async Task<string?> GetAsync(long userId, string key, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        await using var cmd = c.CreateCommand();
        cmd.CommandText =
            """
            SELECT pref_value FROM galnovex_ui_preferences
            WHERE user_id = $u AND pref_key = $k
            LIMIT 1;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$k", key);
        var o = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        var s = o as string;
        // Blank or whitespace-only stored values read back as null, and others come back trimmed,
        // so ' dark ' is returned as 'dark'.
        return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    }

    public async Task SetAsync(long userId, string key, string value, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        await using var cmd = c.CreateCommand();
        // The composite primary key makes this an upsert: a second write for the same user and key
        // replaces the value instead of adding a row.
        cmd.CommandText =
            """
            INSERT INTO galnovex_ui_preferences (user_id, pref_key, pref_value) VALUES ($u, $k, $v)
            ON CONFLICT(user_id, pref_key) DO UPDATE SET pref_value = excluded.pref_value;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$k", key);
        // The column is NOT NULL, so a null value is stored as empty text, which GetAsync then
        // reports as null.
        cmd.Parameters.AddWithValue("$v", value ?? "");
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    private static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText =
            """
            CREATE TABLE IF NOT EXISTS galnovex_ui_preferences (
                user_id INTEGER NOT NULL,
                pref_key TEXT NOT NULL,
                pref_value TEXT NOT NULL,
                PRIMARY KEY (user_id, pref_key)
            );
            """;
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }
}
