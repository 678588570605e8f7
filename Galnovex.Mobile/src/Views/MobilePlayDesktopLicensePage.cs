/*
 * Builds a license-purchase page in code, whose controls bind by property-name strings to the view
 * model set as its binding context. A purchase button is disabled while IsBusy is true, and a
 * spinner shows during that time. A code label and copy button appear only when RedemptionCode is
 * non-blank, and an open button appears only when RedeemUrl is non-blank. Success and error labels
 * show their bound messages. Fixed texts are set in ApplyLocalizedStrings, which is passed to
 * MauiUiLocalizer.Bind.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public sealed class MobilePlayDesktopLicensePage : ContentPage
{
    /// <summary>
    /// Kept as fields because ApplyLocalizedStrings sets their text later; the other controls get
    /// all their content from bindings and stay local.
    /// </summary>
    private readonly Button _buyButton;
    private readonly Button _copyButton;
    private readonly Button _openButton;
    private readonly Label  _brandLabel;

    public MobilePlayDesktopLicensePage(MobilePlayDesktopLicenseViewModel viewModel)
    {
        // Every binding below is a string path resolved against this view model, so a misspelled
        // name fails silently rather than at compile time.
        BindingContext = viewModel;

        _buyButton = new Button
        {
            BackgroundColor = Color.FromArgb("#0D9488"),
            TextColor       = Colors.White,
            CornerRadius    = 12,
            HeightRequest   = 48
        }.Also(b =>
        {
            b.SetBinding(Button.CommandProperty, "PurchaseCommand");
            // Through the inverter, IsBusy true disables the button, while false, null or a
            // non-bool value enables it.
            b.SetBinding(VisualElement.IsEnabledProperty, "IsBusy",
                converter: new InvertedBoolConverter());
        });

        var codeLabel = new Label
        {
            FontSize           = 20,
            FontFamily         = "Consolas",
            HorizontalTextAlignment = TextAlignment.Center,
            IsVisible          = false
        }.Also(l =>
        {
            l.SetBinding(Label.TextProperty, "RedemptionCode");
            // The IsVisible = false above only holds until this binding resolves; a
            // whitespace-only code keeps the label hidden even though its Text is bound.
            l.SetBinding(VisualElement.IsVisibleProperty, "RedemptionCode",
                converter: new StringNotEmptyConverter());
        });

        _copyButton = new Button { IsVisible = false }.Also(b =>
        {
            b.SetBinding(Button.CommandProperty, "CopyCodeCommand");
            b.SetBinding(VisualElement.IsVisibleProperty, "RedemptionCode",
                converter: new StringNotEmptyConverter());
        });

        _openButton = new Button { IsVisible = false }.Also(b =>
        {
            b.SetBinding(Button.CommandProperty, "OpenRedeemPageCommand");
            // Visibility follows RedeemUrl alone, so this button can show even when no redemption
            // code is present.
            b.SetBinding(VisualElement.IsVisibleProperty, "RedeemUrl",
                converter: new StringNotEmptyConverter());
        });

        _brandLabel = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold };

        var content = new Border
        {
            BackgroundColor = Colors.White,
            Padding         = 20,
            StrokeShape     = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 16 }
        }.Also(border =>
        {
            border.Content = new VerticalStackLayout
            {
                Spacing  = 12,
                Children =
                {
                    _brandLabel,
                    new Label().Also(l => l.SetBinding(Label.TextProperty, "Instructions")),
                    _buyButton,
                    new ActivityIndicator().Also(a =>
                    {
                        a.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
                        // Binding visibility as well as IsRunning keeps the idle spinner from
                        // taking space in the stack.
                        a.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
                    }),
                    codeLabel,
                    _copyButton,
                    _openButton,
                    new Label { TextColor = Colors.Green, FontSize = 13 }.Also(l =>
                        l.SetBinding(Label.TextProperty, "SuccessMessage")),
                    new Label { TextColor = Colors.IndianRed, FontSize = 13 }.Also(l =>
                        l.SetBinding(Label.TextProperty, "ErrorMessage"))
                }
            };
        });

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding  = new Thickness(16, 24),
                Children = { content }
            }
        };

        // Placed last so every field that ApplyLocalizedStrings touches is already assigned
        // whenever the callback runs.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.LicenseActivateButton;
        // The background colour is not localized, but it is set alongside the texts in this
        // callback.
        BackgroundColor = Color.FromArgb("#F8FAFC");
        // The page title and the heading label share the same string.
        _brandLabel.Text = AuthUiStrings.LicenseActivateButton;
        _buyButton.Text = MobileModuleUiStrings.BuyOnPlay;
        _copyButton.Text = MobileModuleUiStrings.CopyCode;
        _openButton.Text = MobileModuleUiStrings.OpenRedeemPage;
    }

    /// <summary>
    /// Only a bool true maps to false; any other input yields true. ConvertBack throws, so this
    /// converter suits one-way bindings only.
    /// </summary>
    private sealed class InvertedBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => value is not bool b || !b;

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }

    private sealed class StringNotEmptyConverter : IValueConverter
    {
        /// <summary>
        /// For example, "ABC" gives true, while "", "  ", null or a non-string value all give
        /// false.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => value is string s && !string.IsNullOrWhiteSpace(s);

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }
}

internal static class ElementConfigurationExtensions
{
    /// <summary>
    /// Runs configure on the item and returns the same instance, so SetBinding calls fit inside an
    /// object-initializer expression.
    /// </summary>
    public static T Also<T>(this T item, Action<T> configure) { configure(item); return item; }
}
