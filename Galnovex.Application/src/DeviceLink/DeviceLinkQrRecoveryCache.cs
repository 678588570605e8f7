using System.Text.Json;
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.DeviceLink;

/// <summary>Wrapped recovery key, nonce and code id carried by a link code; kept as received.</summary>
public sealed record DeviceLinkQrRecoveryBlob(string WrappedRecoveryKey, string Nonce, string Jti);

/// <summary>Per-user file (device-link/qr-recovery-{userId}.json) holding the link code's wrapped recovery key until it is provisioned.</summary>
public static class DeviceLinkQrRecoveryCache
{
    /// <summary>Stores the values unchanged; a code without wrapped key or nonce clears the cache instead.</summary>
    public static void Save(IAppDataPaths paths, long userId, string? wrappedRecoveryKey, string? nonce, string jti)
    {
        if (string.IsNullOrWhiteSpace(wrappedRecoveryKey) || string.IsNullOrWhiteSpace(nonce))
        {
            Clear(paths, userId);
            return;
        }

        var file = FileFor(paths, userId);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, JsonSerializer.Serialize(new DeviceLinkQrRecoveryBlob(wrappedRecoveryKey, nonce, jti)));
    }

    /// <summary>Cached blob for the user, or null when none is stored or the file can't be read.</summary>
    public static DeviceLinkQrRecoveryBlob? Load(IAppDataPaths paths, long userId)
    {
        try
        {
            var file = FileFor(paths, userId);
            var blob = File.Exists(file) ? JsonSerializer.Deserialize<DeviceLinkQrRecoveryBlob>(File.ReadAllText(file)) : null;
            return blob is null || string.IsNullOrWhiteSpace(blob.WrappedRecoveryKey) || string.IsNullOrWhiteSpace(blob.Nonce)
                ? null
                : blob;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Deletes the user's cached blob, if any.</summary>
    public static void Clear(IAppDataPaths paths, long userId)
    {
        var file = FileFor(paths, userId);
        if (File.Exists(file))
            File.Delete(file);
    }

    private static string FileFor(IAppDataPaths paths, long userId) =>
        Path.Combine(paths.RootDirectory, "device-link", $"qr-recovery-{userId}.json");
}
