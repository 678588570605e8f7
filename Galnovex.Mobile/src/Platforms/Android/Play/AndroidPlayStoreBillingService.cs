/*
 * Reports Play billing as supported, and answers every desktop license purchase request by
 * throwing InvalidOperationException with a message about the in-app product.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Mobile.Platforms.Android.Play;

public sealed class AndroidPlayStoreBillingService : IPlayStoreBillingService
{
    public bool IsSupported => true;

    public Task<PlayBillingPurchase> PurchaseDesktopLicenseAsync(CancellationToken cancellationToken = default)
    {
        throw new InvalidOperationException("Google Play Billing en producción requiere el producto in-app publicado en Play Console.");
    }
}
