using Galnovex.Application.DeviceLink;
using Galnovex.Application.Localization;

namespace Galnovex.Application.UseCases;

/// <summary>Activates this device with the licence carried by a device-link code from the desktop app.</summary>
public sealed class ActivateLicenseFromDeviceLink
{
    private readonly DeviceLinkService _deviceLink;
    private readonly RegisterLinkedDeviceSeat _registerSeat;

    public ActivateLicenseFromDeviceLink(DeviceLinkService deviceLink, RegisterLinkedDeviceSeat registerSeat)
    {
        _deviceLink = deviceLink;
        _registerSeat = registerSeat;
    }

    /// <summary>Returns null when the seat was registered, otherwise the message to show.</summary>
    public async Task<string?> ExecuteAsync(string rawToken, CancellationToken ct = default)
    {
        var link = _deviceLink.Validate(rawToken);
        if (!link.Success)
            return link.Error ?? GalnovexLocale.T("deviceLink.invalid", "Código de vinculación inválido.");
        if (string.IsNullOrWhiteSpace(link.LicenseKey))
            return GalnovexLocale.T("deviceLink.noLicense", "El código de vinculación no incluye una licencia.");
        return await _registerSeat.TryRegisterAsync(link.LicenseKey, ct).ConfigureAwait(false);
    }
}
