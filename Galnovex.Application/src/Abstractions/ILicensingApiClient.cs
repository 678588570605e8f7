/*
 * Declares the licensing server calls, each keyed by the licence key: validating the key,
 * activating this device, deactivating a device by its server row id and listing devices.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>Licensing server: key validation and device activation.</summary>
public interface ILicensingApiClient
{
    Task<LicensingValidateResponse> ValidateAsync(string licenseKey, CancellationToken ct = default);
    Task<LicensingActivateResponse> ActivateDeviceAsync(
        string licenseKey,
        string deviceId,
        string platform,
        string? displayName = null,
        int? replaceDeviceId = null,
        CancellationToken ct = default);
    Task DeactivateDeviceByRowIdAsync(string licenseKey, int deviceRowId, CancellationToken ct = default);
    /// <summary>
    /// Lists active devices only, unless activeOnly is passed as false.
    /// </summary>
    Task<IReadOnlyList<LicenseDeviceInfo>> ListDevicesAsync(string licenseKey, bool activeOnly = true, CancellationToken ct = default);
}
