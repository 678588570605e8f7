/*
 * Tells desktop route tags from mobile ones and reduces a route to the bare path both forms share.
 */
namespace Galnovex.Application.Navigation;

public static class GalnovexLogicalRoutes
{
    public static bool IsDesktopTag(string? route) =>
        !string.IsNullOrWhiteSpace(route)
        && !route.StartsWith("mobile-", StringComparison.OrdinalIgnoreCase);

    public static string Normalize(string? route)
    {
        var normalized = (route ?? "").Trim();
        if (normalized.Length == 0)
            return normalized;

        // Drops any query text, so "mobile-orders?x=1" becomes "orders".
        var path = normalized.Split('?', 2)[0];
        return path.StartsWith("mobile-", StringComparison.OrdinalIgnoreCase)
            ? path["mobile-".Length..]
            : path;
    }
}
