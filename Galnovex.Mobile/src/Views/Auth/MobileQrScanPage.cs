/*
 * Opens the camera to read one QR code and hands its text to whoever awaits WaitForResultAsync. A
 * single TaskCompletionSource is resolved once through Complete: with the accepted code on a scan,
 * or with null on Cancel or when the page disappears. After a scan or a cancel, the page pops
 * itself if it is still on the navigation stack.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Galnovex.Mobile.Views.Auth;

public sealed class MobileQrScanPage : ContentPage
{
    /// <summary>
    /// Asynchronous continuations keep the awaiting caller from resuming inside TrySetResult while
    /// a handler here is still running.
    /// </summary>
    private readonly TaskCompletionSource<string?> _tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CameraBarcodeReaderView _camera;
    private readonly Label _hintLabel;
    private readonly Button _cancel;
    private bool _done;

    public MobileQrScanPage()
    {
        BackgroundColor = Colors.Black;

        _camera = new CameraBarcodeReaderView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            IsDetecting = true,
            Options = new BarcodeReaderOptions
            {
                Formats = BarcodeFormat.QrCode,
                AutoRotate = true,
                Multiple = false,
                TryHarder = true,
            },
        };
        _camera.BarcodesDetected += OnBarcodesDetected;

        _hintLabel = new Label
        {
            TextColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 8),
        };

        _cancel = new Button
        {
            BackgroundColor = Color.FromArgb("#334155"),
            TextColor = Colors.White,
            Margin = new Thickness(24),
            HeightRequest = 44,
        };
        // The result is settled as null before popping; the OnDisappearing that follows then finds
        // _done set and changes nothing.
        _cancel.Clicked += async (_, _) =>
        {
            Complete(null);
            if (Navigation.NavigationStack.Contains(this))
                await Navigation.PopAsync().ConfigureAwait(true);
        };

        var bottom = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.End,
            Padding = 16,
            Children = { _hintLabel, _cancel },
        };

        Content = new Grid
        {
            Children =
            {
                _camera,
                bottom,
            },
        };
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.QrScanTitle;
        MauiUiLocalizer.SetText(_hintLabel, AuthUiStrings.QrScanPointDesktop);
        MauiUiLocalizer.SetText(_cancel, CommonUiStrings.Cancel);
    }

    public Task<string?> WaitForResultAsync() => _tcs.Task;

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Stops detection and, if nothing was scanned, resolves the result as null so the caller
        // does not wait on a page that has gone away.
        _camera.IsDetecting = false;
        Complete(null);
    }

    private void OnBarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        if (_done)
            return;
        var raw = e.Results?.FirstOrDefault()?.Value?.Trim();
        if (string.IsNullOrWhiteSpace(raw))
            return;
        // Ignorar códigos cortos que no lleven el marcador de enlace.
        if (!raw.Contains("GALNOVEX365-LINK", StringComparison.OrdinalIgnoreCase) && raw.Length < 40)
            return;
        // Reaching here means the code carried the marker or had at least 40 characters: a
        // 12-character code without the marker was skipped above and scanning went on, while a
        // 50-character one passes without it.
        _camera.IsDetecting = false;
        Complete(raw);
        // The pop is run on the main thread, after the result has already been set.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (Navigation.NavigationStack.Contains(this))
                await Navigation.PopAsync().ConfigureAwait(true);
        });
    }

    private void Complete(string? value)
    {
        // The flag makes each later call a no-op, so the first outcome stands.
        if (_done)
            return;
        _done = true;
        _tcs.TrySetResult(value);
    }
}
