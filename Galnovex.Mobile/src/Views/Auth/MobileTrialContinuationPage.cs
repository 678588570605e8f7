/*
 * Shows the post-trial conversion screen. When the page loads, it fetches trial conversion content
 * for the current user through a service resolved from MauiProgram.Services, then fills in the
 * progress summary and price and picks a purchase URL. The purchase button reads the _email and
 * _purchaseUrl state that loading leaves behind, records analytics and opens that URL in the
 * browser. Other buttons open the landing site or push the license activation page, and control
 * text is set by ApplyLocalizedStrings, which is registered with MauiUiLocalizer.Bind.
 */
using Microsoft.Extensions.DependencyInjection;
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Infrastructure.Commerce;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System;

namespace Galnovex.Mobile.Views.Auth;

public sealed class MobileTrialContinuationPage : ContentPage
{
    private readonly Label _progress;
    private readonly Label _price;
    private readonly Label _error;
    private readonly Button _homeLink;
    private readonly Label _brandSubtitle;
    private readonly Label _headlineLabel;
    private readonly Label _introLeadLabel;
    private readonly Label _buildTitleLabel;
    private readonly Label _buildLeadLabel;
    private readonly Label _productTaglineLabel;
    private readonly Label _purchaseNoteLabel;
    private readonly Button _purchase;
    private readonly Button _how;
    private readonly Button _license;
    /// <summary>
    /// Starts empty. LoadAsync sets it from the offer or from LandingConfig, and OnPurchase falls
    /// back to LandingConfig again while it is blank, for example when the button is tapped before
    /// loading has finished.
    /// </summary>
    private string _purchaseUrl = "";
    /// <summary>
    /// Stays empty until LoadAsync succeeds. While it is blank, neither LoadAsync nor OnPurchase
    /// records analytics events.
    /// </summary>
    private string _email = "";

