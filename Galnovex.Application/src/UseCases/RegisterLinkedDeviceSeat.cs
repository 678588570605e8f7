/*
 * Every outcome comes back through the return value: a bad format and server refusals become
 * messages, and any exception other than cancellation becomes a connection message. Key
 * normalization, format checks and message mapping are shared with ActivateProductLicense.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Takes a seat of the linked desktop's licence for this device: the licence server validates the key and binds
/// the device, and only then is the licence session saved.
/// </summary>
public sealed class RegisterLinkedDeviceSeat
{
    private readonly ILicensingApiClient _api;
    private readonly ILicenseSessionStore _store;
    private readonly IAppDataPaths _paths;

    public RegisterLinkedDeviceSeat(ILicensingApiClient api, ILicenseSessionStore store, IAppDataPaths paths)
    {
        _api = api;
        _store = store;
        _paths = paths;
    }

    /// <summary>Returns null when the seat was registered, otherwise the message to show.</summary>
    public async Task<string?> TryRegisterAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        // Normalized before the format check, so the check and every server call see the same key.
        var key = ActivateProductLicense.NormalizeKey(licenseKey);
        if (!ActivateProductLicense.IsKeyFormat(key))
            return "El formato de licencia no es válido (GALNOVEX-XXXX-XXXX-XXXX).";

        try
        {
            var validated = await _api.ValidateAsync(key, cancellationToken).ConfigureAwait(false);
            // Both flags must be true; if either is false, the mapped server message is returned
            // and nothing is stored.
            if (!validated.Ok || !validated.Valid)
                return ActivateProductLicense.MapServerMessage(validated.ErrorCode, validated.Message);

            var platform = LicenseDeviceIdentity.ResolvePlatform();
            var deviceId = LicenseDeviceIdentity.EnsureDeviceId(_paths);
            var displayName = LicenseDeviceIdentity.DefaultDisplayName(platform);
            var seat = await _api.ActivateDeviceAsync(key, deviceId, platform, displayName, null, cancellationToken)
                .ConfigureAwait(false);
            if (!seat.Ok || !seat.Activated)
                return ActivateProductLicense.MapServerMessage(seat.ErrorCode, seat.Message);

            // The device limit prefers the seat reply and falls back to the validation reply when
            // the seat gives zero or less; for example, seat 0 and validated 3 store 3. Missing
            // customer fields are saved as empty strings, and a missing status as "active".
            _store.Save(
                key,
                validated.CustomerFullName ?? "",
                validated.CustomerEmail ?? "",
                deviceId,
                platform,
                displayName,
                seat.DeviceLimit > 0 ? seat.DeviceLimit : validated.DeviceLimit,
                seat.DevicesActive,
                validated.LicenseStatus ?? "active",
                seat.ServerDeviceId);
            return null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception text is appended to the message; the filter lets cancellation escape
            // to the caller.
            return "No se pudo contactar el servidor de licencias: " + ex.Message;
        }
    }
}
