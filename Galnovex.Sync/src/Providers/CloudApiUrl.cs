namespace Galnovex.Sync.Providers;

/// <summary>
/// The cloud APIs' URLs as written where they are used, or the same path on another server when one is set:
/// GALNOVEX365_GOOGLE_API_URL for Google's (www.googleapis.com, oauth2.googleapis.com/tokeninfo, the
/// connectivity probe), GALNOVEX365_GRAPH_API_URL for Microsoft Graph's (e.g. a stand-in on 127.0.0.1).
/// </summary>
internal static class CloudApiUrl
{
    public static string Google(string url) => Rebase(url, "GALNOVEX365_GOOGLE_API_URL");

    public static string Graph(string url) => Rebase(url, "GALNOVEX365_GRAPH_API_URL");

    private static string Rebase(string url, string variable)
    {
        var server = Environment.GetEnvironmentVariable(variable);
        if (string.IsNullOrWhiteSpace(server))
            return url;
        var path = url.IndexOf('/', url.IndexOf("://", StringComparison.Ordinal) + 3);
        return server.Trim().TrimEnd('/') + (path < 0 ? "/" : url[path..]);
    }
}
