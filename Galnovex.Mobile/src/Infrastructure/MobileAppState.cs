namespace Galnovex.Mobile.Infrastructure;

/// <summary>Estado global del arranque móvil (bootstrap único).</summary>
public sealed class MobileAppState
{
    /// <summary>
    /// Written once by the bootstrap runner and read as the cache that marks bootstrap as done.
    /// </summary>
    public MobileBootstrapResult? Bootstrap { get; set; }
}
