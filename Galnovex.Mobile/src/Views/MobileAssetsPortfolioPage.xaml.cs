/*
 * Shows a module board's assets and lets the user act on each entry. On each appearance it copies
 * the "key" query value into the shared view model and reloads it. Pull-to-refresh also reloads,
 * as do coordinator refresh requests that arrive while the page is visible. Tapping an item opens
 * an action sheet: Edit goes to the asset form, while archive, restore and delete each ask for
 * confirmation, run a use case from the service container, and then reload the list.
 */
using System;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(ModuleKeyText), "key")]
public partial class MobileAssetsPortfolioPage : ContentPage
{
    private readonly MobileModuleBoardViewModel _viewModel;
    private readonly MobilePresentationCoordinator _presentation;
    /// <summary>
    /// True between OnAppearing and OnDisappearing; coordinator refresh requests are ignored while
    /// it is false, so a hidden page does not reload.
    /// </summary>
    private bool _isAppearing;

    /// <summary>
    /// Set from the "key" navigation query parameter; OnAppearing falls back to "assets" when it is
    /// null or whitespace.
    /// </summary>
    public string ModuleKeyText { get; set; } = "assets";

    public MobileAssetsPortfolioPage(
        MobileModuleBoardViewModel viewModel,
        MobilePresentationCoordinator presentation)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);

        _viewModel = viewModel;
        _presentation = presentation;
        // Subscribed once in the constructor; the handler itself checks whether the page is
        // showing.
        _presentation.RefreshRequested += OnPresentationRefreshRequested;
        BindingContext = _viewModel;

        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            // Cleared only after the load finishes, so the refresh spinner stays visible for the
            // whole reload.
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(RecordAssetLabel, MobileModuleUiStrings.RecordAsset);
        MauiUiLocalizer.SetText(MyAssetsLabel, MobileModuleUiStrings.MyAssets);
        MauiUiLocalizer.SetText(AssetsPatrimonyTitleLabel, MobileModuleUiStrings.AssetsPatrimonyTitle);
        MauiUiLocalizer.SetText(AssetsPatrimonyMessageLabel, MobileModuleUiStrings.AssetsPatrimonyMessage);

        EmptyStateView.Title = MobileModuleUiStrings.EmptyAssetsTitle;
        EmptyStateView.Message = MobileModuleUiStrings.EmptyAssetsMessage;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _isAppearing = true;
        _viewModel.ModuleKey = string.IsNullOrWhiteSpace(ModuleKeyText) ? "assets" : ModuleKeyText;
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

        // Queued on the main thread because the load updates bound properties; the handler returns
        // without waiting for the load to finish.
        MainThread.BeginInvokeOnMainThread(() => _viewModel.LoadCommand.ExecuteAsync(null));
    }

    private async void OnCreateClicked(object? sender, TappedEventArgs e)
    {
        await MobileNavigator.GoToAssetFormAsync(null);
    }

    private void OnAssetFilterChanged(object? sender, EventArgs e)
    {
        _viewModel.ChangeAssetFilterCommand.Execute(null);
    }

    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not MobileBoardListItem item)
        {
            return;
        }

        // An item counts as archived if its status key is "archived" or its badge equals the
        // localized archived badge, ignoring case; archived items get Restore in place of Archive.
        var isArchived = string.Equals(item.StatusKey, "archived", StringComparison.OrdinalIgnoreCase)
            || string.Equals(item.Badge, MobileModuleUiStrings.ArchivedBadge, StringComparison.OrdinalIgnoreCase);
        var edit = CommonUiStrings.Edit;
        var archive = MobileModuleUiStrings.ActionArchive;
        var restore = MobileModuleUiStrings.ActionRestore;
        var delete = CommonUiStrings.Delete;
        var actions = isArchived ? new[] { edit, restore, delete } : new[] { edit, archive, delete };
        // The chosen label is matched by string value, so if two localized labels were equal, the
        // first matching branch below would win; cancel matches none.
        var result = await DisplayActionSheet(item.Title, CommonUiStrings.Cancel, null, actions);

        if (result == edit)
        {
            await MobileNavigator.GoToAssetFormAsync(item.Id);
            return;
        }

        // Archive and Restore share one path, and the chosen label is reused in the dialog title,
        // the message and the accept button.
        if (result == archive || result == restore)
        {
            var action = result;
            var confirmed = await DisplayAlert(
                string.Format(MobileModuleUiStrings.ArchiveAssetTitle, action),
                string.Format(MobileModuleUiStrings.FundActionMessage, action, item.Title),
                action,
                CommonUiStrings.Cancel);

            if (!confirmed)
            {
                return;
            }

            // Resolved from the global service provider on each confirmed tap rather than injected
            // into the page.
            await MauiProgram.Services.GetRequiredService<ToggleAssetArchive>()
                .ExecuteAsync(item.Id, 1);

            // Reloads so the list reflects the changed archive state.
            await _viewModel.LoadCommand.ExecuteAsync(null);
            return;
        }

        if (result == delete)
        {
            var confirmed = await DisplayAlert(
                MobileModuleUiStrings.DeleteAssetTitle,
                string.Format(MobileModuleUiStrings.DeleteGenericMessage, item.Title),
                CommonUiStrings.Delete,
                CommonUiStrings.Cancel);

            if (!confirmed)
            {
                return;
            }

            await MauiProgram.Services.GetRequiredService<DeleteAsset>()
                .ExecuteAsync(item.Id, 1);

            // Reloads after the deletion so the removed asset disappears from the list.
            await _viewModel.LoadCommand.ExecuteAsync(null);
        }
    }
}
