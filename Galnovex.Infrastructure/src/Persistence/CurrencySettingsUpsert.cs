/*
 * Keeps one currency_settings row per user_id in SQLite. EnsureSchemaAsync creates the table if it
 * is missing, removes duplicate and orphaned rows, and adds the unique index on user_id. The three
 * write methods each try an INSERT … ON CONFLICT(user_id) upsert first. That clause needs a unique
 * constraint on user_id, which an older table may lack, so they fall back to separate select,
 * insert and update steps when SQLite rejects the statement. Every currency code passes through
 * NormalizeCurrency, and now is stored verbatim as created_at and updated_at.
 */
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

internal static class CurrencySettingsUpsert
{
    /// <summary>
    /// CREATE TABLE IF NOT EXISTS leaves an existing table with an older shape untouched. The steps
    /// after it clean that table up so the unique index can be built.
    /// </summary>
    public static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct = default)
    {
        await using var create = c.CreateCommand();
        create.CommandText = """
            CREATE TABLE IF NOT EXISTS currency_settings (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                user_id INTEGER NOT NULL UNIQUE,
                base_currency TEXT NOT NULL DEFAULT 'COP',
                mode TEXT NOT NULL DEFAULT 'automatic',
                provider TEXT NOT NULL DEFAULT 'open_er_api',
                auto_update_enabled INTEGER NOT NULL DEFAULT 1,
                fallback_max_age_days INTEGER NOT NULL DEFAULT 7,
                last_fetch_at TEXT NULL,
                last_success_at TEXT NULL,
                last_error TEXT NULL,
                created_at TEXT NULL,
                updated_at TEXT NULL
            );
            """;
        await create.ExecuteNonQueryAsync(ct).ConfigureAwait(false);

        // Keeps only the highest id for each user_id. For example, rows 3 and 7 for user 1 leave
        // only row 7. This must run before the index below, because a unique index cannot be
        // created while duplicates exist.
        try
        {
            await using var dedup = c.CreateCommand();
            dedup.CommandText = """
                DELETE FROM currency_settings
                WHERE id NOT IN (
                    SELECT MAX(id) FROM currency_settings GROUP BY user_id
                );
                """;
            await dedup.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException) { }

        // Once this index exists, the ON CONFLICT(user_id) upserts below are accepted.
        try
        {
            await using var indexCmd = c.CreateCommand();
            indexCmd.CommandText = """
                CREATE UNIQUE INDEX IF NOT EXISTS currency_settings_user_id_unique
                    ON currency_settings(user_id);
                """;
            await indexCmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException) { }

        // Drops settings rows of users that no longer exist. If there is no users table, the
        // exception is swallowed and the rows stay.
        try
        {
            await using var orphan = c.CreateCommand();
            orphan.CommandText = """
                DELETE FROM currency_settings
                WHERE user_id NOT IN (SELECT id FROM users);
                """;
            await orphan.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException) { }
    }

    /// <summary>Garantiza una fila de settings con la moneda base dada (upsert por user_id).</summary>
    public static async Task EnsureRowAsync(
        SqliteConnection c,
        long userId,
        string baseCurrency,
        string now,
        CancellationToken ct = default)
    {
        // Only creates a row; an existing row keeps its base currency and other settings.
        baseCurrency = NormalizeCurrency(baseCurrency);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                INSERT INTO currency_settings
                    (user_id, base_currency, mode, provider, auto_update_enabled, fallback_max_age_days, created_at, updated_at)
                VALUES
                    ($u, $c, 'automatic', 'open_er_api', 1, 7, $now, $now)
                ON CONFLICT(user_id) DO NOTHING;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$c", baseCurrency);
            cmd.Parameters.AddWithValue("$now", now);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException ex) when (IsUniqueOrConflict(ex))
        {
            await InsertOrIgnoreAsync(c, userId, baseCurrency, now, ct).ConfigureAwait(false);
        }
    }

    /// <summary>Actualiza solo la moneda base; crea fila si no existe.</summary>
    public static async Task UpsertBaseCurrencyAsync(
        SqliteConnection c,
        long userId,
        string baseCurrency,
        string now,
        CancellationToken ct = default)
    {
        // On conflict, only base_currency and updated_at change. The existing mode, provider,
        // flags and created_at are kept.
        baseCurrency = NormalizeCurrency(baseCurrency);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                INSERT INTO currency_settings
                    (user_id, base_currency, mode, provider, auto_update_enabled, fallback_max_age_days, created_at, updated_at)
                VALUES
                    ($u, $c, 'automatic', 'open_er_api', 1, 7, $now, $now)
                ON CONFLICT(user_id) DO UPDATE SET
                    base_currency = excluded.base_currency,
                    updated_at = excluded.updated_at;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$c", baseCurrency);
            cmd.Parameters.AddWithValue("$now", now);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException ex) when (IsUniqueOrConflict(ex) || ex.SqliteErrorCode == 1)
        {
            await SelectUpdateInsertBaseAsync(c, userId, baseCurrency, now, ct).ConfigureAwait(false);
        }
    }

    public static async Task UpsertFullSettingsAsync(
        SqliteConnection c,
        long userId,
        string baseCurrency,
        string mode,
        bool autoUpdate,
        int fallbackDays,
        string now,
        CancellationToken ct = default)
    {
        // The provider is written only when a row is first inserted and is never changed by the
        // update branch.
        baseCurrency = NormalizeCurrency(baseCurrency);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                INSERT INTO currency_settings
                    (user_id, base_currency, mode, provider, auto_update_enabled, fallback_max_age_days, created_at, updated_at)
                VALUES
                    ($u, $b, $m, 'open_er_api', $a, $f, $now, $now)
                ON CONFLICT(user_id) DO UPDATE SET
                    base_currency = excluded.base_currency,
                    mode = excluded.mode,
                    auto_update_enabled = excluded.auto_update_enabled,
                    fallback_max_age_days = excluded.fallback_max_age_days,
                    updated_at = excluded.updated_at;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$b", baseCurrency);
            cmd.Parameters.AddWithValue("$m", mode);
            cmd.Parameters.AddWithValue("$a", autoUpdate ? 1 : 0);
            cmd.Parameters.AddWithValue("$f", fallbackDays);
            cmd.Parameters.AddWithValue("$now", now);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException ex) when (IsUniqueOrConflict(ex) || ex.SqliteErrorCode == 1)
        {
            // Fallback: EnsureRowAsync makes sure a row with the default values exists, then the
            // UPDATE overwrites every user-set column. For example, mode 'manual' with
            // fallbackDays 3 replaces the defaults 'automatic' and 7.
            await EnsureRowAsync(c, userId, baseCurrency, now, ct).ConfigureAwait(false);
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                UPDATE currency_settings
                SET base_currency = $b, mode = $m, auto_update_enabled = $a,
                    fallback_max_age_days = $f, updated_at = $now
                WHERE user_id = $u;
                """;
            cmd.Parameters.AddWithValue("$b", baseCurrency);
            cmd.Parameters.AddWithValue("$m", mode);
            cmd.Parameters.AddWithValue("$a", autoUpdate ? 1 : 0);
            cmd.Parameters.AddWithValue("$f", fallbackDays);
            cmd.Parameters.AddWithValue("$now", now);
            cmd.Parameters.AddWithValue("$u", userId);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Inserts the default row unless a constraint blocks it. Any SqliteException is swallowed, so
    /// callers cannot assume a row exists afterwards.
    /// </summary>
    private static async Task InsertOrIgnoreAsync(
        SqliteConnection c,
        long userId,
        string baseCurrency,
        string now,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                INSERT OR IGNORE INTO currency_settings
                    (user_id, base_currency, mode, provider, auto_update_enabled, fallback_max_age_days, created_at, updated_at)
                VALUES
                    ($u, $c, 'automatic', 'open_er_api', 1, 7, $now, $now);
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$c", baseCurrency);
            cmd.Parameters.AddWithValue("$now", now);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException) { }
    }

    private static async Task SelectUpdateInsertBaseAsync(
        SqliteConnection c,
        long userId,
        string baseCurrency,
        string now,
        CancellationToken ct)
    {
        await using (var sel = c.CreateCommand())
        {
            sel.CommandText = "SELECT 1 FROM currency_settings WHERE user_id = $u LIMIT 1;";
            sel.Parameters.AddWithValue("$u", userId);
            var exists = await sel.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // ExecuteScalar returns null when no row matched. In that case control goes on to the
            // insert path below.
            if (exists is not null)
            {
                await using var upd = c.CreateCommand();
                upd.CommandText = """
                    UPDATE currency_settings
                    SET base_currency = $c, updated_at = $now
                    WHERE user_id = $u;
                    """;
                upd.Parameters.AddWithValue("$c", baseCurrency);
                upd.Parameters.AddWithValue("$now", now);
                upd.Parameters.AddWithValue("$u", userId);
                await upd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                return;
            }
        }

        // The insert may be ignored, for example if a row appears after the select. The UPDATE
        // then writes the base currency in either case.
        try
        {
            await InsertOrIgnoreAsync(c, userId, baseCurrency, now, ct).ConfigureAwait(false);
            await using var updAfter = c.CreateCommand();
            updAfter.CommandText = """
                UPDATE currency_settings
                SET base_currency = $c, updated_at = $now
                WHERE user_id = $u;
                """;
            updAfter.Parameters.AddWithValue("$c", baseCurrency);
            updAfter.Parameters.AddWithValue("$now", now);
            updAfter.Parameters.AddWithValue("$u", userId);
            await updAfter.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // If the insert-then-update path throws, the same UPDATE is attempted once more, and
            // any exception from it reaches the caller.
            await using var updFinal = c.CreateCommand();
            updFinal.CommandText = """
                UPDATE currency_settings
                SET base_currency = $c, updated_at = $now
                WHERE user_id = $u;
                """;
            updFinal.Parameters.AddWithValue("$c", baseCurrency);
            updFinal.Parameters.AddWithValue("$now", now);
            updFinal.Parameters.AddWithValue("$u", userId);
            await updFinal.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// 19 is SQLite's constraint-violation code. A message mentioning UNIQUE is also accepted.
    /// </summary>
    private static bool IsUniqueOrConflict(SqliteException ex) =>
        ex.SqliteErrorCode == 19 || (ex.Message?.Contains("UNIQUE", StringComparison.OrdinalIgnoreCase) ?? false);

    private static string NormalizeCurrency(string? currency)
    {
        // For example, null becomes "COP", " usd " becomes "USD", and "EURO" falls back to "COP"
        // because only the length of 3 is checked, not the characters.
        currency = (currency ?? "COP").Trim().ToUpperInvariant();
        return currency.Length == 3 ? currency : "COP";
    }
}
