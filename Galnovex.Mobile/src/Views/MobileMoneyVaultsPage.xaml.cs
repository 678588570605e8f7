/*
 * Runs a MAUI page that lists money vaults through an injected module-board view model. The view
 * model is reloaded when the page appears, on pull-to-refresh, and when the presentation
 * coordinator asks for a refresh while the page is visible. The constructor wires up localization,
 * the vault item template, the refresh event and the binding context. Tapping a manageable vault
 * opens an action sheet that leads to editing, toggling its status, moving it up or down and then
 * reloading, or deleting it after confirmation. Other navigable items go straight to the vault
 * form.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileMoneyVaultsPage : ContentPage
{
    /// <summary>
    /// Assigned to the view model's ModuleKey on every appearance, before the load, so the shared
    /// board loads the vault module.
    /// </summary>
    private const string ModuleKey = "money-vaults";
    private readonly MobileModuleBoardViewModel _viewModel;
    private readonly MobilePresentationCoordinator _presentation;
    private readonly MoveMoneyVaultSort _moveVault;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// True only between OnAppearing and OnDisappearing; coordinator refresh requests are ignored
    /// while it is false.
    /// </summary>
    private bool _isAppearing;

    public MobileMoneyVaultsPage(
        MobileModuleBoardViewModel viewModel,
        MobilePresentationCoordinator presentation,
        MoveMoneyVaultSort moveVault,
        ILedgerUserId ledgerUserId)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        // The vault card (reserved amount, target, completion bar) is the template built in MobileMoneyVaultsPage.VaultCardTemplate.xaml.cs.
        BindableLayout.SetItemTemplate(VaultsHost, new DataTemplate(LoadVaultItemTemplate));
        _moveVault = moveVault;
        _ledgerUserId = ledgerUserId;

        _viewModel = viewModel;
        _presentation = presentation;
        _presentation.RefreshRequested += OnPresentationRefreshRequested;
        BindingContext = _viewModel;

        // Pull-to-refresh runs the same load command and clears IsRefreshing only after the load
        // completes, so the spinner stays visible until the data is back.
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.MoneyVaults);
        MauiUiLocalizer.SetText(SummarySectionLabel, MobileModuleUiStrings.SummarySection);
        MauiUiLocalizer.SetText(AccountLabel, MobileModuleUiStrings.Account);
        MauiUiLocalizer.SetText(ReservedLabel, MobileModuleUiStrings.Reserved);
        MauiUiLocalizer.SetText(MetaTotalLabel, MobileModuleUiStrings.MetaTotal);
        MauiUiLocalizer.SetText(CreateVaultLabel, MobileModuleUiStrings.CreateVault);
        MauiUiLocalizer.SetText(VaultMovementLabel, MobileModuleUiStrings.RecordVaultMovement);
        MauiUiLocalizer.SetText(MyVaultsLabel, MobileModuleUiStrings.MyVaults);
        MauiUiLocalizer.SetText(VaultManageSubtitleLabel, MobileModuleUiStrings.VaultManageSubtitle);
        EmptyStateView.Title = MobileModuleUiStrings.EmptyVaultsTitle;
        EmptyStateView.Message = MobileModuleUiStrings.EmptyVaultsMessage;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _isAppearing = true;
        // Set before the load so the load command works against the vault module.
        _viewModel.ModuleKey = ModuleKey;
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    protected override void OnDisappearing()
    {
        _isAppearing = false;
        base.OnDisappearing();
    }

    private void OnPresentationRefreshRequested()
    {
        if (!_isAppearing)
        {
            return;
        }

        // The load is posted to the main thread and its task is discarded, so the handler returns
        // without waiting for it.
        MainThread.BeginInvokeOnMainThread(() =>
            _ = _viewModel.LoadCommand.ExecuteAsync(null));
    }

    private async void OnVaultCreateClicked(object? sender, TappedEventArgs e)
    {
        await MobileNavigator.GoToVaultFormAsync();
    }

    private async void OnVaultMovementClicked(object? sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("mobile-vault-movement");
    }

    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not MobileBoardListItem item)
        {
            return;
        }

        // Manageable items of kind "vault" get the action sheet. Otherwise an item opens the form
        // only if it is navigable and NavigateItemId is positive; a null id fails the pattern, so
        // the tap is ignored.
        if (item.CanManage && item.ManageKind == "vault")
        {
            await HandleVaultItemAsync(item);
            return;
        }

        if (item.CanNavigate && item.NavigateItemId is > 0)
        {
            await MobileNavigator.GoToVaultFormAsync(item.NavigateItemId);
        }
    }

    private async Task HandleVaultItemAsync(MobileBoardListItem item)
    {
        // A status of archived or inactive offers Restore, and any other status offers Archive.
        // The same label is compared with the chosen action below.
        var archived = IsArchived(item.StatusKey);
        var statusLabel = archived ? MobileModuleUiStrings.ActionRestore : MobileModuleUiStrings.ActionArchive;

        var action = await DisplayActionSheet(
            item.Title,
            CommonUiStrings.Cancel,
            CommonUiStrings.Delete,
            CommonUiStrings.Edit,
            statusLabel,
            MobileModuleUiStrings.ActionMoveUp,
            MobileModuleUiStrings.ActionMoveDown);

        // The choice is matched against the localized strings that were shown. Cancel matches no
        // branch, so nothing happens.
        if (action == CommonUiStrings.Edit)
        {
            await MobileNavigator.GoToVaultFormAsync(item.Id);
        }
        else if (action == statusLabel)
        {
            await _viewModel.ToggleManagedStatusAsync(item);
        }
        else if (action == MobileModuleUiStrings.ActionMoveUp || action == MobileModuleUiStrings.ActionMoveDown)
        {
            // Move up passes -1 and move down passes +1, together with the resolved ledger user
            // id. The list is then reloaded so the new order is shown.
            await _moveVault.ExecuteAsync(await _ledgerUserId.ResolveAsync(), item.Id, action == MobileModuleUiStrings.ActionMoveUp ? -1 : 1);
            await _viewModel.LoadCommand.ExecuteAsync(null);
        }
        else if (action == CommonUiStrings.Delete)
        {
            // The confirmation message puts the item title into the generic delete text; declining
            // leaves the item untouched.
            var confirm = await DisplayAlert(
                MobileModuleUiStrings.DeleteVaultTitle,
                string.Format(MobileModuleUiStrings.DeleteGenericMessage, item.Title),
                CommonUiStrings.Delete,
                CommonUiStrings.Cancel);
            if (confirm)
            {
                await _viewModel.DeleteManagedItemAsync(item);
            }
        }
    }

    /// <summary>
    /// Matching ignores case, and a null status counts as not archived.
    /// </summary>
    private static bool IsArchived(string? statusKey) =>
        string.Equals(statusKey, "archived", StringComparison.OrdinalIgnoreCase)
        || string.Equals(statusKey, "inactive", StringComparison.OrdinalIgnoreCase);
}
