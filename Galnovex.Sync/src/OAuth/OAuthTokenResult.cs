/*
 * Holds an access token with an optional refresh token and expiry time.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace Galnovex.Sync.OAuth;

public sealed record OAuthTokenResult(string AccessToken, string? RefreshToken, DateTimeOffset? ExpiresAt);
