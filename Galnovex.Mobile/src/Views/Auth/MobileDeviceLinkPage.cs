/*
 * Signs the user in with a device-link token, taken either from a QR scan or from text pasted into
 * an editor. The scan path checks or requests camera permission, pushes MobileQrScanPage, awaits
 * its result, copies it into the editor and then joins the paste path in ConfirmTokenAsync.
 * ConfirmTokenAsync runs LoginViaDeviceLink, looks up the cached QR recovery data for the returned
 * user, and hands that user to MobileSessionHost.EnterAfterDeviceLinkAsync. The _busy flag is
 * shared by both handlers so that a second tap is ignored while a login is running. Every caption
 * is filled in by ApplyLocalizedStrings, which the constructor passes to MauiUiLocalizer.Bind.
 */
using System.Linq;
using Galnovex.Application.DeviceLink;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views.Auth;

/// <summary>QR から取得したトークン、または手入力で同一アカウントへログインする。</summary>
public class MobileDeviceLinkPage : ContentPage
{
    private readonly Editor _token;
    private readonly Label _error;
    private readonly Label _ok;
    private readonly Button _confirm;
    private readonly Button _scan;
    private readonly Button _back;
    private readonly Button _homeLink;
    private readonly Label _eyebrowLabel;
    private readonly Label _titleLabel;
    private readonly Label _leadLabel;
    private readonly Label _orPasteLabel;
    /// <summary>
    /// Set to true only inside ConfirmTokenAsync and cleared in its finally block.
    /// </summary>
    private bool _busy;

    public MobileDeviceLinkPage()
    {
        // Starts at a height of 100 and grows as the text grows, so long pasted tokens stay
        // visible.
        _token = new Editor { AutoSize = EditorAutoSizeOption.TextChanges, HeightRequest = 100, FontSize = 12 };
        _error = new Label { TextColor = Colors.Red, IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
        _ok = new Label { TextColor = Color.FromArgb("#159A91"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
        BackgroundColor = Color.FromArgb("#F3F4F6");
        _scan = new Button
        {
            BackgroundColor = Colors.White,
            TextColor = Color.FromArgb("#159A91"),
            BorderColor = Color.FromArgb("#159A91"),
            BorderWidth = 1.5,
            HeightRequest = 48
        };
        _scan.Clicked += OnScanClicked;
        _confirm = new Button
        {
            BackgroundColor = Color.FromArgb("#159A91"),
            TextColor = Colors.White,
            HeightRequest = 48
        };
        _confirm.Clicked += OnConfirm;

        // Both helpers give these buttons default captions, which ApplyLocalizedStrings then
        // overwrites through MauiUiLocalizer.SetText.
        _back = MobileAuthNav.CreateBackRow(this);
        _homeLink = MobileAuthNav.CreateHomeLink(this);
        _eyebrowLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#159A91"), FontSize = 11 };
        _titleLabel = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold };
        _leadLabel = new Label { TextColor = Color.FromArgb("#6B7280"), LineBreakMode = LineBreakMode.WordWrap };
        _orPasteLabel = new Label
        {
            FontSize = 12,
            TextColor = Color.FromArgb("#9CA3AF"),
            HorizontalTextAlignment = TextAlignment.Center
        };

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 24,
                Spacing = 14,
                Children =
                {
                    _back,
                    _eyebrowLabel,
                    _titleLabel,
                    _leadLabel,
                    _scan,
                    _orPasteLabel,
                    _token,
                    _error,
                    _ok,
                    _confirm,
                    _homeLink
                }
            }
        };

        // None of the labels or buttons above gets its text in the constructor; they all depend on
        // this binding to run ApplyLocalizedStrings.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.LinkDesktop;
        MauiUiLocalizer.SetText(_back, MobileShellUiStrings.BackNav);
        MauiUiLocalizer.SetText(_homeLink, CommonUiStrings.GoHome);
        MauiUiLocalizer.SetText(_eyebrowLabel, AuthUiStrings.DeviceLinkEyebrow);
        MauiUiLocalizer.SetText(_titleLabel, AuthUiStrings.LinkDesktop);
        MauiUiLocalizer.SetText(_leadLabel, AuthUiStrings.DeviceLinkMobileLead);
        MauiUiLocalizer.SetText(_scan, AuthUiStrings.DeviceLinkScanButton);
        MauiUiLocalizer.SetText(_orPasteLabel, AuthUiStrings.DeviceLinkOrPaste);
        // The placeholder is set as a plain property rather than through MauiUiLocalizer.SetText.
        _token.Placeholder = AuthUiStrings.DeviceLinkPastePlaceholder;
        MauiUiLocalizer.SetText(_confirm, AuthUiStrings.DeviceLinkConfirmLogin);
    }

