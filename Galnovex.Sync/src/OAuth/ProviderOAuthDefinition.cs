namespace Galnovex.Sync.OAuth;

/// <summary>Definición OAuth completa de un proveedor (endpoints + client id + scopes).</summary>
public sealed class ProviderOAuthDefinition
{
    public required string ClientId { get; init; }
    public string? ClientSecret { get; init; }
    public required string AuthorizeUrl { get; init; }
    public required string TokenUrl { get; init; }
    public required IReadOnlyList<string> Scopes { get; init; }
    /// <summary>
    /// When true, authorize requests offline access with forced consent, and tokens' Drive scope is
    /// checked.
    /// </summary>
    public bool GoogleStyleAccessType { get; init; }
}
