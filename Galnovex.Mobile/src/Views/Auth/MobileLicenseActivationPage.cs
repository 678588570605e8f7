/*
 * A MAUI page where a user either starts a trial with a name and email or activates a license key,
 * with both flows on one scrolling card. The constructor builds the controls, wires the handlers
 * and gives ApplyLocalizedStrings to MauiUiLocalizer for all visible text. The mode-dependent
 * title and lead come from ApplyModeStrings, which runs again on every panel switch. On each
 * Appearing, the fields are prefilled from the auth session and from two preference entries, which
 * are then removed. The handlers resolve use cases from MauiProgram.Services, show failures in the
 * shared error label, and hand off to MobileSessionHost on success.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Infrastructure.Commerce;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views.Auth;

public sealed class MobileLicenseActivationPage : ContentPage
{
    /// <summary>
    /// Preference keys that PrefillFromSession reads and then deletes, so a stored name or email
    /// fills the form only once.
    /// </summary>
    public const string PendingNameKey = "galnovex.mobile.pending_license_name";
    public const string PendingEmailKey = "galnovex.mobile.pending_license_email";

    private readonly Entry _name, _email, _license;
    private readonly Label _error, _title, _lead, _brandSubtitle;
    private readonly VerticalStackLayout _trialActions, _licensePanel;
    private readonly Button _trial, _activate, _back, _homeLink, _showLicense, _showTrial, _buyLicense, _buyLicenseFromLicense;
    /// <summary>
    /// Records which panel is showing; ApplyModeStrings reads it to pick the matching headline and
    /// lead.
    /// </summary>
    private bool _licenseMode;

    /// <summary>
    /// Checked on every Appearing after prefill; true switches to the license panel, but false
    /// never switches back to trial mode.
    /// </summary>
    public bool StartInLicenseMode { get; set; }

    public MobileLicenseActivationPage()
    {
        _name = new Entry();
        _email = new Entry { Keyboard = Keyboard.Email };
        _license = new Entry();
        _error = new Label { TextColor = Color.FromArgb("#EF4444"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap, FontSize = 13 };
        _title = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink };
        _lead = new Label { FontSize = 14, TextColor = MobileAuthVisual.Muted, LineBreakMode = LineBreakMode.WordWrap };
        _trialActions = new VerticalStackLayout { Spacing = 12 };
        _licensePanel = new VerticalStackLayout { Spacing = 14, IsVisible = false };

        BackgroundColor = MobileAuthVisual.PageBg;
        NavigationPage.SetHasNavigationBar(this, false);

        foreach (var entry in new[] { _name, _email, _license })
            MobileAuthVisual.StyleField(entry);

        _trial = MobileAuthVisual.PrimaryButton("");
        _trial.Clicked += OnTrial;
        _activate = MobileAuthVisual.PrimaryButton("");
        _activate.Clicked += OnActivate;
        _showLicense = new Button
        {
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Teal,
            FontSize = 14,
            Padding = new Thickness(0, 4)
        };
        // These two link buttons toggle between the trial actions and the license panel.
        _showLicense.Clicked += (_, _) => SetLicenseMode(true);
        _showTrial = new Button
        {
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Teal,
            FontSize = 14,
            Padding = new Thickness(0, 4)
        };
        _showTrial.Clicked += (_, _) => SetLicenseMode(false);
        _buyLicense = new Button
        {
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Teal,
            FontSize = 14,
            Padding = new Thickness(0, 4)
        };
        // Both buy buttons share OnBuyLicense, so purchase is reachable from either panel.
        _buyLicense.Clicked += OnBuyLicense;
        _buyLicenseFromLicense = new Button
        {
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Teal,
            FontSize = 14,
            Padding = new Thickness(0, 4)
        };
        _buyLicenseFromLicense.Clicked += OnBuyLicense;

        _trialActions.Children.Add(_trial);
        _trialActions.Children.Add(_buyLicense);
        _trialActions.Children.Add(_showLicense);

        _licensePanel.Children.Add(WrapField(_license));
        _licensePanel.Children.Add(_activate);
        _licensePanel.Children.Add(_buyLicenseFromLicense);
        _licensePanel.Children.Add(_showTrial);

        _back = MobileAuthNav.CreateBackRow(this);
        _homeLink = MobileAuthNav.CreateHomeLink(this);

        var brand = MobileAuthVisual.BrandBlock();
        _brandSubtitle = brand.SubtitleLabel;
        // Name and email sit outside both panels, so they stay visible and keep their text across
        // mode switches; both the trial and activation flows read them.
        var card = new VerticalStackLayout
        {
            Padding = new Thickness(28, 48, 28, 32),
            Spacing = 16,
            Children =
            {
                _back, brand.Root, _title, _lead,
                WrapField(_name), WrapField(_email),
                _error, _trialActions, _licensePanel, _homeLink
            }
        };

        Content = new ScrollView { Content = card };

        // Runs on every appearance, not only the first, so returning to the page re-reads the
        // session and any pending values.
        Appearing += (_, _) => PrefillFromSession();

        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.ProductAccessTitle;
        MauiUiLocalizer.SetText(_back, MobileShellUiStrings.BackNav);
        MauiUiLocalizer.SetText(_homeLink, CommonUiStrings.GoHome);
        MauiUiLocalizer.SetText(_brandSubtitle, AuthUiStrings.TrialBrand5Days);
        MauiUiLocalizer.SetPlaceholder(_name, AuthUiStrings.FullName);
        MauiUiLocalizer.SetPlaceholder(_email, CommonUiStrings.Email);
        MauiUiLocalizer.SetPlaceholder(_license, AuthUiStrings.LicensePlaceholder);
        MauiUiLocalizer.SetText(_trial, AuthUiStrings.TrialStart);
        MauiUiLocalizer.SetText(_activate, AuthUiStrings.LicenseActivateButton);
        MauiUiLocalizer.SetText(_showLicense, AuthUiStrings.HaveLicenseLink);
        MauiUiLocalizer.SetText(_showTrial, AuthUiStrings.BackToTrialLink);
        MauiUiLocalizer.SetText(_buyLicense, AuthUiStrings.BuyLicenseLink);
        MauiUiLocalizer.SetText(_buyLicenseFromLicense, AuthUiStrings.BuyLicenseLink);
        // Title and lead depend on the current mode, so re-localizing must reapply them or they
        // would stay in the old language.
        ApplyModeStrings();
    }

    private void ApplyModeStrings()
    {
        MauiUiLocalizer.SetText(_title, _licenseMode ? AuthUiStrings.LicenseHeadline : AuthUiStrings.TrialHeadline);
        MauiUiLocalizer.SetText(_lead, _licenseMode ? AuthUiStrings.LicenseLead : AuthUiStrings.TrialLead);
    }

    private void PrefillFromSession()
    {
        var session = MauiProgram.Services.GetRequiredService<IAuthSession>();
        // Order sets precedence: the session email is written first, and a non-blank pending email
        // then overwrites it. Blank or whitespace values leave the current field text unchanged.
        if (!string.IsNullOrWhiteSpace(session.Email))
            _email.Text = session.Email;

        var pendingName = Preferences.Default.Get(PendingNameKey, "");
        var pendingEmail = Preferences.Default.Get(PendingEmailKey, "");
        if (!string.IsNullOrWhiteSpace(pendingName))
            _name.Text = pendingName;
        if (!string.IsNullOrWhiteSpace(pendingEmail))
            _email.Text = pendingEmail;

        // Removed whether or not they were used, so a later appearance does not refill stale
        // values.
        Preferences.Default.Remove(PendingNameKey);
        Preferences.Default.Remove(PendingEmailKey);

        if (StartInLicenseMode)
            SetLicenseMode(true);
    }

    private void SetLicenseMode(bool licenseMode)
    {
        _licenseMode = licenseMode;
        _trialActions.IsVisible = !licenseMode;
        _licensePanel.IsVisible = licenseMode;
        ApplyModeStrings();
        // Hides any error so a message from one flow does not linger after switching to the other.
        _error.IsVisible = false;
    }

    /// <summary>
    /// An async void event handler, so every failure must be caught here; URL resolution and
    /// launcher errors both end up in the error label.
    /// </summary>
    private async void OnBuyLicense(object? sender, EventArgs e)
    {
        _error.IsVisible = false;
        try
        {
            var url = LandingConfig.ResolvePurchaseUrl();
            // ConfigureAwait(true) keeps the continuation on the UI context, which the catch block
            // needs to update labels.
            await Launcher.Default.OpenAsync(url).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
    }

    private async void OnActivate(object? sender, EventArgs e)
    {
        _error.IsVisible = false;
        try
        {
            var uc = MauiProgram.Services.GetRequiredService<ActivateProductLicense>();
            // Null Text becomes an empty string; checking the values is left to the use case.
            var r = await uc.ExecuteAsync(_name.Text ?? "", _email.Text ?? "", _license.Text ?? "").ConfigureAwait(true);
            if (!r.Ok)
            {
                // Falls back to a localized generic message when the result carries no error text.
                _error.Text = r.Error ?? AuthUiStrings.LicenseActivateFailed;
                _error.IsVisible = true;
                return;
            }

            // After activation the page hands control straight to the main shell, unlike the trial
            // path, which goes through EnterAfterAuthAsync.
            MauiProgram.Services.GetRequiredService<MobileSessionHost>().ShowMain();
        }
        catch (Exception ex)
        {
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
    }

    private async void OnTrial(object? sender, EventArgs e)
    {
        _error.IsVisible = false;
        // Disabled for the duration of the call so repeated taps cannot start several trials; the
        // finally block re-enables it on success, early return and exception alike.
        _trial.IsEnabled = false;
        try
        {
            var uc = MauiProgram.Services.GetRequiredService<StartProductTrial>();
            // The third element of the result tuple is discarded.
            var (ok, err, _) = await uc.ExecuteAsync(_name.Text ?? "", _email.Text ?? "").ConfigureAwait(true);
            if (!ok)
            {
                _error.Text = err ?? AuthUiStrings.TrialStartFailed;
                _error.IsVisible = true;
                return;
            }

            var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
            // GetValueOrDefault passes the default value of the id type when the session holds no
            // user id.
            var userId = host.Session.UserId.GetValueOrDefault();
            await host.EnterAfterAuthAsync(userId).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
        finally { _trial.IsEnabled = true; }
    }

    /// <summary>
    /// Gives each entry a white, rounded, bordered frame; used for the name, email and license
    /// fields.
    /// </summary>
    private static View WrapField(Entry entry) => new Border
    {
        Stroke = MobileAuthVisual.FieldBorder,
        StrokeThickness = 1,
        BackgroundColor = Colors.White,
        Padding = new Thickness(12, 0),
        StrokeShape = new RoundRectangle { CornerRadius = 10 },
        Content = entry
    };
}
