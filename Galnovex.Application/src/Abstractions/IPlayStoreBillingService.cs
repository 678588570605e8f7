namespace Galnovex.Application.Abstractions;

/// <summary>Google Play billing for the licence purchase.</summary>
public interface IPlayStoreBillingService
{
    /// <summary>False where Play billing cannot run (off Android).</summary>
    bool IsSupported { get; }

    /// <summary>The completed purchase, or null when none was made.</summary>
    Task<PlayBillingPurchase?> PurchaseDesktopLicenseAsync(CancellationToken cancellationToken = default);
}

/// <summary>A completed Play purchase; no caller reads a member yet.</summary>
public sealed class PlayBillingPurchase;