    private async void OnScanClicked(object? sender, EventArgs e)
    {
        if (_busy) return;
        try
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>().ConfigureAwait(true);
            // Asks the user only when the permission is not already granted; the re-check below
            // decides on the result of either call.
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Camera>().ConfigureAwait(true);
            if (status != PermissionStatus.Granted)
            {
                await DisplayAlert(AuthUiStrings.DeviceLinkCameraTitle, AuthUiStrings.DeviceLinkCameraPermission, CommonUiStrings.Ok)
                    .ConfigureAwait(true);
                return;
            }

            var scanPage = new MobileQrScanPage();
            await Navigation.PushAsync(scanPage).ConfigureAwait(true);
            // The scan page may already be gone from the stack when its result arrives, so it is
            // popped only if it is still there; popping blindly could remove this page instead.
            var scanned = await scanPage.WaitForResultAsync().ConfigureAwait(true);
            if (Navigation.NavigationStack.Contains(scanPage))
                await Navigation.PopAsync().ConfigureAwait(true);

            // A null or blank result ends the scan quietly and leaves the editor and any earlier
            // error as they were.
            if (string.IsNullOrWhiteSpace(scanned))
                return;

            _token.Text = scanned.Trim();
            // The editor shows the trimmed text, but the untrimmed scan result is what gets passed
            // to the login.
            await ConfirmTokenAsync(scanned).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Camera failures (a message that mentions the camera, or no camera API on this device)
            // get the localized hint; any other message is shown as is.
            var message = ex is NotImplementedException or FeatureNotSupportedException
                          || ex.Message.Contains("CAMERA", StringComparison.OrdinalIgnoreCase)
                ? AuthUiStrings.DeviceLinkCameraNeeded
                : ex.Message;
            _error.Text = message;
            _error.IsVisible = true;
        }
    }

    /// <summary>
    /// A null editor text becomes an empty string; ConfirmTokenAsync catches its own exceptions, so
    /// this async void handler never lets one escape.
    /// </summary>
    private async void OnConfirm(object? sender, EventArgs e)
        => await ConfirmTokenAsync(_token.Text ?? "").ConfigureAwait(true);

    private async Task ConfirmTokenAsync(string raw)
    {
        // Covers both taps on Confirm and a scan that finishes while another login is still
        // running.
        if (_busy) return;
        _busy = true;
        _error.IsVisible = false;
        _ok.IsVisible = false;
        // Both buttons stay disabled until the finally block, which runs on every path, including
        // the early return after a failed login.
        _confirm.IsEnabled = false;
        _scan.IsEnabled = false;
        try
        {
            var login = MauiProgram.Services.GetRequiredService<LoginViaDeviceLink>();
            var (success, message, userId) = await login.ExecuteAsync(raw).ConfigureAwait(true);
            if (!success)
            {
                // LoginViaDeviceLink may give no message on failure, so the generic failure text
                // is used; the same text is shown inline and in the alert.
                _error.Text = message ?? AuthUiStrings.DeviceLinkLoginFailed;
                _error.IsVisible = true;
                await DisplayAlert(AuthUiStrings.DeviceLinkAlertTitle, _error.Text, CommonUiStrings.Ok).ConfigureAwait(true);
                return;
            }

            var paths = MauiProgram.Services.GetRequiredService<Application.Abstractions.IAppDataPaths>();
            // A missing cache entry or a blank wrapped key only raises a warning alert; unlike a
            // failed login, it does not stop the sign-in from continuing.
            var qr = DeviceLinkQrRecoveryCache.Load(paths, userId);
            if (qr is null || string.IsNullOrWhiteSpace(qr.WrappedRecoveryKey))
            {
                await DisplayAlert(
                        AuthUiStrings.DeviceLinkAlertTitle,
                        AuthUiStrings.DeviceLinkFntyMissing,
                        CommonUiStrings.Ok)
                    .ConfigureAwait(true);
            }

            var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
            // The success label is shown before the hand-off, so it is visible while
            // EnterAfterDeviceLinkAsync runs.
            _ok.Text = AuthUiStrings.DeviceLinkAuthorized;
            _ok.IsVisible = true;
            await host.EnterAfterDeviceLinkAsync(userId).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // An unexpected exception has its raw message shown both inline and in an alert, with
            // no localized substitute as in the scan handler.
            _error.Text = ex.Message;
            _error.IsVisible = true;
            await DisplayAlert(AuthUiStrings.DeviceLinkAlertTitle, ex.Message, CommonUiStrings.Ok).ConfigureAwait(true);
        }
        finally
        {
            _busy = false;
            _confirm.IsEnabled = true;
            _scan.IsEnabled = true;
        }
    }
}
