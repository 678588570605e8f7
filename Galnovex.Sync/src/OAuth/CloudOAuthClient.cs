/*
 * Runs an interactive OAuth 2.0 authorization-code flow with PKCE and then prepares the signed-in
 * cloud account. AuthorizeInteractiveAsync opens the provider's consent page, either through an
 * injected browser bridge or through a local loopback listener plus the system browser. It then
 * checks the callback, exchanges the code for tokens, and optionally confirms the Google Drive
 * scope. It also reads the account's email and finds or creates the project folder, returning all
 * three results together. RefreshAsync later trades a stored refresh token for a new access token.
 * Every HTTP call goes through the same named client from the factory, and error bodies are
 * shortened before being put into exception messages.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Sync.Providers;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Galnovex.Sync.OAuth;

/// <summary>
/// Cliente OAuth 2.0 + PKCE para flujos interactivos contra proveedores cloud.
/// </summary>
public sealed class CloudOAuthClient
{
    /// <summary>
    /// Every request uses the named client "CloudOAuthClient". Some methods set bearer headers or
    /// timeouts on the instance they get, so each method asks the factory for its own client
    /// instead of sharing one.
    /// </summary>
    private readonly IHttpClientFactory _httpFactory;
    private readonly CloudOAuthOptions _options;
    private readonly ILogger<CloudOAuthClient> _logger;
    /// <summary>
    /// Optional. When it is null, AuthorizeInteractiveAsync uses the loopback listener and the
    /// system browser instead of the bridge.
    /// </summary>
    private readonly ICloudOAuthBrowserBridge? _browserBridge;

    public CloudOAuthClient(
        IHttpClientFactory httpFactory,
        CloudOAuthOptions options,
        ILogger<CloudOAuthClient> logger,
        ICloudOAuthBrowserBridge? browserBridge = null)
    {
        _httpFactory = httpFactory;
        _options = options;
        _logger = logger;
        _browserBridge = browserBridge;
    }

    /// <summary>
    /// Returns null when the options hold no usable definition for the provider. Both public flows
    /// turn that null into an InvalidOperationException with different wording.
    /// </summary>
    public ProviderOAuthDefinition? Resolve(string provider) => _options.Resolve(provider);

    /// <summary>
    /// Abre el navegador, captura el código de autorización y lo intercambia por tokens.
    /// </summary>
    public async Task<(OAuthTokenResult Tokens, string? AccountIdentifier, IReadOnlyDictionary<string, string> ProviderData)> AuthorizeInteractiveAsync(
        string provider,
        CancellationToken ct = default)
    {
        var definition = Resolve(provider)
            ?? throw new InvalidOperationException(
                "La sincronización cloud no está disponible en esta instalación. Faltan las credenciales OAuth del desarrollador.");

        _logger.LogInformation(
            "SyncPhase:Inicio OAuth provider={Provider} clientIdPrefix={ClientId}",
            provider,
            TruncateId(definition.ClientId));

        // The state is 24 random bytes, which gives 48 hex characters, and is compared with the
        // callback's state later. The verifier is 48 bytes, which gives 96 hex characters; it
        // stays local and is only sent in the token exchange.
        var state = RandomToken(24);
        var verifier = RandomToken(48);
        // Only the S256 hash of the verifier goes into the browser URL, so a code intercepted
        // there cannot be redeemed without the verifier.
        var challenge = Challenge(verifier);
        string redirectUri;
        OAuthCallbackResult callback;

        // The redirect URI must be known before the authorize URL is built, because the same value
        // has to be sent again in ExchangeCodeAsync.
        if (_browserBridge is not null)
        {
            // Bridge al navegador seguro del sistema.
            redirectUri = _browserBridge.RedirectUri;
            var authorizeUrl = BuildAuthorizeUrl(definition, redirectUri, state, challenge);
            _logger.LogInformation("SyncPhase:WebAuthenticator redirectUri={RedirectUri}", redirectUri);
            try
            {
                // The bridge returns code, state and error fields, which are copied into the same
                // OAuthCallbackResult shape the loopback path produces, so the checks below serve
                // both paths.
                var data = await _browserBridge.AuthenticateAsync(authorizeUrl, ct).ConfigureAwait(true);
                callback = new OAuthCallbackResult(data.Code, data.State, data.Error, data.ErrorDescription);
                _logger.LogInformation(
                    "SyncPhase:Callback móvil hasCode={HasCode} hasError={HasError}",
                    !string.IsNullOrEmpty(callback.Code),
                    callback.Error is not null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncPhase:Error en WebAuthenticator OAuth");
                throw;
            }
        }
        else
        {
            // Loopback local
            using var listener = new OAuthLoopbackListener();
            // The listener's own redirect URI is used, so it must be created before the URL. The
            // using declaration keeps it alive until this else block ends, after the callback
            // arrives.
            redirectUri = listener.RedirectUri;
            _logger.LogInformation("SyncPhase:Loopback listo redirectUri={RedirectUri}", redirectUri);
            var authorizeUrl = BuildAuthorizeUrl(definition, redirectUri, state, challenge);

            try
            {
                // UseShellExecute hands the URL to the operating system, which opens it in the
                // default browser.
                Process.Start(new ProcessStartInfo(authorizeUrl) { UseShellExecute = true });
                _logger.LogInformation("SyncPhase:Navegador abierto para autorización");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "SyncPhase:Process.Start falló; intentando Launcher MAUI");
                // Falls back to the MAUI launcher only when Process.Start throws. If the launcher
                // also fails, the exception carries the original Process.Start error.
                if (!TryOpenBrowserViaMauiLauncher(authorizeUrl))
                {
                    _logger.LogError(ex, "SyncPhase:Error abriendo navegador");
                    throw new InvalidOperationException("No se pudo abrir el navegador para iniciar sesión: " + ex.Message, ex);
                }
                _logger.LogInformation("SyncPhase:Navegador abierto vía Launcher");
            }

            try
            {
                // Waits at most five minutes for the browser to hit the loopback address;
                // cancellation through ct also ends the wait.
                callback = await listener.WaitForCallbackAsync(TimeSpan.FromMinutes(5), ct).ConfigureAwait(false);
                _logger.LogInformation(
                    "SyncPhase:Callback recibido hasCode={HasCode} hasError={HasError}",
                    !string.IsNullOrEmpty(callback.Code),
                    callback.Error is not null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncPhase:Error esperando callback OAuth");
                throw;
            }
        }

        // The checks run in a set order. First a provider error, then a state that is missing or
        // different, which rejects callbacks not started by this call. Last, a missing code, so a
        // bad state is reported before a missing code.
        if (callback.Error is not null)
        {
            throw new InvalidOperationException(ClassifyAuthorizeError(callback.Error, callback.ErrorDescription));
        }

        if (string.IsNullOrEmpty(callback.State) || callback.State != state)
        {
            throw new InvalidOperationException("Sesión OAuth inválida o expirada (state).");
        }

        if (string.IsNullOrEmpty(callback.Code))
        {
            throw new InvalidOperationException("El proveedor no devolvió el parámetro code en el callback.");
        }

        _logger.LogInformation("SyncPhase:Intercambio authorization code → tokens");
        // Passes the same verifier and redirect URI used to build the authorize URL; the token
        // endpoint checks both against the code.
        OAuthTokenResult tokens = await ExchangeCodeAsync(definition, callback.Code, verifier, redirectUri, ct).ConfigureAwait(false);
        _logger.LogInformation(
            "SyncPhase:Tokens obtenidos hasRefresh={HasRefresh} expiresAt={ExpiresAt}",
            !string.IsNullOrEmpty(tokens.RefreshToken),
            tokens.ExpiresAt);

        // Runs only for Google-style definitions. It can throw and stop the flow after tokens were
        // already obtained, in which case nothing is returned to the caller.
        if (definition.GoogleStyleAccessType)
        {
            // Valida que Google aplicó drive.file (no basta con el scope solicitado en la URL).
            await EnsureGoogleDriveFileScopeAsync(tokens.AccessToken, ct).ConfigureAwait(false);
        }

        // Account lookup never throws; a failed lookup just leaves the identifier null. Folder
        // provisioning, by contrast, throws on failure, so a completed call always has the folder
        // step done.
        string? accountIdentifier = await FetchAccountIdentifierAsync(provider, tokens.AccessToken, ct).ConfigureAwait(false);
        IReadOnlyDictionary<string, string> providerData = await ProvisionProjectFolderAsync(provider, tokens.AccessToken, ct).ConfigureAwait(false);
        _logger.LogInformation(
            "SyncPhase:Cuenta provisionada account={Account}",
            accountIdentifier ?? "(sin email)");

        // ProviderData holds "folder_id" for Google Drive and is empty for OneDrive and for any
        // other provider.
        return (tokens, accountIdentifier, providerData);
    }

    /// <summary>
    /// Shortens an id for logs: a 16-character id "abcdefghijklmnop" becomes "abcdefghijkl…". Ids
    /// of 12 characters or fewer are kept whole, and empty or null ids log as "(vacío)".
    /// </summary>
    private static string TruncateId(string id)
    {
        if (string.IsNullOrEmpty(id)) return "(vacío)";
        return id.Length <= 12 ? id : id[..12] + "…";
    }

    /// <summary>
    /// Renueva un access token usando el refresh token.
    /// </summary>
    public async Task<OAuthTokenResult> RefreshAsync(string provider, string refreshToken, CancellationToken ct = default)
    {
        var definition = Resolve(provider)
            ?? throw new InvalidOperationException(
                "La configuración OAuth del proveedor está incompleta. Coloca galnovex-sync.json junto a Galnovex.Desktop.exe (GOOGLE_DRIVE_CLIENT_ID / ONEDRIVE_CLIENT_ID) o define esas variables de entorno, luego vuelve a conectar el proveedor.");

        // Standard refresh_token grant form. The client secret is added only when the definition
        // has one, so public clients send just their id.
        var form = new Dictionary<string, string>
        {
            ["client_id"] = definition.ClientId,
            ["refresh_token"] = refreshToken,
            ["grant_type"] = "refresh_token"
        };
        if (!string.IsNullOrEmpty(definition.ClientSecret))
        {
            form["client_secret"] = definition.ClientSecret;
        }

        var client = _httpFactory.CreateClient("CloudOAuthClient");
        using var response = await client.PostAsync(definition.TokenUrl, new FormUrlEncodedContent(form), ct).ConfigureAwait(false);
        var payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // Non-success statuses throw with the status number and at most 400 characters of the
        // body.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"No se pudo renovar el token (HTTP {(int)response.StatusCode}): {Truncate(payload)}");
        }

        using var json = JsonDocument.Parse(payload);
        var root = json.RootElement;
        // Unlike the code exchange, a missing access_token does not throw here; it yields an empty
        // string.
        var access = root.TryGetProperty("access_token", out var a) ? a.GetString() ?? "" : "";
        var refresh = root.TryGetProperty("refresh_token", out var r) ? r.GetString() : null;
        // When expires_in is absent or not an Int32, one hour is assumed: a 3600 value, or the
        // default, gives an expiry one hour from now.
        var expiresIn = root.TryGetProperty("expires_in", out var e) && e.TryGetInt32(out var value) ? value : 3600;
        // When the response carries no new refresh token, the one passed in is kept, so the caller
        // can keep storing a single value.
        return new OAuthTokenResult(access, string.IsNullOrEmpty(refresh) ? refreshToken : refresh, DateTimeOffset.Now.AddSeconds(expiresIn));
    }

    private async Task<OAuthTokenResult> ExchangeCodeAsync(
        ProviderOAuthDefinition definition,
        string code,
        string verifier,
        string redirectUri,
        CancellationToken ct)
    {
        // redirect_uri must equal the value sent in the authorize URL, and code_verifier must hash
        // to the challenge sent there, or the token endpoint rejects the code.
        var form = new Dictionary<string, string>
        {
            ["client_id"] = definition.ClientId,
            ["code"] = code,
            ["code_verifier"] = verifier,
            ["grant_type"] = "authorization_code",
            ["redirect_uri"] = redirectUri
        };
        if (!string.IsNullOrEmpty(definition.ClientSecret))
        {
            form["client_secret"] = definition.ClientSecret;
        }

        var client = _httpFactory.CreateClient("CloudOAuthClient");
        using var response = await client.PostAsync(definition.TokenUrl, new FormUrlEncodedContent(form), ct).ConfigureAwait(false);
        var payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The failure message is chosen from keywords in the response body, not from the
            // status code alone.
            throw new InvalidOperationException(ClassifyTokenExchangeFailure((int)response.StatusCode, payload));
        }

        using var json = JsonDocument.Parse(payload);
        var root = json.RootElement;
        var access = root.TryGetProperty("access_token", out var a) ? a.GetString() : null;
        // A success status with no access_token is treated as a failure, because every later step
        // needs the token.
        if (string.IsNullOrEmpty(access))
        {
            throw new InvalidOperationException("El proveedor respondió 200 pero sin access_token. Cuerpo: " + Truncate(payload));
        }
        // The refresh token may be null here; for Google-style definitions, access_type=offline
        // and prompt=consent in the authorize URL are what request it.
        var refresh = root.TryGetProperty("refresh_token", out var r) ? r.GetString() : null;
        var expiresIn = root.TryGetProperty("expires_in", out var e) && e.TryGetInt32(out var value) ? value : 3600;
        return new OAuthTokenResult(access, refresh, DateTimeOffset.Now.AddSeconds(expiresIn));
    }

    /// <summary>
    /// Returns the account's email or null; it never throws. Null covers unknown providers,
    /// non-success responses, and any exception such as bad JSON or network failure.
    /// </summary>
    private async Task<string?> FetchAccountIdentifierAsync(string provider, string accessToken, CancellationToken ct)
    {
        try
        {
            var client = _httpFactory.CreateClient("CloudOAuthClient");
            // The bearer header is set on this client instance only.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // Google: reads "email" from the userinfo endpoint.
            if (provider == "google_drive")
            {
                using var response = await client.GetAsync(CloudApiUrl.Google("https://www.googleapis.com/oauth2/v3/userinfo"), ct).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
                return json.RootElement.TryGetProperty("email", out var email) ? email.GetString() : null;
            }

            // Microsoft Graph: asks only for displayName, mail and userPrincipalName. Mail is
            // preferred, and userPrincipalName is used when mail is missing or empty.
            if (provider == "onedrive")
            {
                using var response = await client.GetAsync(CloudApiUrl.Graph("https://graph.microsoft.com/v1.0/me?$select=displayName,mail,userPrincipalName"), ct).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
                var root = json.RootElement;
                var mail = root.TryGetProperty("mail", out var m) ? m.GetString() : null;
                if (!string.IsNullOrEmpty(mail))
                {
                    return mail;
                }
                return root.TryGetProperty("userPrincipalName", out var upn) ? upn.GetString() : null;
            }
        }
        catch (Exception)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Busca la carpeta "Proyecto365" en la nube del usuario y, si no existe, la crea.
    /// En Google Drive la carpeta se marca con un metadato propio que identifica su origen.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> ProvisionProjectFolderAsync(
        string provider,
        string accessToken,
        CancellationToken ct)
    {
        // One client with the bearer token and a 30-second timeout serves the lookup, creation and
        // tagging calls that follow.
        var client = _httpFactory.CreateClient("CloudOAuthClient");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        client.Timeout = TimeSpan.FromSeconds(30);

        if (provider == "google_drive")
        {
            try
            {
                // Searches for non-trashed folders that carry the app property marker, newest
                // first, and takes one result. A failed lookup counts as "not found" and leads to
                // creating a folder.
                var folderId = await FindDriveFolderIdAsync(client,
                        "trashed = false and mimeType = 'application/vnd.google-apps.folder' and appProperties has { key='galnovex365' and value='project' }",
                        ct)
                    .ConfigureAwait(false);
                if (!string.IsNullOrEmpty(folderId))
                {
                    // An existing folder is tagged again; that step swallows its own errors and
                    // cannot fail the provisioning.
                    await TryTagDriveFileAsync(client, folderId, ct).ConfigureAwait(false);
                }
                else
                {
                    // First tries to create the folder with the marker. A rejected request returns
                    // null, and then creation is retried without the marker. The second attempt
                    // throws on an HTTP failure, so reaching the null check below after it means
                    // the response had no id.
                    folderId = await CreateDriveProjectFolderAsync(client, withAppProperties: true, ct).ConfigureAwait(false);
                    if (string.IsNullOrEmpty(folderId))
                    {
                        folderId = await CreateDriveProjectFolderAsync(client, withAppProperties: false, ct).ConfigureAwait(false);
                    }
                    if (string.IsNullOrEmpty(folderId))
                    {
                        throw new InvalidOperationException(
                            "Google Drive no permitió crear la carpeta Proyecto365. " +
                            "Revoca Galnovex365 en https://myaccount.google.com/permissions y vuelve a conectar aceptando el permiso de Drive.");
                    }
                }
                // Returns the folder id under the key "folder_id".
                return new Dictionary<string, string> { ["folder_id"] = folderId ?? "" };
            }
            catch (Exception ex)
            {
                // Adds the reconnect hint only when the message mentions 403, "insufficient" or
                // "PERMISSION". For example, "HTTP 403: …" gets the hint, while a timeout message
                // does not. All failures, including the explicit one above, are wrapped again with
                // the Drive prefix.
                var hint = ex.Message.Contains("403", StringComparison.Ordinal)
                    || ex.Message.Contains("insufficient", StringComparison.OrdinalIgnoreCase)
                    || ex.Message.Contains("PERMISSION", StringComparison.OrdinalIgnoreCase)
                    ? " El token no tiene permiso drive.file: desconecta Google en Mobile, revoca Galnovex365 en la cuenta Google y vuelve a conectar."
                    : "";
                throw new InvalidOperationException("Error creando/abriendo la carpeta Proyecto365 en Google Drive: " + ex.Message + hint, ex);
            }
        }

        if (provider == "onedrive")
        {
            try
            {
                // Looks up the folder by path under the drive root. Only 404 leads to creation;
                // any other success means the folder already exists.
                using var lookup = await client.GetAsync(CloudApiUrl.Graph("https://graph.microsoft.com/v1.0/me/drive/root:/Proyecto365"), ct).ConfigureAwait(false);
                if (lookup.StatusCode == HttpStatusCode.NotFound)
                {
                    // conflictBehavior "fail" makes Graph reject the request rather than create a
                    // renamed copy if a folder with that name already exists.
                    using var create = await client.PostAsync(
                            CloudApiUrl.Graph("https://graph.microsoft.com/v1.0/me/drive/root/children"),
                            new StringContent("{\"name\":\"Proyecto365\",\"folder\":{},\"@microsoft.graph.conflictBehavior\":\"fail\"}", Encoding.UTF8, "application/json"),
                            ct)
                        .ConfigureAwait(false);
                    // Si Microsoft denegara crear en la raíz, cae al catch
                    // y se reporta el error real en vez de dejar la conexión huérfana.
                    create.EnsureSuccessStatusCode();
                }
                else if (!lookup.IsSuccessStatusCode)
                {
                    // Turns any other error status on the lookup into an HttpRequestException,
                    // which the catch below wraps.
                    lookup.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error creando/abriendo la carpeta Proyecto365 en OneDrive: " + ex.Message, ex);
            }
        }

        // The OneDrive path reaches here with no folder id, as does any provider other than the
        // two handled above.
        return new Dictionary<string, string>();
    }

    /// <summary>
    /// Every key and value is percent-escaped, so scopes ["a","b"] joined by a space become
    /// scope=a%20b.
    /// </summary>
    private static string BuildAuthorizeUrl(ProviderOAuthDefinition definition, string redirectUri, string state, string challenge)
    {
        var parameters = new Dictionary<string, string>
        {
            ["client_id"] = definition.ClientId,
            ["redirect_uri"] = redirectUri,
            ["response_type"] = "code",
            ["scope"] = string.Join(' ', definition.Scopes),
            ["state"] = state,
            ["code_challenge"] = challenge,
            ["code_challenge_method"] = "S256"
        };
        // Google-style providers need offline access to issue a refresh token.
        if (definition.GoogleStyleAccessType)
        {
            parameters["access_type"] = "offline";
            // Forzar pantalla de consentimiento para obtener refresh_token.
            parameters["prompt"] = "consent";
        }

        // Assumes AuthorizeUrl has no query string of its own, since "?" is always appended.
        var query = string.Join('&', parameters.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        return definition.AuthorizeUrl + "?" + query;
    }

    /// <summary>
    /// Cryptographic random bytes written as lowercase hex, so the text is twice the byte count;
    /// these characters are all valid in a PKCE verifier.
    /// </summary>
    private static string RandomToken(int byteCount)
    {
        var bytes = RandomNumberGenerator.GetBytes(byteCount);
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// S256 challenge: the 32-byte SHA-256 hash becomes 44 Base64 characters with one "=". Trimming
    /// that padding and swapping "+" and "/" for "-" and "_" gives the 43-character base64url form.
    /// </summary>
    private static string Challenge(string verifier)
    {
        var bytes = SHA256.HashData(Encoding.ASCII.GetBytes(verifier));
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Joins the error and the description with " — ", then matches lowercase keywords in a fixed
    /// order. A text naming both invalid_client and redirect_uri is reported as a client problem.
    /// For example, "access_denied" with no description becomes the rejection message ending in
    /// "access_denied".
    /// </summary>
    private static string ClassifyAuthorizeError(string error, string? description)
    {
        var detail = (error + (string.IsNullOrEmpty(description) ? "" : " — " + description)).Trim();
        var lower = detail.ToLowerInvariant();
        if (lower.Contains("deleted_client") || lower.Contains("invalid_client"))
            return "Client ID OAuth inválido o eliminado: " + detail;
        if (lower.Contains("redirect_uri"))
            return "Redirect URI inválido: " + detail;
        if (lower.Contains("access_denied"))
            return "Autorización rechazada por el usuario o la consola: " + detail;
        if (lower.Contains("invalid_scope"))
            return "Scope rechazado por el proveedor: " + detail;
        return "Error de autorización: " + detail;
    }

    /// <summary>
    /// Keyword checks run in a fixed order over the lowercased body. Client errors win over
    /// redirect_uri, which wins over invalid_grant and unauthorized_client. Anything unmatched gets
    /// the generic message.
    /// </summary>
    private static string ClassifyTokenExchangeFailure(int status, string body)
    {
        var lower = body.ToLowerInvariant();
        string reason;
        if (lower.Contains("deleted_client") || lower.Contains("invalid_client"))
            reason = "Client ID / Client Secret inválido o eliminado";
        else if (lower.Contains("redirect_uri"))
            reason = "Redirect URI inválido";
        else if (lower.Contains("invalid_grant"))
            reason = "Authorization code o code_verifier inválido (o ya usado)";
        else if (lower.Contains("unauthorized_client"))
            reason = "Cliente OAuth no autorizado para este grant";
        else
            reason = "Error obteniendo Access Token";
        // For example, status 400 with body containing "invalid_grant" gives the invalid-code
        // reason, "(HTTP 400)", and the body cut to 400 characters.
        return $"{reason} (HTTP {status}). Respuesta: {Truncate(body)}";
    }

    /// <summary>
    /// Crea la carpeta Proyecto365 en la raíz de Google Drive. La variante con
    /// <c>appProperties</c> marca el origen; si falla, el llamador reintenta sin metadatos
    /// propios y la carpeta se usa igual.
    /// </summary>
    private static async Task<string?> CreateDriveProjectFolderAsync(HttpClient client, bool withAppProperties, CancellationToken ct)
    {
        // Two anonymous shapes: one carrying the appProperties marker and one with only the name
        // and folder MIME type.
        object body = withAppProperties
            ? new
            {
                name = "Proyecto365",
                mimeType = "application/vnd.google-apps.folder",
                appProperties = new Dictionary<string, string> { ["galnovex365"] = "project" }
            }
            : new { name = "Proyecto365", mimeType = "application/vnd.google-apps.folder" };
        var content = JsonSerializer.Serialize(body);
        using var create = await client.PostAsync(
            CloudApiUrl.Google("https://www.googleapis.com/drive/v3/files?fields=id"),
            new StringContent(content, Encoding.UTF8, "application/json"),
            ct).ConfigureAwait(false);
        // A failed request with the marker returns null so the caller can retry without it. A
        // failed request without the marker throws with the status and shortened body.
        if (!create.IsSuccessStatusCode)
        {
            var err = await create.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (withAppProperties)
            {
                return null; // reintentar sin props
            }
            throw new InvalidOperationException($"HTTP {(int)create.StatusCode}: {Truncate(err)}");
        }
        var createPayload = await create.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        using var createDoc = JsonDocument.Parse(createPayload);
        // GetProperty throws if "id" is missing; that exception reaches the caller's catch.
        var folderId = createDoc.RootElement.GetProperty("id").GetString();
        // After a successful creation with the marker, the marker is also sent again through the
        // best-effort PATCH.
        if (!string.IsNullOrEmpty(folderId) && withAppProperties)
        {
            await TryTagDriveFileAsync(client, folderId, ct).ConfigureAwait(false);
        }
        return folderId;
    }

    /// <summary>
    /// Verifica en tokeninfo que el access_token incluye el scope drive.file completo.
    /// </summary>
    private async Task EnsureGoogleDriveFileScopeAsync(string accessToken, CancellationToken ct)
    {
        // Only a missing scope is allowed to fail the flow. A failed tokeninfo request returns
        // quietly, and other exceptions such as network or parse errors are logged and ignored.
        try
        {
            using var response = await _httpFactory.CreateClient("CloudOAuthClient")
                .GetAsync(CloudApiUrl.Google("https://oauth2.googleapis.com/tokeninfo?access_token=" + Uri.EscapeDataString(accessToken)), ct)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            var scope = json.RootElement.TryGetProperty("scope", out var s) ? s.GetString() ?? "" : "";
            // Accepts drive.file, or the full drive scope either followed by a space or at the end
            // of the list. For example, "openid email" fails all three tests and throws.
            var hasDriveFile = scope.Contains("auth/drive.file", StringComparison.OrdinalIgnoreCase)
                               || scope.Contains("auth/drive ", StringComparison.OrdinalIgnoreCase)
                               || scope.EndsWith("auth/drive", StringComparison.OrdinalIgnoreCase);
            if (!hasDriveFile)
            {
                throw new InvalidOperationException(
                    "Google no otorgó el permiso drive.file (solo identidad). " +
                    "En https://myaccount.google.com/permissions quita Galnovex365 y vuelve a conectar aceptando Drive.");
            }
        }
        catch (InvalidOperationException)
        {
            // Rethrows InvalidOperationException so the missing-scope error is not swallowed by
            // the general catch below.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "No se pudo verificar scopes del access_token; se continúa con provision");
        }
    }

    /// <summary>
    /// Returns the first file id matching the Drive query, or null when the request fails or the
    /// list is empty.
    /// </summary>
    private static async Task<string?> FindDriveFolderIdAsync(HttpClient client, string query, CancellationToken ct)
    {
        // The query and field list are escaped; the sort orders by most recently modified, and
        // pageSize=1 limits the response to one file.
        var url = "https://www.googleapis.com/drive/v3/files?q=" + Uri.EscapeDataString(query)
                  + "&fields=" + Uri.EscapeDataString("files(id,name)")
                  + "&orderBy=modifiedTime%20desc&pageSize=1";
        using var lookup = await client.GetAsync(CloudApiUrl.Google(url), ct).ConfigureAwait(false);
        if (!lookup.IsSuccessStatusCode)
        {
            return null;
        }
        using var json = JsonDocument.Parse(await lookup.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        if (json.RootElement.TryGetProperty("files", out var files)
            && files.ValueKind == JsonValueKind.Array
            && files.GetArrayLength() > 0)
        {
            return files[0].GetProperty("id").GetString();
        }
        return null;
    }

    /// <summary>
    /// Sets the appProperties marker on a file with PATCH. The response status is not checked and
    /// any exception is swallowed, so callers never fail because of it.
    /// </summary>
    private static async Task TryTagDriveFileAsync(HttpClient client, string fileId, CancellationToken ct)
    {
        try
        {
            var patch = JsonSerializer.Serialize(new
            {
                appProperties = new Dictionary<string, string> { ["galnovex365"] = "project" }
            });
            using var content = new StringContent(patch, Encoding.UTF8, "application/json");
            using var request = new HttpRequestMessage(
                HttpMethod.Patch,
                CloudApiUrl.Google("https://www.googleapis.com/drive/v3/files/" + Uri.EscapeDataString(fileId) + "?fields=id"))
            { Content = content };
            using var _ = await client.SendAsync(request, ct).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Best-effort
        }
    }

    /// <summary>
    /// Keeps at most the first 400 characters: a 1000-character body becomes its first 400
    /// characters, and shorter text is unchanged.
    /// </summary>
    private static string Truncate(string s) => s.Length > 400 ? s[..400] : s;

    /// <summary>
    /// Opens the URL through the MAUI Launcher found by reflection, so this file needs no
    /// compile-time MAUI reference. It returns false when the type, the Default instance or
    /// OpenAsync(string) cannot be found, or when anything throws.
    /// </summary>
    private static bool TryOpenBrowserViaMauiLauncher(string url)
    {
        try
        {
            // Tries the Essentials assembly first and then Controls; Type.GetType returns null
            // rather than throwing when an assembly is absent.
            var launcher = Type.GetType("Microsoft.Maui.ApplicationModel.Launcher, Microsoft.Maui.Essentials")
                ?? Type.GetType("Microsoft.Maui.ApplicationModel.Launcher, Microsoft.Maui.Controls");
            if (launcher is null)
            {
                return false;
            }

            var defaultLauncher = launcher.GetProperty("Default", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (defaultLauncher is null)
            {
                return false;
            }

            // Looks for OpenAsync(string) on the Launcher type first and then on the runtime type
            // of the Default instance.
            var openMethod = launcher.GetMethod("OpenAsync", new[] { typeof(string) })
                ?? defaultLauncher.GetType().GetMethod("OpenAsync", new[] { typeof(string) });
            if (openMethod is null)
            {
                return false;
            }

            if (openMethod.Invoke(defaultLauncher, new object[] { url }) is Task task)
            {
                // Blocks until the returned task completes, so a faulted launch surfaces as an
                // exception and ends in the catch below.
                task.GetAwaiter().GetResult();
            }

            return true;
        }
        catch
        {
            return false;
        }
    }
}
