/*
 * Copies the packaged galnovex-sync.json into a config folder under app data once and returns its
 * path. An existing non-empty copy is reused without reading the package again, and any failure or
 * empty result returns null.
 */
using System.IO;

namespace Galnovex.Mobile;

internal static class PackagedOAuthCredentials
{
    public static string? ExtractIfPresent()
    {
        try
        {
            var destDir = Path.Combine(FileSystem.AppDataDirectory, "config");
            Directory.CreateDirectory(destDir);
            var destPath = Path.Combine(destDir, "galnovex-sync.json");

            if (File.Exists(destPath) && new FileInfo(destPath).Length > 0)
            {
                return destPath;
            }

            using var fileStream = FileSystem.OpenAppPackageFileAsync("galnovex-sync.json").GetAwaiter().GetResult();
            // The block closes the destination before the length check that follows, so the check
            // measures the flushed file.
            using (var destination = File.Create(destPath))
            {
                fileStream.CopyTo(destination);
            }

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
