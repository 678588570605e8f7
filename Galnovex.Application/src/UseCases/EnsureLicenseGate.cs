/*
 * Decides at startup whether the app may run. If there is no activated session or stored key,
 * activation is required. If the last validation is under 24 hours old, the stored session is
 * allowed without any network call. Otherwise it revalidates the key and re-sends this device's
 * activation: success refreshes the stored counts through TouchValidated, and a server rejection
 * clears the store. If an exception occurs, a 72-hour grace window from the last validation
 * decides instead.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Verificación al arranque: primera vez pide activación; el resto revalida online cada N horas.
/// Grace offline si el servidor no responde.
/// </summary>
public sealed class EnsureLicenseGate
{
    /// <summary>
    /// For example, a session validated 10 hours ago is allowed at once, while one validated 30
    /// hours ago goes online.
    /// </summary>
    private static readonly TimeSpan OnlineRecheck = TimeSpan.FromHours(24);
    /// <summary>
    /// The grace is measured from the same LastValidatedUtc, not from the failed check. If the
    /// server is unreachable, a session validated 50 hours ago is allowed and one validated 80
    /// hours ago is not.
    /// </summary>
    private static readonly TimeSpan OfflineGrace = TimeSpan.FromHours(72);

    private readonly ILicensingApiClient _api;
    private readonly ILicenseSessionStore _store;
    private readonly IAppDataPaths _paths;

    public EnsureLicenseGate(ILicensingApiClient api, ILicenseSessionStore store, IAppDataPaths paths)
    {
        _api = api;
        _store = store;
        _paths = paths;
    }

    public async Task<LicenseGateResult> ExecuteAsync(CancellationToken ct = default)
    {
        var local = _store.TryLoad();
        var key = _store.TryGetLicenseKey();
        if (local is null || !local.IsActivated || string.IsNullOrWhiteSpace(key))
            return LicenseGateResult.RequireActivation("Activa tu licencia Galnovex365 para continuar.");

        var last = local.LastValidatedUtc;
        // A null LastValidatedUtc always forces the online path.
        if (last.HasValue && DateTimeOffset.UtcNow - last.Value < OnlineRecheck)
            return LicenseGateResult.Allow(local);

        try
        {
            var validated = await _api.ValidateAsync(key, ct).ConfigureAwait(false);
            if (!validated.Ok || !validated.Valid)
            {
                // Clearing the session here means the next start asks for activation again.
                _store.Clear();
                return LicenseGateResult.RequireActivation(ActivateProductLicense.MapServerMessage(validated.ErrorCode, validated.Message));
            }

            // The freshly resolved platform and device ID are used only when the stored session
            // lacks them.
            var platform = string.IsNullOrWhiteSpace(local.Platform) ? LicenseDeviceIdentity.ResolvePlatform() : local.Platform;
            var deviceId = string.IsNullOrWhiteSpace(local.DeviceId) ? LicenseDeviceIdentity.EnsureDeviceId(_paths) : local.DeviceId;
            // replaceDeviceId is always null here, so a recheck never asks to displace another
            // device.
            var refresh = await _api.ActivateDeviceAsync(
                key,
                deviceId,
                platform,
                local.DisplayName ?? LicenseDeviceIdentity.DefaultDisplayName(platform),
                null,
                ct).ConfigureAwait(false);
            if (!refresh.Ok || !refresh.Activated)
            {
                // The code is compared case-insensitively. At the device limit, a session still
                // inside the 72-hour grace is kept without clearing the store.
                if (string.Equals(refresh.ErrorCode, "device_limit_reached", StringComparison.OrdinalIgnoreCase)
                    && last.HasValue && DateTimeOffset.UtcNow - last.Value < OfflineGrace)
                    return LicenseGateResult.Allow(local);

                _store.Clear();
                return LicenseGateResult.RequireActivation(ActivateProductLicense.MapServerMessage(refresh.ErrorCode, refresh.Message));
            }

            // The device limit falls back to the validate reply, the same way as in
            // ActivateProductLicense.
            _store.TouchValidated(
                refresh.DeviceLimit > 0 ? refresh.DeviceLimit : validated.DeviceLimit,
                refresh.DevicesActive,
                validated.LicenseStatus ?? "active");
            return LicenseGateResult.Allow(_store.TryLoad());
        }
        catch
        {
            // Any exception from the try block lands here, including store calls and cancellation.
            // The store is never cleared on this path.
            if (last.HasValue && DateTimeOffset.UtcNow - last.Value < OfflineGrace)
                return LicenseGateResult.Allow(local);
            return LicenseGateResult.RequireActivation(
                "No se pudo validar la licencia con el servidor. Revisa la conexión e inténtalo de nuevo.");
        }
    }
}
