using Galnovex.Application.Abstractions;

namespace Galnovex.Application.Licensing;

/// <summary>Platform, per-install device id and device name used to bind a licence or trial to this device.</summary>
public static class LicenseDeviceIdentity
{
    /// <summary>"android", "ios", "windows", "macos" or "linux".</summary>
    public static string ResolvePlatform() =>
        OperatingSystem.IsAndroid() ? "android"
        : OperatingSystem.IsIOS() ? "ios"
        : OperatingSystem.IsWindows() ? "windows"
        : OperatingSystem.IsMacOS() ? "macos"
        : "linux";

    /// <summary>Returns the id kept in license/device-id under the app data root, creating a random one on first use.</summary>
    public static string EnsureDeviceId(IAppDataPaths paths)
    {
        var file = Path.Combine(paths.RootDirectory, "license", "device-id");
        if (File.Exists(file) && File.ReadAllText(file).Trim() is { Length: > 0 } existing)
            return existing;

        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var id = Guid.NewGuid().ToString("N");
        File.WriteAllText(file, id);
        return id;
    }

    /// <summary>Name shown in the licence's device list, e.g. "Android · PIXEL-7".</summary>
    public static string DefaultDisplayName(string platform)
    {
        var label = platform switch
        {
            "android" => "Android",
            "ios" => "iPhone / iPad",
            "windows" => "Windows",
            "macos" => "macOS",
            _ => "Linux",
        };
        return $"{label} · {Environment.MachineName}";
    }
}
