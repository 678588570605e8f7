using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The account page's view model, "tab" query value and tab chips.</summary>
[QueryProperty(nameof(TabText), "tab")]
public partial class MobileAccountPage
{
    private readonly MobileAccountViewModel _viewModel;

    public MobileAccountPage(MobileAccountViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
        BindableLayout.SetItemTemplate(SessionsHost, new DataTemplate(new AccountBlockTemplate().LoadDataTemplate));
    }

    public string TabText { get; set; } = "";

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, AccountUiStrings.PageTitle);
        MauiUiLocalizer.SetText(ProfileTabLabel, AccountUiStrings.TabProfile);
        MauiUiLocalizer.SetText(SecurityTabLabel, AccountUiStrings.TabSecurity);
        MauiUiLocalizer.SetText(PreferencesTabLabel, AccountUiStrings.TabPreferences);
        MauiUiLocalizer.SetText(SessionsLabel, AccountUiStrings.ActiveSessions);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (!string.IsNullOrWhiteSpace(TabText))
            await _viewModel.SelectTabCommand.ExecuteAsync(Uri.UnescapeDataString(TabText));
        PaintTabs();
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private void PaintTabs()
    {
        ApplyChipBackground(ProfileTab, _viewModel.IsProfileTab);
        ApplyChipBackground(SecurityTab, _viewModel.IsSecurityTab);
        ApplyChipBackground(PreferencesTab, _viewModel.IsPreferencesTab);
    }
}
