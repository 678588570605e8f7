/*
 * Hosts a module board through one generic view model. Each time the page appears, the page's
 * module key is copied into the view model and the board loads; pull-to-refresh reloads it. Row
 * and help-card templates are attached in code with the page as their root. Buttons open the
 * asset, vault and vault-movement screens or start an export. A row tap either navigates or opens
 * an edit/archive/delete sheet that calls back into the view model.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The board page's wiring: view model, row and help-chip templates, load on appearing and the handlers its XAML names.</summary>
public partial class MobileModuleBoardPage
{
    private readonly MobileModuleBoardViewModel _viewModel;
    /// <summary>
    /// Starts empty, and whatever value it holds when the page appears becomes the view model's
    /// ModuleKey before loading.
    /// </summary>
    private string _moduleKey = "";

    public MobileModuleBoardPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // Both item templates are built with this page as their root so they can reach its
        // members; they are set here rather than in XAML.
        BindableLayout.SetItemTemplate(ItemsHost, new DataTemplate(new BoardRowTemplate { root = this }.LoadDataTemplate));
        BindableLayout.SetItemTemplate(HelpCategoriesHost, new DataTemplate(new HelpCategoryCardTemplate { root = this }.LoadDataTemplate));
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.ModuleKey = _moduleKey;
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnAssetCreateClicked(object? sender, EventArgs e) => await MobileNavigator.GoToAssetFormAsync();

    private async void OnVaultCreateClicked(object? sender, EventArgs e) => await MobileNavigator.GoToVaultFormAsync();

    private async void OnVaultMovementClicked(object? sender, EventArgs e) => await Shell.Current.GoToAsync(MobileRoutes.VaultMovement);

    private async void OnExportClicked(object? sender, EventArgs e) => await _viewModel.ExportCommand.ExecuteAsync(null);

    private void OnAssetFilterChanged(object? sender, EventArgs e) => _viewModel.ChangeAssetFilterCommand.Execute(null);

    /// <summary>
    /// A null text value is stored as an empty query.
    /// </summary>
    private void OnHelpSearchTextChanged(object? sender, TextChangedEventArgs e) => _viewModel.HelpQuery = e.NewTextValue ?? "";

    private void OnHelpCategoryTapped(object? sender, TappedEventArgs e) => _viewModel.SelectHelpCategory(e.Parameter as string);

    /// <summary>Managed rows (assets, catalog entries) offer edit, archive and delete; other rows open their form when they have one.</summary>
    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not MobileBoardListItem item)
            return;
        if (!item.CanManage)
        {
            // Only rows marked navigable, with a route and a positive id, move on. The debt form
            // takes debtId and every other route takes assetId, so id 12 on an asset route gives
            // "route?assetId=12".
            if (item.CanNavigate && item.NavigateRoute is { } route && item.NavigateItemId is > 0)
                await Shell.Current.GoToAsync(route == MobileRoutes.DebtForm ? $"{route}?debtId={item.NavigateItemId}" : $"{route}?assetId={item.NavigateItemId}");
            return;
        }

        // Rows whose status is archived or inactive offer restore, and all others offer archive.
        // The branch below compares against this same label to detect the choice.
        var status = item.StatusKey is "archived" or "inactive" ? MobileModuleUiStrings.ActionRestore : MobileModuleUiStrings.ActionArchive;
        // The sheet returns the text of the pressed button, so each branch compares against the
        // same localized strings. Cancel or dismissing the sheet matches none of them, and nothing
        // happens.
        var action = await DisplayActionSheet(item.Title, CommonUiStrings.Cancel, CommonUiStrings.Delete, CommonUiStrings.Edit, status);
        if (action == CommonUiStrings.Edit)
            await (item.ManageKind switch
            {
                "asset" => MobileNavigator.GoToAssetFormAsync(item.Id),
                "vault" => MobileNavigator.GoToVaultFormAsync(item.Id),
                _ => MobileNavigator.GoToSetupCatalogFormAsync(_viewModel.ModuleKey, item.Id),
            });
        else if (action == status)
            await _viewModel.ToggleManagedStatusAsync(item);
        else if (action == CommonUiStrings.Delete
                 && await DisplayAlert(CommonUiStrings.Delete, string.Format(MobileModuleUiStrings.DeleteGenericMessage, item.Title), CommonUiStrings.Delete, CommonUiStrings.Cancel))
            await _viewModel.DeleteManagedItemAsync(item);
    }

    private sealed partial class BoardRowTemplate
    {
        internal MobileModuleBoardPage root = null!;
    }

    private sealed partial class HelpCategoryCardTemplate
    {
        internal MobileModuleBoardPage root = null!;
    }
}
