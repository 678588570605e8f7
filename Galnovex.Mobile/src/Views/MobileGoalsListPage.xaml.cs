/*
 * Shows the goal list with pull-to-refresh and turns each tap on a goal into an action sheet for
 * editing, contributing, archiving, restoring or deleting it. Data is loaded through the view
 * model's LoadCommand when the page appears, on refresh, and again after each archive or delete
 * done directly through the SaveGoal use case. Restore instead goes through the view model's own
 * command. Visible text is set by the ApplyLocalizedStrings callback handed to the localizer.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileGoalsListPage : ContentPage
{
    private readonly MobileGoalsListViewModel _viewModel;
    private readonly SaveGoal _saveGoal;

    public MobileGoalsListPage(MobileGoalsListViewModel viewModel, SaveGoal saveGoal)
    {
        InitializeComponent();
        // ApplyLocalizedStrings touches only named controls, so it does not depend on the view
        // model and use case fields assigned below.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        _saveGoal = saveGoal;
        BindingContext = _viewModel;

        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            // The refresh indicator is cleared by hand only after the load has been awaited, so it
            // stays visible for the whole reload.
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.GoalsPageTitle);
        MauiUiLocalizer.SetText(GoalsTitleLabel, MobileModuleUiStrings.GoalsPageTitle);
        MauiUiLocalizer.SetText(GoalsSubtitleLabel, MobileModuleUiStrings.GoalsPageSubtitle);
        MauiUiLocalizer.SetText(CreateButton, MobileModuleUiStrings.NewPlus);
        MauiUiLocalizer.SetText(TotalSavedLabel, MobileModuleUiStrings.TotalSaved);
        MauiUiLocalizer.SetText(SelectGoalHintLabel, MobileModuleUiStrings.SelectGoalHint);
        MauiUiLocalizer.SetText(InProgressLabel, MobileModuleUiStrings.InProgress);
        MauiUiLocalizer.SetText(TemporarilyLabel, MobileModuleUiStrings.Temporarily);
        MauiUiLocalizer.SetText(AchievedLabel, MobileModuleUiStrings.Achieved);
        MauiUiLocalizer.SetText(InactiveLabel, MobileModuleUiStrings.Inactive);
        MauiUiLocalizer.SetText(MyGoalsSectionLabel, MobileModuleUiStrings.MyGoalsSection);
        MauiUiLocalizer.SetText(NewGoalEmptyButton, MobileModuleUiStrings.NewGoalButton);
        EmptyStateView.Title = MobileModuleUiStrings.EmptyGoalsTitle;
        EmptyStateView.Message = MobileModuleUiStrings.EmptyGoalsMessage;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloading on every appearance means that coming back from the form or contribution page
        // shows current data.
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnCreateClicked(object sender, EventArgs e)
    {
        try
        {
            await MobileNavigator.GoToGoalFormAsync();
        }
        catch (Exception ex)
        {
            // Shows the inner exception's message when one exists, and otherwise the outer
            // exception's message.
            await DisplayAlert(
                MobileModuleUiStrings.FormOpenFailedTitle,
                ex.InnerException?.Message ?? ex.Message,
                Galnovex.Application.Localization.UiStrings.MobileHomeUiStrings.Understood);
        }
    }

    private async void OnGoalTapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is not MobileGoalListItem item)
            return;

        var edit = CommonUiStrings.Edit;
        var contribute = MobileModuleUiStrings.ActionContribute;
        var archive = MobileModuleUiStrings.ActionArchive;
        var restore = MobileModuleUiStrings.ActionRestore;
        var delete = CommonUiStrings.Delete;
        // One slot of the sheet switches with the goal's state: archived goals get Restore and
        // others get Archive, so the sheet always lists four actions plus Cancel.
        var archiveLabel = item.IsArchived ? restore : archive;

        var action = await DisplayActionSheet(
            item.Title,
            CommonUiStrings.Cancel,
            null,
            edit,
            contribute,
            archiveLabel,
            delete);

        // The sheet returns the chosen label, which is compared to the local strings; choosing
        // Cancel matches no branch, so nothing happens.
        if (action == edit)
        {
            await MobileNavigator.GoToGoalFormAsync(item.Id);
        }
        else if (action == contribute)
        {
            // Contribute is also offered for archived goals, so it is stopped here with an
            // explanatory alert instead of navigating.
            if (item.IsArchived)
            {
                await DisplayAlert(
                    MobileModuleUiStrings.GoalArchivedTitle,
                    MobileModuleUiStrings.GoalArchivedContributeMessage,
                    Galnovex.Application.Localization.UiStrings.MobileHomeUiStrings.Understood);
                return;
            }

            await MobileNavigator.GoToGoalContributionAsync(item.Id);
        }
        else if (action == archive)
        {
            // Archiving needs confirmation, with the goal title placed into the message's format
            // placeholder.
            var confirm = await DisplayAlert(
                MobileModuleUiStrings.ArchiveGoalTitle,
                string.Format(MobileModuleUiStrings.ArchiveGoalMessage, item.Title),
                MobileModuleUiStrings.ActionArchive,
                CommonUiStrings.Cancel);
            if (!confirm)
                return;

            await _saveGoal.ArchiveAsync(item.Id);
            // SaveGoal works outside the view model, so the list is reloaded to show the archived
            // state.
            await _viewModel.LoadCommand.ExecuteAsync(null);
        }
        else if (action == restore)
        {
            // Restore passes the whole item to the view model command, and this branch does no
            // reload of its own.
            await _viewModel.RestoreCommand.ExecuteAsync(item);
        }
        else if (action == delete)
        {
            var confirm = await DisplayAlert(
                MobileModuleUiStrings.DeleteGoalTitle,
                string.Format(MobileModuleUiStrings.DeleteGoalMessageUndo, item.Title),
                CommonUiStrings.Delete,
                CommonUiStrings.Cancel);
            if (!confirm)
                return;

            // Runs only after confirmation, deleting by id and then reloading so the goal leaves
            // the list.
            await _saveGoal.DeleteAsync(item.Id);
            await _viewModel.LoadCommand.ExecuteAsync(null);
        }
    }
}
