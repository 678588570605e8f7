using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;

namespace Galnovex.Application.UseCases;

/// <summary>Frees a seat of the licence activated on this device. Freeing this device's own seat also clears its licence session.</summary>
public sealed class DeactivateLicenseDevice
{
    private readonly ILicensingApiClient _api;
    private readonly ILicenseSessionStore _store;

    public DeactivateLicenseDevice(ILicensingApiClient api, ILicenseSessionStore store)
    {
        _api = api;
        _store = store;
    }

    /// <summary>Throws <see cref="InvalidOperationException"/> with the message to show when there is no licence or the server refuses.</summary>
    public async Task ExecuteAsync(int deviceRowId, CancellationToken ct = default)
    {
        var key = _store.TryGetLicenseKey();
        if (string.IsNullOrWhiteSpace(key))
            throw new InvalidOperationException(GalnovexLocale.T("license.noActiveLicense", "No hay una licencia activa en este dispositivo."));

        await _api.DeactivateDeviceByRowIdAsync(key, deviceRowId, ct).ConfigureAwait(false);
        if (_store.TryLoad()?.ServerDeviceId == deviceRowId)
            _store.Clear();
    }
}
