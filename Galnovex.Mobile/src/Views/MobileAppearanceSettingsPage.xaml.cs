/*
 * Appearance settings page whose labels are filled through MauiUiLocalizer and whose data comes
 * from the injected view model. The constructor registers ApplyLocalizedStrings with the localizer
 * and makes the view model the binding context. Each time the page appears, the dark theme switch
 * is synced to the app's current theme before the view model's LoadCommand runs. Toggling the
 * switch applies the theme at once, while the amount format choices are left to the view model.
 */
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileAppearanceSettingsPage : ContentPage
{
    private readonly MobileAppearanceSettingsViewModel _viewModel;

    public MobileAppearanceSettingsPage(MobileAppearanceSettingsViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.Appearance);
        MauiUiLocalizer.SetText(SystemEyebrowLabel, Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.SystemEyebrow);
        MauiUiLocalizer.SetText(PageTitleLabel, Galnovex.Application.Localization.UiStrings.SettingsUiStrings.AppearanceTitle);
        MauiUiLocalizer.SetText(SubtitleLabel, Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.AppearanceAmountFormatLead);
        MauiUiLocalizer.SetText(FullValueLabel, Galnovex.Application.Localization.UiStrings.SettingsUiStrings.FullValue);
        MauiUiLocalizer.SetText(AbbreviatedValueLabel, Galnovex.Application.Localization.UiStrings.SettingsUiStrings.AbbreviatedValue);
        MauiUiLocalizer.SetText(FullActiveLabel, Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.ActiveFemale);
        MauiUiLocalizer.SetText(AbbreviatedActiveLabel, Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.ActiveFemale);
        // Passes a key plus a fallback text, unlike the neighbouring lines, which use prebuilt
        // UiStrings members.
        MauiUiLocalizer.SetText(DarkThemeLabel, Galnovex.Application.Localization.GalnovexLocale.T("mobile.appearance.darkTheme", "Tema oscuro"));
        SaveButton.Text = Galnovex.Application.Localization.UiStrings.MobileModuleUiStrings.SavePreferences;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // A theme of Unspecified or Light both leave the switch off; only an explicit Dark turns
        // it on.
        DarkThemeSwitch.IsToggled = Microsoft.Maui.Controls.Application.Current?.UserAppTheme == AppTheme.Dark;
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>The theme applies and is kept at once, apart from the amount format the Save button stores.</summary>
    private void OnThemeToggled(object? sender, ToggledEventArgs e)
    {
        // Applies a theme only when the switch disagrees with the current one, so syncing the
        // switch in OnAppearing does not re-apply it: with Dark current and the switch set on,
        // true equals true and nothing is called.
        if ((Microsoft.Maui.Controls.Application.Current?.UserAppTheme == AppTheme.Dark) != e.Value)
            App.ApplyThemePreference(e.Value ? AppTheme.Dark : AppTheme.Light);
    }
}
