/*
 * Checks a backup archive on disk and builds a BackupInspectionResult describing it. Inspect first
 * runs checks that need no unzipping: existence, size and extension. It then opens the zip, parses
 * an optional manifest.json and extracts everything into a fresh temp folder. There it compares a
 * tree hash against the manifest's payload_sha256 and runs SQLite's integrity check, falling back
 * to TryRecoverSqlite to rebuild a damaged database. Finally it compares versions and counts table
 * rows. Failures that stop the check return through Invalid, softer findings build up as warnings,
 * and the finally block deletes the temp folder whatever the outcome.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence.Backup;

/// <summary>
/// Validates and describes .p365 backup archives (manifest + SQLite payload).
/// </summary>
internal static class BackupArchiveInspector
{
    /// <summary>
    /// Culture used only by FormatCreated, so the created date is rendered with es-CO conventions.
    /// </summary>
    private static readonly System.Globalization.CultureInfo EsCo = System.Globalization.CultureInfo.GetCultureInfo("es-CO");

    /// <summary>
    /// Known tables, in display order, with the labels shown to users. ReadTableCounts reports
    /// these first, only if they exist, and keeps them even at zero rows.
    /// </summary>
    private static readonly (string Name, string Label)[] PriorityTables =
    [
        ("users", "Usuarios"),
        ("expense_categories", "Categorías"),
        ("expense_subcategories", "Subcategorías"),
        ("income_sources", "Fuentes de ingreso"),
        ("financial_origins", "Orígenes"),
        ("payment_methods", "Métodos de pago"),
        ("suppliers", "Proveedores"),
        ("expense_supplier", "Vínculos gasto-proveedor"),
        ("capital_funds", "Fondos"),
        ("money_vaults", "Bóvedas"),
        ("money_vault_fund_allocations", "Bóveda ↔ fondos"),
        ("incomes", "Ingresos"),
        ("expenses", "Gastos"),
        ("debts", "Deudas"),
        ("assets", "Patrimonio"),
        ("goals", "Objetivos"),
        ("habits", "Hábitos"),
        ("projects", "Proyectos"),
        ("journal_entries", "Diario"),
        ("financial_snapshots", "Snapshots / estadísticas"),
        ("backup_archives", "Historial de copias"),
        ("cloud_sync_settings", "Config. sincronización"),
        ("currency_settings", "Moneda"),
    ];

    /// <summary>
    /// Returns a result for every outcome instead of throwing. The optional manifest may be absent
    /// or unparsable; then manifest stays null, ReadString gives an empty string and ReadInt gives
    /// 0, so the manifest-based checks below are skipped.
    /// </summary>
    public static BackupInspectionResult Inspect(string path, string currentAppVersion)
    {
        // Non-fatal findings. Only the corruption paths pass them to Invalid, so the earlier
        // Invalid returns drop any warnings gathered so far.
        var warnings = new List<string>();
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return Invalid(path, "El archivo de la copia ya no existe en disco.");

        var size = new FileInfo(path).Length;
        // Anything under 128 bytes is rejected before it is opened as a zip. The size is still
        // passed so the result can show it.
        if (size < 128)
            return Invalid(path, "El archivo es demasiado pequeño o está incompleto.", size);

        // The extension check ignores case: "Copia.P365" yields "p365" and passes, while ".zip" is
        // rejected.
        var format = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
        if (format is not ("p365" or "p365backup"))
            return Invalid(path, "El formato del archivo no es .p365.", size);

        string? extractRoot = null;
        try
        {
            // OpenRead throws InvalidDataException when the file is not a readable zip, which the
            // first catch below turns into a damaged-copy result.
            using var archive = ZipFile.OpenRead(path);
            Dictionary<string, JsonElement>? manifest = null;

            var manifestEntry = archive.GetEntry("manifest.json");
            if (manifestEntry is null)
            {
                warnings.Add("Falta manifest.json — se validará solo la base de datos (respaldo legado).");
            }
            else
            {
                // The manifest is buffered in full and decoded as UTF-8 before parsing. A JSON
                // error only adds a warning and leaves manifest null.
                using var manifestStream = new MemoryStream();
                using (var entry = manifestEntry.Open())
                    entry.CopyTo(manifestStream);
                var manifestText = System.Text.Encoding.UTF8.GetString(manifestStream.ToArray());
                try
                {
                    manifest = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(manifestText);
                }
                catch (JsonException)
                {
                    warnings.Add("El manifiesto está dañado — se continúa con validación de SQLite.");
                }
            }

            var manifestFormat = ReadString(manifest, "format");
            // A format mismatch is fatal only when the manifest parsed with entries and actually
            // names a format; a missing or empty format key passes.
            if (manifest is { Count: > 0 } && !string.IsNullOrEmpty(manifestFormat) && manifestFormat is not ("p365" or "p365backup"))
                return Invalid(path, "El archivo no es un respaldo de Galnovex365.", size, manifest);

            // ReadInt yields 0 for a missing or non-numeric key, so only an explicit negative
            // number is rejected here. A value of 0 is later reported as format version 1.
            var declaredVersion = ReadInt(manifest, "format_version");
            if (manifest is { Count: > 0 } && declaredVersion is < 0)
                return Invalid(path, "Versión de formato no compatible.", size, manifest);

            // Checks the zip listing for the database, either at the root or as any entry whose
            // name ends in database.sqlite, ignoring case. An entry such as "x/mydatabase.sqlite"
            // passes this suffix test but not the exact-name search in FindDatabaseFile, which is
            // why dbPath is checked again after extraction.
            if (archive.GetEntry("database.sqlite") is null && archive.Entries.FirstOrDefault(e =>
                    e.FullName.EndsWith("database.sqlite", StringComparison.OrdinalIgnoreCase)) is null)
                return Invalid(path, "La copia no incluye la base de datos.", size, manifest);

            // Each call gets a unique folder, so concurrent inspections don't share files. The
            // path is stored in extractRoot before the folder is created, so the finally block
            // removes it even if extraction throws.
            extractRoot = Path.Combine(Path.GetTempPath(), "galnovex365-inspect-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(extractRoot);
            archive.ExtractToDirectory(extractRoot, overwriteFiles: true);

            var dbPath = FindDatabaseFile(extractRoot);
            if (dbPath is null)
                return Invalid(path, "La copia no contiene base de datos.", size, manifest);

            // The declared hash must equal HashTree over every extracted file except
            // manifest.json; hex case and surrounding spaces are ignored. A mismatch is only a
            // warning, and the result then has neither PayloadHashVerified nor PayloadHashSkipped
            // set.
            var declaredHash = ReadString(manifest, "payload_sha256");
            var payloadHashVerified = false;
            var payloadHashSkipped = false;
            if (!string.IsNullOrWhiteSpace(declaredHash))
            {
                var actualHash = HashTree(extractRoot, ["manifest.json"]);
                if (!FixedTimeEquals(declaredHash, actualHash))
                {
                    warnings.Add("El hash del contenido no coincide — se intentará recuperación parcial si hace falta.");
                }
                else
                {
                    payloadHashVerified = true;
                }
            }
            else
            {
                payloadHashSkipped = true;
                warnings.Add("Sin payload_sha256 (respaldo antiguo o generado sin hash).");
            }

            // Recovery runs only when the integrity check fails. The rebuilt copy is written
            // inside extractRoot, so it is deleted with the rest, and it must pass the same check
            // to be used. RecoveredPartial is set even if the copy ended up holding every row.
            var integrityOk = SqliteLooksHealthy(dbPath);
            var recoveredPartial = false;
            if (!integrityOk)
            {
                var recovered = Path.Combine(extractRoot, "database.recovered.sqlite");
                if (TryRecoverSqlite(dbPath, recovered, out var recoverNotes))
                {
                    warnings.AddRange(recoverNotes);
                    dbPath = recovered;
                    integrityOk = SqliteLooksHealthy(dbPath);
                    recoveredPartial = true;
                    if (!integrityOk)
                        return Invalid(path, "La base de datos del respaldo está corrupta y no se pudo recuperar.", size, manifest, warnings);
                }
                else
                {
                    warnings.AddRange(recoverNotes);
                    return Invalid(path, "La base de datos del respaldo está corrupta.", size, manifest, warnings);
                }
            }

            // Without app_version in the manifest, the version is guessed from which tables exist,
            // and the guess is recorded in warnings.
            var appVersion = ReadString(manifest, "app_version");
            if (string.IsNullOrWhiteSpace(appVersion))
            {
                appVersion = InferAppVersionFromSchema(dbPath);
                warnings.Add($"Versión inferida del esquema: {appVersion}");
            }

            // Only a backup newer than the running app is refused; "older" and "same" both
            // continue. Example: backup "1.3" normalizes to 1.3.0 and current "1.2.9" to 1.2.9, so
            // the result is "newer".
            var compatibility = CompatibilityFor(appVersion, currentAppVersion);
            if (compatibility == "newer")
            {
                // The refusal still carries manifest metadata, integrity and hash flags, warnings
                // and the file checksum, but no table counts. Format here is the manifest value as
                // read, possibly empty, unlike the default applied in the valid result.
                return new BackupInspectionResult
                {
                    Valid = false,
                    Message = "La copia pertenece a una versión más reciente de Galnovex365.",
                    Path = path,
                    Filename = Path.GetFileName(path),
                    SizeBytes = size,
                    SizeLabel = HumanSize(size),
                    Format = manifestFormat,
                    FormatVersion = declaredVersion <= 0 ? 1 : declaredVersion,
                    AppVersion = appVersion,
                    CreatedAtIso = ReadString(manifest, "created_at"),
                    CreatedDisplay = FormatCreated(ReadString(manifest, "created_at")),
                    Generator = ReadString(manifest, "generator"),
                    Compatibility = compatibility,
                    IntegrityOk = integrityOk,
                    PayloadHashVerified = payloadHashVerified,
                    PayloadHashSkipped = payloadHashSkipped,
                    RecoveredPartial = recoveredPartial,
                    Warnings = warnings,
                    ChecksumSha256 = ComputeSha256(path)
                };
            }

            // Counts come from the database that passed the integrity check, which after recovery
            // is the rebuilt copy.
            var tables = ReadTableCounts(dbPath);
            var valid = true;
            var message = recoveredPartial
                ? "Copia recuperada parcialmente — lista para restaurar con advertencias."
                : "Copia válida.";

            // An empty format defaults to p365 and a format_version of 0 or less to 1. TotalRows
            // sums only the tables ReadTableCounts returned: the present priority tables plus at
            // most eight others that have rows.
            return new BackupInspectionResult
            {
                Valid = valid,
                Message = message,
                Path = path,
                Filename = Path.GetFileName(path),
                SizeBytes = size,
                SizeLabel = HumanSize(size),
                ChecksumSha256 = ComputeSha256(path),
                Format = string.IsNullOrWhiteSpace(manifestFormat) ? "p365" : manifestFormat,
                FormatVersion = declaredVersion <= 0 ? 1 : declaredVersion,
                AppVersion = appVersion,
                CreatedAtIso = ReadString(manifest, "created_at"),
                CreatedDisplay = FormatCreated(ReadString(manifest, "created_at")),
                Generator = ReadString(manifest, "generator"),
                Compatibility = compatibility,
                IntegrityOk = integrityOk,
                PayloadHashVerified = payloadHashVerified,
                PayloadHashSkipped = payloadHashSkipped,
                RecoveredPartial = recoveredPartial,
                Warnings = warnings,
                TableCounts = tables,
                TableCount = tables.Count,
                TotalRows = tables.Sum(t => t.RowCount)
            };
        }
        catch (InvalidDataException)
        {
            // Raised for damaged zip data, either when opening the archive or when reading or
            // extracting its entries.
            return Invalid(path, "La copia está dañada o no se puede abrir.", new FileInfo(path).Length);
        }
        catch (Exception ex)
        {
            // Any other failure, including the file disappearing mid-inspection, becomes an
            // invalid result carrying the exception message. The size falls back to 0 when the
            // file is gone.
            return Invalid(path, $"No se pudo validar la copia: {ex.Message}", File.Exists(path) ? new FileInfo(path).Length : 0);
        }
        finally
        {
            // Runs on every return path, including the Invalid returns after extraction. If
            // Directory.Delete throws IOException, the folder is left in the temp directory.
            if (extractRoot is not null && Directory.Exists(extractRoot))
            {
                try { Directory.Delete(extractRoot, recursive: true); }
                catch (IOException) { /* cleanup best effort */ }
            }
        }
    }

    /// <summary>
    /// Prefers database.sqlite directly under the extraction root. Otherwise it returns the first
    /// match found at any depth, or null when there is none; with several nested copies,
    /// enumeration order decides which one wins.
    /// </summary>
    public static string? FindDatabaseFile(string extractRoot)
    {
        var flat = Path.Combine(extractRoot, "database.sqlite");
        if (File.Exists(flat))
            return flat;

        return Directory.EnumerateFiles(extractRoot, "database.sqlite", SearchOption.AllDirectories).FirstOrDefault();
    }

    /// <summary>
    /// Opens the file read-only with pooling off, so disposing the connection releases the file
    /// instead of keeping it in a pool. Returns true only when integrity_check answers "ok"; any
    /// exception, such as a file that isn't a database, counts as unhealthy.
    /// </summary>
    public static bool SqliteLooksHealthy(string path)
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = SqliteOpenMode.ReadOnly,
                Cache = SqliteCacheMode.Private,
                Pooling = false,
            };
            using var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "PRAGMA integrity_check;";
            // integrity_check returns the single row "ok" for a healthy file and otherwise rows
            // describing problems. ExecuteScalar reads only the first row.
            var result = Convert.ToString(cmd.ExecuteScalar());
            return string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Rebuilds a database at destPath from whatever schema and rows in sourcePath can still be
    /// read. It creates tables from their stored CREATE statements, then indexes, triggers and
    /// views, then copies rows table by table through ATTACH, noting and skipping each failure.
    /// Returns true when at least one table copy succeeded.
    /// </summary>
    public static bool TryRecoverSqlite(string sourcePath, string destPath, out List<string> notes)
    {
        notes = [];
        try
        {
            // Any earlier file at destPath is removed so the rebuild starts from an empty
            // database.
            if (File.Exists(destPath))
                File.Delete(destPath);

            var createBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = destPath,
                Mode = SqliteOpenMode.ReadWriteCreate,
            };
            // ReadWriteCreate creates the empty file. The working connection below opens it with
            // ReadWrite, which needs the file to exist already.
            using (var createConn = new SqliteConnection(createBuilder.ConnectionString))
                createConn.Open();

            var destBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = destPath,
                Mode = SqliteOpenMode.ReadWrite,
            };
            using var dest = new SqliteConnection(destBuilder.ConnectionString);
            dest.Open();

            var srcBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = sourcePath,
                Mode = SqliteOpenMode.ReadOnly,
            };
            using var src = new SqliteConnection(srcBuilder.ConnectionString);
            try
            {
                src.Open();
            }
            catch (Exception ex)
            {
                notes.Add($"No se pudo abrir la DB dañada: {ex.Message}");
                return false;
            }

            var tables = new List<(string Name, string Sql)>();
            using (var cmd = src.CreateCommand())
            {
                // Takes only user tables that have a stored CREATE statement, in name order. That
                // order also fixes the order of the copy loop.
                cmd.CommandText = """
SELECT name, sql FROM sqlite_master
WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND sql IS NOT NULL
ORDER BY name;
""";
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                    tables.Add((rdr.GetString(0), rdr.GetString(1)));
            }

            if (tables.Count == 0)
            {
                notes.Add("No se pudo leer ninguna tabla del respaldo corrupto.");
                return false;
            }

            // If a table can't be created, its copy below fails too and adds its own note.
            foreach (var (name, sql) in tables)
            {
                try
                {
                    using var ddl = dest.CreateCommand();
                    ddl.CommandText = sql;
                    ddl.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    notes.Add($"CREATE {name} omitido: {ex.Message}");
                }
            }

            // Indexes, triggers and views are created before the data copy. Triggers therefore
            // fire during the INSERTs, and unique indexes take part in INSERT OR IGNORE. Any that
            // fail to create are skipped silently.
            using (var otherCmd = src.CreateCommand())
            {
                otherCmd.CommandText = """
SELECT sql FROM sqlite_master
WHERE type IN ('index','trigger','view') AND sql IS NOT NULL AND name NOT LIKE 'sqlite_%';
""";
                using var rdr = otherCmd.ExecuteReader();
                while (rdr.Read())
                {
                    try
                    {
                        using var ddl = dest.CreateCommand();
                        ddl.CommandText = rdr.GetString(0);
                        ddl.ExecuteNonQuery();
                    }
                    catch
                    {
                        // índices/triggers opcionales
                    }
                }
            }

            // The damaged file is attached as salvage so each table copies with one INSERT ...
            // SELECT inside the destination connection. The source path is bound as a parameter.
            var copied = 0;
            using var attach = dest.CreateCommand();
            attach.CommandText = "ATTACH DATABASE $src AS salvage;";
            attach.Parameters.AddWithValue("$src", sourcePath);
            attach.ExecuteNonQuery();

            foreach (var (name, _) in tables)
            {
                try
                {
                    using var copy = dest.CreateCommand();
                    // OR IGNORE skips rows that hit an ignorable constraint conflict instead of
                    // aborting the table. SELECT * matches columns by position, which lines up
                    // because the target was created from the source's own CREATE statement. If
                    // reading the source fails partway, the statement fails and the table is noted
                    // as not recovered.
                    copy.CommandText = $"INSERT OR IGNORE INTO {QuoteIdentifier(name)} SELECT * FROM salvage.{QuoteIdentifier(name)};";
                    copy.ExecuteNonQuery();
                    copied++;
                }
                catch (Exception ex)
                {
                    notes.Add($"Tabla {name} no recuperada: {ex.Message}");
                }
            }

            // Detach failures are ignored; the connection is disposed right after.
            try
            {
                using var detach = dest.CreateCommand();
                detach.CommandText = "DETACH DATABASE salvage;";
                detach.ExecuteNonQuery();
            }
            catch
            {
                // ignore
            }

            // Example: 23 tables listed and 21 copies succeeding gives "21/23" and true. A table
            // counted as copied may still have lost rows to OR IGNORE.
            notes.Add($"Recuperación parcial: {copied}/{tables.Count} tablas copiadas.");
            return copied > 0;
        }
        catch (Exception ex)
        {
            notes.Add($"Recuperación fallida: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Builds a SHA-256 over every file under root except the ignored relative paths, which are
    /// compared ignoring case. Paths are converted to '/' separators and sorted ordinally, so
    /// enumeration order does not change the digest. Returns lowercase hex.
    /// </summary>
    public static string HashTree(string root, IEnumerable<string> ignoreRelative)
    {
        var ignore = new HashSet<string>(ignoreRelative, StringComparer.OrdinalIgnoreCase);
        var files = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
            .Where(rel => !ignore.Contains(rel))
            .OrderBy(rel => rel, StringComparer.Ordinal)
            .ToList();

        using var hash = SHA256.Create();
        foreach (var rel in files)
        {
            // Each file feeds "path|", then its full contents read into memory, then a newline, so
            // both names and contents affect the digest.
            var relBytes = System.Text.Encoding.UTF8.GetBytes(rel + "|");
            hash.TransformBlock(relBytes, 0, relBytes.Length, null, 0);
            var fileBytes = File.ReadAllBytes(Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar)));
            hash.TransformBlock(fileBytes, 0, fileBytes.Length, null, 0);
            var nl = System.Text.Encoding.UTF8.GetBytes("\n");
            hash.TransformBlock(nl, 0, nl.Length, null, 0);
        }

        hash.TransformFinalBlock([], 0, 0);
        return Convert.ToHexString(hash.Hash!).ToLowerInvariant();
    }

    /// <summary>
    /// Both versions are normalized to three numeric parts first, so "1.2" and "1.2.0" compare as
    /// "same".
    /// </summary>
    public static string CompatibilityFor(string backupVersion, string currentVersion)
    {
        var b = NormalizeVersion(backupVersion);
        var c = NormalizeVersion(currentVersion);
        var cmp = CompareVersions(b, c);
        return cmp switch
        {
            > 0 => "newer",
            < 0 => "older",
            _ => "same",
        };
    }

    public static string NormalizeVersion(string? version)
    {
        var v = new string((version ?? "0").Where(c => char.IsDigit(c) || c == '.').ToArray());
        if (string.IsNullOrWhiteSpace(v))
            v = "0";
        var parts = v.Split('.', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => int.TryParse(p, out var n) ? n : 0)
            .Take(3)
            .ToList();
        while (parts.Count < 3)
            parts.Add(0);
        return string.Join(".", parts);
    }

    /// <summary>
    /// Expects NormalizeVersion output: exactly three dot-separated integers. Other input makes
    /// int.Parse or the indexing throw. The first differing part decides the result.
    /// </summary>
    private static int CompareVersions(string a, string b)
    {
        var pa = a.Split('.', StringSplitOptions.None).Select(int.Parse).ToArray();
        var pb = b.Split('.', StringSplitOptions.None).Select(int.Parse).ToArray();
        for (var i = 0; i < 3; i++)
        {
            if (pa[i] != pb[i])
                return pa[i].CompareTo(pb[i]);
        }

        return 0;
    }

    /// <summary>
    /// Returns the same counts Inspect builds, for callers outside this class.
    /// </summary>
    public static IReadOnlyList<BackupTableCount> ReadTableCountsPublic(string dbPath) => ReadTableCounts(dbPath);

    /// <summary>
    /// Never throws: a database that can't be opened yields an empty list, and an unreadable table
    /// is simply left out. Priority tables come first in PriorityTables order with their labels,
    /// even at zero rows. After them come up to eight other tables with at least one row, in name
    /// order, labelled with their raw name.
    /// </summary>
    private static IReadOnlyList<BackupTableCount> ReadTableCounts(string dbPath)
    {
        var counts = new List<BackupTableCount>();
        try
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = dbPath, Mode = SqliteOpenMode.ReadOnly };
            using var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();

            // Case-insensitive, so a table whose name differs only in case still matches a
            // PriorityTables entry.
            var allTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var list = connection.CreateCommand())
            {
                list.CommandText =
                    "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';";
                using var rdr = list.ExecuteReader();
                while (rdr.Read())
                    allTables.Add(rdr.GetString(0));
            }

            foreach (var (name, label) in PriorityTables)
            {
                if (!allTables.Contains(name))
                    continue;

                try
                {
                    using var cmd = connection.CreateCommand();
                    cmd.CommandText = $"SELECT COUNT(*) FROM {QuoteIdentifier(name)};";
                    // A count above int.MaxValue makes Convert.ToInt32 throw, and the catch below
                    // skips that table.
                    var rows = Convert.ToInt32(cmd.ExecuteScalar());
                    counts.Add(new BackupTableCount { TableName = name, DisplayName = label, RowCount = rows });
                }
                catch
                {
                    // skip unreadable tables
                }
            }

            var extra = 0;
            foreach (var name in allTables.OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                if (PriorityTables.Any(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // The limit counts only tables actually added, so empty or unreadable extras don't
                // use up one of the eight slots.
                if (extra >= 8)
                    break;

                try
                {
                    using var cmd = connection.CreateCommand();
                    cmd.CommandText = $"SELECT COUNT(*) FROM {QuoteIdentifier(name)};";
                    var rows = Convert.ToInt32(cmd.ExecuteScalar());
                    if (rows <= 0)
                        continue;
                    counts.Add(new BackupTableCount { TableName = name, DisplayName = name, RowCount = rows });
                    extra++;
                }
                catch
                {
                    // ignore
                }
            }
        }
        catch
        {
            // counts optional
        }

        return counts;
    }

    /// <summary>
    /// Guesses the version from table names alone. Both money_vaults and cloud_sync_settings give
    /// 1.3.0; otherwise capital_funds or incomes give 1.0.0. Anything else, including a database
    /// that can't be read, gives 0.9.0. A database with all four tables reports 1.3.0 only because
    /// that check runs first.
    /// </summary>
    private static string InferAppVersionFromSchema(string dbPath)
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = dbPath, Mode = SqliteOpenMode.ReadOnly };
            using var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();

            var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table';";
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                    tables.Add(rdr.GetString(0));
            }

            if (tables.Contains("money_vaults") && tables.Contains("cloud_sync_settings"))
                return "1.3.0";
            if (tables.Contains("capital_funds") || tables.Contains("incomes"))
                return "1.0.0";
        }
        catch
        {
            // fall through
        }

        return "0.9.0";
    }

    /// <summary>
    /// Builds a failed result that still fills whatever metadata the manifest supplies; with a null
    /// manifest those fields are empty or 0. Compatibility is always "unknown", the integrity and
    /// hash flags are not set, and SizeLabel is empty when size is 0.
    /// </summary>
    private static BackupInspectionResult Invalid(
        string path,
        string message,
        long size = 0,
        Dictionary<string, JsonElement>? manifest = null,
        List<string>? warnings = null) =>
        new()
        {
            Valid = false,
            Message = message,
            Path = path ?? "",
            Filename = string.IsNullOrWhiteSpace(path) ? "" : Path.GetFileName(path),
            SizeBytes = size,
            SizeLabel = size > 0 ? HumanSize(size) : "",
            Format = ReadString(manifest, "format"),
            FormatVersion = ReadInt(manifest, "format_version"),
            AppVersion = ReadString(manifest, "app_version"),
            CreatedAtIso = ReadString(manifest, "created_at"),
            CreatedDisplay = FormatCreated(ReadString(manifest, "created_at")),
            Generator = ReadString(manifest, "generator"),
            Compatibility = "unknown",
            Warnings = warnings ?? [],
        };

    /// <summary>
    /// Strings come back as-is and numbers as their JSON text, so a numeric app_version of 2 reads
    /// as "2". Missing keys, null, booleans, arrays and objects give an empty string.
    /// </summary>
    private static string ReadString(Dictionary<string, JsonElement>? manifest, string key)
    {
        if (manifest is null || !manifest.TryGetValue(key, out var el))
            return "";
        return el.ValueKind switch
        {
            JsonValueKind.String => el.GetString() ?? "",
            JsonValueKind.Number => el.ToString(),
            _ => "",
        };
    }

    /// <summary>
    /// Accepts a JSON number that fits in int, or any value whose text parses as int, such as the
    /// string "2". Everything else, including 2.5 or a missing key, gives 0.
    /// </summary>
    private static int ReadInt(Dictionary<string, JsonElement>? manifest, string key)
    {
        if (manifest is null || !manifest.TryGetValue(key, out var el))
            return 0;
        if (el.ValueKind == JsonValueKind.Number && el.TryGetInt32(out var n))
            return n;
        return int.TryParse(el.ToString(), out n) ? n : 0;
    }

    /// <summary>
    /// Parses the manifest timestamp and shows it in the machine's local time as dd/MM/yyyy HH:mm.
    /// Text that doesn't parse is returned unchanged, and empty input gives an empty string.
    /// </summary>
    private static string FormatCreated(string? iso)
    {
        if (string.IsNullOrWhiteSpace(iso))
            return "";
        if (!DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var dt))
            return iso;
        return dt.LocalDateTime.ToString("dd/MM/yyyy HH:mm", EsCo);
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the GB unit is reached. Bytes are
    /// rounded to whole numbers and larger units to one decimal, whose separator follows the
    /// current culture. Example: 1536 gives 1.5 KB; terabyte sizes still show in GB.
    /// </summary>
    private static string HumanSize(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double value = bytes;
        foreach (var unit in units)
        {
            if (value < 1024 || unit == units[^1])
                return unit == "B" ? $"{Math.Round(value)} {unit}" : $"{Math.Round(value, 1)} {unit}";
            value /= 1024;
        }

        return $"{bytes} B";
    }

    /// <summary>
    /// Hashes the archive file exactly as stored on disk, separately from the payload hash computed
    /// over the extracted files.
    /// </summary>
    private static string ComputeSha256(string path)
    {
        using var sha = SHA256.Create();
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Compares the trimmed strings ignoring case, so an uppercase digest in the manifest matches
    /// HashTree's lowercase output. Null counts as empty.
    /// </summary>
    private static bool FixedTimeEquals(string a, string b) =>
        string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Wraps a name in double quotes and doubles any embedded quote, so table names read from
    /// sqlite_master can be spliced into SQL text as identifiers.
    /// </summary>
    private static string QuoteIdentifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
}
