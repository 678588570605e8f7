/*
 * Finds or creates a journal tag for the current user and returns its id. The write-gate check and
 * name validation run first. A case-insensitive lookup by user and trimmed name returns an
 * existing id directly. Otherwise a row is inserted with the caller's color, or with one picked
 * from a fixed palette.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

    public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
    {
        /// <summary>Crea la etiqueta si no existe (único por usuario, sin distinguir mayúsculas). Devuelve su Id.</summary>
        public async Task<long> EnsureJournalTagAsync(string name, string? color, CancellationToken cancellationToken = default)
        {
            // Runs before any connection is opened, so a call outside the write gate fails without
            // touching the database.
            EngineWriteGate.EnsureInside();
            // The 40-character limit applies after trimming, so surrounding spaces do not count
            // toward it.
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > 40)
                throw new InvalidOperationException("El nombre de la etiqueta es obligatorio (máx. 40).");
            await using var connection = _factory.OpenReadWrite();
            // The resolved user id scopes both the lookup and the insert, so equal names under
            // different users stay separate.
            var uid = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
            var clean = name.Trim();
            await using (var check = connection.CreateCommand())
            {
                check.CommandText = """
                    SELECT id FROM journal_tags
                    WHERE user_id = $u AND lower(name) = lower($n)
                    LIMIT 1;
                    """;
                check.Parameters.AddWithValue("$u", uid);
                check.Parameters.AddWithValue("$n", clean);
                var existing = await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                // A missing row or a NULL id both fall through to the insert.
                if (existing is not null and not DBNull)
                    return Convert.ToInt64(existing);
            }

            string[] palette = ["#14B8A6", "#64748B", "#EC4899", "#6366F1", "#0EA5E9", "#16A34A", "#F59E0B", "#8B5CF6"];
            // With no color given, the trimmed name's hash modulo 8 picks the palette entry. .NET
            // randomizes string hashes per process, so the same name can get a different color in
            // another run.
            var c = string.IsNullOrWhiteSpace(color) ? palette[Math.Abs(clean.GetHashCode()) % palette.Length] : color.Trim();

            await using var cmd = connection.CreateCommand();
            // The insert and last_insert_rowid() run as one command on this connection, so the
            // returned scalar is the new row's id.
            cmd.CommandText = """
                INSERT INTO journal_tags (user_id, name, color, created_at, updated_at)
                VALUES ($u, $n, $c, datetime('now'), datetime('now'));
                SELECT last_insert_rowid();
                """;
            cmd.Parameters.AddWithValue("$u", uid);
            cmd.Parameters.AddWithValue("$n", clean);
            cmd.Parameters.AddWithValue("$c", c);
            var newId = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
            return newId;
        }
    }
