/*
 * Opens the link for an update release on the device. UpdateUrlResolver turns the release into a
 * URL, which must parse as an absolute http or https URI before Launcher opens it. Each failure is
 * thrown as an InvalidOperationException whose message is meant for the user.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Infrastructure.Updates;
using Microsoft.Maui.ApplicationModel;

namespace Galnovex.Mobile.Services;

/// <summary>Abre la URL de actualización en el sistema del dispositivo.</summary>
public sealed class MobileUpdateNavigator : IUpdateStoreNavigator
{
    public async Task OpenUpdateAsync(AppUpdateRelease release, CancellationToken cancellationToken = default)
    {
        var url = UpdateUrlResolver.Resolve(release);
        if (string.IsNullOrWhiteSpace(url))
        {
            // With no URL, the message on Android and iOS points the user to the app store, and on
            // other systems it says no URL is configured.
            throw new InvalidOperationException(
                OperatingSystem.IsAndroid() || OperatingSystem.IsIOS()
                    ? "Abre la tienda de aplicaciones para actualizar Galnedor365."
                    : "No hay URL de actualización configurada.");
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || uri.Scheme is not ("https" or "http"))
        {
            throw new InvalidOperationException("URL de actualización inválida.");
        }

        // Cancellation is checked only here, because the OpenAsync call on the next line takes no
        // token.
        cancellationToken.ThrowIfCancellationRequested();
        await Launcher.Default.OpenAsync(uri).ConfigureAwait(false);
    }
}
