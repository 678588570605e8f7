/*
 * Starts cloud sync setup for a linked device that has no stored OAuth credential yet.
 * TryBootstrapAsync checks the user id and the linked profile and admits one run at a time. It
 * asks HasOAuthTokenAsync whether a credential exists, and only if none does it runs
 * InitializeDeviceLinkCloudSync and saves the summary, or the error text, in preferences under a
 * per-user key. Failures are logged and never thrown.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.DeviceLink;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Galnovex.Mobile.Infrastructure;

public sealed class MobileLinkedDeviceCloudBootstrap : ILinkedDeviceCloudBootstrap
{
    private readonly IServiceProvider _services;
    private readonly DeviceLinkService _deviceLink;
    private readonly ICloudSyncStore _store;
    private readonly ILogger<MobileLinkedDeviceCloudBootstrap> _logger;
    private bool _sessionAttempted;
    private int _inFlight;

    public MobileLinkedDeviceCloudBootstrap(
        IServiceProvider services,
        DeviceLinkService deviceLink,
        ICloudSyncStore store,
        ILogger<MobileLinkedDeviceCloudBootstrap> logger)
    {
        _services = services;
        _deviceLink = deviceLink;
        _store = store;
        _logger = logger;
    }

    public async Task TryBootstrapAsync(long userId, CancellationToken cancellationToken = default)
    {
        if (userId <= 0 || _deviceLink.GetLinkedProfile() is null)
        {
            return;
        }

        // _sessionAttempted is checked first, so after an attempt no flag is taken. Otherwise the
        // exchange from 0 to 1 admits one caller, and concurrent callers return at once until
        // finally clears the flag.
        if (_sessionAttempted || Interlocked.CompareExchange(ref _inFlight, 1, 0) == 1)
        {
            return;
        }

        try
        {
            if (await HasOAuthTokenAsync(userId, cancellationToken).ConfigureAwait(false))
            {
                return;
            }

            // Set only after the token check finds nothing, so while a credential exists later
            // calls keep rechecking. Once it is set, this instance makes no further attempt for
            // any user id, whatever the result.
            _sessionAttempted = true;
            _logger.LogInformation("Mobile cloud bootstrap: OAuth pendiente tras vinculación QR — iniciando.");
            var result = await _services.GetRequiredService<Galnovex.Application.UseCases.InitializeDeviceLinkCloudSync>()
                .ExecuteAsync(userId, cancellationToken).ConfigureAwait(true);
            Microsoft.Maui.Storage.Preferences.Default.Set($"galnovex.mobile.device_link_cloud.{userId}", result.ToSummary());

            if (!result.OAuthOk)
            {
                _logger.LogWarning("Mobile cloud bootstrap: OAuth no completado. error={OAuthError}",
                    result.OAuthError ?? "(sin detalle)");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Mobile cloud bootstrap failed.");
            Microsoft.Maui.Storage.Preferences.Default.Set(
                $"galnovex.mobile.device_link_cloud.{userId}",
                "ERROR:" + ex.Message);
        }
        finally
        {
            Interlocked.Exchange(ref _inFlight, 0);
        }
    }

    private async Task<bool> HasOAuthTokenAsync(long userId, CancellationToken ct)
    {
        // Providers are checked in this order. A missing or disabled connection is skipped, and
        // the first connection with a credential sidecar yields true.
        foreach (var provider in new[] { "google_drive", "onedrive" })
        {
            var conn = await _store.GetConnectionAsync(userId, provider, ct).ConfigureAwait(false);
            if (conn is null || !conn.IsEnabled)
            {
                continue;
            }

            if (await _store.HasCredentialSidecarAsync(conn.Id, provider, conn.UserId, ct).ConfigureAwait(false))
            {
                return true;
            }
        }

        return false;
    }
}
