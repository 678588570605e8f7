/*
 * Brings an existing SQLite database up to a donor database's schema by attaching the donor on the
 * same connection and comparing the two sqlite_master catalogs. UpgradeToCurrentSchema handles
 * tables first, creating them or adding columns, and only then indexes, views and triggers, so
 * those later objects can find the tables and columns they reference. ReadMaster and ReadColumns
 * read either side through the "main" and "donor" schema prefixes, and QuoteIdentifier escapes the
 * names spliced into generated SQL. The result is a list of readable lines describing each change
 * or failure.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence.Backup;

/// <summary>
/// Alinea el esquema de un .db operativo (posiblemente viejo) con el de un donante actual
/// (<c>schema-donor.db</c>).
///
/// Estrategia conservadora pero expansiva:
/// - <b>Tablas faltantes</b>: se crean con el DDL exacto del donante.
/// - <b>Columnas faltantes</b>: <c>ALTER TABLE ADD COLUMN</c> con el tipo, la nulabilidad y el
///   valor por defecto del donante.
/// - <b>Índices faltantes</b>: se crean desde el DDL del donante con <c>IF NOT EXISTS</c>.
/// - <b>Vistas y triggers</b>: se eliminan y se recrean desde el DDL del donante.
///
/// Notas de seguridad:
/// - Nunca se hace <c>DROP</c> de tablas ni se reescribe DDL de tablas existentes: sólo se crean
///   tablas nuevas y se usa <c>ADD COLUMN</c>, ambos no-destructivos.
/// - Los errores se registran y la actualización continúa con el siguiente objeto.
/// </summary>
internal sealed class BackupSchemaUpgrader
{
    private readonly ILogger _logger;

    public BackupSchemaUpgrader(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// When there is no donor file, the result is one explanatory line. When the donor is the
    /// database itself, the result is an empty list, because that return comes before the "no
    /// changes" line is added.
    /// </summary>
    public IReadOnlyList<string> UpgradeToCurrentSchema(string databasePath, string schemaDonorPath)
    {
        var summary = new List<string>();

        if (string.IsNullOrWhiteSpace(schemaDonorPath)
            || !File.Exists(schemaDonorPath))
        {
            summary.Add("Sin schema-donor: solo EnsureSchema mínimo (catálogos).");
            return summary;
        }

        // Full paths are compared without regard to case so that differently written paths to the
        // same file are caught before the file would be attached to itself.
        if (string.Equals(Path.GetFullPath(databasePath), Path.GetFullPath(schemaDonorPath), StringComparison.OrdinalIgnoreCase))
        {
            return summary;
        }

        // ReadWrite mode opens an existing file only, so a missing database makes Open throw to
        // the caller.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Mode = SqliteOpenMode.ReadWrite,
            ForeignKeys = false
        };

        using var conn = new SqliteConnection(builder.ConnectionString);
        conn.Open();

        using (var attach = conn.CreateCommand())
        {
            // The donor path is bound as a parameter. From here on, queries use "main." or
            // "donor." to pick a side.
            attach.CommandText = "ATTACH DATABASE $donor AS donor;";
            attach.Parameters.AddWithValue("$donor", schemaDonorPath);
            attach.ExecuteNonQuery();
        }

        try
        {
            var donorTables = ReadMaster(conn, "donor", "table");
            // The set ignores case, matching SQLite's case-insensitive identifiers, so "Items" and
            // "items" count as the same table.
            var localTables = ReadMaster(conn, "main", "table").Select(t => t.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var t in donorTables)
            {
                if (string.IsNullOrWhiteSpace(t.Sql)) continue;
                if (!localTables.Contains(t.Name))
                {
                    try
                    {
                        using var create = conn.CreateCommand();
                        // The donor DDL has no schema prefix, so SQLite creates the table in main.
                        create.CommandText = t.Sql;
                        create.ExecuteNonQuery();
                        summary.Add($"CREATE TABLE {t.Name}");
                        localTables.Add(t.Name);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Schema upgrade CREATE TABLE {Table} failed", t.Name);
                        summary.Add($"WARN CREATE TABLE {t.Name}: {ex.Message}");
                    }

                    // New tables skip the column comparison because they already have the donor's
                    // full column list. A table whose creation failed is skipped as well.
                    continue;
                }

                var donorCols = ReadColumns(conn, "donor", t.Name);
                var localCols = ReadColumns(conn, "main", t.Name).Select(c => c.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var col in donorCols)
                {
                    if (localCols.Contains(col.Name)) continue;
                    try
                    {
                        // A donor column with type INTEGER, notnull 1 and default 0 yields ALTER
                        // TABLE "T" ADD COLUMN "C" INTEGER NOT NULL DEFAULT 0. The default is the
                        // literal SQL text from table_info and is appended as is. SQLite rejects
                        // NOT NULL without a non-null default here, and that error ends up as a
                        // WARN line.
                        var typ = string.IsNullOrWhiteSpace(col.Type) ? "TEXT" : col.Type;
                        var notNull = col.NotNull ? " NOT NULL" : "";
                        var def = col.DefaultValue is null ? "" : " DEFAULT " + col.DefaultValue;
                        using var alter = conn.CreateCommand();
                        alter.CommandText = $"ALTER TABLE {QuoteIdentifier(t.Name)} ADD COLUMN {QuoteIdentifier(col.Name)} {typ}{notNull}{def};";
                        alter.ExecuteNonQuery();
                        summary.Add($"ALTER TABLE {t.Name} ADD {col.Name}");
                        localCols.Add(col.Name);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Schema upgrade ADD COLUMN {Table}.{Column} failed", t.Name, col.Name);
                        summary.Add($"WARN ADD {t.Name}.{col.Name}: {ex.Message}");
                    }
                }
            }

            foreach (var index in ReadMaster(conn, "donor", "index"))
            {
                if (string.IsNullOrWhiteSpace(index.Sql)) continue;
                if (index.Name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase)) continue;
                try
                {
                    var sql = index.Sql!;
                    // "CREATE INDEX ix ON t(a)" becomes "CREATE INDEX IF NOT EXISTS ix ON t(a)". A
                    // unique index is rewritten only by the first Replace, because its text no
                    // longer contains "CREATE INDEX " afterwards.
                    if (!sql.Contains("IF NOT EXISTS", StringComparison.OrdinalIgnoreCase))
                    {
                        sql = sql.Replace("CREATE UNIQUE INDEX ", "CREATE UNIQUE INDEX IF NOT EXISTS ", StringComparison.OrdinalIgnoreCase);
                        sql = sql.Replace("CREATE INDEX ", "CREATE INDEX IF NOT EXISTS ", StringComparison.OrdinalIgnoreCase);
                    }
                    using var idxCmd = conn.CreateCommand();
                    idxCmd.CommandText = sql;
                    idxCmd.ExecuteNonQuery();
                    // This line is added even when the index already existed and the statement did
                    // nothing. Index failures are logged at debug level only and leave no summary
                    // line.
                    summary.Add($"INDEX {index.Name}");
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Schema upgrade INDEX {Name} skipped", index.Name);
                }
            }

            foreach (var view in ReadMaster(conn, "donor", "view"))
            {
                if (string.IsNullOrWhiteSpace(view.Sql)) continue;
                try
                {
                    using var drop = conn.CreateCommand();
                    // The view is dropped from main only, so the attached donor copy is untouched.
                    // If the recreate then fails, main is left without that view.
                    drop.CommandText = "DROP VIEW IF EXISTS main." + QuoteIdentifier(view.Name) + ";";
                    drop.ExecuteNonQuery();
                    using var create = conn.CreateCommand();
                    create.CommandText = view.Sql;
                    create.ExecuteNonQuery();
                    summary.Add($"VIEW {view.Name}");
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Schema upgrade VIEW {Name} skipped", view.Name);
                }
            }

            // Triggers come after views so that triggers defined on views find their view.
            foreach (var trigger in ReadMaster(conn, "donor", "trigger"))
            {
                if (string.IsNullOrWhiteSpace(trigger.Sql)) continue;
                try
                {
                    using var drop = conn.CreateCommand();
                    drop.CommandText = "DROP TRIGGER IF EXISTS main." + QuoteIdentifier(trigger.Name) + ";";
                    drop.ExecuteNonQuery();
                    using var create = conn.CreateCommand();
                    create.CommandText = trigger.Sql;
                    create.ExecuteNonQuery();
                    summary.Add($"TRIGGER {trigger.Name}");
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Schema upgrade TRIGGER {Name} skipped", trigger.Name);
                }
            }
        }
        finally
        {
            // Detach errors are swallowed so they cannot replace an exception already thrown by
            // the upgrade body.
            try
            {
                using var detach = conn.CreateCommand();
                detach.CommandText = "DETACH DATABASE donor;";
                detach.ExecuteNonQuery();
            }
            catch
            {
            }
        }

        // Views and triggers are always recreated and each index always adds a line, so this
        // message appears only when the donor has none of those and no table or column was added.
        if (summary.Count == 0)
        {
            summary.Add("Esquema ya alineado con schema-donor (sin cambios).");
        }

        return summary;
    }

    /// <summary>
    /// Doubles embedded quotes, so the name my"tab becomes "my""tab".
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "\"" + name.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// The schema is spliced into the SQL and the object type is bound as a parameter. Rows come in
    /// name order, so tables are created alphabetically.
    /// </summary>
    private static List<MasterRow> ReadMaster(SqliteConnection conn, string schema, string type)
    {
        var list = new List<MasterRow>();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $@"SELECT name, sql FROM {schema}.sqlite_master
WHERE type = $t AND name NOT LIKE 'sqlite_%'
ORDER BY name;";
        cmd.Parameters.AddWithValue("$t", type);
        using (var reader = cmd.ExecuteReader())
        {
            while (reader.Read())
            {
                list.Add(new MasterRow(reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
            }
        }

        return list;
    }

    private static List<ColumnRow> ReadColumns(SqliteConnection conn, string schema, string table)
    {
        // PRAGMA <schema>.table_info(<table>) no admite parámetros; se interpola el nombre
        // entre comillas escapadas.
        var list = new List<ColumnRow>();
        using var cmd = conn.CreateCommand();
        // Columns 1 to 4 of table_info are the name, declared type, notnull flag and default SQL
        // text. A NULL type is read as "TEXT".
        cmd.CommandText = $"PRAGMA {schema}.table_info({QuoteIdentifier(table)});";
        using (var reader = cmd.ExecuteReader())
        {
            while (reader.Read())
            {
                list.Add(new ColumnRow(
                    Name: reader.GetString(1),
                    Type: reader.IsDBNull(2) ? "TEXT" : reader.GetString(2),
                    NotNull: !reader.IsDBNull(3) && Convert.ToInt32(reader.GetValue(3)) != 0,
                    DefaultValue: reader.IsDBNull(4) ? null : Convert.ToString(reader.GetValue(4), System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

        return list;
    }

    private sealed record MasterRow(string Name, string? Sql);

    private sealed record ColumnRow(string Name, string Type, bool NotNull, string? DefaultValue);
}
