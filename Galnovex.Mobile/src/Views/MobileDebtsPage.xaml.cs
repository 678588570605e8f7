/*
 * Shows the debts list from an injected view model, loading it each time the page appears and
 * again on pull-to-refresh. Tapping a list item opens an action sheet that leads to the debt edit
 * form or the payment screen, and the create button opens an empty debt form. Page and control
 * texts are set by a callback passed to MauiUiLocalizer.Bind.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileDebtsPage : ContentPage
{
    private readonly MobileDebtsViewModel _viewModel;

    public MobileDebtsPage(MobileDebtsViewModel viewModel)
    {
        InitializeComponent();
        // Registered after InitializeComponent so the named controls that the callback writes to
        // already exist.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;

        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            // Clears the pull-to-refresh spinner only after the load has finished, so it stays
            // visible while data is fetched.
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.DebtsTitle);
        MauiUiLocalizer.SetText(FinanceEyebrowLabel, CommonUiStrings.Finance);
        MauiUiLocalizer.SetText(DebtsTitleLabel, MobileModuleUiStrings.DebtsTitle);
        MauiUiLocalizer.SetText(DebtsSubtitleLabel, MobileModuleUiStrings.DebtsSubtitle);
        MauiUiLocalizer.SetText(CreateButton, MobileModuleUiStrings.NewShort);
        MauiUiLocalizer.SetPlaceholder(SearchHost, MobileModuleUiStrings.SearchCreditor);
        EmptyStateView.Title = MobileModuleUiStrings.EmptyDebtsTitle;
        EmptyStateView.Message = MobileModuleUiStrings.EmptyDebtsMessage;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnCreateClicked(object? sender, EventArgs e)
        => await MobileNavigator.GoToDebtFormAsync().ConfigureAwait(true);

    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        // Ignores taps that carry no list item or an item with a non-positive Id, for example Id
        // 0.
        if (e.Parameter is not MobileBoardListItem item || item.Id <= 0)
        {
            return;
        }

        // The sheet returns the chosen button's text, so the branches compare strings; cancelling
        // or dismissing matches neither branch and does nothing.
        var action = await DisplayActionSheet(item.Title, CommonUiStrings.Cancel, null,
            CommonUiStrings.Edit, MobileModuleUiStrings.RecordPayment).ConfigureAwait(true);

        if (action == CommonUiStrings.Edit)
        {
            await MobileNavigator.GoToDebtFormAsync(item.Id).ConfigureAwait(true);
        }
        else if (action == MobileModuleUiStrings.RecordPayment)
        {
            await MobileNavigator.GoToDebtPaymentAsync(item.Id).ConfigureAwait(true);
        }
    }
}
