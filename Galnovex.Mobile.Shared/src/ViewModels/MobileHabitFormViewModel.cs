/*
 * Create-or-edit form for a habit, including its planning (time, weekdays, duration, priority,
 * difficulty, reminder). LoadAsync fills the category and goal pickers and the category look
 * table. For an edit it also copies the habit into the form, keeping its icon, colour and progress
 * contribution in private fields. SaveAsync and ToggleArchiveAsync build planning data from the
 * current form through BuildPlanning and then resync the reminder scheduler. DeleteAsync cancels
 * the habit's reminders and returns the form to the new-habit state. ApplyPlanning and
 * BuildPlanning convert between HabitPlanningData and the form controls in both directions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Habit form: create or edit a habit (planning and reminder included) through SaveHabit, then resync its reminders.</summary>
public sealed partial class MobileHabitFormViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveHabit _saveHabit;
    private readonly ILedgerUserId _ledgerUserId;
    private readonly IHabitReminderScheduler _reminders;
    /// <summary>
    /// Null for a new habit; set by LoadAsync for edits and by SaveAsync from the id returned on
    /// save.
    /// </summary>
    private long? _habitId;
    /// <summary>
    /// Colour and icon per category id, used when the habit has no look of its own.
    /// </summary>
    private IReadOnlyDictionary<long, (string Color, string Icon)> _categoryLooks = new Dictionary<long, (string, string)>();
    /// <summary>
    /// The loaded habit's own icon and colour. They stay null for a new habit, so SaveAsync takes
    /// the category's look instead.
    /// </summary>
    private string? _icon;
    private string? _color;
    /// <summary>
    /// Carried unchanged from the loaded habit into the save record, since the form has no field
    /// for it; zero for a new habit.
    /// </summary>
    private decimal _contribution;

    [ObservableProperty] private string pageTitle = GalnovexLocale.T("habitForm.new", "Nuevo hábito");
    [ObservableProperty] private string name = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private string targetText = "";
    [ObservableProperty] private string unit = "";
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> categories = [];
    [ObservableProperty] private MobilePickerItem? selectedCategory;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> goals = [];
    [ObservableProperty] private MobilePickerItem? selectedGoal;
    [ObservableProperty] private MobileVisualChoice? selectedTimeOfDay;
    [ObservableProperty] private string time = "";
    [ObservableProperty] private string durationText = "";
    [ObservableProperty] private MobilePickerItem? selectedDurationUnit;
    [ObservableProperty] private MobileVisualChoice? selectedPriority;
    [ObservableProperty] private MobileVisualChoice? selectedDifficulty;
    [ObservableProperty] private string motivation = "";
    [ObservableProperty] private bool reminderEnabled;
    [ObservableProperty] private MobilePickerItem? selectedReminderOffset;
    [ObservableProperty] private bool isArchived;
    [ObservableProperty] private bool showManage;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public IReadOnlyList<MobileVisualChoice> TimesOfDay { get; } = MobileFormCatalog.CreateHabitTimeOfDay();
    public IReadOnlyList<MobileVisualChoice> Weekdays { get; } = MobileFormCatalog.CreateHabitWeekdays();
    public IReadOnlyList<MobileVisualChoice> Priorities { get; } = MobileFormCatalog.CreateHabitPriority();
    public IReadOnlyList<MobileVisualChoice> Difficulties { get; } = MobileFormCatalog.CreateHabitDifficulty();

    public IReadOnlyList<MobilePickerItem> DurationUnits { get; } =
    [
        MobileFormHelpers.Pick("minutes", "habitForm.minutes", "Minutos"),
        MobileFormHelpers.Pick("hours", "habitForm.hours", "Horas"),
    ];

    public IReadOnlyList<MobilePickerItem> ReminderOffsets { get; } =
    [
        MobileFormHelpers.Pick("at_time", "habitForm.atTime", "A la hora"),
        MobileFormHelpers.Pick("5", "habitForm.before5", "5 min antes"),
        MobileFormHelpers.Pick("10", "habitForm.before10", "10 min antes"),
        MobileFormHelpers.Pick("15", "habitForm.before15", "15 min antes"),
        MobileFormHelpers.Pick("30", "habitForm.before30", "30 min antes"),
        MobileFormHelpers.Pick("60", "habitForm.before60", "1 hora antes"),
    ];

    public string ArchiveButtonText => IsArchived
        ? GalnovexLocale.T("habitForm.restore", "Restaurar hábito")
        : GalnovexLocale.T("habitForm.archive", "Archivar hábito");

    public MobileHabitFormViewModel(LoadModuleList loadModuleList, SaveHabit saveHabit, ILedgerUserId ledgerUserId, IHabitReminderScheduler reminders)
    {
        _loadModuleList = loadModuleList;
        _saveHabit = saveHabit;
        _ledgerUserId = ledgerUserId;
        _reminders = reminders;
        // Starts every form from the default planning, so a new habit has sensible selections
        // before any load.
        ApplyPlanning(HabitPlanningData.Defaults);
    }

    partial void OnIsArchivedChanged(bool value) => OnPropertyChanged(nameof(ArchiveButtonText));

    /// <summary>Loads categories and goals and, when an id is given, the habit to edit.</summary>
    public Task LoadAsync(long? habitId, CancellationToken ct = default) => RunAsync(async () =>
    {
        // Zero, negative or null ids mean "new habit".
        _habitId = habitId is > 0 ? habitId : null;
        var m = await _loadModuleList.ExecuteAsync("habits", ct);
        _categoryLooks = m.HabitCategories.ToDictionary(c => c.CategoryId, c => (c.ColorKey, c.Icon));
        // The leading "no category" entry has no Id, so selecting it saves a null category.
        Categories = [new() { Name = GalnovexLocale.T("habitForm.noCategory", "Sin categoría") },
            .. m.HabitCategories.Select(c => new MobilePickerItem { Id = c.CategoryId, Name = c.Label })];
        Goals = [MobileFormCatalog.NoneGoal, .. m.HabitGoalOptions.Select(g => new MobilePickerItem { Id = g.Id, Name = g.Label })];
        SelectedCategory = Categories[0];
        SelectedGoal = Goals[0];
        if (_habitId is not { } id)
            return;
        // Unlike the goal form, a missing habit is raised as an exception carrying the localized
        // message rather than set as ErrorMessage.
        var habit = m.HabitCards.FirstOrDefault(h => h.Id == id)
            ?? throw new InvalidOperationException(GalnovexLocale.T("habitForm.notFound", "No se encontró el hábito."));
        PageTitle = GalnovexLocale.T("habitForm.edit", "Editar hábito");
        Name = habit.Name;
        Description = habit.Description;
        // A null target shows as an empty field, which SaveAsync turns back into null.
        TargetText = habit.TargetValue is { } target ? MobileFormHelpers.Amount(target) : "";
        Unit = habit.Unit;
        SelectedCategory = Categories.FirstOrDefault(c => c.Id == habit.CategoryId) ?? Categories[0];
        SelectedGoal = Goals.FirstOrDefault(g => g.Id == habit.GoalId) ?? Goals[0];
        ApplyPlanning(habit.Planning);
        _icon = habit.Icon;
        _color = habit.Color;
        _contribution = habit.ProgressContribution;
        IsArchived = habit.IsArchived;
        ShowManage = true;
    });

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        SuccessMessage = null;
        var target = MobileFormHelpers.ParseAmount(TargetText);
        (string Color, string Icon) look = SelectedCategory is { Id: > 0 } c && _categoryLooks.TryGetValue(c.Id, out var l) ? l : ("#6D5DF6", "check-circle");
        // Blank description becomes null, a target of zero or less becomes null, and a blank unit
        // becomes "count".
        var data = new HabitWriteData(
            Name,
            string.IsNullOrWhiteSpace(Description) ? null : Description,
            SelectedCategory is { Id: > 0 } category ? category.Id : null,
            _icon ?? look.Icon,
            _color ?? look.Color,
            target > 0 ? target : null,
            string.IsNullOrWhiteSpace(Unit) ? "count" : Unit,
            SelectedGoal is { Id: > 0 } goal ? goal.Id : null,
            _contribution,
            BuildPlanning(),
            IsArchived);
        // The returned id is stored first, because the reminder sync needs it and later saves must
        // update this habit.
        _habitId = await _saveHabit.ExecuteAsync(_habitId, data, await _ledgerUserId.ResolveAsync());
        // Reminders are resynced with the trimmed name and the archived flag, so an archived habit
        // is synced in its archived state.
        await _reminders.SyncHabitAsync(_habitId.Value, data.Name.Trim(), data.Planning, IsArchived);
        PageTitle = GalnovexLocale.T("habitForm.edit", "Editar hábito");
        ShowManage = true;
        SuccessMessage = GalnovexLocale.T("habitForm.saved", "Hábito guardado.");
    }, b => IsSaving = b);

    [RelayCommand]
    private Task ToggleArchiveAsync() => _habitId is not { } id ? Task.CompletedTask : RunAsync(async () =>
    {
        // The archive state is flipped in storage before the local flag. The reminders are then
        // resynced from the current form planning, which includes any edits that haven't been
        // saved.
        await _saveHabit.SetArchivedAsync(id, !IsArchived);
        IsArchived = !IsArchived;
        await _reminders.SyncHabitAsync(id, Name.Trim(), BuildPlanning(), IsArchived);
        SuccessMessage = IsArchived
            ? GalnovexLocale.T("habitForm.archived", "Hábito archivado.")
            : GalnovexLocale.T("habitForm.restored", "Hábito restaurado.");
    }, b => IsSaving = b);

    [RelayCommand]
    private Task DeleteAsync() => _habitId is not { } id ? Task.CompletedTask : RunAsync(async () =>
    {
        // The habit is deleted before its reminders are cancelled. Clearing _habitId means a later
        // save creates a new habit.
        await _saveHabit.DeleteAsync(id);
        await _reminders.CancelHabitAsync(id);
        _habitId = null;
        ShowManage = false;
        SuccessMessage = GalnovexLocale.T("habitForm.deleted", "Hábito eliminado.");
    }, b => IsSaving = b);

    private void ApplyPlanning(HabitPlanningData p)
    {
        // Unknown keys fall back by position: the second time of day, the second priority and the
        // first difficulty.
        SelectedTimeOfDay = TimesOfDay.FirstOrDefault(t => t.Key == p.TimeOfDay) ?? TimesOfDay[1];
        Time = p.Time ?? "";
        DurationText = MobileFormHelpers.Amount(p.DurationValue);
        SelectedDurationUnit = MobileFormHelpers.Find(DurationUnits, p.DurationUnit);
        // Weekday choices keep their selection on the shared objects; each key is parsed as an
        // integer day number and compared with the planning's list.
        foreach (var day in Weekdays)
            day.IsSelected = p.Weekdays.Contains(int.Parse(day.Key));
        SelectedPriority = Priorities.FirstOrDefault(x => x.Key == p.Priority) ?? Priorities[1];
        SelectedDifficulty = Difficulties.FirstOrDefault(x => x.Key == p.Difficulty) ?? Difficulties[0];
        Motivation = p.Motivation ?? "";
        ReminderEnabled = p.ReminderEnabled;
        SelectedReminderOffset = MobileFormHelpers.Find(ReminderOffsets, p.ReminderOffset);
    }

    /// <summary>
    /// Time-of-day, priority and difficulty are read from choice keys, while duration unit and
    /// reminder offset come from picker Subtitles. Each has a fixed fallback when nothing is
    /// selected. Blank time and motivation become null, and non-blank ones are trimmed.
    /// </summary>
    private HabitPlanningData BuildPlanning() => new(
        SelectedTimeOfDay?.Key ?? "morning",
        string.IsNullOrWhiteSpace(Time) ? null : Time.Trim(),
        MobileFormHelpers.ParseAmount(DurationText),
        SelectedDurationUnit?.Subtitle ?? "minutes",
        Weekdays.Where(d => d.IsSelected).Select(d => int.Parse(d.Key)).ToList(),
        ReminderEnabled,
        SelectedReminderOffset?.Subtitle ?? "at_time",
        SelectedPriority?.Key ?? "medium",
        SelectedDifficulty?.Key ?? "easy",
        string.IsNullOrWhiteSpace(Motivation) ? null : Motivation.Trim());
}
