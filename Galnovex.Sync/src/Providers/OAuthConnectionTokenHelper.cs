/*
 * Refreshes a cloud connection's OAuth access token when it expires within a minute, saves the new
 * credentials through the sync store, and throws if no access token remains.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Sync.OAuth;

namespace Galnovex.Sync.Providers;

internal static class OAuthConnectionTokenHelper
{
    public static async Task EnsureFreshAsync(
        CloudConnectionState connection,
        CloudOAuthClient oauthClient,
        ICloudSyncStore store,
        CancellationToken ct)
    {
        // A null ExpiresAt skips refresh; otherwise the one-minute margin catches near-expiry,
        // e.g. expiry at 10:00:30 checked at 10:00:00 triggers a refresh.
        if (connection.ExpiresAt is { } exp && exp <= DateTimeOffset.Now.AddMinutes(1))
        {
            // Without a refresh token an expiring token is left unchanged and only the final check
            // applies.
            if (!string.IsNullOrEmpty(connection.RefreshToken))
            {
                var refreshed = await oauthClient.RefreshAsync(connection.Provider, connection.RefreshToken, ct).ConfigureAwait(false);
                connection.AccessToken = refreshed.AccessToken;
                // Keeps the old refresh token when the provider returns none.
                connection.RefreshToken = string.IsNullOrEmpty(refreshed.RefreshToken) ? connection.RefreshToken : refreshed.RefreshToken;
                connection.ExpiresAt = refreshed.ExpiresAt;
                await store.SaveCredentialsAsync(connection.ConnectionId, connection.Provider, connection.UserId, new CloudCredentials
                {
                    AccessToken = connection.AccessToken,
                    RefreshToken = connection.RefreshToken,
                    ExpiresAt = connection.ExpiresAt
                }, ct).ConfigureAwait(false);
            }
        }

        // Runs on every path, so a missing access token throws even when no refresh was needed.
        if (string.IsNullOrEmpty(connection.AccessToken))
        {
            throw new InvalidOperationException("Falta el token de acceso del proveedor.");
        }
    }
}
