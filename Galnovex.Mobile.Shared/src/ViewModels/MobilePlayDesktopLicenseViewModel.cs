/*
 * Drives the desktop-licence purchase screen. PurchaseAsync clears earlier messages and stops with
 * a localized error when the billing service reports it is unsupported on the device. Otherwise it
 * awaits the service's purchase inside RunAsync and reports a null result as not completed and
 * anything else as completed. Two smaller commands copy RedemptionCode to the clipboard and open
 * RedeemUrl with the platform launcher, and each does nothing while its value is blank.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Buying the desktop licence on Google Play. The purchase goes through IPlayStoreBillingService;
/// nothing here grants a licence or a code without a completed purchase.
/// </summary>
public sealed partial class MobilePlayDesktopLicenseViewModel : MobileViewModelBase
{
    private readonly IPlayStoreBillingService _billing;

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private string? redemptionCode;
    [ObservableProperty] private string? redeemUrl;
    [ObservableProperty] private string? successMessage;

    public MobilePlayDesktopLicenseViewModel(IPlayStoreBillingService billing) => _billing = billing;

    public string Instructions { get; } = GalnovexLocale.T("mobile.playLicense.instructions",
        "Compra la licencia de escritorio en Google Play. Al completar la compra recibirás un código para activarla en tu computador.");

    [RelayCommand]
    private async Task PurchaseAsync(CancellationToken ct)
    {
        // Both messages are cleared first so text from an earlier attempt is never shown beside
        // the new outcome.
        ErrorMessage = null;
        SuccessMessage = null;
        if (!_billing.IsSupported)
        {
            ErrorMessage = GalnovexLocale.T("mobile.playLicense.unsupported", "La compra en Google Play no está disponible en este dispositivo.");
            return;
        }

        // The second argument lets RunAsync set IsBusy while the purchase is in flight.
        await RunAsync(async () =>
        {
            var purchase = await _billing.PurchaseDesktopLicenseAsync(ct);
            // Only null counts as not completed here; the returned purchase is not otherwise read.
            if (purchase is null)
                ErrorMessage = GalnovexLocale.T("mobile.playLicense.notCompleted", "La compra no se completó.");
            else
                SuccessMessage = GalnovexLocale.T("mobile.playLicense.completed", "Compra completada.");
        }, b => IsBusy = b);
    }

    [RelayCommand]
    private async Task CopyCodeAsync()
    {
        // Null, empty or whitespace-only codes return before the clipboard is touched, so no
        // copied message appears.
        if (string.IsNullOrWhiteSpace(RedemptionCode))
            return;
        await Clipboard.Default.SetTextAsync(RedemptionCode);
        SuccessMessage = GalnovexLocale.T("mobile.playLicense.copied", "Código copiado.");
    }

    [RelayCommand]
    private async Task OpenRedeemPageAsync()
    {
        // A blank URL leaves the command a no-op; any other value is turned into a Uri and handed
        // to the launcher.
        if (!string.IsNullOrWhiteSpace(RedeemUrl))
            await Launcher.Default.OpenAsync(new Uri(RedeemUrl));
    }
}
