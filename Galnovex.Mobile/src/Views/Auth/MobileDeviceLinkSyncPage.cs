/*
 * Shows a static waiting screen for device link syncing: a spinning activity indicator above a
 * centred title and a wrapped lead line, with no input and no action of its own. Both labels are
 * built without text and get it from ApplyLocalizedStrings, which the constructor passes to
 * MauiUiLocalizer.Bind.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;

namespace Galnovex.Mobile.Views.Auth;

public sealed class MobileDeviceLinkSyncPage : ContentPage
{
    private readonly Label _titleLabel;
    private readonly Label _leadLabel;

    public MobileDeviceLinkSyncPage()
    {
        BackgroundColor = Color.FromArgb("#F3F4F6");
        _titleLabel = new Label
        {
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center
        };
        _leadLabel = new Label
        {
            FontSize = 14,
            TextColor = Color.FromArgb("#6B7280"),
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap
        };
        Content = new VerticalStackLayout
        {
            Padding = new Thickness(32),
            Spacing = 16,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                new ActivityIndicator
                {
                    // The indicator runs from construction on, and nothing on this page stops it.
                    IsRunning = true,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Color = Color.FromArgb("#159A91")
                },
                _titleLabel,
                _leadLabel
            }
        };
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        // The same localized title string feeds both the page Title and the large heading label.
        Title = AuthUiStrings.DeviceLinkSyncTitle;
        MauiUiLocalizer.SetText(_titleLabel, AuthUiStrings.DeviceLinkSyncTitle);
        MauiUiLocalizer.SetText(_leadLabel, AuthUiStrings.DeviceLinkSyncLead);
    }
}
