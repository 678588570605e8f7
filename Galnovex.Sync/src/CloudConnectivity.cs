/*
 * Decides whether a cloud sync may run now. OnlineAsync sends a HEAD request with a five-second
 * timeout and tries a second endpoint only if the first request throws. IsUnmeteredConnection
 * looks for an active Wi-Fi or Ethernet adapter. CanSyncAsync applies the Wi-Fi-only rule first
 * and then the online check, returning a user-facing reason when sync has to wait.
 */
using System.Net.NetworkInformation;
using Galnovex.Application.Abstractions;

namespace Galnovex.Sync;

/// <summary>Detección de red y checklist antes de sincronizar.</summary>
public sealed class CloudConnectivity
{
    private readonly IHttpClientFactory _httpFactory;

    public CloudConnectivity(IHttpClientFactory httpFactory)
    {
        _httpFactory = httpFactory;
    }

    public async Task<bool> OnlineAsync(CancellationToken ct = default)
    {
        // Intentar Google (rápido) primero, fallback a Microsoft. Si CUALQUIERA responde,
        // hay internet usable — no exigimos que responda uno específico.
        try
        {
            var client = _httpFactory.CreateClient("CloudConnectivity");
            client.Timeout = TimeSpan.FromSeconds(5);
            using var request = new HttpRequestMessage(HttpMethod.Head, Providers.CloudApiUrl.Google("https://www.google.com/generate_204"));
            using var response = await client.SendAsync(request, ct).ConfigureAwait(false);
            // Any status from 200 to 499 counts as online, so a 404 still returns true. A 5xx
            // response returns false here without trying the fallback endpoint.
            return response.IsSuccessStatusCode || (int)response.StatusCode is >= 200 and < 500;
        }
        catch
        {
            try
            {
                var client = _httpFactory.CreateClient("CloudConnectivity");
                client.Timeout = TimeSpan.FromSeconds(5);
                using var request = new HttpRequestMessage(HttpMethod.Head, "https://login.microsoftonline.com");
                using var response = await client.SendAsync(request, ct).ConfigureAwait(false);
                return response.IsSuccessStatusCode || (int)response.StatusCode is >= 200 and < 500;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Heurística offline de Wi‑Fi/Ethernet — sin consultas SSID (funciona en Windows/Android sin permisos extra por defecto).
    /// </summary>
    public bool IsUnmeteredConnection()
    {
        try
        {
            if (!NetworkInterface.GetIsNetworkAvailable()) return false;
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (iface.OperationalStatus != OperationalStatus.Up) continue;
                // Loopback and tunnel adapters are skipped, so a local or tunnelled interface
                // alone never counts as unmetered.
                if (iface.NetworkInterfaceType is NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel)
                    continue;
                if (iface.NetworkInterfaceType is NetworkInterfaceType.Wireless80211
                    or NetworkInterfaceType.Ethernet
                    or NetworkInterfaceType.GigabitEthernet
                    or NetworkInterfaceType.FastEthernetT)
                    return true;
            }
            return false;
        }
        catch
        {
            // If the interfaces can't be read, the connection is treated as unmetered, so the
            // Wi-Fi-only setting doesn't block sync.
            return true;
        }
    }

    public async Task<(bool Ok, string? Reason)> CanSyncAsync(bool wifiOnly, CancellationToken ct = default)
    {
        // The Wi-Fi check runs first because it is local, so a blocked sync never makes a network
        // request.
        if (wifiOnly && !IsUnmeteredConnection())
            return (false, "Solo Wi‑Fi activado. La sincronización continuará cuando te conectes a una red Wi‑Fi.");

        if (!await OnlineAsync(ct).ConfigureAwait(false))
            return (false, "Sin conexión. Tus cambios se sincronizarán automáticamente cuando vuelva Internet.");

        return (true, null);
    }
}
