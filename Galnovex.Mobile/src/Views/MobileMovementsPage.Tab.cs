/*
 * Shows incomes and expenses from its view model, with pull-to-refresh. When the tab is selected,
 * it takes a filter left by another screen, clears it, applies it if it is non-blank and reloads.
 * Editable rows open a desktop edit route, and the add buttons open the income or expense form.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Movements tab (tab 1): incomes and expenses; a tap opens the row's form.</summary>
public partial class MobileMovementsPage
{
    private readonly MobileMovementsViewModel _viewModel;

    public MobileMovementsPage(MobileMovementsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    /// <summary>Applies a filter requested from another screen (once), then reloads.</summary>
    public Task OnSelectedAsync()
    {
        // The pending filter is cleared before it is used, so it applies to one selection only,
        // even if the load that follows fails.
        var filter = MobileTabNavigation.PendingMovementsFilter;
        MobileTabNavigation.PendingMovementsFilter = null;
        if (!string.IsNullOrWhiteSpace(filter))
            _viewModel.SetFilterCommand.Execute(filter);
        // The load task is returned so the caller can await it.
        return _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        // Non-editable rows ignore the tap. The route is a prefix plus the entity id, so an income
        // with EntityId 42 gives "incomes-edit:42".
        if (e.Parameter is MobileMovementItem { CanEdit: true } item)
            await MobileNavigator.GoToDesktopRouteAsync((item.IsIncome ? "incomes-edit:" : "expenses-edit:") + item.EntityId);
    }

    private async void OnAddIncomeClicked(object? sender, EventArgs e) => await MobileNavigator.GoToIncomeFormAsync();

    private async void OnAddExpenseClicked(object? sender, EventArgs e) => await MobileNavigator.GoToExpenseFormAsync();
}
