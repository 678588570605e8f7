/*
 * Declares synchronous access to the device's licence session: reading it or only its key (both
 * nullable), saving a full activation, refreshing device counts and status after validation, and
 * clearing it.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>The activated licence stored on this device.</summary>
public interface ILicenseSessionStore
{
    LicenseSessionState? TryLoad();
    string? TryGetLicenseKey();
    void Save(
        string licenseKey,
        string fullName,
        string email,
        string deviceId,
        string platform,
        string displayName,
        int deviceLimit,
        int devicesActive,
        string status,
        int? serverDeviceId = null);
    void TouchValidated(int deviceLimit, int devicesActive, string status);
    void Clear();
}
