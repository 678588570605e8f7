/*
 * Reports Play Store billing as unsupported and answers every desktop license purchase with a
 * completed task holding null.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Mobile.Infrastructure;

public sealed class NullPlayStoreBillingService : IPlayStoreBillingService
{
    public bool IsSupported => false;

    public Task<PlayBillingPurchase?> PurchaseDesktopLicenseAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<PlayBillingPurchase?>(null);
}
