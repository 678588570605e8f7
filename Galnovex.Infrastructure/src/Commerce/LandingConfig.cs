namespace Galnovex.Infrastructure.Commerce;

/// <summary>
/// URLs of the landing site the licence pages open: its base (<c>GALNOVEX365_LANDING_URL</c>, else the
/// licensing server) and its purchase page.
/// </summary>
public static class LandingConfig
{
    public static string ResolveBaseUrl() => LandingPlayApiClient.ResolveBaseUrl();

    public static string ResolvePurchaseUrl() => ResolveBaseUrl() + "comprar";
}
