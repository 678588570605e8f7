/*
 * Shows the goal cards with status totals and an optional view of archived goals. LoadAsync
 * fetches every card, keeps them all in _cards, computes the totals over the full set and then
 * calls ApplyCards. ApplyCards applies the archived filter and builds the list items. Toggling
 * IncludeArchived only reruns ApplyCards on the cached cards, while restoring a goal reloads
 * everything.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The goals list: totals by status and the goal cards, archived ones on request.</summary>
public sealed partial class MobileGoalsListViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveGoal _saveGoal;
    /// <summary>
    /// Holds archived cards too, so the archived toggle can refilter without another load.
    /// </summary>
    private IReadOnlyList<GoalCardRow> _cards = [];

    [ObservableProperty] private IReadOnlyList<MobileGoalListItem> goals = [];
    [ObservableProperty] private string totalSavedLabel = "$0";
    [ObservableProperty] private int activeCount;
    [ObservableProperty] private int pausedCount;
    [ObservableProperty] private int completedCount;
    [ObservableProperty] private int archivedCount;
    [ObservableProperty] private bool includeArchived;
    [ObservableProperty] private bool isEmpty;

    public MobileGoalsListViewModel(LoadModuleList loadModuleList, SaveGoal saveGoal)
    {
        _loadModuleList = loadModuleList;
        _saveGoal = saveGoal;
    }

    public string ArchivedToggleLabel => IncludeArchived
        ? GalnovexLocale.T("mobile.goals.hideArchived", "Ocultar archivados")
        : GalnovexLocale.T("mobile.goals.showArchived", "Ver archivados");

    /// <summary>
    /// The toggle label is computed, so it needs its own change notification before the list is
    /// rebuilt.
    /// </summary>
    partial void OnIncludeArchivedChanged(bool value)
    {
        OnPropertyChanged(nameof(ArchivedToggleLabel));
        ApplyCards();
    }

    [RelayCommand]
    private void ToggleIncludeArchived() => IncludeArchived = !IncludeArchived;

    [RelayCommand]
    private async Task RestoreAsync(MobileGoalListItem? item)
    {
        if (item is null)
            return;
        // Failures are shown as the exception text and skip the reload.
        try
        {
            await _saveGoal.RestoreAsync(item.Id);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            return;
        }

        await LoadAsync(CancellationToken.None);
    }

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        await RunAsync(async () =>
        {
            var m = await _loadModuleList.ExecuteAsync("goals", ct);
            _cards = m.GoalCards;
            // The total counts only non-archived goals and is formatted in the module's display
            // currency, not each goal's own currency.
            TotalSavedLabel = MobileMoneyFormatter.FormatKpi(_cards.Where(c => !c.IsArchived).Sum(c => c.CurrentAmount), m.DisplayCurrency);
            // The counts overlap on purpose: active excludes archived and completed goals, paused
            // excludes only archived ones. Completed and archived ignore each other, so a
            // completed archived goal counts in both.
            ActiveCount = _cards.Count(c => !c.IsArchived && !c.IsCompleted && c.StatusKey == "active");
            PausedCount = _cards.Count(c => !c.IsArchived && c.StatusKey == "paused");
            CompletedCount = _cards.Count(c => c.IsCompleted);
            ArchivedCount = _cards.Count(c => c.IsArchived);
            ApplyCards();
        });
    }

    private void ApplyCards()
    {
        // Archived cards are included only while IncludeArchived is true. A blank icon falls back
        // to "target".
        Goals = _cards.Where(c => IncludeArchived || !c.IsArchived).Select(c => new MobileGoalListItem
        {
            Id = c.Id,
            Title = c.Title,
            ProgressLabel = c.ProgressLabel,
            AmountLabel = c.CurrentLabel,
            ProgressPercent = c.ProgressPercent,
            IsArchived = c.IsArchived,
            CurrentLabel = c.CurrentLabel,
            TargetLabel = c.TargetLabel,
            ProgressDisplay = c.ProgressLabel,
            LucideIcon = string.IsNullOrWhiteSpace(c.Icon) ? "target" : c.Icon,
            Color = c.Color,
            DateLabel = c.TargetDateLabel,
            StatusLabel = c.StatusLabel,
        }).ToList();
        // Reflects the filtered list, so a user with only archived goals sees the empty state
        // until the toggle is on.
        IsEmpty = Goals.Count == 0;
    }
}
