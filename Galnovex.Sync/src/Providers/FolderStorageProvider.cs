/*
 * Stores backup files in a plain local or network folder, treating file paths as remote
 * identifiers. Every operation that needs the folder gets it from Directory_, which joins the
 * configured "path" setting with the remote folder name. Uploads copy a file into that folder and
 * report the copy's size and SHA-256 hash. Listing returns only files with the allowed extensions,
 * newest first. Download and delete use remoteId directly as a full file path. All work runs
 * synchronously and is returned as already-completed tasks.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Sync.Providers;

public sealed class FolderStorageProvider : ICloudStorageProvider
{
    /// <summary>
    /// Extensions are compared case-insensitively against Path.GetExtension, so "a.P365" matches
    /// but "a.p365.tmp" does not.
    /// </summary>
    private static readonly string[] AllowedExtensions = { ".p365cloud", ".p365", ".p365backup" };

    public string Key => "folder";

    public Task<bool> TestConnectionAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        try
        {
            var dir = Directory_(connection);
            Directory.CreateDirectory(dir);
            // Writing and then deleting a probe file makes success mean the folder can be created
            // and written to, not only that it exists. Any exception gives false instead of being
            // thrown.
            var probe = Path.Combine(dir, ".p365-write-test");
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return Task.FromResult(true);
        }
        catch (Exception)
        {
            return Task.FromResult(false);
        }
    }

    public Task<CloudUploadResult> UploadAsync(
        CloudConnectionState connection,
        string localPath,
        string remoteName,
        CancellationToken ct = default)
    {
        var dir = Directory_(connection);
        Directory.CreateDirectory(dir);
        // GetFileName drops any directory part of remoteName, so "x/../y.p365" becomes "y.p365"
        // inside dir. An existing file with that name is replaced.
        var dest = Path.Combine(dir, Path.GetFileName(remoteName));
        File.Copy(localPath, dest, overwrite: true);
        // The hash and length come from the copy at dest, so they describe what actually landed in
        // the folder.
        var sha = ComputeSha256(dest);
        var len = new FileInfo(dest).Length;
        return Task.FromResult(new CloudUploadResult(dest, len, sha));
    }

    public Task DownloadAsync(CloudConnectionState connection, string remoteId, string localPath, CancellationToken ct = default)
    {
        if (!File.Exists(remoteId))
        {
            throw new InvalidOperationException("La versión remota ya no existe.");
        }

        // For a bare file name the parent is empty, so nothing is created and the copy goes to the
        // current directory.
        var parent = Path.GetDirectoryName(localPath);
        if (!string.IsNullOrEmpty(parent))
        {
            Directory.CreateDirectory(parent);
        }

        File.Copy(remoteId, localPath, overwrite: true);
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<CloudRemoteVersion>> ListVersionsAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        var dir = Directory_(connection);
        if (!Directory.Exists(dir))
        {
            return Task.FromResult<IReadOnlyList<CloudRemoteVersion>>(Array.Empty<CloudRemoteVersion>());
        }

        var list = Directory.EnumerateFiles(dir)
            .Where(path => AllowedExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
            .Select(path =>
            {
                var fi = new FileInfo(path);
                return new CloudRemoteVersion(path, fi.Name, fi.Length, fi.LastWriteTimeUtc);
            })
            .OrderByDescending(v => v.ModifiedAt)
            .ToList();
        return Task.FromResult<IReadOnlyList<CloudRemoteVersion>>(list);
    }

    public Task DeleteAsync(CloudConnectionState connection, string remoteId, CancellationToken ct = default)
    {
        // A missing file is ignored, so deleting the same version twice does not throw.
        if (File.Exists(remoteId))
        {
            File.Delete(remoteId);
        }

        return Task.CompletedTask;
    }

    public Task<CloudQuota> QuotaAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        try
        {
            var dir = Directory_(connection);
            Directory.CreateDirectory(dir);
            // The quota covers the whole drive: used is total minus free, so a 500 GB drive with
            // 120 GB free reports 380 of 500. Any failure reports both values as unknown (null).
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir)) ?? dir);
            var total = drive.TotalSize;
            var free = drive.AvailableFreeSpace;
            return Task.FromResult(new CloudQuota(total - free, total));
        }
        catch (Exception)
        {
            return Task.FromResult(new CloudQuota(null, null));
        }
    }

    private static string Directory_(CloudConnectionState connection)
    {
        // This throws when "path" is missing or blank. Only TestConnectionAsync and QuotaAsync
        // catch the exception.
        if (!connection.Settings.TryGetValue("path", out var path) || string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException("Debes configurar una carpeta válida.");
        }

        // A blank RemoteFolder falls back to "Proyecto365". Otherwise the edge slashes are
        // trimmed, so "/Backups/" becomes "Backups" and Path.Combine does not treat it as rooted
        // and discard the base path.
        var remote = string.IsNullOrWhiteSpace(connection.RemoteFolder)
            ? "Proyecto365"
            : connection.RemoteFolder.Trim('\\', '/');
        return Path.Combine(path.Trim(), remote);
    }

    private static string ComputeSha256(string path)
    {
        using var sha = System.Security.Cryptography.SHA256.Create();
        using var stream = File.OpenRead(path);
        // The hash is returned as 64 lowercase hex characters.
        return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
    }
}
