/*
 * Supplies the app's version string, read once from AppInfo and trimmed, or "0.0.0" when the value
 * is blank or reading it throws.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Maui.ApplicationModel;

namespace Galnovex.Mobile.Services;

/// <summary>Expone la versión de la app MAUI (AppInfo).</summary>
public sealed class MobileAppVersionProvider : IAppVersionProvider
{
    /// <summary>
    /// Evaluated once when the instance is built, and every later read returns that same value.
    /// </summary>
    public string CurrentVersion { get; } = Resolve();

    private static string Resolve()
    {
        try
        {
            var info = AppInfo.VersionString;
            if (!string.IsNullOrWhiteSpace(info))
                return info.Trim();
        }
        catch
        {
            // ignorar
        }

        return "0.0.0";
    }
}
