/*
 * Lists the habits with four KPI tiles and handles the daily check-in and navigation to the habit
 * form. RefreshAsync reloads the "habits" module every time and rebuilds both the list and the
 * KPIs. The archived toggle and the check-in both end by calling it, so the screen always reflects
 * stored data rather than a local edit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Navigation;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Habits with their KPIs from <see cref="LoadModuleList"/> ("habits"); today's check-in goes through <see cref="ToggleHabitToday"/>.</summary>
public sealed partial class MobileHabitsViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly ToggleHabitToday _toggleToday;
    /// <summary>
    /// Plain field, not observable; the toggle command updates the two labels itself and then
    /// refreshes.
    /// </summary>
    private bool _includeArchived;

    [ObservableProperty] private IReadOnlyList<MobileHabitListItem> habits = [];
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private string kpiActive = "0";
    [ObservableProperty] private string kpiActiveHint = "";
    [ObservableProperty] private string kpiWeekly = "0%";
    [ObservableProperty] private string kpiWeeklyHint = "";
    [ObservableProperty] private string kpiRacha = "0";
    [ObservableProperty] private string kpiRachaHint = "";
    [ObservableProperty] private string kpiBest = "0";
    [ObservableProperty] private string kpiBestHint = "";
    [ObservableProperty] private string archivedToggleLabel = MobileViewModelUiStrings.ShowArchivedHabits;
    [ObservableProperty] private string sectionTitle = MobileViewModelUiStrings.MyActiveHabits;

    public string Eyebrow => MobileViewModelUiStrings.HabitsGrowthEyebrow;
    public string Title => MobileViewModelUiStrings.HabitsJournal;
    public string Subtitle => MobileViewModelUiStrings.HabitsDefaultSubtitle;

    public MobileHabitsViewModel(LoadModuleList loadModuleList, ToggleHabitToday toggleToday)
    {
        _loadModuleList = loadModuleList;
        _toggleToday = toggleToday;
    }

    public Task RefreshAsync() => RunAsync(async () =>
    {
        var model = await _loadModuleList.ExecuteAsync("habits");
        var days = MobileViewModelUiStrings.ConsecutiveDays;
        // Archived habits are dropped unless the toggle is on. Badge and StatusKey share one
        // order: archived first, then done today, then pending.
        Habits = model.HabitCards.Where(h => _includeArchived || !h.IsArchived).Select(h => new MobileHabitListItem
        {
            Id = h.Id,
            Name = h.Name,
            CategoryName = h.CategoryName,
            Detail = h.GoalTitle ?? "",
            Badge = h.IsArchived ? GalnovexLocale.T("mobile.habits.archived", "Archivado")
                : h.TodayCompleted ? GalnovexLocale.T("mobile.habits.done", "Hecho hoy") : GalnovexLocale.T("mobile.habits.pending", "Pendiente"),
            Color = h.Color,
            Description = h.Description,
            MetaIcon = h.Icon,
            TodayCompleted = h.TodayCompleted,
            Streak = h.Streak,
            StreakLabel = $"{h.Streak} {GalnovexLocale.T("mobile.habits.days", "días")}",
            IsArchived = h.IsArchived,
            ProgressPct = h.ProgressPct,
            ProgressLabel = $"{h.ProgressPct:0}%",
            StatusKey = h.IsArchived ? "archived" : h.TodayCompleted ? "done" : "pending",
            ShowReminder = h.Planning.ReminderEnabled,
            ReminderLabel = h.Planning.Time ?? "",
        }).ToList();
        // Empty is judged after filtering, so only archived habits still shows the empty state
        // while they are hidden.
        IsEmpty = Habits.Count == 0;
        var s = model.HabitSummary;
        // Uses the module summary when present; otherwise counts the non-archived items, which
        // gives the same number whether or not archived ones are shown.
        KpiActive = (s?.ActiveHabits ?? Habits.Count(h => !h.IsArchived)).ToString();
        KpiWeekly = $"{s?.WeeklyCompletion ?? 0:0}%";
        KpiWeeklyHint = MobileViewModelUiStrings.WeeklyAverage;
        KpiRacha = (s?.CurrentStreak ?? 0).ToString();
        KpiRachaHint = days;
        // Falls back from the summary's best streak to the stats' longest streak, then to 0.
        KpiBest = (s?.BestStreak ?? model.HabitStats?.LongestStreak ?? 0).ToString();
        KpiBestHint = days;
    });

    [RelayCommand]
    private Task ToggleIncludeArchivedAsync()
    {
        _includeArchived = !_includeArchived;
        ArchivedToggleLabel = _includeArchived ? MobileViewModelUiStrings.HideArchivedHabits : MobileViewModelUiStrings.ShowArchivedHabits;
        SectionTitle = _includeArchived ? MobileViewModelUiStrings.MyHabits : MobileViewModelUiStrings.MyActiveHabits;
        // Labels change first and the list is then refetched with the new filter.
        return RefreshAsync();
    }

    [RelayCommand]
    private Task ToggleTodayAsync(MobileHabitListItem? habit) => habit is null || habit.IsArchived
        ? Task.CompletedTask
        : RunAsync(async () =>
        {
            await _toggleToday.ExecuteAsync(habit.Id);
            // Refetches after the toggle so the badge, streak and KPIs come from stored data.
            await RefreshAsync();
        });

    [RelayCommand]
    private Task OpenCreateAsync() => Shell.Current.GoToAsync(MobileRoutes.HabitForm);

    [RelayCommand]
    private Task OpenDetailAsync(MobileHabitListItem? habit) =>
        habit is null ? Task.CompletedTask : Shell.Current.GoToAsync($"{MobileRoutes.HabitForm}?habitId={habit.Id}");
}
