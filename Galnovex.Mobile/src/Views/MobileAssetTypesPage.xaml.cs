/*
 * Shows the asset-type catalog entries and lets the user create, edit, archive or activate, and
 * delete them, while a shared board view model does all loading and changes. Appearing,
 * pull-to-refresh and refresh requests from the presentation coordinator all run the same load
 * command. OnAppearing sets the module key first so the load targets asset types. A flag set on
 * appearing and cleared on disappearing makes the page ignore coordinator refreshes while it is
 * hidden. Tapping an item opens an action sheet, and the chosen label decides between navigation
 * and a view-model call.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Localization;

namespace Galnovex.Mobile.Views;

public partial class MobileAssetTypesPage : ContentPage
{
    private const string ModuleKey = "asset-types";
    private readonly MobileModuleBoardViewModel _viewModel;
    private readonly MobilePresentationCoordinator _presentation;
    /// <summary>
    /// True only between OnAppearing and OnDisappearing, and read by the coordinator refresh
    /// handler.
    /// </summary>
    private bool _isAppearing;

    public MobileAssetTypesPage(
        MobileModuleBoardViewModel viewModel,
        MobilePresentationCoordinator presentation)
    {
        InitializeComponent();
        UseCodeTemplates();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);

        _viewModel = viewModel;
        _presentation = presentation;
        _presentation.RefreshRequested += OnPresentationRefreshRequested;
        BindingContext = _viewModel;
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            // Clears the pull-to-refresh spinner once the load finishes, since nothing else resets
            // it.
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.AssetTypes);
        EmptyStateView.Title = MobileModuleUiStrings.EmptyAssetTypesTitle;
        EmptyStateView.Message = MobileModuleUiStrings.EmptyAssetTypesMessage;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _isAppearing = true;
        // Set before loading so the load fetches this module's items.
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
        // A hidden page skips the reload and picks up fresh data on its next OnAppearing.
        if (!_isAppearing)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The load is started on the main thread and not awaited.
            _ = _viewModel.LoadCommand.ExecuteAsync(null);
        });
    }

    private async void OnCreateClicked(object? sender, EventArgs e)
    {
        await MobileNavigator.GoToSetupCatalogFormAsync(ModuleKey).ConfigureAwait(true);
    }

    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not MobileBoardListItem item)
        {
            return;
        }

        // Archived or inactive items offer Activate, others offer Archive.
        var isArchived = IsArchived(item.StatusKey);
        var statusLabel = isArchived
            ? MobileModuleUiStrings.ActionActivate
            : MobileModuleUiStrings.ActionArchive;
        var edit = CommonUiStrings.Edit;
        var delete = CommonUiStrings.Delete;

        // The sheet returns the chosen button's text, so each branch below matches by string, and
        // a cancelled sheet matches none of them.
        var selected = await DisplayActionSheet(item.Title, CommonUiStrings.Cancel, delete, edit, statusLabel).ConfigureAwait(true);
        if (selected == edit)
        {
            await MobileNavigator.GoToSetupCatalogFormAsync(ModuleKey, item.Id).ConfigureAwait(true);
            return;
        }

        if (selected == statusLabel)
        {
            await _viewModel.ToggleManagedStatusAsync(item).ConfigureAwait(true);
            return;
        }

        // Short-circuiting means the confirmation shows only after Delete is picked, and deletion
        // runs only if it returns true.
        if (selected == delete &&
            await DisplayAlert(
                MobileModuleUiStrings.DeleteTypeTitle,
                string.Format(MobileModuleUiStrings.DeleteTypeMessage, item.Title),
                CommonUiStrings.Delete,
                CommonUiStrings.Cancel).ConfigureAwait(true))
        {
            await _viewModel.DeleteManagedItemAsync(item).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Case-insensitive, so "Inactive" gives true, while null or "active" gives false.
    /// </summary>
    private static bool IsArchived(string? statusKey) =>
        string.Equals(statusKey, "archived", StringComparison.OrdinalIgnoreCase)
        || string.Equals(statusKey, "inactive", StringComparison.OrdinalIgnoreCase);
}
