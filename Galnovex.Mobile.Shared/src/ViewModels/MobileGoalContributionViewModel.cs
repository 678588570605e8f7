/*
 * Adds a contribution to an existing goal's saved amount. LoadAsync caches the active goal cards
 * and builds the picker from them. Changing the selection looks the card up in that cache to fill
 * the progress label. SaveAsync finds the chosen card in the same cache and rewrites the whole
 * goal with its current amount raised by the entered value. It then reloads so the label and
 * picker show the new total.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Adds an amount to a goal's saved total through SaveGoal.</summary>
public sealed partial class MobileGoalContributionViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveGoal _saveGoal;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Non-archived goal cards from the last load; both the progress label and SaveAsync read the
    /// goal's full data from here, not from the picker item.
    /// </summary>
    private IReadOnlyList<GoalCardRow> _cards = [];

    [ObservableProperty] private IReadOnlyList<MobilePickerItem> goals = [];
    [ObservableProperty] private MobilePickerItem? selectedGoal;
    [ObservableProperty] private string progressLabel = "";
    [ObservableProperty] private string amountText = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileGoalContributionViewModel(LoadModuleList loadModuleList, SaveGoal saveGoal, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _saveGoal = saveGoal;
        _ledgerUserId = ledgerUserId;
    }

    /// <summary>
    /// Looks the card up by id, so a null selection or an id missing from the cache clears the
    /// label. Otherwise it reads like "current / target (progress)" from the card's own
    /// preformatted labels.
    /// </summary>
    partial void OnSelectedGoalChanged(MobilePickerItem? value) =>
        ProgressLabel = _cards.FirstOrDefault(c => c.Id == value?.Id) is { } c ? $"{c.CurrentLabel} / {c.TargetLabel} ({c.ProgressLabel})" : "";

    /// <summary>Loads the active goals and preselects the given one.</summary>
    public async Task LoadAsync(long? goalId, CancellationToken ct = default)
    {
        await RunAsync(async () =>
        {
            // Archived goals are filtered out here, so they can't be picked or receive
            // contributions.
            _cards = (await _loadModuleList.ExecuteAsync("goals", ct)).GoalCards.Where(c => !c.IsArchived).ToList();
            Goals = _cards.Select(c => new MobilePickerItem { Id = c.Id, Name = c.Title }).ToList();
            // Prefers the requested goal; if that id is null or not among the active goals, it
            // falls back to the first goal, and to null when the list is empty.
            SelectedGoal = Goals.FirstOrDefault(g => g.Id == goalId) ?? Goals.FirstOrDefault();
            if (Goals.Count == 0)
                ErrorMessage = GalnovexLocale.T("goalContribution.noGoals", "No tienes objetivos activos.");
        });
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        // Resolves the selection against the cached cards rather than trusting the picker item, so
        // a stale or missing selection counts as no goal.
        var goal = _cards.FirstOrDefault(c => c.Id == SelectedGoal?.Id);
        if (goal is null || !MobileMoneyFormatter.TryParseAmount(AmountText, out var amount) || amount <= 0)
        {
            // A missing goal takes priority over a bad amount in the message. Text that doesn't
            // parse, zero and negatives all give the positive-amount error.
            ErrorMessage = goal is null ? MobileViewModelUiStrings.GoalSelectRequired : MobileViewModelUiStrings.AmountMustBePositive;
            return;
        }

        await RunAsync(async () =>
        {
            // SaveGoal takes a full write record, so every field is copied from the card unchanged
            // except the current amount. For example, 100 saved plus 50 entered is written as 150.
            var data = new GoalWriteData(goal.Title, goal.Description, goal.TargetAmount, goal.CurrentAmount + amount,
                goal.Currency, goal.TargetDateIso, goal.StatusKey, goal.CapitalFundId, goal.FundSharePercentage, goal.Color, goal.Icon);
            await _saveGoal.ExecuteAsync(goal.Id, data, await _ledgerUserId.ResolveAsync());
            // Cleared before the reload so the same contribution isn't submitted twice by
            // accident.
            AmountText = "";
            // Reloads with the same id, so the saved goal stays selected and its progress label
            // reflects the new total.
            await LoadAsync(goal.Id);
            // Set after the reload and uses the entered amount in the goal's own currency, not the
            // new total.
            SuccessMessage = string.Format(MobileViewModelUiStrings.ContributionRegistered, MobileMoneyFormatter.FormatKpi(amount, goal.Currency));
        }, b => IsSaving = b);
    }
}
