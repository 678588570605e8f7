/*
 * Copies baseUrl from the packaged galnovex-licensing.json into GALNOVEX365_LICENSING_URL, unless
 * that variable already holds a non-blank value. A missing file or a parse error is swallowed and
 * leaves the variable unset.
 */
using System.IO;
using System.Text.Json;

namespace Galnovex.Mobile;

internal static class PackagedLicensingConfig
{
    public static void ApplyIfPresent()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("GALNOVEX365_LICENSING_URL")))
            {
                return;
            }

            using var fileStream = FileSystem.OpenAppPackageFileAsync("galnovex-licensing.json").GetAwaiter().GetResult();
            using var reader = new StreamReader(fileStream);
            using var document = JsonDocument.Parse(reader.ReadToEnd());
            if (document.RootElement.TryGetProperty("baseUrl", out var baseUrl)
                && baseUrl.GetString() is { Length: > 0 } url)
            {
                // Trimming, then stripping trailing slashes and adding one, leaves exactly one
                // trailing slash.
                Environment.SetEnvironmentVariable(
                    "GALNOVEX365_LICENSING_URL",
                    url.Trim().TrimEnd('/') + "/");
            }
        }
        catch
        {
            // Packaged config is optional.
        }
    }
}
