/*
 * Keeps local project files in step with Google Drive through its REST API: it uploads, downloads,
 * lists, deletes, checks the connection and reads the storage quota. Each public method first
 * refreshes the OAuth token on the shared connection state, then builds an HTTP client carrying
 * that token. An upload first looks for an existing remote file by name and ownership mark and
 * overwrites it in place. If no file is found, or access to the found file is refused, it starts a
 * new resumable upload. Error responses become InvalidOperationException messages containing the
 * HTTP code, and the upload path's catch filters look for that code in the message text.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Sync.OAuth;

namespace Galnovex.Sync.Providers;

public sealed class GoogleDriveStorageProvider : ICloudStorageProvider
{
    private readonly IHttpClientFactory _httpFactory;
    private readonly CloudOAuthClient _oauth;
    private readonly ICloudSyncStore _store;

    public string Key => "google_drive";

    public GoogleDriveStorageProvider(IHttpClientFactory httpFactory, CloudOAuthClient oauth, ICloudSyncStore store)
    {
        _httpFactory = httpFactory;
        _oauth = oauth;
        _store = store;
    }

    /// <summary>
    /// Returns false on any exception, including a failed token refresh or a cancellation, so
    /// callers never see an exception here. Success only means the about endpoint answered with a
    /// 2xx status.
    /// </summary>
    public async Task<bool> TestConnectionAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        try
        {
            await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
            var client = Client(connection);
            using var response = await client.GetAsync(
                CloudApiUrl.Google("https://www.googleapis.com/drive/v3/about?fields=user,storageQuota"),
                ct).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<CloudUploadResult> UploadAsync(
        CloudConnectionState connection,
        string localPath,
        string remoteName,
        CancellationToken ct = default)
    {
        // The refresh must come before Client, because Client copies connection.AccessToken into
        // the header when the client is created.
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        var client = Client(connection);
        // The checksum is computed once from the local file and returned unchanged by both the
        // overwrite path and the resumable path.
        var checksum = ComputeSha256(localPath);

        // A hit found here is also tagged with the ownership mark as a side effect, so later
        // lookups match the first query.
        var existingId = await FindOwnedFileIdAsync(client, connection, remoteName, ct).ConfigureAwait(false);

        // An existing file is overwritten with a media-only PATCH, which keeps its remote id and
        // leaves its name and parents as they are.
        if (!string.IsNullOrEmpty(existingId))
        {
            try
            {
                await using var stream = File.OpenRead(localPath);
                using var content = new StreamContent(stream);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                using var patch = await client.PatchAsync(
                    CloudApiUrl.Google("https://www.googleapis.com/upload/drive/v3/files/" + existingId + "?uploadType=media&fields=id,size"),
                    content,
                    ct).ConfigureAwait(false);
                // On a non-2xx status this throws a message containing "HTTP 403" for forbidden
                // responses. The catch filter below uses that text to fall through to a fresh
                // upload.
                await EnsureDriveSuccessAsync(patch, "actualizar archivo en Google Drive", ct).ConfigureAwait(false);
                var responseJson = await patch.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                using var doc = JsonDocument.Parse(responseJson);
                // If the response has no id, or the id is null, the id found by the lookup is used
                // instead.
                var fileId = doc.RootElement.TryGetProperty("id", out var id)
                    ? id.GetString() ?? existingId
                    : existingId;
                var streamSize = ParseSize(doc.RootElement);
                // The size reported by Drive wins. The local file length is only used when the
                // response has no usable size field.
                var size = streamSize.HasValue ? streamSize.Value : new FileInfo(localPath).Length;
                return new CloudUploadResult(fileId, size, checksum);
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("403", StringComparison.Ordinal))
            {
                // Sin acceso al archivo existente: se sube como archivo nuevo.
            }
        }

        // Reached when no file was found, or when the overwrite was refused with 403.
        try
        {
            return await UploadResumableAsync(client, connection, localPath, remoteName, checksum, allowParent: true, ct)
                .ConfigureAwait(false);
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("403", StringComparison.Ordinal) && connection.Settings.ContainsKey("folder_id"))
        {
            // Removing folder_id changes the shared connection's Settings, so later calls on this
            // connection also skip the folder. The retry then uploads without a parent, which
            // places the file in the Drive root.
            connection.Settings.Remove("folder_id");
            return await UploadResumableAsync(client, connection, localPath, remoteName, checksum, allowParent: false, ct)
                .ConfigureAwait(false);
        }
    }

    public async Task DownloadAsync(
        CloudConnectionState connection,
        string remoteId,
        string localPath,
        CancellationToken ct = default)
    {
        // Token refresh must happen before the client copies the access token.
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        var client = Client(connection);
        using var response = await client.GetAsync(
            CloudApiUrl.Google($"https://www.googleapis.com/drive/v3/files/{remoteId}?alt=media"),
            ct).ConfigureAwait(false);
        // The exception includes up to 300 characters of the response body as diagnostic detail.
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            throw new InvalidOperationException($"El proveedor rechazó la descarga (HTTP {(int)response.StatusCode}). {Truncate(body)}");
        }

        // GetDirectoryName returns empty or null for a bare file name, so no directory is created
        // in that case.
        var directory = Path.GetDirectoryName(localPath);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        // File.Create truncates any existing file at localPath before the response body is
        // streamed into it.
        await using var fileStream = File.Create(localPath);
        await response.Content.CopyToAsync(fileStream, ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<CloudRemoteVersion>> ListVersionsAsync(
        CloudConnectionState connection,
        CancellationToken ct = default)
    {
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        var client = Client(connection);
        // Matches non-trashed files whose names contain any of the listed extensions, anywhere in
        // the user's drive and not just the configured folder.
        const string query = "trashed = false and (" +
                             "name contains '.p365' or name contains '.p365cloud' or name contains '.p365backup'" +
                             ")";
        // Only one page of up to 100 results is requested, newest modification first; no
        // continuation token is followed.
        var url = "https://www.googleapis.com/drive/v3/files?q=" +
                  Uri.EscapeDataString(query) +
                  "&fields=" + Uri.EscapeDataString("files(id,name,size,modifiedTime,createdTime)") +
                  "&orderBy=modifiedTime%20desc&pageSize=100&spaces=drive&corpora=user&includeItemsFromAllDrives=true&supportsAllDrives=true";
        using var response = await client.GetAsync(CloudApiUrl.Google(url), ct).ConfigureAwait(false);
        await EnsureDriveSuccessAsync(response, "listar versiones en Google Drive", ct).ConfigureAwait(false);

        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        var versions = new List<CloudRemoteVersion>();
        if (document.RootElement.TryGetProperty("files", out var filesElement) &&
            filesElement.ValueKind == JsonValueKind.Array)
        {
            foreach (var element in filesElement.EnumerateArray())
            {
                // A missing name becomes an empty string, and a missing or unparseable size
                // becomes 0.
                var id = element.GetProperty("id").GetString() ?? "";
                var name = element.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "";
                var size = ParseSize(element) ?? 0;
                DateTimeOffset? modified = null;
                // modifiedTime takes precedence, and createdTime is only read when modifiedTime is
                // absent. If the chosen text does not parse, the version is added with a null
                // timestamp.
                var timestamp = element.TryGetProperty("modifiedTime", out var modifiedElement)
                    ? modifiedElement.GetString()
                    : element.TryGetProperty("createdTime", out var createdElement)
                        ? createdElement.GetString()
                        : null;
                if (!string.IsNullOrEmpty(timestamp) &&
                    DateTimeOffset.TryParse(timestamp, out var parsed))
                    modified = parsed;
                versions.Add(new CloudRemoteVersion(id, name, size, modified));
            }
        }

        return versions;
    }

    public async Task DeleteAsync(CloudConnectionState connection, string remoteId, CancellationToken ct = default)
    {
        await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
        var client = Client(connection);
        using var response = await client.DeleteAsync(
            CloudApiUrl.Google($"https://www.googleapis.com/drive/v3/files/{remoteId}"),
            ct).ConfigureAwait(false);
        // Any non-success status throws a generic message without the response body.
        if (!response.IsSuccessStatusCode && response.StatusCode != System.Net.HttpStatusCode.NoContent)
            throw new InvalidOperationException("No se pudo eliminar la versión remota.");
    }

    /// <summary>
    /// Never throws: a failed refresh, an HTTP error, a missing storageQuota or a malformed body
    /// all return a quota with both values null.
    /// </summary>
    public async Task<CloudQuota> QuotaAsync(CloudConnectionState connection, CancellationToken ct = default)
    {
        try
        {
            await OAuthConnectionTokenHelper.EnsureFreshAsync(connection, _oauth, _store, ct).ConfigureAwait(false);
            var client = Client(connection);
            using var response = await client.GetAsync(
                CloudApiUrl.Google("https://www.googleapis.com/drive/v3/about?fields=storageQuota"),
                ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return new CloudQuota(null, null);

            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            if (!doc.RootElement.TryGetProperty("storageQuota", out var quota))
                return new CloudQuota(null, null);

            // Drive sends these counts as JSON strings. If a field is absent or not numeric text,
            // that value alone stays null, so a quota can have usage but no limit.
            long? used = quota.TryGetProperty("usage", out var usedEl) && long.TryParse(usedEl.GetString(), out var u)
                ? u
                : null;
            long? limit = quota.TryGetProperty("limit", out var limitEl) && long.TryParse(limitEl.GetString(), out var l)
                ? l
                : null;
            return new CloudQuota(used, limit);
        }
        catch (Exception)
        {
            return new CloudQuota(null, null);
        }
    }

    /// <summary>
    /// Two-step resumable upload. A POST sends the metadata and receives a session URL in the
    /// Location header, then a single PUT sends the whole file to that URL.
    /// </summary>
    private static async Task<CloudUploadResult> UploadResumableAsync(
        HttpClient client,
        CloudConnectionState connection,
        string localPath,
        string remoteName,
        string checksum,
        bool allowParent,
        CancellationToken ct)
    {
        var fileInfo = new FileInfo(localPath);
        // The appProperties entry is the ownership mark that FindOwnedFileIdAsync searches for
        // first.
        var metadata = new Dictionary<string, object?>
        {
            ["name"] = remoteName,
            // Marca propietaria: permite encontrar el archivo aunque la carpeta padre pierda acceso.
            ["appProperties"] = new Dictionary<string, string> { ["galnovex365"] = "project" }
        };
        // The parent is set only when allowed and folder_id holds a non-empty value; otherwise
        // Drive places the file in the root.
        if (allowParent && connection.Settings.TryGetValue("folder_id", out var folderId) && !string.IsNullOrEmpty(folderId))
            metadata["parents"] = new[] { folderId };

        using var init = new HttpRequestMessage(
            HttpMethod.Post,
            CloudApiUrl.Google("https://www.googleapis.com/upload/drive/v3/files?uploadType=resumable&fields=id,size"))
        {
            Content = new StringContent(JsonSerializer.Serialize(metadata), System.Text.Encoding.UTF8, "application/json")
        };
        // These headers tell Drive the type and byte length of the content the later PUT will
        // send.
        init.Headers.TryAddWithoutValidation("X-Upload-Content-Type", "application/octet-stream");
        init.Headers.TryAddWithoutValidation("X-Upload-Content-Length", fileInfo.Length.ToString());

        using var initResponse = await client.SendAsync(init, ct).ConfigureAwait(false);
        await EnsureDriveSuccessAsync(initResponse, "iniciar subida resumible a Google Drive", ct).ConfigureAwait(false);
        if (initResponse.Headers.Location is null)
        {
            throw new InvalidOperationException("Google Drive no devolvió la URL de subida resumible.");
        }

        await using var fileStream = File.OpenRead(localPath);
        using var content = new StreamContent(fileStream);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        // The length is set explicitly from the FileInfo taken before the POST, so the PUT
        // declares the same size announced in X-Upload-Content-Length.
        content.Headers.ContentLength = fileInfo.Length;
        using var uploadRequest = new HttpRequestMessage(HttpMethod.Put, initResponse.Headers.Location)
        {
            Content = content
        };

        using var response = await client.SendAsync(uploadRequest, ct).ConfigureAwait(false);
        await EnsureDriveSuccessAsync(response, "subir archivo a Google Drive", ct).ConfigureAwait(false);
        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));

        // Unlike the overwrite path, there is no fallback id here. A response without an id throws
        // KeyNotFoundException from GetProperty, and a null id throws the explicit exception.
        var fileId = document.RootElement.GetProperty("id").GetString()
                     ?? throw new InvalidOperationException("Google Drive no devolvió el id del archivo subido.");
        var size = ParseSize(document.RootElement) ?? fileInfo.Length;
        return new CloudUploadResult(fileId, size, checksum);
    }

    /// <summary>
    /// Busca por nombre el archivo remoto de este proyecto.
    /// Prioridad: marca propietaria en la carpeta, marca propietaria, nombre en la carpeta, solo nombre.
    /// </summary>
    private async Task<string?> FindOwnedFileIdAsync(
        HttpClient client,
        CloudConnectionState connection,
        string name,
        CancellationToken ct)
    {
        // Backslashes are escaped before quotes so the backslashes added for quotes are not
        // doubled again. For example, a'b becomes a\'b inside the single-quoted query literal.
        var escapedName = name.Replace("\\", "\\\\").Replace("'", "\\'");
        var folderId = connection.Settings.TryGetValue("folder_id", out var fid) && !string.IsNullOrEmpty(fid)
            ? fid.Replace("\\", "\\\\").Replace("'", "\\'")
            : null;

        // The queries are ordered from most to least specific. Without a folder id, the first
        // query equals the second and the third equals the fourth, and the tried set skips those
        // repeats, so only two requests are made.
        var queries = new[]
        {
            $"trashed = false and name = '{escapedName}' and appProperties has {{ key='galnovex365' and value='project' }}" +
            (folderId is null ? "" : $" and '{folderId}' in parents"),
            $"trashed = false and name = '{escapedName}' and appProperties has {{ key='galnovex365' and value='project' }}",
            $"trashed = false and name = '{escapedName}'" +
            (folderId is null ? "" : $" and '{folderId}' in parents"),
            $"trashed = false and name = '{escapedName}'"
        };

        var tried = new HashSet<string>(StringComparer.Ordinal);
        foreach (var q in queries)
        {
            if (!tried.Add(q))
                continue;
            // A failed or empty query does not throw; the loop simply moves on to the next,
            // broader query.
            var id = await QueryFirstFileIdAsync(client, q, ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(id))
                continue;
            // Marca el archivo para que búsquedas futuras lo encuentren por la marca.
            await TryTagFileAsync(client, id, ct).ConfigureAwait(false);
            return id;
        }

        return null;
    }

    /// <summary>
    /// Asks for a single result ordered by newest modification, so when several files match, the
    /// most recently modified one wins. A non-2xx status yields null instead of an exception.
    /// </summary>
    private static async Task<string?> QueryFirstFileIdAsync(
        HttpClient client,
        string query,
        CancellationToken ct)
    {
        var url = "https://www.googleapis.com/drive/v3/files?q=" +
                  Uri.EscapeDataString(query) +
                  "&fields=" + Uri.EscapeDataString("files(id,name,modifiedTime)") +
                  "&orderBy=modifiedTime%20desc&pageSize=1&spaces=drive&corpora=user&includeItemsFromAllDrives=true&supportsAllDrives=true";
        using var response = await client.GetAsync(CloudApiUrl.Google(url), ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            return null;
        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        if (document.RootElement.TryGetProperty("files", out var filesElement) &&
            filesElement.ValueKind == JsonValueKind.Array &&
            filesElement.GetArrayLength() > 0)
        {
            return filesElement[0].GetProperty("id").GetString();
        }

        return null;
    }

    /// <summary>
    /// Adds the ownership mark through a metadata-only PATCH. The response status is not inspected,
    /// and every exception, cancellation included, is swallowed.
    /// </summary>
    private static async Task TryTagFileAsync(HttpClient client, string fileId, CancellationToken ct)
    {
        try
        {
            var content = JsonSerializer.Serialize(new
            {
                appProperties = new Dictionary<string, string> { ["galnovex365"] = "project" }
            });
            using var request = new HttpRequestMessage(
                HttpMethod.Patch,
                CloudApiUrl.Google("https://www.googleapis.com/drive/v3/files/" + Uri.EscapeDataString(fileId) + "?fields=id"));
            request.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
            using var response = await client.SendAsync(request, ct).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // La marca es best-effort: la búsqueda por nombre sigue funcionando sin ella.
        }
    }

    /// <summary>
    /// Returns quietly on 2xx statuses. Otherwise it throws an InvalidOperationException whose
    /// message carries the action, the numeric status and Google's error text.
    /// </summary>
    private static async Task EnsureDriveSuccessAsync(
        HttpResponseMessage response,
        string action,
        CancellationToken ct)
    {
        if (response.IsSuccessStatusCode)
            return;

        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        var detail = ExtractGoogleError(body);
        var code = (int)response.StatusCode;
        // Only a 403 gets the extra guidance, and the "HTTP 403" text in the message is what
        // UploadAsync's catch filters match on.
        var hint = code == 403
            ? " Comprueba que la API de Google Drive esté habilitada en Google Cloud y vuelve a conectar la cuenta (permisos drive.file)."
            : "";
        throw new InvalidOperationException($"Google Drive rechazó {action} (HTTP {code}): {detail}.{hint}");
    }

    /// <summary>
    /// Pulls error.message out of a Google JSON error body. Any other shape, or a body that is not
    /// JSON, falls back to the truncated raw text.
    /// </summary>
    private static string ExtractGoogleError(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            if (document.RootElement.TryGetProperty("error", out var errorElement) &&
                errorElement.TryGetProperty("message", out var messageElement) &&
                messageElement.ValueKind == JsonValueKind.String)
            {
                return messageElement.GetString() ?? Truncate(body);
            }
        }
        catch (JsonException)
        {
            // El cuerpo no es JSON (HTML, texto): cae al truncado.
        }

        return Truncate(body);
    }

    /// <summary>
    /// Blank or null input gives a fixed placeholder. Otherwise the first 300 characters are kept,
    /// so a 1000-character body becomes 300 characters and a 50-character body is returned whole.
    /// </summary>
    private static string Truncate(string? s) =>
        string.IsNullOrWhiteSpace(s) ? "(sin detalle)" : s[..Math.Min(300, s.Length)];

    /// <summary>
    /// Accepts size either as a numeric string such as "2048", which yields 2048, or as a JSON
    /// number. It returns null when the field is missing, is another kind, or is a string that does
    /// not parse.
    /// </summary>
    private static long? ParseSize(JsonElement element)
    {
        if (!element.TryGetProperty("size", out var sizeElement))
            return null;

        switch (sizeElement.ValueKind)
        {
            case JsonValueKind.String when long.TryParse(sizeElement.GetString(), out var value):
                return value;
            case JsonValueKind.Number:
                // GetInt64 throws if the number has a fraction or does not fit in a long.
                return sizeElement.GetInt64();
            default:
                return null;
        }
    }

    /// <summary>
    /// Creates a new client from the named factory on every call. The three-minute timeout covers
    /// the whole request, including a full-file upload body. The bearer token is captured when the
    /// client is created, so a refresh after this call is not seen by this client.
    /// </summary>
    private HttpClient Client(CloudConnectionState connection)
    {
        var client = _httpFactory.CreateClient(nameof(GoogleDriveStorageProvider));
        client.Timeout = TimeSpan.FromMinutes(3);
        client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", connection.AccessToken);
        return client;
    }

    private static string ComputeSha256(string path)
    {
        using var sha = SHA256.Create();
        using var stream = File.OpenRead(path);
        // Hashes the whole file and returns 64 lowercase hex characters.
        return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
    }
}
