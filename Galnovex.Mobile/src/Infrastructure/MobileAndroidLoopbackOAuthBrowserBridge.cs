/*
 * Runs Google OAuth on Android by opening the authorize URL in the system browser and catching the
 * redirect on a local loopback listener. The listener is created lazily by either RedirectUri or
 * the authentication call. Reading RedirectUri first and then calling AuthenticateAsync therefore
 * sends the browser redirect to the same listener that is waiting. Each authentication attempt
 * disposes and forgets the listener when it ends, so the next RedirectUri read starts a new one.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Sync;
using Galnovex.Sync.OAuth;
using Microsoft.Maui.ApplicationModel;

namespace Galnovex.Mobile.Infrastructure;

/// <summary>
/// OAuth móvil Android con (LoopbackListener) http://127.0.0.1:puerto.
/// Google Cloud: cliente tipo Web → http://127.0.0.1 en URIs de redirección.
/// </summary>
public sealed class MobileAndroidLoopbackOAuthBrowserBridge : ICloudOAuthBrowserBridge
{
    /// <summary>
    /// Null until it is first needed, and null again after each authentication attempt finishes.
    /// </summary>
    private OAuthLoopbackListener? _listener;

    /// <summary>URI de redirección esperado por Google (http://127.0.0.1:&lt;puerto&gt;/).</summary>
    public string RedirectUri
    {
        get
        {
            EnsureListener();
            return _listener!.RedirectUri;
        }
    }

    public Task<CloudOAuthCallbackData> AuthenticateAsync(string authorizeUrl, CancellationToken ct = default)
    {
        // The core work always runs on the UI thread and is marshalled there when the caller is on
        // another thread.
        if (MainThread.IsMainThread)
            return AuthenticateCoreAsync(authorizeUrl, ct);

        return MainThread.InvokeOnMainThreadAsync(() => AuthenticateCoreAsync(authorizeUrl, ct));
    }

    private async Task<CloudOAuthCallbackData> AuthenticateCoreAsync(string authorizeUrl, CancellationToken ct)
    {
        EnsureListener();
        var listener = _listener!;

        try
        {
            await Task.Delay(150, ct).ConfigureAwait(true);
            await Browser.Default.OpenAsync(authorizeUrl, BrowserLaunchMode.SystemPreferred).ConfigureAwait(true);

            // Waits up to five minutes for the redirect. A TimeoutException from this wait is
            // rewrapped below and keeps its own message.
            var callback = await listener.WaitForCallbackAsync(TimeSpan.FromMinutes(5), ct).ConfigureAwait(true);
            return new CloudOAuthCallbackData(
                callback.Code,
                callback.State,
                callback.Error,
                callback.ErrorDescription);
        }
        catch (TaskCanceledException)
        {
            // A cancellation during the delay, the browser launch or the wait becomes a plain
            // cancellation message. Other failures get the redirect-URI hint below.
            throw new InvalidOperationException("Autorización cancelada.");
        }
        catch (TimeoutException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                "No se pudo completar la autorización con Google. " +
                "Verifica en Google Cloud Console que el cliente Web tenga http://127.0.0.1 en URIs de redirección autorizados. " +
                "Detalle: " + ex.Message,
                ex);
        }
        finally
        {
            // Runs on success and failure alike. Clearing the field makes the next attempt build a
            // fresh listener.
            listener.Dispose();
            _listener = null;
        }
    }

    private void EnsureListener() => _listener ??= new OAuthLoopbackListener();
}
