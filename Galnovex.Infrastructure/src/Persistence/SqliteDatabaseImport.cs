/*
 * Copies a SQLite database file to a new location through SQLite's online backup, reading the
 * source read-only and writing a freshly created destination.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence
{
    public static class SqliteDatabaseImport
    {
        public static void Copy(string sourcePath, string destinationPath)
        {
            if (!File.Exists(sourcePath))
            {
                throw new FileNotFoundException("No se encontró la base de Desktop a importar.", sourcePath);
            }

            var fullSource = Path.GetFullPath(sourcePath);
            var fullDestination = Path.GetFullPath(destinationPath);
            // Both paths are fully resolved and compared case-insensitively, so copying a file
            // onto itself does nothing and raises no error.
            if (string.Equals(fullSource, fullDestination, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(fullDestination)!);

            // Existing destination files, including the -wal and -shm side files, are deleted
            // first so that a leftover write-ahead log cannot be applied to the new copy.
            foreach (var file in new[] { fullDestination, fullDestination + "-wal", fullDestination + "-shm" })
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            var sourceConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = fullSource,
                Mode = SqliteOpenMode.ReadOnly,
                Cache = SqliteCacheMode.Private
            }.ToString();

            var destinationConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = fullDestination,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Cache = SqliteCacheMode.Private
            }.ToString();

            using var source = new SqliteConnection(sourceConnectionString);
            source.Open();
            using var destination = new SqliteConnection(destinationConnectionString);
            destination.Open();
            // BackupDatabase copies every page of the source into the destination connection, and
            // both connections close when the method returns.
            source.BackupDatabase(destination);
        }
    }
}
