/*
 * Finds the update server's base URL, and optional store links, from an environment variable or a
 * JSON file beside the application binaries. Every call reads the sources again; nothing is
 * cached. Read and parse errors in the JSON file are swallowed, so they show up only as an
 * unresolved URL, which ResolveBaseUrl turns into an exception.
 */
using System.Text.Json;

namespace Galnovex.Infrastructure.Updates;

/// <summary>
/// Fuente del servidor de actualizaciones (nube).
/// Orden de resolución: GALNOVEX365_UPDATES_URL → galnovex-updates.json.
/// </summary>
public static class UpdateConfig
{
    /// <summary>URL base obligatoria (env o galnovex-updates.json).</summary>
    public static string ResolveBaseUrl()
    {
        if (TryResolveBaseUrl(out var baseUrl))
            return baseUrl;
        throw new InvalidOperationException(
            "La URL del servidor de actualizaciones no está configurada. Defina GALNOVEX365_UPDATES_URL o empaquete galnovex-updates.json con la propiedad baseUrl.");
    }

    internal static bool TryResolveBaseUrl(out string baseUrl)
    {
        baseUrl = "";
        // A non-blank environment variable always takes precedence over the file.
        var env = Environment.GetEnvironmentVariable("GALNOVEX365_UPDATES_URL");
        if (!string.IsNullOrWhiteSpace(env))
        {
            baseUrl = NormalizeUrl(env!);
            return true;
        }

        var baseDir = AppContext.BaseDirectory;
        // AppContext.BaseDirectory is the application's own folder, not the working directory, so
        // the file must sit next to the binaries.
        var jsonPath = Path.Combine(baseDir, "galnovex-updates.json");
        if (TryReadBaseUrlFromJson(jsonPath, out baseUrl))
            return true;

        return false;
    }

    public static string? ResolvePlayStoreUrl()
        => ReadOptionalUrl("playStoreUrl");

    public static string? ResolveAppStoreUrl()
        => ReadOptionalUrl("appStoreUrl");

    private static string? ReadOptionalUrl(string property)
    {
        try
        {
            var jsonPath = Path.Combine(AppContext.BaseDirectory, "galnovex-updates.json");
            if (!File.Exists(jsonPath))
                return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(jsonPath));
            // A missing property, null, an empty string, or a non-string value all give null; a
            // non-string value makes GetString throw, and the catch absorbs it. Store links are
            // trimmed but not normalised the way the base URL is.
            if (doc.RootElement.TryGetProperty(property, out var el)
                && el.GetString() is { Length: > 0 } raw)
            {
                return raw.Trim();
            }
        }
        catch
        {
            // opcional
        }

        return null;
    }

    private static bool TryReadBaseUrlFromJson(string jsonPath, out string baseUrl)
    {
        baseUrl = "";
        try
        {
            if (!File.Exists(jsonPath))
                return false;
            using var doc = JsonDocument.Parse(File.ReadAllText(jsonPath));
            // As with the store links, a non-string baseUrl throws inside the try and is treated
            // as not configured.
            if (doc.RootElement.TryGetProperty("baseUrl", out var urlEl)
                && urlEl.GetString() is { Length: > 0 } raw)
            {
                baseUrl = NormalizeUrl(raw);
                return true;
            }
        }
        catch
        {
            // Silent: fallback
        }

        return false;
    }

    private static string NormalizeUrl(string url)
        => url.Trim().TrimEnd('/') + "/";
}
