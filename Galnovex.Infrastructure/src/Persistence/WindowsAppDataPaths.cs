/*
 * Resolves where the application's SQLite database, root folder and logs folder live, and prepares
 * that database on demand. The constructor picks the database path once, in priority order. First
 * comes an existing file named by GALNOVEX365_SQLITE. Next, when GALNOVEX365_USE_LEGACY_DB is
 * truthy, comes the first legacy AppData folder that holds database\database.sqlite. Otherwise the
 * default folder under AppData is used. EnsureDatabaseFile must be called afterwards to create or
 * reset the file, run a best-effort schema upgrade from a donor database found by
 * FindLegacySchemaSource, and make the file writable.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Extensions.Logging.Abstractions;
using Galnovex.Infrastructure.Persistence.Backup;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Galnovex365 2.0 guarda sus datos en <c>%AppData%\Galnovex365-2.0</c>.
/// Mediante variables de entorno puede usarse una BD explícita o la de una instalación anterior.
/// </summary>
public sealed class WindowsAppDataPaths : IAppDataPaths
{
    /// <summary>
    /// Folder names under AppData, searched in this order both for a legacy active database and for
    /// a schema donor.
    /// </summary>
    private static readonly string[] LegacyCandidateRoots =["galnovex365", "proyecto-365", "galnovex-365"];

    private string _rootDirectory;
    private string _databasePath;
    private bool _databaseExists;
    private string _databaseSourceLabel;

    public WindowsAppDataPaths()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var galnovexRoot = Path.Combine(appData, "Galnovex365-2.0");
        LogsDirectory = Path.Combine(galnovexRoot, "logs");
        // The logs folder is created under the default root even when an explicit or legacy
        // database is chosen, so LogsDirectory never follows the database's location.
        Directory.CreateDirectory(LogsDirectory);

        var explicitDb = Environment.GetEnvironmentVariable("GALNOVEX365_SQLITE");
        // A variable naming a missing file is ignored and falls through to the next option; the
        // explicit and legacy branches mark the database as existing without checking its length,
        // unlike the default branch.
        if (!string.IsNullOrWhiteSpace(explicitDb) && File.Exists(explicitDb))
        {
            _rootDirectory = Path.GetDirectoryName(explicitDb)!;
            _databasePath = explicitDb;
            _databaseExists = true;
            _databaseSourceLabel = "GALNOVEX365_SQLITE";
            return;
        }

        if (IsTruthy(Environment.GetEnvironmentVariable("GALNOVEX365_USE_LEGACY_DB")))
        {
            foreach (var folder in LegacyCandidateRoots)
            {
                var root = Path.Combine(appData, folder);
                var candidate = Path.Combine(root, "database", "database.sqlite");
                if (File.Exists(candidate))
                {
                    _rootDirectory = root;
                    _databasePath = candidate;
                    _databaseExists = true;
                    _databaseSourceLabel = folder;
                    return;
                }
            }
        }

        _rootDirectory = galnovexRoot;
        _databasePath = Path.Combine(galnovexRoot, "database", "database.sqlite");
        // A zero-length file counts as absent, so EnsureDatabaseFile will recreate it as a clean
        // database.
        _databaseExists = File.Exists(_databasePath) && new FileInfo(_databasePath).Length > 0;
        _databaseSourceLabel = _databaseExists ? "Galnovex365-2.0" : "(none)";
    }

    public string RootDirectory => _rootDirectory;

    public string DatabasePath => _databasePath;

    public string LogsDirectory { get; }

    public bool DatabaseExists => _databaseExists;

    public string DatabaseSourceLabel => _databaseSourceLabel;

    public void EnsureDatabaseFile()
    {
        // Rechecks the file on disk, since it may have been deleted or emptied after construction.
        if (_databaseExists && File.Exists(_databasePath) && new FileInfo(_databasePath).Length > 0)
        {
            // A reset is only considered for a database that already exists; the creation branch
            // below already starts clean.
            if (IsTruthy(Environment.GetEnvironmentVariable("GALNOVEX365_RESET_DB")))
            {
                CleanInstallBootstrap.ResetToCleanInstall(_databasePath, FindLegacySchemaSource());
            }

            TryUpgradeSchemaFromDonor(_databasePath);
            SqliteDatabasePathHelper.EnsureWritable(_databasePath);
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
        CleanInstallBootstrap.CreateCleanDatabase(_databasePath, FindLegacySchemaSource());
        _databaseExists = File.Exists(_databasePath);
        // Only the default branch can leave the label as "(none)", so explicit and legacy labels
        // are kept as they are.
        if (_databaseSourceLabel == "(none)")
        {
            _databaseSourceLabel = "Galnovex365-2.0";
        }

        TryUpgradeSchemaFromDonor(_databasePath);
        SqliteDatabasePathHelper.EnsureWritable(_databasePath);
    }

    private static void TryUpgradeSchemaFromDonor(string databasePath)
    {
        if (!File.Exists(databasePath) || new FileInfo(databasePath).Length == 0)
        {
            return;
        }

        var donor = FindLegacySchemaSource();
        if (string.IsNullOrWhiteSpace(donor) || !File.Exists(donor))
        {
            return;
        }

        // Any upgrade failure is swallowed so startup continues with the schema as it stands.
        try
        {
            var upgrader = new BackupSchemaUpgrader(NullLogger.Instance);
            upgrader.UpgradeToCurrentSchema(databasePath, donor);
        }
        catch
        {
        }
    }

    /// <summary>Donante de esquema opcional: no se usa como BD activa.</summary>
    private static string? FindLegacySchemaSource()
    {
        // Search order is the donor files shipped beside the binaries, then the legacy AppData
        // databases, then a database six levels above the base directory; the first non-empty file
        // wins.
        var candidates = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "schema", "schema-donor.sqlite"),
            Path.Combine(AppContext.BaseDirectory, "schema-donor.sqlite"),
        };
        foreach (var c in candidates)
        {
            if (File.Exists(c) && new FileInfo(c).Length > 0)
            {
                return c;
            }
        }

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        foreach (var folder in LegacyCandidateRoots)
        {
            var p = Path.Combine(appData, folder, "database", "database.sqlite");
            if (File.Exists(p) && new FileInfo(p).Length > 0)
            {
                return p;
            }
        }

        // For a base directory a\b\c\d\e\f\g\, six steps up lands on a\, giving
        // a\database\database.sqlite.
        var adjacent = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory, "..", "..", "..", "..", "..", "..", "database", "database.sqlite"));
        if (File.Exists(adjacent) && new FileInfo(adjacent).Length > 0)
        {
            return adjacent;
        }

        return null;
    }

    /// <summary>
    /// Matches "1", "true" or "yes" ignoring case; anything else, including null or values with
    /// surrounding spaces, is false.
    /// </summary>
    private static bool IsTruthy(string? value) =>
        value is not null
        && (value.Equals("1", StringComparison.OrdinalIgnoreCase)
            || value.Equals("true", StringComparison.OrdinalIgnoreCase)
            || value.Equals("yes", StringComparison.OrdinalIgnoreCase));
}
