/*
 * Builds or resets a local SQLite database for a clean install by copying a schema donor file over
 * the target and then deleting user data. CreateCleanDatabase needs a usable donor and throws
 * without one. ResetToCleanInstall copies the donor when it can, and otherwise wipes whatever
 * database is already at the target. Both paths end in WipeFinancialTables. It empties the listed
 * tables in one transaction with foreign keys off, can replace all users with one placeholder user
 * 1, resets cloud sync state, recreates unique indexes and compacts the file.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Instalación limpia: copia schema-donor.sqlite al destino
/// y borra todos los datos financieros del usuario.
/// </summary>
public static class CleanInstallBootstrap
{
    /// <summary>
    /// These tables are emptied in this order. Foreign keys are off, so the order need not follow
    /// parent-child links. A name missing from a given schema makes its DELETE fail, and that table
    /// is then skipped.
    /// </summary>
    private static readonly string[] FinancialWipeTables =
    {
        "incomes",
        "income_sources",
        "expenses",
        "debts",
        "debt_payments",
        "assets",
        "asset_value_history",
        "goals",
        "habits",
        "habit_logs",
        "habit_completions",
        "habit_categories",
        "journal_entries",
        "journal_entry_tag",
        "journal_entry_tags",
        "journal_tags",
        "journal_attachments",
        "projects",
        "project_responsibles",
        "project_quotes",
        "project_quote_items",
        "project_costs",
        "project_collections",
        "project_milestones",
        "project_notes",
        "project_files",
        "money_vaults",
        "money_vault_movements",
        "capital_funds",
        "capital_utilities",
        "capital_distributions",
        "capital_distribution_items",
        "capital_movements",
        "financial_snapshots",
        "backup_archives",
        "cloud_sync_versions",
        "cloud_sync_events",
        "cloud_storage_connections",
        "payment_methods",
        "suppliers",
        "expense_supplier",
        "financial_origins",
        "financial_purposes",
        "currency_settings",
        "exchange_rates",
        "exchange_rate_fetch_logs",
    };

    /// <summary>
    /// Primera instalación / reinstalación: copia el esquema vacío (schema-donor) y limpia datos.
    /// </summary>
    public static void CreateCleanDatabase(string targetPath, string schemaSourcePath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);

        // The donor must be a non-blank path to an existing file that is not the target after
        // full-path comparison. Otherwise the method throws before any file is copied.
        if (string.IsNullOrWhiteSpace(schemaSourcePath) || !File.Exists(schemaSourcePath) || PathsEqual(schemaSourcePath, targetPath))
        {
            throw new InvalidOperationException(
                "No se encontró schema-donor.sqlite. Reinstala Galnovex365 2.0 (debe incluir schema\\schema-donor.sqlite) " +
                "o define GALNOVEX365_USE_LEGACY_DB=1 con una base 1.x válida.");
        }

        // Overwrite replaces any database already at the target. The wipe then clears any rows the
        // donor itself carries.
        File.Copy(schemaSourcePath, targetPath, overwrite: true);
        WipeFinancialUserData(targetPath);
    }

    /// <summary>Restablece el esquema desde el donor y borra datos personales (reinstalación).</summary>
    public static void ResetToCleanInstall(string targetPath, string schemaSourcePath)
    {
        // A donor that is blank, missing or the target itself is not copied. The existing target
        // then keeps its schema and is only wiped.
        if (!string.IsNullOrWhiteSpace(schemaSourcePath) && File.Exists(schemaSourcePath) && !PathsEqual(schemaSourcePath, targetPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath))!);
            File.Copy(schemaSourcePath, targetPath, overwrite: true);
        }

        // Trace: with no donor and an existing target, the target is wiped in place. With no donor
        // and no target, control reaches CreateCleanDatabase, which throws because the same donor
        // checks fail.
        if (File.Exists(targetPath))
        {
            WipeFinancialUserData(targetPath);
            return;
        }

        CreateCleanDatabase(targetPath, schemaSourcePath);
    }

    public static void WipeFinancialUserData(string databasePath)
    {
        WipeFinancialTables(databasePath, resetUsersToPlaceholder: true);
    }

    /// <summary>Borra datos financieros pero conserva los usuarios.</summary>
    public static void WipeFinancialDataPreservingUsers(string databasePath)
    {
        WipeFinancialTables(databasePath, resetUsersToPlaceholder: false);
    }

    private static void WipeFinancialTables(string databasePath, bool resetUsersToPlaceholder)
    {
        // ReadWrite mode does not create the file, so a missing database makes Open fail instead
        // of producing an empty file.
        var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Mode = SqliteOpenMode.ReadWrite };
        using var c = new SqliteConnection(builder.ToString());
        c.Open();
        using (var off = c.CreateCommand())
        {
            off.CommandText = "PRAGMA foreign_keys = OFF;";
            off.ExecuteNonQuery();
        }

        // The deletes, the user reseed and the cloud reset share this transaction. If anything
        // escapes before Commit, disposing it in finally rolls all of them back.
        var tx = c.BeginTransaction();
        try
        {
            foreach (var table in FinancialWipeTables)
            {
                try
                {
                    using var del = c.CreateCommand();
                    del.Transaction = tx;
                    del.CommandText = $"DELETE FROM {table};";
                    del.ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    // tabla ausente en el donor — ignorar
                }
            }

            // The reseed first tries the users shape with password and role columns. If that
            // fails, it falls back to the common columns, and it is skipped if users does not
            // exist.
            if (resetUsersToPlaceholder)
            {
                try
                {
                    using var delUsers = c.CreateCommand();
                    delUsers.Transaction = tx;
                    delUsers.CommandText = "DELETE FROM users;";
                    delUsers.ExecuteNonQuery();

                    using var seedUser = c.CreateCommand();
                    seedUser.Transaction = tx;
                    seedUser.CommandText = @"INSERT INTO users (id, name, email, password, role_title, created_at, updated_at)
VALUES (1, 'Usuario', 'usuario@galnovex365.local', '', 'CEO de mi vida', datetime('now'), datetime('now'));";
                    seedUser.ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    try
                    {
                        using var seedUserNoPw = c.CreateCommand();
                        seedUserNoPw.Transaction = tx;
                        seedUserNoPw.CommandText = @"INSERT INTO users (id, name, email, created_at, updated_at)
VALUES (1, 'Usuario', 'usuario@galnovex365.local', datetime('now'), datetime('now'));";
                        seedUserNoPw.ExecuteNonQuery();
                    }
                    catch (SqliteException)
                    {
                        // tabla users ausente en donor legacy
                    }
                }
            }

            // This runs after the reseed, so in the full wipe only rows of user 1 survive. When
            // users are kept, rows of deleted users are dropped. The statements run in order, and
            // a failing one stops those after it.
            try
            {
                using var prune = c.CreateCommand();
                prune.Transaction = tx;
                prune.CommandText = @"DELETE FROM cloud_sync_settings
WHERE user_id NOT IN (SELECT id FROM users);
DELETE FROM cloud_storage_connections
WHERE user_id NOT IN (SELECT id FROM users);
DELETE FROM currency_settings
WHERE user_id NOT IN (SELECT id FROM users);
DELETE FROM exchange_rates
WHERE user_id NOT IN (SELECT id FROM users);
DELETE FROM exchange_rate_fetch_logs
WHERE user_id NOT IN (SELECT id FROM users);";
                prune.ExecuteNonQuery();
            }
            catch (SqliteException)
            {
                // tablas cloud/currency sin FK estricta en algunos donors parciales
            }

            // The full wipe hands the remaining cloud sync rows to user 1 and clears their sync
            // state and key material. If any column is missing, the whole UPDATE fails and the
            // rows stay as they were.
            if (resetUsersToPlaceholder)
            {
                try
                {
                    using var seedCloud = c.CreateCommand();
                    seedCloud.Transaction = tx;
                    seedCloud.CommandText = @"UPDATE cloud_sync_settings SET
    user_id = 1,
    dirty_at = NULL,
    last_sync_at = NULL,
    last_error = NULL,
    status = 'idle',
    encryption_secret = NULL,
    recovery_key_fingerprint = NULL,
    recovery_key_created_at = NULL,
    recovery_key_confirmed_at = NULL;";
                    seedCloud.ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    // legacy donor sin recovery_key en cloud_sync_settings — datos financieros ya borrados arriba
                }
            }
            else
            {
                // When users are kept, only sync progress is reset, so owner and key columns stay.
                try
                {
                    using var resetCloudColumns = c.CreateCommand();
                    resetCloudColumns.Transaction = tx;
                    resetCloudColumns.CommandText = @"UPDATE cloud_sync_settings SET
    dirty_at = NULL,
    last_sync_at = NULL,
    last_error = NULL,
    status = 'idle';";
                    resetCloudColumns.ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    // columnas cloud distintas en donors muy antiguos
                }
            }

            // The commit must come first, because SQLite refuses VACUUM inside a transaction and
            // ignores foreign_keys changes there.
            tx.Commit();

            using (var on = c.CreateCommand())
            {
                on.CommandText = "PRAGMA foreign_keys = ON;";
                on.ExecuteNonQuery();
            }

            // IF NOT EXISTS makes existing indexes a no-op. A failing statement skips the rest of
            // the batch.
            try
            {
                using var indexes = c.CreateCommand();
                indexes.CommandText = @"CREATE UNIQUE INDEX IF NOT EXISTS cloud_sync_settings_user_id_unique
    ON cloud_sync_settings(user_id);
CREATE UNIQUE INDEX IF NOT EXISTS cloud_storage_connections_user_id_provider_unique
    ON cloud_storage_connections(user_id, provider);
CREATE UNIQUE INDEX IF NOT EXISTS cloud_sync_versions_cloud_storage_connection_id_remote_id_unique
    ON cloud_sync_versions(cloud_storage_connection_id, remote_id);
CREATE UNIQUE INDEX IF NOT EXISTS backup_archives_path_unique
    ON backup_archives(path);
CREATE UNIQUE INDEX IF NOT EXISTS currency_settings_user_id_unique
    ON currency_settings(user_id);";
                indexes.ExecuteNonQuery();
            }
            catch (SqliteException)
            {
                // índices pre-existentes
            }

            // VACUUM rebuilds the file so pages freed by the deletes are released. If it fails,
            // the data stays wiped but the file is not compacted.
            using var vacuum = c.CreateCommand();
            vacuum.CommandText = "VACUUM;";
            try
            {
                vacuum.ExecuteNonQuery();
            }
            catch (SqliteException)
            {
                // VACUUM puede fallar si hay otros readers; no es fatal
            }
        }
        finally
        {
            tx.Dispose();
        }
    }

    /// <summary>
    /// Relative and absolute spellings of one file match, and case is ignored.
    /// </summary>
    private static bool PathsEqual(string a, string b) =>
        string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
}
