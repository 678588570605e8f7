/*
 * Shows a module's category board, loading it through the shared board view model. Loads happen
 * each time the page appears, on pull-to-refresh, and when the presentation coordinator requests a
 * refresh while the page is visible. The module key comes from the "key" navigation query, with
 * "expense-categories" used when it is blank. Tapping an item opens an action sheet. The returned
 * button text is compared with the same localized strings to choose a navigation or view-model
 * operation.
 */
using System;
using System.Threading.Tasks;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Application.Localization.UiStrings;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(ModuleKeyText), "key")]
public partial class MobileCategoriesPage : ContentPage
{
    private readonly MobileModuleBoardViewModel _viewModel;
    private readonly MobilePresentationCoordinator _presentation;
    /// <summary>
    /// True only between OnAppearing and OnDisappearing, so coordinator refresh requests reach a
    /// hidden page without reloading it.
    /// </summary>
    private bool _isAppearing;
    /// <summary>
    /// Set by Shell from the "key" query parameter before the page appears; OnAppearing copies it
    /// into the view model.
    /// </summary>
    public string ModuleKeyText { get; set; } = "expense-categories";

    public MobileCategoriesPage(MobileModuleBoardViewModel viewModel, MobilePresentationCoordinator presentation)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        _presentation = presentation;
        _presentation.RefreshRequested += OnPresentationRefreshRequested;
        BindingContext = _viewModel;

        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            // Clears the RefreshView spinner once the load has finished; without this line the
            // pull-to-refresh indicator would keep spinning.
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.CategoryCatalog);
        MauiUiLocalizer.SetText(TotalCategoriesLabel, MobileModuleUiStrings.TotalCategories);
        MauiUiLocalizer.SetText(TotalSubcategoriesLabel, MobileModuleUiStrings.TotalSubcategories);
        MauiUiLocalizer.SetText(ActiveCategoriesLabel, MobileModuleUiStrings.Active);
        MauiUiLocalizer.SetText(ArchivedCategoriesLabel, MobileModuleUiStrings.ArchivedCategories);
        MauiUiLocalizer.SetText(CategoryHelpLabel, MobileModuleUiStrings.TapCategoryHint);
        MauiUiLocalizer.SetText(MainCategoriesSectionLabel, MobileModuleUiStrings.MainCategoriesSection);
        EmptyStateView.Title = MobileModuleUiStrings.EmptyCategoriesTitle;
        EmptyStateView.Message = MobileModuleUiStrings.EmptyCategoriesMessage;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _isAppearing = true;
        // The key is re-resolved on every appearance, so a new query value takes effect; null,
        // empty or whitespace falls back to the default key.
        _viewModel.ModuleKey = string.IsNullOrWhiteSpace(ModuleKeyText) ? "expense-categories" : ModuleKeyText;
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

        // The coordinator event may be raised from any thread, so the reload is posted to the UI
        // thread and its task is not awaited.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _ = _viewModel.LoadCommand.ExecuteAsync(null);
        });
    }

    private async void OnCreateClicked(object sender, EventArgs e)
    {
        await Galnovex.Mobile.Navigation.MobileNavigator.GoToSetupCatalogFormAsync(_viewModel.ModuleKey).ConfigureAwait(true);
    }

    private async void OnItemTapped(object sender, TappedEventArgs e)
    {
        // Parameter is the tap gesture's command parameter; anything other than a board item is
        // ignored.
        if (e.Parameter is not MobileBoardListItem item)
        {
            return;
        }

        await HandleCategoryItemAsync(item).ConfigureAwait(true);
    }

    private async Task HandleCategoryItemAsync(MobileBoardListItem item)
    {
        var isArchived = IsArchived(item.StatusKey);
        // The status button toggles the current state: a status of "archived" or "inactive" in any
        // letter case shows Activate, and any other status shows Archive.
        var statusLabel = isArchived ? MobileModuleUiStrings.ActionActivate : MobileModuleUiStrings.ActionArchive;
        var action = await DisplayActionSheet(
            title: item.Title,
            cancel: CommonUiStrings.Cancel,
            destruction: CommonUiStrings.Delete,
            buttons: new[]
            {
                MobileModuleUiStrings.NewSubcategory,
                CommonUiStrings.Edit,
                MobileModuleUiStrings.Duplicate,
                MobileModuleUiStrings.ActionMoveUp,
                MobileModuleUiStrings.ActionMoveDown,
                statusLabel
            }).ConfigureAwait(true);

        // DisplayActionSheet returns the tapped button's text, or the cancel text when dismissed.
        // Matching is by plain string equality in this order, so the first equal label wins and
        // Cancel matches no branch.
        if (action == CommonUiStrings.Edit)
        {
            await Galnovex.Mobile.Navigation.MobileNavigator.GoToSetupCatalogFormAsync(_viewModel.ModuleKey, item.Id).ConfigureAwait(true);
            return;
        }

        if (action == MobileModuleUiStrings.Duplicate)
        {
            await _viewModel.DuplicateManagedItemAsync(item).ConfigureAwait(true);
            return;
        }

        if (action == MobileModuleUiStrings.NewSubcategory)
        {
            var name = await DisplayPromptAsync(
                MobileModuleUiStrings.NewSubcategory,
                CommonUiStrings.Name,
                accept: FormUiStrings.Create,
                cancel: CommonUiStrings.Cancel,
                initialValue: "",
                maxLength: 120).ConfigureAwait(true);

            // DisplayPromptAsync yields null on cancel, so cancelling or entering only whitespace
            // creates nothing; input is capped at 120 characters.
            if (!string.IsNullOrWhiteSpace(name))
            {
                await _viewModel.CreateSubcategoryAsync(item.Id, name).ConfigureAwait(true);
            }

            return;
        }

        if (action == MobileModuleUiStrings.ActionMoveUp)
        {
            await _viewModel.MoveCategoryAsync(item, "up").ConfigureAwait(true);
            return;
        }

        if (action == MobileModuleUiStrings.ActionMoveDown)
        {
            await _viewModel.MoveCategoryAsync(item, "down").ConfigureAwait(true);
            return;
        }

        // statusLabel is the same string that was shown, so this branch matches whichever of
        // Activate or Archive was offered.
        if (action == statusLabel)
        {
            await _viewModel.ToggleManagedStatusAsync(item).ConfigureAwait(true);
            return;
        }

        if (action == CommonUiStrings.Delete)
        {
            // Deletion needs a second confirmation; formatting the message inserts the item's
            // title into the localized template.
            var confirmed = await DisplayAlert(
                MobileModuleUiStrings.DeleteCategoryTitle,
                string.Format(MobileModuleUiStrings.DeleteGenericMessage, item.Title),
                CommonUiStrings.Delete,
                CommonUiStrings.Cancel).ConfigureAwait(true);

            if (confirmed)
            {
                await _viewModel.DeleteManagedItemAsync(item).ConfigureAwait(true);
            }
        }
    }
    private static bool IsArchived(string statusKey)
    {
        // A null status key compares unequal to both values, so such an item counts as active.
        return string.Equals(statusKey, "archived", StringComparison.OrdinalIgnoreCase)
            || string.Equals(statusKey, "inactive", StringComparison.OrdinalIgnoreCase);
    }
}
