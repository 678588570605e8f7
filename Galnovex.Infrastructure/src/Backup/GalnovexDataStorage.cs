/*
 * Builds the application's data paths under the user's roaming application data folder:
 * Galnovex365/Data holds the database, and its Backups subfolder holds backup files and the
 * current-backup pointer file.
 */
using System;
using System.IO;

namespace Galnovex.Infrastructure.Backup
{
    public static class GalnovexDataStorage
    {
        public static string BaseDirectoryPath
        {
            get
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var galnovexDir = Path.Combine(appDataPath, "Galnovex365", "Data");
                // Each read of this property, and of every path built on it, creates the folder if
                // it is missing, so reading a path touches the disk.
                Directory.CreateDirectory(galnovexDir);
                return galnovexDir;
            }
        }

        public static string DatabaseFilePath => Path.Combine(BaseDirectoryPath, "galnovex.db");

        public static string BackupDirectoryPath
        {
            get
            {
                var backupDir = Path.Combine(BaseDirectoryPath, "Backups");
                Directory.CreateDirectory(backupDir);
                return backupDir;
            }
        }

        public static string CurrentBackupPath => Path.Combine(BackupDirectoryPath, "current_backup_path.txt");
    }
}
