/*
 * Copies the packaged schema-donor.sqlite into a schema folder under app data and returns its
 * path. A non-empty copy that already exists is returned as it is, and any failure or empty result
 * gives null.
 */
using System.IO;

namespace Galnovex.Mobile;

internal static class PackagedSchemaDonor
{
    public static string? ExtractIfPresent()
    {
        try
        {
            var destDir = Path.Combine(FileSystem.AppDataDirectory, "schema");
            Directory.CreateDirectory(destDir);
            var destPath = Path.Combine(destDir, "schema-donor.sqlite");

            // A zero-length file counts as absent and is replaced, since File.Create truncates it.
            if (File.Exists(destPath) && new FileInfo(destPath).Length > 0)
            {
                return destPath;
            }

            using var fileStream = FileSystem.OpenAppPackageFileAsync("schema-donor.sqlite").GetAwaiter().GetResult();
            using var destination = File.Create(destPath);
            fileStream.CopyTo(destination);

            return File.Exists(destPath) && new FileInfo(destPath).Length > 0
                ? destPath
                : null;
        }
        catch
        {
            return null;
        }
    }
}
