using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Devices bound to the licence activated on this device; empty when there is none.</summary>
public sealed class LoadLicenseDevices
{
    private readonly ILicensingApiClient _api;
    private readonly ILicenseSessionStore _store;

    public LoadLicenseDevices(ILicensingApiClient api, ILicenseSessionStore store)
    {
        _api = api;
        _store = store;
    }

    /// <summary>Throws <see cref="InvalidOperationException"/> when the licensing server refuses the list.</summary>
    public async Task<IReadOnlyList<LicenseDeviceInfo>> ExecuteAsync(bool activeOnly = true, CancellationToken ct = default)
    {
        var key = _store.TryGetLicenseKey();
        if (string.IsNullOrWhiteSpace(key))
            return [];
        return await _api.ListDevicesAsync(key, activeOnly, ct).ConfigureAwait(false);
    }
}
