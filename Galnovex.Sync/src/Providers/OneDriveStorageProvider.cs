/*
 * Stores project files in a OneDrive folder through Microsoft Graph and reports back item ids,
 * sizes, hashes, listings and quota. Each public operation first awaits
 * OAuthConnectionTokenHelper.EnsureFreshAsync with the shared OAuth client and sync store. Only
 * after that does it build an HttpClient carrying connection.AccessToken as a bearer header, so
 * that order must be kept. Uploads and listings address items by a path built from the
 * connection's remote folder, while downloads and deletes use the Graph item id those calls
 * return. TestConnectionAsync and QuotaAsync turn any failure into a neutral result instead of
 * throwing.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Sync.OAuth;

namespace Galnovex.Sync.Providers;

/// <summary>
/// Proveedor OneDrive basado en OAuth y Microsoft Graph.
/// </summary>
public sealed class OneDriveStorageProvider : ICloudStorageProvider
{
    /// <summary>
    /// _oauth and _store are only passed on to EnsureFreshAsync, and _httpFactory supplies a new
    /// client for every request.
    /// </summary>
    private readonly IHttpClientFactory _httpFactory;
    private readonly CloudOAuthClient _oauth;
    private readonly ICloudSyncStore _store;
    public string Key => "onedrive";

    public OneDriveStorageProvider(IHttpClientFactory httpFactory, CloudOAuthClient oauth, ICloudSyncStore store)
    {
        _httpFactory = httpFactory;
        _oauth = oauth;
        _store = store;
    }

    /// <summary>
    /// Returns true only when both the token step and a GET of the user's drive succeed; any
    /// exception, including cancellation, yields false.
    /// </summary>
    public async Task<bool> TestConnectionAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        try
        {
            await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
            using var response = await Client(connection).GetAsync(CloudApiUrl.Graph("https://graph.microsoft.com/v1.0/me/drive"), ct).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public async Task<CloudUploadResult> UploadAsync(CloudConnectionState connection, string localPath, string remoteName, CancellationToken ct = default)
    {
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        // Example: folder "Backups" and name "plan v2.p365" give "Backups/plan%20v2.p365".
        var remotePath = EncodePath(Folder(connection) + "/" + remoteName);
        await using var stream = File.OpenRead(localPath);
        using var content = new StreamContent(stream);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        using var response = await Client(connection).PutAsync(CloudApiUrl.Graph($"https://graph.microsoft.com/v1.0/me/drive/root:/{remotePath}:/content"), content, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        // The id is required, and a response without it throws; this is the id DownloadAsync and
        // DeleteAsync later expect.
        var id = json.RootElement.GetProperty("id").GetString()!;
        // Falls back to the local file length when Graph omits size or sends a non-number.
        var size = json.RootElement.TryGetProperty("size", out var e) && e.ValueKind == JsonValueKind.Number ? e.GetInt64() : new FileInfo(localPath).Length;
        // The hash is computed by reading the local file a second time, not from the uploaded
        // content.
        return new(id, size, ComputeSha256(localPath));
    }

    public async Task DownloadAsync(CloudConnectionState connection, string remoteId, string localPath, CancellationToken ct = default)
    {
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        using var response = await Client(connection).GetAsync(CloudApiUrl.Graph($"https://graph.microsoft.com/v1.0/me/drive/items/{remoteId}/content"), ct).ConfigureAwait(false);
        // Throws before localPath is touched, so an existing file there survives a rejected
        // download.
        if (!response.IsSuccessStatusCode) throw new InvalidOperationException($"El proveedor rechazó la descarga (HTTP {(int)response.StatusCode}).");
        // GetDirectoryName is empty for a bare file name, and then no directory is created.
        var folder = Path.GetDirectoryName(localPath); if(!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        // File.Create truncates any existing file at this path.
        await using var file = File.Create(localPath);
        await response.Content.CopyToAsync(file, ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<CloudRemoteVersion>> ListVersionsAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        var remoteFolder = EncodePath(Folder(connection));
        using var response = await Client(connection).GetAsync(CloudApiUrl.Graph($"https://graph.microsoft.com/v1.0/me/drive/root:/{remoteFolder}:/children"), ct).ConfigureAwait(false);
        // A missing folder is reported as having no versions rather than as an error.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return Array.Empty<CloudRemoteVersion>();
        response.EnsureSuccessStatusCode();
        using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        var values = new List<CloudRemoteVersion>();
        if (json.RootElement.TryGetProperty("value", out var items) && items.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in items.EnumerateArray())
            {
                // Items without a name become "" and are dropped by the extension filter.
                var name = item.TryGetProperty("name", out var nameNode) ? nameNode.GetString() ?? "" : "";
                if (!IsProjectCloudFile(name)) continue;
                var id = item.GetProperty("id").GetString() ?? "";
                // An absent or non-numeric size is reported as 0.
                var size = item.TryGetProperty("size", out var sizeNode) && sizeNode.ValueKind == JsonValueKind.Number ? sizeNode.GetInt64() : 0L;
                DateTimeOffset? modified = null;
                // modified stays null unless the field is a string that DateTimeOffset.TryParse
                // accepts.
                if (item.TryGetProperty("lastModifiedDateTime", out var modifiedNode) && modifiedNode.ValueKind == JsonValueKind.String && DateTimeOffset.TryParse(modifiedNode.GetString(), out var parsed)) modified = parsed;
                values.Add(new CloudRemoteVersion(id, name, size, modified));
            }
        }
        return values;
    }

    public async Task DeleteAsync(CloudConnectionState connection, string remoteId, CancellationToken ct = default)
    {
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        using var response = await Client(connection).DeleteAsync(CloudApiUrl.Graph($"https://graph.microsoft.com/v1.0/me/drive/items/{remoteId}"), ct).ConfigureAwait(false);
        // Any non-success status throws, and the message omits the status code.
        if (!response.IsSuccessStatusCode && response.StatusCode != System.Net.HttpStatusCode.NoContent) throw new InvalidOperationException("No se pudo eliminar la versión remota.");
    }

    public async Task<CloudQuota> QuotaAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        // Token, network, HTTP and JSON failures all reach the catch below, which returns null for
        // both used and total.
        try
        {
            await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
            using var response = await Client(connection).GetAsync(CloudApiUrl.Graph("https://graph.microsoft.com/v1.0/me/drive"), ct).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            if (!json.RootElement.TryGetProperty("quota", out var q)) return new(null, null);
            // Each field is read separately, so one can be null while the other is set.
            long? used = q.TryGetProperty("used", out var u) && u.ValueKind == JsonValueKind.Number ? u.GetInt64() : null;
            long? total = q.TryGetProperty("total", out var t) && t.ValueKind == JsonValueKind.Number ? t.GetInt64() : null;
            return new(used, total);
        }
        catch { return new(null, null); }
    }

    /// <summary>
    /// A blank folder falls back to "Proyecto365"; otherwise outer slashes are trimmed, so
    /// "/Backups/" becomes "Backups", while inner slashes remain subfolders.
    /// </summary>
    private static string Folder(CloudConnectionState connection) => string.IsNullOrWhiteSpace(connection.RemoteFolder) ? "Proyecto365" : connection.RemoteFolder.Trim('/');
    /// <summary>
    /// Each '/'-separated segment is escaped on its own, so the separators survive while a space
    /// becomes %20 and '#' becomes %23.
    /// </summary>
    private static string EncodePath(string path) => string.Join('/', path.Split('/').Select(Uri.EscapeDataString));
    private static bool IsProjectCloudFile(string name)
    {
        // Lowercasing first makes the check case-insensitive: "Plan.P365" matches, but
        // "plan.p365.tmp" does not.
        var lower = name.ToLowerInvariant();
        return lower.EndsWith(".p365", StringComparison.Ordinal) || lower.EndsWith(".p365cloud", StringComparison.Ordinal) || lower.EndsWith(".p365backup", StringComparison.Ordinal);
    }
    private HttpClient Client(CloudConnectionState connection)
    {
        var client = _httpFactory.CreateClient(nameof(OneDriveStorageProvider));
        // The limit applies per request, and because GetAsync buffers the whole body by default, a
        // download must finish within 180 seconds.
        client.Timeout = TimeSpan.FromSeconds(180);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", connection.AccessToken);
        return client;
    }
    /// <summary>
    /// Returns 64 lowercase hex characters.
    /// </summary>
    private static string ComputeSha256(string path) { using var sha = SHA256.Create(); using var stream = File.OpenRead(path); return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant(); }
}
