/*
 * Runs the OAuth authorization step in the system browser through MAUI's WebAuthenticator and
 * returns the callback's code, state, error and error description. The redirect URI comes from an
 * environment variable when it is set, otherwise from a fixed app-scheme URI. The browser work
 * always runs on the main thread.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Authentication;

namespace Galnovex.Mobile.Infrastructure;

public sealed class MobileWebOAuthBrowserBridge : ICloudOAuthBrowserBridge
{
    public string RedirectUri { get; } =
        Environment.GetEnvironmentVariable("GALNOVEX365_OAUTH_REDIRECT_URI")?.Trim()
        ?? "com.galnovex365.mobile://oauth2redirect";

    public Task<CloudOAuthCallbackData> AuthenticateAsync(string authorizeUrl, CancellationToken ct = default)
    {
        // On the main thread the core runs directly; from any other thread it is dispatched there
        // and the caller awaits it.
        if (MainThread.IsMainThread)
        {
            return AuthenticateCoreAsync(authorizeUrl, ct);
        }

        return MainThread.InvokeOnMainThreadAsync(() => AuthenticateCoreAsync(authorizeUrl, ct));
    }

    private async Task<CloudOAuthCallbackData> AuthenticateCoreAsync(string authorizeUrl, CancellationToken ct)
    {
        // Cancellation before or during the 150 ms delay propagates as a cancellation exception,
        // because these lines sit outside the try.
        ct.ThrowIfCancellationRequested();
        await Task.Delay(150, ct).ConfigureAwait(true);

        try
        {
            var result = await WebAuthenticator.Default.AuthenticateAsync(new WebAuthenticatorOptions
            {
                Url = new Uri(authorizeUrl),
                CallbackUrl = new Uri(RedirectUri),
                PrefersEphemeralWebBrowserSession = false,
            }).ConfigureAwait(true);

            // Keys missing from the callback properties become null fields.
            return new CloudOAuthCallbackData(
                result.Properties.GetValueOrDefault("code"),
                result.Properties.GetValueOrDefault("state"),
                result.Properties.GetValueOrDefault("error"),
                result.Properties.GetValueOrDefault("error_description"));
        }
        catch (TaskCanceledException)
        {
            // Callers get InvalidOperationException both when the browser flow is cancelled and
            // when it fails. Only the failure case keeps the original exception as the inner
            // exception.
            throw new InvalidOperationException("Autorización cancelada.");
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                "No se pudo abrir el navegador para autorizar Google Drive. " +
                "Verifica que tienes Chrome (o un navegador) instalado e inténtalo de nuevo. " +
                $"Detalle: {ex.Message}",
                ex);
        }
    }
}
