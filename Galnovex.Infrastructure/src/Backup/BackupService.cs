/*
 * Turns the database file into backup files and back. Creating a backup reads
 * GalnovexDataStorage.DatabaseFilePath, passes the bytes through CompressionService.Compress and
 * then CryptoService.Encrypt, and writes the result. RestoreBackup applies the matching calls in
 * reverse order. Both creation methods record the newest backup path in the CurrentBackupPath text
 * file. CreateBackup also prunes the backup folder to MaxBackups files with the backup extension,
 * and GetAvailableBackups lists that same folder, newest first. Failures are logged and reported
 * as an empty string, false or an empty list rather than thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using Galnovex.Application.Common;
using Galnovex.Infrastructure.Persistence;
using Serilog;

namespace Galnovex.Infrastructure.Backup
{
    public static class BackupService
    {
        /// <summary>
        /// Pruning and listing both filter on this extension, so every file in the backup folder
        /// ending in it is counted, whatever created it.
        /// </summary>
        private const string BackupExtension = ".finitybak";
        private const int MaxBackups = 5;

        /// <summary>
        /// Returns the full path of the new file, or an empty string when the database file does
        /// not exist or any step throws, so callers cannot tell those cases apart. The name follows
        /// the pattern backup_yyyyMMdd_HHmmss plus the extension, in local time to the second.
        /// </summary>
        public static string CreateBackup()
        {
            try
            {
                if (!File.Exists(GalnovexDataStorage.DatabaseFilePath)) return string.Empty;

                var sourceBytes = File.ReadAllBytes(GalnovexDataStorage.DatabaseFilePath);
                var compressedBytes = CompressionService.Compress(sourceBytes);
                var encryptedBytes = CryptoService.Encrypt(compressedBytes);

                string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string backupFilePath = Path.Combine(GalnovexDataStorage.BackupDirectoryPath, $"backup_{timestamp}{BackupExtension}");

                File.WriteAllText(GalnovexDataStorage.CurrentBackupPath, backupFilePath);
                File.WriteAllBytes(backupFilePath, encryptedBytes);

                Log.Information("Backup successfully created at {Path}", backupFilePath);

                // Cleanup runs after the new file is written, so the new file counts among the
                // five kept. Cleanup logs its own errors and never turns this call into a failure.
                CleanupOldBackups();

                return backupFilePath;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Failed to create backup.");
                return string.Empty;
            }
        }

        /// <summary>
        /// The database file is overwritten only after reading, decrypting and decompressing have
        /// all succeeded. A failure in any of those steps leaves the current database untouched and
        /// returns false.
        /// </summary>
        public static bool RestoreBackup(string backupFilePath)
        {
            try
            {
                if (!File.Exists(backupFilePath)) return false;

                var encryptedBytes = File.ReadAllBytes(backupFilePath);
                var compressedBytes = CryptoService.Decrypt(encryptedBytes);
                var sourceBytes = CompressionService.Decompress(compressedBytes);
                File.WriteAllBytes(GalnovexDataStorage.DatabaseFilePath, sourceBytes);

                Log.Information("Backup successfully restored from {Path}", backupFilePath);
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Failed to restore backup from {Path}", backupFilePath);
                return false;
            }
        }

        /// <summary>
        /// Sorts by last write time, newest first, and deletes everything after the first
        /// MaxBackups entries; with seven backups, the two oldest are removed. A delete that throws
        /// ends the loop, so the remaining older files stay in place.
        /// </summary>
        private static void CleanupOldBackups()
        {
            try
            {
                var dirInfo = new DirectoryInfo(GalnovexDataStorage.BackupDirectoryPath);
                var backups = dirInfo.GetFiles($"*{BackupExtension}")
                                     .OrderByDescending(f => f.LastWriteTimeUtc)
                                     .ToList();

                foreach (var oldBackup in backups.Skip(MaxBackups))
                {
                    oldBackup.Delete();
                    Log.Information("Deleted old backup: {Path}", oldBackup.FullName);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Failed to clean up old backups.");
            }
        }

        /// <summary>
        /// Any error, such as an unreadable folder, yields an empty list and is not logged.
        /// </summary>
        public static List<FileInfo> GetAvailableBackups()
        {
            try
            {
                var dirInfo = new DirectoryInfo(GalnovexDataStorage.BackupDirectoryPath);
                return dirInfo.GetFiles($"*{BackupExtension}")
                              .OrderByDescending(f => f.LastWriteTimeUtc)
                              .ToList();
            }
            catch
            {
                return new List<FileInfo>();
            }
        }

        /// <summary>
        /// Crea una copia comprimida y cifrada de la base de datos actual en <paramref name="backupFilePath"/>.
        /// </summary>
        public static bool CreateBackupFile(string backupFilePath)
        {
            try
            {
                // Unlike CreateBackup, the caller chooses the path, missing parent folders are
                // created and no pruning runs. Files written outside the backup folder are
                // therefore never listed or removed by this class.
                if (string.IsNullOrWhiteSpace(backupFilePath)) return false;
                if (!File.Exists(GalnovexDataStorage.DatabaseFilePath)) return false;

                // A bare file name has no directory part, so folder creation is skipped and the
                // path is resolved against the current working directory.
                var dir = Path.GetDirectoryName(backupFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

                var sourceBytes = File.ReadAllBytes(GalnovexDataStorage.DatabaseFilePath);
                var encryptedBytes = CryptoService.Encrypt(CompressionService.Compress(sourceBytes));
                File.WriteAllBytes(backupFilePath, encryptedBytes);

                File.WriteAllText(GalnovexDataStorage.CurrentBackupPath, backupFilePath);
                Log.Information("Backup file successfully created at {Path}", backupFilePath);
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Failed to create backup file at {Path}", backupFilePath);
                return false;
            }
        }
    }
}
