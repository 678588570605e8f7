using System.Threading.Tasks;
using Galnovex.Application.UseCases;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Capital tab host navigation for the Funds module.
/// </summary>
public partial class MobileCapitalPage : ContentView, IMobileTab
{
    private readonly MobileCapitalViewModel _viewModel;
    private readonly DeleteCapitalFund _deleteCapitalFund;
    private readonly RestoreCapitalFund _restoreCapitalFund;

    /// <summary>
    /// Initializes a new instance of the <see cref="MobileCapitalPage"/> class.
    /// </summary>
    /// <param name="viewModel">The mobile capital view model.</param>
    /// <param name="deleteCapitalFund">The capital fund delete use case.</param>
    /// <param name="restoreCapitalFund">The capital fund restore use case.</param>
    public MobileCapitalPage(
        MobileCapitalViewModel viewModel,
        DeleteCapitalFund deleteCapitalFund,
        RestoreCapitalFund restoreCapitalFund)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        _deleteCapitalFund = deleteCapitalFund;
        _restoreCapitalFund = restoreCapitalFund;
        BindingContext = _viewModel;

        // The refresh gesture and tab selection both go through LoadCommand, so refreshing and
        // switching tabs show the same data.
        RefreshHost.Command = new Command(
            async () =>
            {
                await _viewModel.LoadCommand.ExecuteAsync(null);
                // Pull-to-refresh only stops after the load finishes. Without this line the
                // spinner would stay visible, because nothing else resets IsRefreshing.
                RefreshHost.IsRefreshing = false;
            });
    }

    /// <summary>
    /// Applies localized static text from the shared UI dictionaries.
    /// </summary>
    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(FundsEyebrowLabel, MobileModuleUiStrings.FundsEyebrow);
        MauiUiLocalizer.SetText(CapitalTitleLabel, MobileModuleUiStrings.CapitalAndAssignments);
        MauiUiLocalizer.SetText(CapitalSubtitleLabel, MobileModuleUiStrings.CapitalSubtitle);
        MauiUiLocalizer.SetText(CreateFundButton, MobileModuleUiStrings.NewPlus);
        MauiUiLocalizer.SetText(TotalCapitalLabel, MobileModuleUiStrings.TotalCapital);
        MauiUiLocalizer.SetText(ProductiveLabel, MobileModuleUiStrings.Productive);
        MauiUiLocalizer.SetText(AvailableLabel, MobileModuleUiStrings.Available);
        MauiUiLocalizer.SetText(FreeCapitalLabel, MobileModuleUiStrings.FreeCapital);
        MauiUiLocalizer.SetText(ProtectedLabel, MobileModuleUiStrings.Protected);
        MauiUiLocalizer.SetText(PendingUtilitiesTitleLabel, MobileModuleUiStrings.PendingUtilities);
        MauiUiLocalizer.SetText(AssignPendingButton, MobileModuleUiStrings.Assign);
        MauiUiLocalizer.SetText(DistributionTemplateLabel, MobileModuleUiStrings.DistributionTemplate);
    }

    /// <inheritdoc />
    public Task OnSelectedAsync()
    {
        // The pending section key is read and cleared before use, so a section requested from
        // another tab is applied only once. Later selections of this tab keep whatever section the
        // view model already shows.
        var pending = MobileTabNavigation.PendingFundsSection;
        MobileTabNavigation.PendingFundsSection = null;
        if (!string.IsNullOrWhiteSpace(pending))
        {
            _viewModel.ApplySectionKey(pending);
        }

        // The load runs on every selection, even when no section key was pending, so totals and
        // funds are reloaded each time the tab is shown.
        return _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Handles create fund click.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void OnCreateFundClicked(object sender, System.EventArgs e)
    {
        await MobileNavigator.GoToFundFormAsync(null);
    }

    /// <summary>
    /// Handles assign first pending click.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void OnAssignFirstPendingClicked(object sender, System.EventArgs e)
    {
        // The button does nothing while there are no pending utilities, since no id is set then.
        if (_viewModel.FirstPendingUtilityId is { } id)
        {
            await MobileNavigator.GoToAssignCapitalAsync(id);
        }
    }

    /// <summary>
    /// Handles pending utility tapped.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void OnPendingUtilityTapped(object sender, TappedEventArgs e)
    {
        // Only a long parameter is treated as a utility id. Any other binding value is ignored.
        if (e.Parameter is long utilityId)
        {
            await MobileNavigator.GoToAssignCapitalAsync(utilityId);
        }
    }

    /// <summary>
    /// Handles fund tapped by opening the fund actions menu.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void OnFundTapped(object sender, TappedEventArgs e)
    {
        // Taps whose parameter is not a fund card row are ignored.
        if (e.Parameter is not Galnovex.Application.ReadModels.CapitalFundCardRow fund)
        {
            return;
        }

        var edit = Galnovex.Application.Localization.UiStrings.CommonUiStrings.Edit;
        var archive = MobileModuleUiStrings.ActionArchive;
        var restore = MobileModuleUiStrings.ActionRestore;
        var delete = Galnovex.Application.Localization.UiStrings.CommonUiStrings.Delete;
        var cancel = Galnovex.Application.Localization.UiStrings.CommonUiStrings.Cancel;

        // Archived funds are offered Restore in place of Archive, so the two never appear together
        // for one fund.
        var actions = fund.IsArchived
            ? new[] { edit, restore, delete }
            : new[] { edit, archive, delete };

        var selected = await Shell.Current.DisplayActionSheet(fund.Name, cancel, null, actions);
        // The chosen label is compared against the same localized strings used to build the sheet.
        // Cancel, or dismissing the sheet, matches no branch and does nothing.
        if (selected == edit)
        {
            await MobileNavigator.GoToFundFormAsync(fund.Id);
            return;
        }

        if (selected == archive || selected == delete)
        {
            // Archive and delete share one confirmation dialog. Only the title differs, and the
            // chosen action label is reused as both the message verb and the accept button.
            var confirmTitle = selected == archive
                ? MobileModuleUiStrings.ArchiveFundTitle
                : MobileModuleUiStrings.DeleteFundTitle;
            var confirmed = await Shell.Current.DisplayAlert(
                confirmTitle,
                string.Format(MobileModuleUiStrings.FundActionMessage, selected, fund.Name),
                selected,
                cancel);
            // Declining the confirmation leaves the fund untouched and skips the reload.
            if (!confirmed)
            {
                return;
            }

            await RunFundActionAsync(() => _deleteCapitalFund.ExecuteAsync(fund.Id));
            return;
        }

        // Restore runs without confirmation and then reloads so the card shows its new state.
        if (selected == restore)
        {
            await RunFundActionAsync(() => _restoreCapitalFund.ExecuteAsync(fund.Id));
        }
    }

    /// <summary>Runs a fund action and reloads; a refusal (e.g. deleting a deleted fund) is shown as the tab's error.</summary>
    private async Task RunFundActionAsync(System.Func<Task> action)
    {
        string? error = null;
        try
        {
            await action();
        }
        catch (System.InvalidOperationException ex)
        {
            error = ex.Message;
        }

        await _viewModel.LoadCommand.ExecuteAsync(null);
        _viewModel.ErrorMessage ??= error;
    }
}