    public MobileTrialContinuationPage()
    {
        _progress = new Label { FontSize = 13, TextColor = MobileAuthVisual.Ink, LineBreakMode = LineBreakMode.WordWrap };
        _price = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink };
        _error = new Label { TextColor = Color.FromArgb("#EF4444"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap, FontSize = 13 };

        BackgroundColor = MobileAuthVisual.PageBg;
        NavigationPage.SetHasNavigationBar(this, false);

        // ConfigureAwait(true) resumes on the captured context, so the label updates inside
        // LoadAsync run on the UI thread.
        Loaded += async (_, _) => await LoadAsync().ConfigureAwait(true);

        // Buttons are created with empty text; their captions are set in ApplyLocalizedStrings.
        _purchase = MobileAuthVisual.PrimaryButton("");
        _purchase.Clicked += OnPurchase;
        _how = MobileAuthVisual.OutlineButton("");
        _how.Clicked += OnHowItWorks;
        _license = MobileAuthVisual.SoftButton("");
        // Each tap pushes a new activation page instance onto the navigation stack.
        _license.Clicked += async (_, _) =>
            await Navigation.PushAsync(new MobileLicenseActivationPage()).ConfigureAwait(true);

        _homeLink = MobileAuthNav.CreateHomeLink(this);
        var brand = MobileAuthVisual.BrandBlock();
        _brandSubtitle = brand.SubtitleLabel;
        _headlineLabel = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink };
        _introLeadLabel = new Label { FontSize = 14, TextColor = MobileAuthVisual.Muted, LineBreakMode = LineBreakMode.WordWrap };
        _buildTitleLabel = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink, LineBreakMode = LineBreakMode.WordWrap };
        _buildLeadLabel = new Label { FontSize = 13, TextColor = MobileAuthVisual.Muted, LineBreakMode = LineBreakMode.WordWrap };
        _productTaglineLabel = new Label { FontSize = 13, TextColor = MobileAuthVisual.Muted, LineBreakMode = LineBreakMode.WordWrap };
        _purchaseNoteLabel = new Label { FontSize = 12, TextColor = MobileAuthVisual.Soft };

        // Children render top to bottom in this order, so the error label sits directly above the
        // purchase button.
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(28, 40, 28, 32),
                Spacing = 14,
                Children =
                {
                    _homeLink,
                    brand.Root,
                    _headlineLabel,
                    _introLeadLabel,
                    new Border
                    {
                        Stroke = MobileAuthVisual.Line,
                        StrokeThickness = 1,
                        BackgroundColor = Colors.White,
                        Padding = new Thickness(14),
                        StrokeShape = new RoundRectangle { CornerRadius = 12 },
                        Content = _progress,
                    },
                    _buildTitleLabel,
                    _buildLeadLabel,
                    new Border
                    {
                        Stroke = MobileAuthVisual.Line,
                        StrokeThickness = 1,
                        BackgroundColor = Colors.White,
                        Padding = new Thickness(16),
                        StrokeShape = new RoundRectangle { CornerRadius = 14 },
                        Content = new VerticalStackLayout
                        {
                            Spacing = 4,
                            Children =
                            {
                                new Label { Text = "Finty365", FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink },
                                _productTaglineLabel,
                                _price,
                                _purchaseNoteLabel,
                            },
                        },
                    },
                    _error,
                    _purchase,
                    _how,
                    _license,
                },
            },
        };

        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    /// <summary>
    /// Sets the page title and the text of each localized control. The progress, price and error
    /// labels are not set here: LoadAsync fills progress and price, including the fallback price
    /// text, and the click handlers set the error text.
    /// </summary>
    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.TrialContinuationPageTitle;
        MauiUiLocalizer.SetText(_homeLink, CommonUiStrings.GoHome);
        MauiUiLocalizer.SetText(_brandSubtitle, AuthUiStrings.WelcomeTagline);
        MauiUiLocalizer.SetText(_headlineLabel, AuthUiStrings.TrialContinuationTitle);
        MauiUiLocalizer.SetText(_introLeadLabel, AuthUiStrings.TrialContinuationLead);
        MauiUiLocalizer.SetText(_buildTitleLabel, AuthUiStrings.TrialContinuationBuildTitle);
        MauiUiLocalizer.SetText(_buildLeadLabel, AuthUiStrings.TrialContinuationBuildLead);
        MauiUiLocalizer.SetText(_productTaglineLabel, AuthUiStrings.TrialContinuationProductTagline);
        MauiUiLocalizer.SetText(_purchaseNoteLabel, AuthUiStrings.TrialContinuationPurchaseNote);
        MauiUiLocalizer.SetText(_purchase, AuthUiStrings.TrialContinuationPurchaseButton);
        MauiUiLocalizer.SetText(_how, AuthUiStrings.TrialContinuationHowItWorks);
        MauiUiLocalizer.SetText(_license, AuthUiStrings.TrialContinuationHaveLicense);
    }

    /// <summary>
    /// Any exception from the content fetch or the analytics call lands in the catch. The catch
    /// replaces the progress text but leaves whatever price text was already set.
    /// </summary>
    private async System.Threading.Tasks.Task LoadAsync()
    {
        try
        {
            var content = await MauiProgram.Services.GetRequiredService<BuildTrialConversionContent>()
                .ExecuteAsync(MobileCurrentUser.Id)
                .ConfigureAwait(true);

            _email = content.Email;
            _progress.Text = content.ProgressSummary;

            var offer = content.Offer;
            // The offer's price and URL are used only when an offer exists, PriceReady is true and
            // PriceLabel is not blank. For example, PriceReady true with a PriceLabel of "  "
            // takes the fallback branch. offer.PurchaseUrl is stored as is, even when blank, and
            // OnPurchase covers that case.
            if (offer is not null && offer.PriceReady && !string.IsNullOrWhiteSpace(offer.PriceLabel))
            {
                _price.Text = offer.PriceLabel;
                _purchaseUrl = offer.PurchaseUrl;
            }
            else
            {
                _price.Text = AuthUiStrings.TrialContinuationPriceFallback;
                _purchaseUrl = LandingConfig.ResolvePurchaseUrl();
            }

            // The event is recorded only once a non-blank email has come back. If this call
            // throws, the catch below still overwrites _purchaseUrl with the landing URL, even
            // though an offer URL was already set.
            if (!string.IsNullOrWhiteSpace(_email))
            {
                await MauiProgram.Services.GetRequiredService<RecordTrialAnalyticsEvent>()
                    .ExecuteAsync(_email, "trial_completed")
                    .ConfigureAwait(true);
            }
        }
        catch
        {
            // The fallback progress text and the landing purchase URL keep the purchase button
            // usable after a failed load.
            _progress.Text = AuthUiStrings.TrialContinuationProgressFallback;
            _purchaseUrl = LandingConfig.ResolvePurchaseUrl();
        }
    }

    /// <summary>
    /// Clears any earlier error first. The two analytics events are awaited in order, before the
    /// browser is launched, so a failure in either one skips opening the URL and shows the error
    /// instead.
    /// </summary>
    private async void OnPurchase(object? sender, System.EventArgs e)
    {
        _error.IsVisible = false;
        try
        {
            if (!string.IsNullOrWhiteSpace(_email))
            {
                var analytics = MauiProgram.Services.GetRequiredService<RecordTrialAnalyticsEvent>();
                await analytics.ExecuteAsync(_email, "purchase_cta_clicked").ConfigureAwait(true);
                await analytics.ExecuteAsync(_email, "checkout_started").ConfigureAwait(true);
            }

            // Uses the landing config when _purchaseUrl is still empty, for example "" before
            // LoadAsync completes; otherwise it uses the stored offer or fallback URL.
            var url = string.IsNullOrWhiteSpace(_purchaseUrl)
                ? LandingConfig.ResolvePurchaseUrl()
                : _purchaseUrl;
            await Launcher.Default.OpenAsync(url).ConfigureAwait(true);
        }
        catch
        {
            // Any failure, from analytics or from the launcher, ends here and shows the same
            // open-failed message.
            _error.Text = AuthUiStrings.TrialContinuationPurchaseOpenFailed;
            _error.IsVisible = true;
        }
    }

    private async void OnHowItWorks(object? sender, System.EventArgs e)
    {
        try
        {
            // Opens the landing base URL in the system browser; no analytics are recorded for this
            // button.
            await Launcher.Default.OpenAsync(LandingConfig.ResolveBaseUrl()).ConfigureAwait(true);
        }
        catch
        {
            // A launcher failure shows the browser-open message in the same error label that the
            // purchase button uses.
            _error.Text = AuthUiStrings.TrialContinuationBrowserOpenFailed;
            _error.IsVisible = true;
        }
    }
}
