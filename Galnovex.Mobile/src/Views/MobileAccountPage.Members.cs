/*
 * Sets up the account page with its view model as binding context, registers the label texts with
 * MauiUiLocalizer and gives the sessions list a C# item template. Each time the page appears it
 * applies any "tab" query value, repaints the tab chips and then reloads the view model, in that
 * order. Deleting the account runs in three steps: the user confirms, the view model deletes the
 * account, and the app then signs out and shows the welcome screen.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Navigation;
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
        // This runs after InitializeComponent, so the named labels that ApplyLocalizedStrings
        // writes to already exist.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // The DataTemplate factory calls AccountBlockTemplate.LoadDataTemplate for every session
        // row, so each row gets its own view.
        BindableLayout.SetItemTemplate(SessionsHost, new DataTemplate(new AccountBlockTemplate().LoadDataTemplate));
    }

    /// <summary>
    /// Shell fills this from the "tab" query value. The empty default means OnAppearing leaves the
    /// current tab as it is.
    /// </summary>
    public string TabText { get; set; } = "";

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, AccountUiStrings.PageTitle);
        MauiUiLocalizer.SetText(ProfileTabLabel, AccountUiStrings.TabProfile);
        MauiUiLocalizer.SetText(SecurityTabLabel, AccountUiStrings.TabSecurity);
        MauiUiLocalizer.SetText(SessionsTabLabel, AccountUiStrings.TabSessions);
        MauiUiLocalizer.SetText(PreferencesTabLabel, AccountUiStrings.TabPreferences);
        MauiUiLocalizer.SetText(SessionsLabel, AccountUiStrings.ActiveSessions);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (!string.IsNullOrWhiteSpace(TabText))
            await _viewModel.SelectTabCommand.ExecuteAsync(Uri.UnescapeDataString(TabText));
        // The chips are painted after the tab selection, so the highlighted chip matches the tab
        // that was just chosen.
        PaintTabs();
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>Deletes the account after a confirmation; once deleted the user is signed out to the welcome screen.</summary>
    private async void OnDeleteClicked(object? sender, EventArgs e)
    {
        // The check short-circuits. If the user cancels, DeleteAccountAsync never runs. If it
        // returns false, the user stays signed in on this page.
        if (!await DisplayAlert(AccountUiStrings.DeleteAccountTitle, AccountUiStrings.DeleteAccountConfirm, AccountUiStrings.DeleteAccount, CommonUiStrings.Cancel)
            || !await _viewModel.DeleteAccountAsync())
            return;
        // Sign-out finishes before ShowAuthAsync, so the welcome screen only appears once the
        // session has been ended.
        await MauiProgram.Services.GetRequiredService<LogoutUser>().ExecuteAsync();
        await MauiProgram.Services.GetRequiredService<MobileSessionHost>().ShowAuthAsync();
    }

    private void PaintTabs()
    {
        ApplyChipBackground(ProfileTab, _viewModel.IsProfileTab);
        ApplyChipBackground(SecurityTab, _viewModel.IsSecurityTab);
        ApplyChipBackground(SessionsTab, _viewModel.IsSessionsTab);
        ApplyChipBackground(PreferencesTab, _viewModel.IsPreferencesTab);
    }
}
