/*
 * Decides where the mobile app's SQLite database and logs live and makes sure a usable database
 * file exists. The constructor picks a source in priority order: a file named by the
 * GALNOVEX365_SQLITE environment variable, then the desktop app's database on Windows unless
 * mobile isolation is requested, then a file under the mobile root. EnsureDatabaseFile must run
 * afterwards. A shared database only gets a schema upgrade. The app's own database is imported
 * from a packaged seed, kept as it is, or created clean, and then upgraded from a schema donor.
 */
using System.IO;
using Galnovex.Application.Abstractions;
using Galnovex.Infrastructure.Persistence.Backup;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Rutas de datos de la app móvil: usa la BD del escritorio si está disponible, o importa/crea una BD propia.
/// </summary>
public sealed class MobileAppDataPaths : IAppDataPaths
{
    /// <summary>
    /// Folder names under LocalApplicationData that are searched, in this order, for an existing
    /// database to use as a schema donor.
    /// </summary>
    private static readonly string[] LegacyCandidateRoots =
    [
        "galnovex365",
        "proyecto-365",
        "galnovex-365",
        "Galnovex365-2.0",
        "Galnovex365-Mobile"
    ];

    private readonly string? _packagedSeedPath;
    private readonly string? _packagedSchemaDonorPath;
    private string _rootDirectory;
    private string _databasePath;
    private bool _databaseExists;
    private string _databaseSourceLabel;
    /// <summary>
    /// When true, EnsureDatabaseFile never imports or creates a file and only upgrades the schema
    /// in place.
    /// </summary>
    private bool _sharesDesktopDatabase;

    public MobileAppDataPaths(string? rootOverride = null, string? packagedSeedPath = null, string? packagedSchemaDonorPath = null)
    {
        _packagedSeedPath = packagedSeedPath;
        _packagedSchemaDonorPath = packagedSchemaDonorPath;
        var resolvedRoot = rootOverride ?? ResolveDefaultRoot();
        LogsDirectory = Path.Combine(resolvedRoot, "logs");
        // The logs folder is created under the default or overridden root before any source is
        // chosen, even if the desktop branch later moves LogsDirectory elsewhere.
        Directory.CreateDirectory(LogsDirectory);

        // 1) Variable explícita
        var explicitDatabase = Environment.GetEnvironmentVariable("GALNOVEX365_SQLITE");
        // The variable is honored only if the file already exists; otherwise selection falls
        // through to the next source.
        if (!string.IsNullOrWhiteSpace(explicitDatabase) && File.Exists(explicitDatabase))
        {
            _rootDirectory = Path.GetDirectoryName(explicitDatabase)!;
            _databasePath = explicitDatabase;
            _databaseExists = true;
            _databaseSourceLabel = "GALNOVEX365_SQLITE";
            _sharesDesktopDatabase = true;
            return;
        }

        // 2) Misma BD que la app escritorio
        if (!DesktopDatabaseLocator.IsolateMobile())
        {
            var desktopDatabase = DesktopDatabaseLocator.Find();
            if (desktopDatabase is not null && OperatingSystem.IsWindows())
            {
                _databasePath = desktopDatabase;
                // The root is the folder two levels above the file, so a database at
                // X/database/database.sqlite gives root X and logs at X/logs.
                _rootDirectory = Path.GetDirectoryName(Path.GetDirectoryName(desktopDatabase))!;
                _databaseExists = true;
                _databaseSourceLabel = "Galnovex365 Desktop";
                _sharesDesktopDatabase = true;
                LogsDirectory = Path.Combine(_rootDirectory, "logs");
                Directory.CreateDirectory(LogsDirectory);
                return;
            }
        }

        // 3) BD móvil propia (se importa o se crea en EnsureDatabaseFile)
        _rootDirectory = resolvedRoot;
        _databasePath = Path.Combine(resolvedRoot, "database", "database.sqlite");
        // A zero-length file counts as missing, so EnsureDatabaseFile will import or create over
        // it.
        _databaseExists = File.Exists(_databasePath) && new FileInfo(_databasePath).Length > 0;
        _databaseSourceLabel = _databaseExists ? "Galnovex365-Mobile" : "(none)";
        _sharesDesktopDatabase = false;
    }

    public string RootDirectory => _rootDirectory;
    public string DatabasePath => _databasePath;
    public string LogsDirectory { get; private set; }
    public bool DatabaseExists => _databaseExists;
    public string DatabaseSourceLabel => _databaseSourceLabel;

