namespace Galnovex.Application.Abstractions;

/// <summary>Opens the provider's sign-in page and returns its OAuth callback.</summary>
public interface ICloudOAuthBrowserBridge
{
    string RedirectUri { get; }
    Task<CloudOAuthCallbackData> AuthenticateAsync(string authorizeUrl, CancellationToken ct = default);
}
