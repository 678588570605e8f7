using System.IO;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Localiza la base SQLite de Galnovex365 en un equipo con el desktop instalado.
/// </summary>
public static class DesktopDatabaseLocator
{
    /// <summary>Variable GALNOVEX365_SQLITE o rutas conocidas del desktop (%AppData%\Roaming).</summary>
    public static string? Find()
    {
        // An explicit path wins over the known folders, but only if the file exists and is not
        // empty.
        var env = Environment.GetEnvironmentVariable("GALNOVEX365_SQLITE");
        if (!string.IsNullOrWhiteSpace(env) && File.Exists(env) && new FileInfo(env).Length > 0)
            return Path.GetFullPath(env);

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Checked in this order and the first non-empty database.sqlite wins, so the newest folder
        // name takes priority over the older ones.
        foreach (var folder in new[] { "Galnovex365-2.0", "galnovex365", "proyecto-365", "galnovex-365" })
        {
            var candidate = Path.Combine(appData, folder, "database", "database.sqlite");
            if (File.Exists(candidate) && new FileInfo(candidate).Length > 0)
                return Path.GetFullPath(candidate);
        }

        // Null means no desktop database; callers fall back to their own database.
        return null;
    }

    /// <summary>
    /// Modo móvil aislado: indica si la app móvil usa su propia base.
    /// Se activa con GALNOVEX365_MOBILE_ISOLATED=1 y se desactiva con GALNOVEX365_MOBILE_ISOLATED=0.
    /// Usa GALNOVEX365_MOBILE_SHARE_DESKTOP=1 si quieres usar la misma base que el desktop.
    /// Por defecto está activado, salvo en Windows con una base desktop existente.
    /// </summary>
    public static bool IsolateMobile()
    {
        // A true value for isolation wins over a request to share the desktop database.
        var isolatedEnv = Environment.GetEnvironmentVariable("GALNOVEX365_MOBILE_ISOLATED");
        if (isolatedEnv is not null
            && (isolatedEnv.Equals("1", StringComparison.OrdinalIgnoreCase)
                || isolatedEnv.Equals("true", StringComparison.OrdinalIgnoreCase)
                || isolatedEnv.Equals("yes", StringComparison.OrdinalIgnoreCase)))
            return true;

        var shareEnv = Environment.GetEnvironmentVariable("GALNOVEX365_MOBILE_SHARE_DESKTOP");
        if (shareEnv is not null
            && (shareEnv.Equals("1", StringComparison.OrdinalIgnoreCase)
                || shareEnv.Equals("true", StringComparison.OrdinalIgnoreCase)
                || shareEnv.Equals("yes", StringComparison.OrdinalIgnoreCase)))
            return false;

        // An explicit false is checked only after the share flag, so both lead to sharing; any
        // other value falls through to the default.
        if (isolatedEnv is not null
            && (isolatedEnv.Equals("0", StringComparison.OrdinalIgnoreCase)
                || isolatedEnv.Equals("false", StringComparison.OrdinalIgnoreCase)
                || isolatedEnv.Equals("no", StringComparison.OrdinalIgnoreCase)))
            return false;

        // Windows con base desktop existente: no aislar por defecto.
        if (OperatingSystem.IsWindows() && Find() is not null)
            return false;

        // Default is isolated whenever there is no Windows desktop database to share.
        return true;
    }
}