    public void EnsureDatabaseFile()
    {
        if (_sharesDesktopDatabase)
        {
            TryUpgradeSchemaFromDonor(_databasePath);
            return;
        }

        // The stamp records that an import has happened; ShouldImport uses it to avoid repeating
        // the import.
        var importStamp = Path.Combine(_rootDirectory, "imported-from-desktop.stamp");
        var importSeed = ResolveImportSeed();

        if (importSeed is not null && ShouldImport(importStamp, importSeed))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
            SqliteDatabaseImport.Copy(importSeed, _databasePath);
            // The stamp holds the seed path and the UTC time in round-trip format, one per line.
            File.WriteAllText(importStamp, importSeed + Environment.NewLine + DateTime.UtcNow.ToString("o"));
            _databaseExists = File.Exists(_databasePath);
            _databaseSourceLabel = "Galnovex365 Desktop (importada)";
            TryUpgradeSchemaFromDonor(_databasePath);
            return;
        }

        // The existing file is checked again here because it may have changed since the
        // constructor ran.
        if (_databaseExists && File.Exists(_databasePath) && new FileInfo(_databasePath).Length > 0)
        {
            TryUpgradeSchemaFromDonor(_databasePath);
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
        // The clean database is built from whichever donor FindSchemaDonor finds, which may be
        // null.
        CleanInstallBootstrap.CreateCleanDatabase(_databasePath, FindSchemaDonor());
        _databaseExists = File.Exists(_databasePath);
        if (_databaseSourceLabel == "(none)")
        {
            _databaseSourceLabel = "Galnovex365-Mobile";
        }

        TryUpgradeSchemaFromDonor(_databasePath);
    }

    private string? ResolveImportSeed()
    {
        if (!string.IsNullOrWhiteSpace(_packagedSeedPath) && File.Exists(_packagedSeedPath) && new FileInfo(_packagedSeedPath).Length > 0)
        {
            return _packagedSeedPath;
        }

        return null;
    }

    private bool ShouldImport(string stampPath, string seedPath)
    {
        // A missing or empty database is always replaced from the seed, even when a stamp exists.
        if (!File.Exists(_databasePath) || new FileInfo(_databasePath).Length == 0)
        {
            return true;
        }

        if (!File.Exists(stampPath))
        {
            // BD pequeña y semilla mayor → reemplazar
            return new FileInfo(_databasePath).Length < 2_000_000 && new FileInfo(seedPath).Length > new FileInfo(_databasePath).Length;
        }

        return false;
    }

    private static string ResolveDefaultRoot()
    {
        var baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(baseDirectory, "Galnovex365-Mobile");
    }

    private void TryUpgradeSchemaFromDonor(string databasePath)
    {
        if (!File.Exists(databasePath) || new FileInfo(databasePath).Length == 0)
        {
            return;
        }

        var donor = FindSchemaDonor();
        if (string.IsNullOrWhiteSpace(donor) || !File.Exists(donor))
        {
            return;
        }

        // Upgrade errors are swallowed, so startup continues on the current schema and nothing is
        // logged.
        try
        {
            var upgrader = new BackupSchemaUpgrader(NullLogger.Instance);
            upgrader.UpgradeToCurrentSchema(databasePath, donor);
        }
        catch
        {
            // si la actualización falla, la app sigue arrancando con los datos existentes
        }
    }

    private string? FindSchemaDonor()
    {
        // Donor search order: packaged donor, files next to the app, the legacy mobile folders,
        // and finally the desktop database. The first existing non-empty file wins, and the method
        // returns null only if the desktop locator finds nothing.
        if (!string.IsNullOrWhiteSpace(_packagedSchemaDonorPath) && File.Exists(_packagedSchemaDonorPath) && new FileInfo(_packagedSchemaDonorPath).Length > 0)
        {
            return _packagedSchemaDonorPath;
        }

        var candidates = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "schema", "schema-donor.sqlite"),
            Path.Combine(AppContext.BaseDirectory, "schema-donor.sqlite")
        };

        foreach (var candidate in candidates)
        {
            if (File.Exists(candidate) && new FileInfo(candidate).Length > 0)
            {
                return candidate;
            }
        }

        var baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        foreach (var legacyFolder in LegacyCandidateRoots)
        {
            var candidate = Path.Combine(baseDirectory, legacyFolder, "database", "database.sqlite");
            if (File.Exists(candidate) && new FileInfo(candidate).Length > 0)
            {
                return candidate;
            }
        }

        return DesktopDatabaseLocator.Find();
    }
}
