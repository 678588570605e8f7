/*
 * Works out which user id database queries should act for. A positive SessionUserId, which is
 * shared static state, always wins. Otherwise each resolver guesses the owner from the data: the
 * user with the most rows in a series of tables, then the highest users id. ResolveReadOnlyAsync
 * never writes and falls back to 1, while ResolveAsync and AllUserIdsAsync fall back to
 * EnsureDefaultUserAsync, which can insert a placeholder user when the users table is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence
{
    internal static class SqliteCurrentUser
    {
        private const string SelectFirstUserSql = "SELECT id FROM users ORDER BY id LIMIT 1;";

        /// <summary>
        /// The inserts are tried in order until one succeeds, which covers different users table
        /// layouts: first with an explicit id of 1 and role_title, then letting SQLite assign the
        /// id, then without password and role_title.
        /// </summary>
        private static readonly string[] DefaultUserInserts =
        {
            "INSERT INTO users (id, name, email, password, role_title, created_at, updated_at)\n" +
            "VALUES (1, 'Usuario', 'usuario@galnovex365.local', '', 'CEO de mi vida', datetime('now'), datetime('now'));",
            "INSERT INTO users (name, email, password, role_title, created_at, updated_at)\n" +
            "VALUES ('Usuario', 'usuario@galnovex365.local', '', 'CEO de mi vida', datetime('now'), datetime('now'));",
            "INSERT INTO users (id, name, email, created_at, updated_at)\n" +
            "VALUES (1, 'Usuario', 'usuario@galnovex365.local', datetime('now'), datetime('now'));"
        };

        /// <summary>
        /// Static and process-wide. A positive id here bypasses every lookup; null, zero or a
        /// negative value turns the data-based guess back on.
        /// </summary>
        public static long? SessionUserId { get; set; }

        public static async Task<long> ResolveReadOnlyAsync(SqliteConnection c, CancellationToken ct = default)
        {
            if (SessionUserId is long sessionId && sessionId > 0)
            {
                return sessionId;
            }

            // Ties on row count go to the higher user_id. Any exception, such as a missing table,
            // moves on to the next query, and so does a null result.
            var queries = new[]
            {
                "SELECT user_id FROM expenses GROUP BY user_id ORDER BY COUNT(*) DESC, user_id DESC LIMIT 1;",
                "SELECT user_id FROM expense_categories GROUP BY user_id ORDER BY COUNT(*) DESC, user_id DESC LIMIT 1;",
                "SELECT user_id FROM income_sources GROUP BY user_id ORDER BY COUNT(*) DESC, user_id DESC LIMIT 1;",
                "SELECT id FROM users ORDER BY id DESC LIMIT 1;"
            };

            foreach (var sql in queries)
            {
                try
                {
                    await using var cmd = c.CreateCommand();
                    cmd.CommandText = sql;
                    var value = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
                    if (value != null && value is not DBNull)
                    {
                        return Convert.ToInt64(value);
                    }
                }
                catch
                {
                }
            }

            // Unlike ResolveAsync, nothing is inserted here: 1 is returned even if no user with
            // that id exists.
            return 1L;
        }

        public static async Task<long> ResolveAsync(SqliteConnection c, CancellationToken ct = default)
        {
            if (SessionUserId is long sessionId && sessionId > 0)
            {
                return sessionId;
            }

            // Same heuristic as the read-only version, except that assets replaces income_sources
            // as the third table.
            var queries = new[]
            {
                "SELECT user_id FROM expenses GROUP BY user_id ORDER BY COUNT(*) DESC, user_id DESC LIMIT 1;",
                "SELECT user_id FROM expense_categories GROUP BY user_id ORDER BY COUNT(*) DESC, user_id DESC LIMIT 1;",
                "SELECT user_id FROM assets GROUP BY user_id ORDER BY COUNT(*) DESC, user_id DESC LIMIT 1;",
                "SELECT id FROM users ORDER BY id DESC LIMIT 1;"
            };

            foreach (var sql in queries)
            {
                try
                {
                    await using var cmd = c.CreateCommand();
                    cmd.CommandText = sql;
                    var value = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
                    if (value != null && value is not DBNull)
                    {
                        return Convert.ToInt64(value);
                    }
                }
                catch
                {
                }
            }

            return await EnsureDefaultUserAsync(c, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the lowest existing user id and creates a default user only when the users table
        /// can be read but is empty.
        /// </summary>
        public static async Task<long> EnsureDefaultUserAsync(SqliteConnection c, CancellationToken ct = default)
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = SelectFirstUserSql;
                var existing = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
                if (existing != null && existing is not DBNull)
                {
                    return Convert.ToInt64(existing);
                }
            }
            catch (SqliteException)
            {
                // If the users table cannot be queried at all, no insert is attempted and 1 is
                // returned.
                return 1L;
            }

            foreach (var insertSql in DefaultUserInserts)
            {
                try
                {
                    await using var cmd = c.CreateCommand();
                    cmd.CommandText = insertSql;
                    await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                    // Stops at the first insert that succeeds. If every variant fails with a
                    // SqliteException, the re-select below finds nothing and 1 is returned.
                    break;
                }
                catch (SqliteException)
                {
                }
            }

            // Re-reading the table, instead of assuming id 1, also covers the variant where SQLite
            // assigned the id.
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = SelectFirstUserSql;
                var created = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
                if (created != null && created is not DBNull)
                {
                    return Convert.ToInt64(created);
                }
            }
            catch (SqliteException)
            {
            }

            return 1L;
        }

        /// <summary>
        /// Ids come back in ascending order. If reading throws part-way, the ids read so far are
        /// kept, and an empty list is replaced by the single id from EnsureDefaultUserAsync.
        /// </summary>
        public static async Task<IReadOnlyList<long>> AllUserIdsAsync(SqliteConnection c, CancellationToken ct = default)
        {
            var ids = new List<long>();
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT id FROM users ORDER BY id;";

            try
            {
                await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await reader.ReadAsync(ct).ConfigureAwait(false))
                {
                    ids.Add(Convert.ToInt64(reader.GetValue(0)));
                }
            }
            catch
            {
            }

            if (ids.Count == 0)
            {
                ids.Add(await EnsureDefaultUserAsync(c, ct).ConfigureAwait(false));
            }

            return ids;
        }
    }
}
