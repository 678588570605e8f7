using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Updates;

/// <summary>
/// Resolves the URL to use for app updates: Store URL when available, else
/// the backend download URL.
/// </summary>
public static class UpdateUrlResolver
{
    /// <summary>
    /// Priority: 1) DownloadUrl from backend if it's a store URL; 2) configured store URL when platform matches;
    /// 3) DownloadUrl from backend (e.g. github).
    /// </summary>
    public static string? Resolve(AppUpdateRelease release)
    {
        // A null or blank DownloadUrl becomes empty so later checks never see null; the result is
        // null only if no store URL applies.
        var url = (release.DownloadUrl ?? "").Trim();
        if (IsStoreUrl(url))
            return url;

        // Platform matching ignores case and surrounding spaces, so " iOS " counts as "ios"; other
        // platforms skip the configured store links.
        var platform = (release.Platform ?? "").Trim().ToLowerInvariant();
        if (platform == "android")
        {
            var play = UpdateConfig.ResolvePlayStoreUrl();
            if (!string.IsNullOrWhiteSpace(play))
                return play;
        }
        else if (platform == "ios")
        {
            var appStore = UpdateConfig.ResolveAppStoreUrl();
            if (!string.IsNullOrWhiteSpace(appStore))
                return appStore;
        }

        return string.IsNullOrWhiteSpace(url) ? null : url;
    }

    public static bool IsStoreUrl(string? url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u))
            return false;
        var host = u.Host.ToLowerInvariant();
        // The check uses substrings of the host, so a subdomain such as "m.play.google.com" also
        // counts as a store link.
        return host.Contains("play.google.com", StringComparison.Ordinal)
            || host.Contains("apps.apple.com", StringComparison.Ordinal)
            || host.Contains("itunes.apple.com", StringComparison.Ordinal);
    }

    /// <summary>
    /// This mirrors the store choices made by Resolve and must be kept in step with it.
    /// </summary>
    public static bool ShouldUseStore(AppUpdateRelease release)
    {
        var platform = (release.Platform ?? "").Trim().ToLowerInvariant();
        if (platform != "android" && platform != "ios")
            return false;
        if (IsStoreUrl(release.DownloadUrl))
            return true;
        return platform switch
        {
            "android" => !string.IsNullOrWhiteSpace(UpdateConfig.ResolvePlayStoreUrl()),
            "ios" => !string.IsNullOrWhiteSpace(UpdateConfig.ResolveAppStoreUrl()),
            _ => false,
        };
    }
}
