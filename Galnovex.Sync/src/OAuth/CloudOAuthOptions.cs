using System.Text.Json;

namespace Galnovex.Sync.OAuth;

/// <summary>
/// OAuth client settings per provider, read from galnovex-sync.json (the file named by
/// GALNOVEX365_OAUTH_CONFIG, else beside the app) and then from environment variables of the same
/// names (GOOGLE_DRIVE_CLIENT_ID, ONEDRIVE_CLIENT_ID, …). Endpoints default to the providers' own.
/// </summary>
public sealed class CloudOAuthOptions
{
    private readonly Dictionary<string, string> _file;

    /// <summary>Loads the configuration file once, if any.</summary>
    public CloudOAuthOptions()
    {
        var path = Environment.GetEnvironmentVariable("GALNOVEX365_OAUTH_CONFIG");
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            path = Path.Combine(AppContext.BaseDirectory, "galnovex-sync.json");
        _file = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (!File.Exists(path)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            foreach (var p in doc.RootElement.EnumerateObject())
                if (p.Value.ValueKind == JsonValueKind.String) _file[p.Name] = p.Value.GetString()!;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable file leaves only the environment variables.
        }
    }

    /// <summary>Definition for "google_drive" or "onedrive"; null when no client id is configured.</summary>
    public ProviderOAuthDefinition? Resolve(string provider)
    {
        var (prefix, authorize, token, scopes, google) = provider switch
        {
            "google_drive" => ("GOOGLE_DRIVE", "https://accounts.google.com/o/oauth2/v2/auth", "https://oauth2.googleapis.com/token",
                new[] { "https://www.googleapis.com/auth/drive.file", "openid", "email" }, true),
            "onedrive" => ("ONEDRIVE", "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
                "https://login.microsoftonline.com/common/oauth2/v2.0/token",
                new[] { "Files.ReadWrite", "User.Read", "offline_access" }, false),
            _ => (null, "", "", Array.Empty<string>(), false)
        };
        if (prefix is null) return null;
        var clientId = Read(prefix + "_CLIENT_ID");
        if (string.IsNullOrWhiteSpace(clientId)) return null;
        return new ProviderOAuthDefinition
        {
            ClientId = clientId,
            ClientSecret = Read(prefix + "_CLIENT_SECRET"),
            AuthorizeUrl = Read(prefix + "_AUTHORIZE_URL") ?? authorize,
            TokenUrl = Read(prefix + "_TOKEN_URL") ?? token,
            Scopes = scopes,
            GoogleStyleAccessType = google
        };
    }

    private string? Read(string key)
    {
        var value = _file.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v) ? v : Environment.GetEnvironmentVariable(key);
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
