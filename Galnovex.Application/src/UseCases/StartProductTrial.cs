/*
 * Starts a product trial. The name and email are checked and normalized, the platform and device
 * id are resolved, and the server is asked to start the trial. A thrown request or a not_found,
 * parse_error or server_error code switches to a local session so the user still gets a trial;
 * other errors return the server message or a default. On success the session is saved and a
 * trial_started event is sent best-effort.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;

namespace Galnovex.Application.UseCases;

public sealed class StartProductTrial
{
    private readonly ITrialApiClient _api;
    private readonly ITrialSessionStore _store;
    private readonly IAppDataPaths _paths;

    public StartProductTrial(
        ITrialApiClient api,
        ITrialSessionStore store,
        IAppDataPaths paths)
    {
        _api = api;
        _store = store;
        _paths = paths;
    }

    public async Task<(bool Ok, string? Error, TrialSessionState? Session)> ExecuteAsync(
        string fullName,
        string email,
        CancellationToken ct = default)
    {
        // The name is trimmed and must be 1 to 120 characters after trimming. The email is trimmed
        // and lower-cased, and only needs to contain '@'.
        fullName = (fullName ?? "").Trim();
        email = (email ?? "").Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(fullName) || fullName.Length > 120)
            return (false, "El nombre completo es obligatorio.", null);
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
            return (false, "El correo electrónico no es válido.", null);

        // ResolvePlatform and EnsureDeviceId run outside the try, so their exceptions reach the
        // caller instead of triggering the local fallback.
        var platform = LicenseDeviceIdentity.ResolvePlatform();
        var deviceId = LicenseDeviceIdentity.EnsureDeviceId(_paths);
        TrialApiResponse response;
        try
        {
            response = await _api.StartAsync(fullName, email, deviceId, platform, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, ends in a local trial that reports success.
            return StartLocalTrialFallback(fullName, email, ex.Message);
        }

        if (!response.Ok)
        {
            if (ShouldUseLocalTrialFallback(response))
                return StartLocalTrialFallback(fullName, email, response.Message);
            return (false, response.Message ?? "No se pudo iniciar la prueba gratuita.", null);
        }

        var session = response.ToSessionState(fullName);
        // Saved before the event so a failed event cannot undo the stored session.
        _store.Save(session);

        try { await _api.RecordEventAsync(email, "trial_started", ct).ConfigureAwait(false); }
        catch { /* evento es best-effort */ }

        return (true, null, session);
    }

    /// <summary>
    /// Creates and saves a local session and always reports success with no error.
    /// </summary>
    private (bool Ok, string? Error, TrialSessionState? Session) StartLocalTrialFallback(
        string fullName,
        string email,
        string? remoteHint)
    {
        var local = LocalTrialSession.Create(fullName, email);
        _store.Save(local);
        return (true, null, local);
    }

    /// <summary>
    /// Codes match exactly: ordinal and case-sensitive.
    /// </summary>
    private static bool ShouldUseLocalTrialFallback(TrialApiResponse response) =>
        string.Equals(response.ErrorCode, "not_found", StringComparison.Ordinal)
        || string.Equals(response.ErrorCode, "parse_error", StringComparison.Ordinal)
        || string.Equals(response.ErrorCode, "server_error", StringComparison.Ordinal);
}
