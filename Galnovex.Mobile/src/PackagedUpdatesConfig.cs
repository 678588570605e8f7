/*
 * Copies baseUrl from the packaged galnovex-updates.json into GALNOVEX365_UPDATES_URL, unless that
 * variable already holds a non-blank value. A missing file or bad JSON is swallowed and the
 * variable stays unset.
 */
using System.IO;
using System.Text.Json;

namespace Galnovex.Mobile;

internal static class PackagedUpdatesConfig
{
    public static void ApplyIfPresent()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("GALNOVEX365_UPDATES_URL")))
            {
                return;
            }

            using var fileStream = FileSystem.OpenAppPackageFileAsync("galnovex-updates.json").GetAwaiter().GetResult();
            using var reader = new StreamReader(fileStream);
            using var document = JsonDocument.Parse(reader.ReadToEnd());
            if (document.RootElement.TryGetProperty("baseUrl", out var baseUrl)
                && baseUrl.GetString() is { Length: > 0 } url)
            {
                Environment.SetEnvironmentVariable("GALNOVEX365_UPDATES_URL", url.Trim().TrimEnd('/') + "/");
            }
        }
        catch
        {
            // Packaged config is optional.
        }
    }
}
