using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Factoría de conexiones SQLite sobre database.sqlite (ruta según IAppDataPaths).
/// </summary>
public sealed class SqliteConnectionFactory
{
    private readonly IAppDataPaths _paths;
    private readonly ILogger<SqliteConnectionFactory> _logger;

    public SqliteConnectionFactory(IAppDataPaths paths, ILogger<SqliteConnectionFactory> logger)
    {
        _paths = paths;
        _logger = logger;
    }

    public bool DatabaseExists => _paths.DatabaseExists;
    public string DatabasePath => _paths.DatabasePath;

    /// <summary>Conexión de SOLO LECTURA. Si no existe database.sqlite, lanza FileNotFoundException.</summary>
    public SqliteConnection OpenReadOnly()
    {
        // Read-only mode cannot create the file, so a missing file throws FileNotFoundException
        // carrying the expected path.
        if (!_paths.DatabaseExists)
        {
            throw new FileNotFoundException(
                "No se encontró database.sqlite. Ejecuta el bootstrap o reinstala Galnovex365 Mobile (debe incluir schema-donor). Ruta esperada: " + _paths.DatabasePath,
                _paths.DatabasePath);
        }

        var conn = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = _paths.DatabasePath,
            Mode = SqliteOpenMode.ReadOnly,
            Cache = SqliteCacheMode.Private
        }.ConnectionString);
        conn.Open();
        using (var pragma = conn.CreateCommand())
        {
            // busy_timeout waits up to 5000 ms on a lock before failing, and query_only=ON also
            // rejects writes issued on this connection.
            pragma.CommandText =
                "PRAGMA busy_timeout=5000; " +
                "PRAGMA query_only=ON;";
            pragma.ExecuteNonQuery();
        }

        _logger.LogInformation("SQLite ReadOnly open: source={Source} path={Path}", _paths.DatabaseSourceLabel, _paths.DatabasePath);
        return conn;
    }

    /// <summary>Lectura/escritura únicamente si ya existe el archivo.</summary>
    public SqliteConnection OpenReadWrite()
    {
        // Unlike OpenReadWriteCreate, this never creates the file, so a missing database throws
        // instead of yielding an empty one.
        if (!_paths.DatabaseExists)
        {
            throw new FileNotFoundException(
                "No se encontró database.sqlite. Ejecuta el bootstrap de catálogos o instala Galnovex365 1.x. Ruta: " + _paths.DatabasePath,
                _paths.DatabasePath);
        }

        return Open(SqliteOpenMode.ReadWrite);
    }

    /// <summary>Crea el archivo si no existe.</summary>
    public SqliteConnection OpenReadWriteCreate()
    {
        // Open repeats this writability check.
        _paths.EnsureDatabaseFile();
        SqliteDatabasePathHelper.EnsureWritable(_paths.DatabasePath);
        return Open(SqliteOpenMode.ReadWriteCreate);
    }

    private SqliteConnection Open(SqliteOpenMode mode)
    {
        SqliteDatabasePathHelper.EnsureWritable(_paths.DatabasePath);

        var conn = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = _paths.DatabasePath,
            Mode = mode,
            Cache = SqliteCacheMode.Private
        }.ConnectionString);
        conn.Open();
        using (var pragma = conn.CreateCommand())
        {
            // Writable connections wait up to 8000 ms on locks and turn on foreign key
            // enforcement, which SQLite sets per connection. WAL journaling is stored in the file
            // and lets readers continue during a write.
            pragma.CommandText =
                "PRAGMA busy_timeout=8000; " +
                "PRAGMA foreign_keys=ON; " +
                "PRAGMA journal_mode=WAL;";
            pragma.ExecuteNonQuery();
        }

        _logger.LogInformation("SQLite {Mode} open: source={Source} path={Path}", mode, _paths.DatabaseSourceLabel, _paths.DatabasePath);
        return conn;
    }
}
