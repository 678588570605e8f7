/*
 * Brings cloud sync up for one user after a device has been linked by QR, mutating a single result
 * object across its helpers. It first ensures a settings row exists, provisions the QR recovery
 * key before OAuth, and arms realtime local_cloud settings. It then refreshes status and tries to
 * pull. If the pull does not confirm, it runs OAuth per provider in order, restoring an offered
 * remote copy or pulling, and stops at the first success. Every exit after the first guard goes
 * through FinalizeReadinessAsync, which rebuilds the result from the store, logs it and may mark
 * the settings connected.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.DeviceLink;
using Microsoft.Extensions.Logging;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Post-QR cloud bootstrap:
/// 1) OAuth on THIS device
/// 2) Restore remote .p365 (with the FNTY recovery key when required)
/// 3) Confirm pull and arm realtime mode for auto push after local mutations.
/// </summary>
public sealed class InitializeDeviceLinkCloudSync
{
    private readonly ICloudSyncStore _store;
    private readonly ICloudSyncService _cloud;
    private readonly DeviceLinkService _deviceLink;
    private readonly IAppDataPaths _paths;
    private readonly ICloudSyncCredentialProbe _credentialProbe;
    /// <summary>
    /// Optional. When null, provisioning the key from the QR cache is skipped.
    /// </summary>
    private readonly IDeviceLinkRecoveryKeyProvisioner? _recoveryProvisioner;
    /// <summary>
    /// Optional. When null, a restore that needs the key fails without asking the user.
    /// </summary>
    private readonly ICloudSyncRecoveryKeyPrompt? _recoveryKeyPrompt;
    private readonly ILogger<InitializeDeviceLinkCloudSync> _logger;

    public InitializeDeviceLinkCloudSync(
        ICloudSyncStore store,
        ICloudSyncService cloud,
        DeviceLinkService deviceLink,
        IAppDataPaths paths,
        ICloudSyncCredentialProbe credentialProbe,
        ILogger<InitializeDeviceLinkCloudSync> logger,
        ICloudSyncRecoveryKeyPrompt? recoveryKeyPrompt = null,
        IDeviceLinkRecoveryKeyProvisioner? recoveryProvisioner = null)
    {
        _store = store;
        _cloud = cloud;
        _deviceLink = deviceLink;
        _paths = paths;
        _credentialProbe = credentialProbe;
        _logger = logger;
        _recoveryKeyPrompt = recoveryKeyPrompt;
        _recoveryProvisioner = recoveryProvisioner;
    }

    public async Task<DeviceLinkCloudSyncResult> ExecuteAsync(long userId, CancellationToken ct = default)
    {
        var result = new DeviceLinkCloudSyncResult { UserId = userId };
        // This guard returns before any store or cloud call and skips FinalizeReadinessAsync, so
        // Mode and CloudStatus keep their defaults "local" and "idle".
        if (userId <= 0 || _deviceLink.GetLinkedProfile() is null)
        {
            result.Error = "Perfil QR no vinculado.";
            return result;
        }

        // The returned settings are ignored here; FinalizeReadinessAsync reads them again.
        await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);

        // Provisión FNTY ANTES del OAuth.
        await TryProvisionQrRecoveryKeyAsync(userId, ct).ConfigureAwait(false);

        // Settings status becomes "connected" when a provider already has a token, otherwise
        // "connecting".
        await ArmCloudIntentAsync(userId, ct).ConfigureAwait(false);

        // Refresh first: conexión ya válida en disco.
        try { await _cloud.RefreshConnectionStatusAsync(userId, ct).ConfigureAwait(false); }
        catch (Exception ex) { _logger.LogDebug(ex, "DeviceLinkCloud: refresh status best-effort failed."); }

        // The first pull uses whatever connection is already stored; success ends the flow.
        if (await _cloud.PullIfRemoteNewerAsync(userId, promptConflictIfLocalDirty: true, ct: ct).ConfigureAwait(false))
        {
            result.PullConfirmed = true;
            await FinalizeReadinessAsync(userId, result, ct).ConfigureAwait(false);
            return result;
        }

        // The pull is retried only when an enabled provider has a credential sidecar.
        if (await AnyProviderHasValidTokenAsync(userId, ct).ConfigureAwait(false))
        {
            var pullAfterStatus = await _cloud.PullIfRemoteNewerAsync(userId, promptConflictIfLocalDirty: true, ct: ct).ConfigureAwait(false);
            if (pullAfterStatus)
            {
                result.PullConfirmed = true;
                await FinalizeReadinessAsync(userId, result, ct).ConfigureAwait(false);
                return result;
            }
        }

        // Providers with an existing connection row come first. For example, a onedrive row alone
        // gives ["onedrive", "google_drive"].
        var providerOrder = await ResolveOAuthProviderOrderAsync(userId, ct).ConfigureAwait(false);
        foreach (var provider in providerOrder)
        {
            CloudConnectResult connect;
            try
            {
                // A thrown exception or an unsuccessful connect records OAuthError and moves to
                // the next provider, so only the last error survives.
                connect = await _cloud.ConnectOAuthAsync(provider, userId, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "DeviceLinkCloud: OAuth failed for {Provider}", provider);
                result.OAuthError = ex.Message;
                continue;
            }

            if (!connect.Success)
            {
                result.OAuthError = connect.Message;
                continue;
            }

            // OAuthOk reflects a token on any provider, not only the one just connected.
            result.OAuthOk = await AnyProviderHasValidTokenAsync(userId, ct).ConfigureAwait(false);
            result.OAuthAccount = connect.AccountEmail;

            if (connect.RemoteOffer is { } offer)
            {
                result.RemoteId = offer.RemoteId;
                result.RemoteFilename = offer.Filename;
                // A restore that returns false has already marked the settings connected; the flow
                // still continues to refresh and pull.
                if (await TryRestoreRemoteAsync(userId, offer.ConnectionId, offer.RemoteId, result, ct)
                        .ConfigureAwait(false))
                {
                    result.PullConfirmed = true;
                    await FinalizeReadinessAsync(userId, result, ct).ConfigureAwait(false);
                    return result;
                }
            }

            // Best-effort like the earlier status refresh; a failure here is logged and the pull
            // still runs.
            try { await _cloud.RefreshConnectionStatusAsync(userId, ct).ConfigureAwait(false); }
            catch (Exception ex) { _logger.LogDebug(ex, "DeviceLinkCloud: refresh status best-effort failed."); }
            if (await _cloud.PullIfRemoteNewerAsync(userId, promptConflictIfLocalDirty: true, ct: ct).ConfigureAwait(false))
            {
                result.PullConfirmed = true;
                await FinalizeReadinessAsync(userId, result, ct).ConfigureAwait(false);
                return result;
            }

            // Without a pull but with a token, the loop stops here. Without a token, the next
            // provider is tried.
            if (result.OAuthOk)
            {
                await MarkConnectedAsync(userId, ct).ConfigureAwait(false);
                await FinalizeReadinessAsync(userId, result, ct).ConfigureAwait(false);
                return result;
            }
        }

        // Reached when every provider failed or none produced a token.
        await FinalizeReadinessAsync(userId, result, ct).ConfigureAwait(false);
        return result;
    }

    /// <returns>True when the remote copy was restored (PullConfirmed).</returns>
    private async Task<bool> TryRestoreRemoteAsync(
        long userId,
        int connectionId,
        string remoteId,
        DeviceLinkCloudSyncResult result,
        CancellationToken ct)
    {
        try
        {
            // The first attempt runs without a recovery key.
            await _cloud.RestoreRemoteAsync(connectionId, remoteId, recoveryKey: null, userId, ct)
                .ConfigureAwait(false);
            return true;
        }
        catch (InvalidOperationException ex) when (NeedsRecoveryKeyPrompt(ex))
        {
            // Only an InvalidOperationException whose message matches NeedsRecoveryKeyPrompt
            // reaches this prompt. Any other exception propagates out of TryRestoreRemoteAsync and
            // ExecuteAsync.
            var fnty = _recoveryKeyPrompt is null
                ? null
                : await _recoveryKeyPrompt.RequestRecoveryKeyAsync(userId, ct).ConfigureAwait(false);
            // A missing prompt or blank input records FntyError, marks the settings connected and
            // reports no restore.
            if (string.IsNullOrWhiteSpace(fnty))
            {
                result.FntyError = "Clave FNTY requerida para descifrar la copia en Google Drive.";
                await MarkConnectedAsync(userId, ct).ConfigureAwait(false);
                return false;
            }

            try
            {
                await _cloud.RestoreRemoteAsync(connectionId, remoteId, fnty, userId, ct).ConfigureAwait(false);
                // This value is overwritten later in FinalizeReadinessAsync, which reads the vault
                // again.
                result.FntyOk = _credentialProbe.HasRecoveryKeyInVault(userId);
                return true;
            }
            catch (Exception retryEx)
            {
                result.FntyError = retryEx.Message;
                await MarkConnectedAsync(userId, ct).ConfigureAwait(false);
                return false;
            }
        }
    }

    private async Task FinalizeReadinessAsync(long userId, DeviceLinkCloudSyncResult result, CancellationToken ct)
    {
        // Settings are re-read so the result reflects any ArmCloudIntentAsync or
        // MarkConnectedAsync update.
        var settings = await _store.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        result.Mode = settings.Mode;
        result.CloudStatus = settings.Status;
        result.LastSyncAt = settings.LastSyncAt;
        result.FntyOk = _credentialProbe.HasRecoveryKeyInVault(userId);

        foreach (var provider in new[] { "google_drive", "onedrive" })
        {
            var row = await _store.GetConnectionAsync(userId, provider, ct).ConfigureAwait(false);
            if (row is null) continue;

            var hasToken = await _store.HasCredentialSidecarAsync(row.Id, provider, row.UserId, ct)
                .ConfigureAwait(false);
            if (provider == "google_drive")
            {
                // Only the google_drive row sets OAuthOk, overriding the earlier value. With only
                // onedrive connected, OAuthOk ends false.
                result.OAuthOk = hasToken && row.IsEnabled;
                // ??= keeps an account already taken from the OAuth reply.
                result.OAuthAccount ??= row.AccountIdentifier;
            }

            // The remote copy is found among stored versions named "Proyecto365.p365". This lookup
            // runs only if no offer set RemoteId, and the first provider with a match wins.
            if (hasToken && string.IsNullOrEmpty(result.RemoteId))
            {
                var versions = await _store.ListVersionsAsync(row.Id, ct).ConfigureAwait(false);
                var remote = versions.FirstOrDefault(v =>
                    string.Equals(v.Filename, "Proyecto365.p365", StringComparison.OrdinalIgnoreCase));
                result.RemoteId ??= remote?.RemoteId;
            }
        }

        _logger.LogInformation(
            "DeviceLinkCloud: readiness mode={Mode} oauth={OAuth} fnty={Fnty} pull={Pull} remoteId={RemoteId} lastSync={LastSync}",
            result.Mode,
            result.OAuthOk,
            result.FntyOk,
            result.PullConfirmed,
            result.RemoteId ?? "(none)",
            result.LastSyncAt?.ToString("o") ?? "never");

        // The event log is best-effort; a failure here does not affect the result.
        try
        {
            await _store.LogEventAsync(
                userId,
                settings.DeviceId,
                "device_link_readiness",
                BuildReadinessMessage(result),
                new Dictionary<string, object?>
                {
                    ["mode"] = result.Mode,
                    ["oauth_ok"] = result.OAuthOk,
                    ["fnty_ok"] = result.FntyOk,
                    ["pull_confirmed"] = result.PullConfirmed,
                    ["remote_id"] = result.RemoteId,
                    ["account"] = result.OAuthAccount,
                },
                ct).ConfigureAwait(false);
        }
        catch
        {
            // Best-effort telemetry.
        }

        // When nothing was pulled and no recovery key is in the vault, the status is still forced
        // to "connected".
        if (!result.PullConfirmed && !result.FntyOk)
            await MarkConnectedAsync(userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks run in order, so PullConfirmed wins. For example, OAuthOk true with FntyOk false
    /// gives the second message.
    /// </summary>
    private static string BuildReadinessMessage(DeviceLinkCloudSyncResult r)
    {
        if (r.PullConfirmed) return "PULL confirmado desde Google Drive tras vinculación QR.";
        if (r.OAuthOk && !r.FntyOk) return "OAuth conectado; falta Clave FNTY local (QR sin clave o ingreso manual pendiente).";
        if (!r.OAuthOk) return "Vinculación QR completada; OAuth cloud pendiente o fallido.";
        return "Cloud conectado; sincronización de datos pendiente.";
    }

    private async Task TryProvisionQrRecoveryKeyAsync(long userId, CancellationToken ct)
    {
        // Skipped when the vault already holds the key or no provisioner was supplied.
        if (_credentialProbe.HasRecoveryKeyInVault(userId) || _recoveryProvisioner is null) return;

        var blob = DeviceLinkQrRecoveryCache.Load(_paths, userId);
        if (blob is null)
        {
            _logger.LogDebug("DeviceLinkCloud: QR sin clave FNTY embebida (Desktop antiguo o sin clave local).");
            return;
        }

        var provisioned = await _recoveryProvisioner.TryProvisionFromDeviceLinkAsync(
            userId, blob.WrappedRecoveryKey, blob.Nonce, blob.Jti, ct).ConfigureAwait(false);
        if (provisioned)
        {
            _logger.LogInformation("DeviceLinkCloud: FNTY provisionada desde QR.");
            // The cache is cleared only after provisioning succeeds. On false, the blob stays for
            // a later attempt.
            DeviceLinkQrRecoveryCache.Clear(_paths, userId);
        }
    }

    private async Task ArmCloudIntentAsync(long userId, CancellationToken ct)
    {
        var hasToken = await AnyProviderHasValidTokenAsync(userId, ct).ConfigureAwait(false);
        // Unlike MarkConnectedAsync, this also sets NotifyErrors and chooses the status from token
        // presence.
        await _store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate
        {
            Mode = "local_cloud",
            Frequency = "realtime",
            SyncOnStart = true,
            NotifyErrors = true,
            Status = hasToken ? "connected" : "connecting",
            ClearLastError = true,
        }, ct).ConfigureAwait(false);
    }

    private async Task MarkConnectedAsync(long userId, CancellationToken ct)
    {
        // NotifyErrors is left untouched, and the status is always "connected".
        await _store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate
        {
            Mode = "local_cloud",
            Frequency = "realtime",
            SyncOnStart = true,
            Status = "connected",
            ClearLastError = true,
        }, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A token means an enabled row plus a credential sidecar. google_drive is checked first, and
    /// the first hit returns.
    /// </summary>
    private async Task<bool> AnyProviderHasValidTokenAsync(long userId, CancellationToken ct)
    {
        foreach (var provider in new[] { "google_drive", "onedrive" })
        {
            var row = await _store.GetConnectionAsync(userId, provider, ct).ConfigureAwait(false);
            if (row is null || !row.IsEnabled) continue;
            if (await _store.HasCredentialSidecarAsync(row.Id, provider, row.UserId, ct).ConfigureAwait(false))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Always returns both providers, each exactly once, with those that already have rows first.
    /// </summary>
    private async Task<IReadOnlyList<string>> ResolveOAuthProviderOrderAsync(long userId, CancellationToken ct)
    {
        var ordered = new List<string>();
        foreach (var provider in new[] { "google_drive", "onedrive" })
        {
            if (await _store.GetConnectionAsync(userId, provider, ct).ConfigureAwait(false) is not null)
                ordered.Add(provider);
        }

        foreach (var provider in new[] { "google_drive", "onedrive" })
        {
            if (!ordered.Contains(provider, StringComparer.Ordinal))
                ordered.Add(provider);
        }

        return ordered;
    }

    /// <summary>
    /// Detection depends on case-insensitive substrings of the exception message. If
    /// RestoreRemoteAsync changes its wording, the prompt stops appearing.
    /// </summary>
    private static bool NeedsRecoveryKeyPrompt(Exception ex)
    {
        var message = ex.Message ?? "";
        return message.Contains("Clave de Recuperación", StringComparison.OrdinalIgnoreCase)
               || message.Contains("contraseña de recuperación", StringComparison.OrdinalIgnoreCase)
               || message.Contains("Ingresa tu Clave", StringComparison.OrdinalIgnoreCase)
               || message.Contains("clave guardada", StringComparison.OrdinalIgnoreCase)
               || message.Contains("FNTY", StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// A mutable result filled step by step by ExecuteAsync and its helpers. The initializers are the
/// values left when the link check fails.
/// </summary>
public sealed class DeviceLinkCloudSyncResult
{
    public long UserId { get; init; }
    public string Mode { get; set; } = "local";
    public string CloudStatus { get; set; } = "idle";
    public bool OAuthOk { get; set; }
    public string? OAuthAccount { get; set; }
    public string? OAuthError { get; set; }
    public bool FntyOk { get; set; }
    public string? FntyError { get; set; }
    public bool PullConfirmed { get; set; }
    public string? RemoteId { get; set; }
    public string? RemoteFilename { get; set; }
    public DateTime? LastSyncAt { get; set; }
    public string? Error { get; set; }

    public string ToSummary()
    {
        // Returns semicolon-separated key=value pairs. Null texts show "-", and LastSyncAt uses
        // round-trip "o" format or "never".
        return
            $"mode={Mode};oauth={(OAuthOk ? "OK" : "ERROR")};fnty={(FntyOk ? "OK" : "ERROR")};" +
            $"pull={(PullConfirmed ? "OK" : "SKIP")};remoteId={RemoteId ?? "-"};lastSync={LastSyncAt?.ToString("o") ?? "never"};" +
            $"oauthErr={OAuthError ?? "-"};fntyErr={FntyError ?? "-"}";
    }
}
