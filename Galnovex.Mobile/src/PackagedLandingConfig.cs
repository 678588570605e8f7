/*
 * Loads optional landing settings from the packaged galnovex-landing.json into process environment
 * variables: baseUrl, mobileApiKey and playProductId each go into their own variable when present
 * and non-empty. A missing file or bad JSON is swallowed and leaves the variables unset.
 * ResolveProductId reads the product id variable back and falls back to a fixed default, so it
 * sees the packaged value only if ApplyIfPresent ran first.
 */
using System.IO;
using System.Text.Json;

namespace Galnovex.Mobile;

internal static class PackagedLandingConfig
{
    public static void ApplyIfPresent()
    {
        try
        {
            // Only the URL variable is checked, so when it is already set none of the three
            // packaged values are applied.
            if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("GALNOVEX365_LANDING_URL")))
            {
                return;
            }

            using var fileStream = FileSystem.OpenAppPackageFileAsync("galnovex-landing.json").GetAwaiter().GetResult();
            using var reader = new StreamReader(fileStream);
            using var document = JsonDocument.Parse(reader.ReadToEnd());
            if (document.RootElement.TryGetProperty("baseUrl", out var baseUrl)
                && baseUrl.GetString() is { Length: > 0 } url)
            {
                Environment.SetEnvironmentVariable("GALNOVEX365_LANDING_URL", url.Trim().TrimEnd('/') + "/");
            }

            if (document.RootElement.TryGetProperty("mobileApiKey", out var mobileApiKey)
                && mobileApiKey.GetString() is { Length: > 0 } apiKey)
            {
                Environment.SetEnvironmentVariable("GALNOVEX365_LANDING_MOBILE_KEY", apiKey.Trim());
            }

            if (document.RootElement.TryGetProperty("playProductId", out var productId)
                && productId.GetString() is { Length: > 0 } playProductId)
            {
                Environment.SetEnvironmentVariable("GALNOVEX365_PLAY_PRODUCT_ID", playProductId.Trim());
            }
        }
        catch
        {
            // Packaged config is optional.
        }
    }

    public static string ResolveProductId()
        => Environment.GetEnvironmentVariable("GALNOVEX365_PLAY_PRODUCT_ID") ?? "galnovex365_desktop_license";

    public static string ResolvePackageName()
        => "com.galnovex365.mobile";
}
