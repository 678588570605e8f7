/*
 * Prepares a SQLite database location before it is opened: creates its folder, clears the
 * read-only attribute on the database and its -wal and -shm files, and proves the folder is
 * writable with a throwaway probe file.
 */
using System;
using System.IO;

namespace Galnovex.Infrastructure.Persistence
{
    internal static class SqliteDatabasePathHelper
    {
        public static void EnsureWritable(string databasePath)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                return;
            }

            var directory = Path.GetDirectoryName(databasePath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            ClearReadOnly(databasePath);
            ClearReadOnly(databasePath + "-wal");
            ClearReadOnly(databasePath + "-shm");

            // A bare file name has no folder part, so the write probe is skipped.
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                return;
            }

            // A GUID in N format gives the probe a unique name on each call. Any failure to write
            // or delete it becomes an IOException that names the folder.
            var probeFile = Path.Combine(directory, $".galnovex-write-{Guid.NewGuid():N}.tmp");
            try
            {
                File.WriteAllText(probeFile, "ok");
                File.Delete(probeFile);
            }
            catch (Exception ex)
            {
                throw new IOException("No se puede escribir en la carpeta de la base de datos (" + directory + "). Comprueba permisos, sincronización en la nube o ejecuta Galnovex365 como usuario con acceso de escritura.", ex);
            }
        }

        private static void ClearReadOnly(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            var attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.ReadOnly) == 0)
            {
                return;
            }

            // Only the read-only flag is cleared; all other attributes are kept.
            File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
        }
    }
}
