/*
 * Create-or-edit form for a goal, plus archive, restore and delete once the goal has an id.
 * LoadAsync always fills the fund picker. When given a positive id, it also fills every field from
 * the matching goal card. SaveAsync turns the form text back into a GoalWriteData and stores the
 * id SaveGoal returns in _goalId. That stored id makes later saves edits and unlocks the archive,
 * restore and delete commands. Those three go through a private RunAsync overload that does
 * nothing while _goalId is unset and keeps the archive/restore buttons in step with the result.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Goal form: create or edit a goal through SaveGoal; archive, restore, delete.</summary>
public sealed partial class MobileGoalFormViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveGoal _saveGoal;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Null while the form describes a new, unsaved goal; set by LoadAsync for edits and by
    /// SaveAsync after a create.
    /// </summary>
    private long? _goalId;

    [ObservableProperty] private string pageTitle = GalnovexLocale.T("goalForm.new", "Nuevo objetivo");
    [ObservableProperty] private string saveButtonText = GalnovexLocale.T("goalForm.create", "Crear objetivo");
    [ObservableProperty] private string title = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private string targetText = "";
    [ObservableProperty] private string currentText = "0";
    [ObservableProperty] private bool hasTargetDate;
    [ObservableProperty] private DateTime targetDate = DateTime.Today.AddYears(1);
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> funds = [];
    [ObservableProperty] private MobilePickerItem? selectedFund;
    [ObservableProperty] private string fundShareText = "0";
    [ObservableProperty] private string fundSummaryLabel = "";
    [ObservableProperty] private MobilePickerItem? selectedStatus;
    [ObservableProperty] private bool showArchive;
    [ObservableProperty] private bool showRestore;
    [ObservableProperty] private bool showDelete;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileGoalFormViewModel(LoadModuleList loadModuleList, SaveGoal saveGoal, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _saveGoal = saveGoal;
        _ledgerUserId = ledgerUserId;
        // Constructor defaults for a new goal: first currency and first status ("active"), the
        // "target" icon and the first palette colour.
        SelectedCurrency = Currencies[0];
        SelectedStatus = Statuses[0];
        MobileFormHelpers.Select(IconChoices, "target");
        MobileFormHelpers.Select(ColorChoices, MobileFormHelpers.Colors[0]);
    }

    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesIncome;

    /// <summary>
    /// The first entry is the default status, and SaveAsync falls back to "active" when nothing is
    /// selected.
    /// </summary>
    public IReadOnlyList<MobilePickerItem> Statuses { get; } =
    [
        MobileFormHelpers.Pick("active", "goalForm.status.active", "Activo"),
        MobileFormHelpers.Pick("paused", "goalForm.status.paused", "Pausado"),
        MobileFormHelpers.Pick("completed", "goalForm.status.completed", "Completado"),
    ];

    public IReadOnlyList<MobileVisualChoice> IconChoices { get; } = MobileFormCatalog.IconSwatches(MobileFormHelpers.Icons);
    public IReadOnlyList<MobileVisualChoice> ColorChoices { get; } = MobileFormCatalog.ColorSwatches(MobileFormHelpers.Colors);

    [RelayCommand]
    private void SelectIcon(MobileVisualChoice? choice) => MobileFormHelpers.Select(IconChoices, choice?.Key);

    [RelayCommand]
    private void SelectColor(MobileVisualChoice? choice) => MobileFormHelpers.Select(ColorChoices, choice?.Key);

    /// <summary>Loads the funds and, when an id is given, the goal to edit.</summary>
    public async Task LoadAsync(long? goalId, CancellationToken ct = default)
    {
        // Zero, negative or null ids all mean "new goal".
        _goalId = goalId is > 0 ? goalId : null;
        await RunAsync(async () =>
        {
            var capital = await _loadModuleList.ExecuteAsync("capital", ct);
            // The "no fund" entry is always first, so Funds[0] is the default and the fallback
            // when a goal's fund is no longer listed.
            Funds = new[] { MobileFormCatalog.NoneFunding }
                .Concat(capital.CapitalFundTemplates.Select(f => new MobilePickerItem { Id = f.Id, Name = f.Name }))
                .ToList();
            SelectedFund = Funds[0];
            // New goal: only the fund list is needed, and the rest of the form keeps its defaults.
            if (_goalId is not { } id)
                return;

            var goal = (await _loadModuleList.ExecuteAsync("goals", ct)).GoalCards.FirstOrDefault(g => g.Id == id);
            // An unknown id leaves the form in its new-goal state with an error; _goalId still
            // holds the id, so archive/restore/delete would act on it.
            if (goal is null)
            {
                ErrorMessage = GalnovexLocale.T("goalForm.notFound", "No se encontró el objetivo.");
                return;
            }

            PageTitle = GalnovexLocale.T("goalForm.edit", "Editar objetivo");
            SaveButtonText = GalnovexLocale.T("goalForm.save", "Guardar cambios");
            Title = goal.Title;
            Description = goal.Description;
            TargetText = MobileFormHelpers.Amount(goal.TargetAmount);
            CurrentText = MobileFormHelpers.Amount(goal.CurrentAmount);
            SelectedCurrency = MobileFormHelpers.Find(Currencies, goal.Currency);
            // An archived goal is shown with the "active" status, since archiving is tracked apart
            // from the status key.
            SelectedStatus = MobileFormHelpers.Find(Statuses, goal.IsArchived ? "active" : goal.StatusKey);
            SelectedFund = Funds.FirstOrDefault(f => f.Id == goal.CapitalFundId) ?? Funds[0];
            FundShareText = MobileFormHelpers.Amount(goal.FundSharePercentage);
            FundSummaryLabel = goal.FundShareLabel;
            // A missing or unparsable date turns the target-date switch off and keeps the default
            // date of one year from today.
            HasTargetDate = DateTime.TryParse(goal.TargetDateIso, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date);
            if (HasTargetDate)
                TargetDate = date;
            MobileFormHelpers.Select(IconChoices, goal.Icon);
            MobileFormHelpers.Select(ColorChoices, goal.Color);
            // Exactly one of archive/restore is visible, chosen by the goal's archived flag.
            ShowArchive = !goal.IsArchived;
            ShowRestore = goal.IsArchived;
            ShowDelete = true;
        });
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        await RunAsync(async () =>
        {
            // Amount fields go through ParseAmount as typed. A fund id of zero or less, or no
            // selection, becomes "no fund". The status and currency codes come from the picker
            // items' Subtitle, with "COP" and "active" as fallbacks.
            var data = new GoalWriteData(
                Title,
                Description,
                MobileFormHelpers.ParseAmount(TargetText),
                MobileFormHelpers.ParseAmount(CurrentText),
                SelectedCurrency?.Subtitle ?? "COP",
                HasTargetDate ? TargetDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
                SelectedStatus?.Subtitle ?? "active",
                SelectedFund is { Id: > 0 } fund ? fund.Id : null,
                MobileFormHelpers.ParseAmount(FundShareText),
                ColorChoices.FirstOrDefault(c => c.IsSelected)?.Key,
                IconChoices.FirstOrDefault(c => c.IsSelected)?.Key);
            // Keeping the returned id turns the next save into an update and enables the
            // archive/restore/delete commands.
            _goalId = await _saveGoal.ExecuteAsync(_goalId, data, await _ledgerUserId.ResolveAsync());
            SuccessMessage = GalnovexLocale.T("goalForm.saved", "Objetivo guardado.");
            PageTitle = GalnovexLocale.T("goalForm.edit", "Editar objetivo");
            SaveButtonText = GalnovexLocale.T("goalForm.save", "Guardar cambios");
            ShowDelete = true;
            // After a create, ShowRestore is still false, so the archive button appears. After an
            // edit of an archived goal, restore stays and archive stays hidden.
            ShowArchive = !ShowRestore;
        }, b => IsSaving = b);
    }

    [RelayCommand]
    private Task ArchiveAsync() => RunAsync(id => _saveGoal.ArchiveAsync(id), archived: true,
        GalnovexLocale.T("goalForm.archived", "Objetivo archivado."));

    [RelayCommand]
    private Task RestoreAsync() => RunAsync(id => _saveGoal.RestoreAsync(id), archived: false,
        GalnovexLocale.T("goalForm.restored", "Objetivo restaurado."));

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // Delete reuses the archive bookkeeping with archived false, and the line below then hides
        // all three buttons.
        await RunAsync(id => _saveGoal.DeleteAsync(id), archived: false,
            GalnovexLocale.T("goalForm.deleted", "Objetivo eliminado."));
        // Only hides the management buttons when no error message is present after the call.
        if (ErrorMessage is null)
            ShowArchive = ShowRestore = ShowDelete = false;
    }

    /// <summary>
    /// Shared path for archive, restore and delete. It silently does nothing until the goal has an
    /// id. When the action completes, the archived flag decides which of archive/restore is shown.
    /// </summary>
    private async Task RunAsync(Func<long, Task> action, bool archived, string message)
    {
        if (_goalId is not { } id)
            return;
        await RunAsync(async () =>
        {
            await action(id);
            ShowArchive = !archived;
            ShowRestore = archived;
            SuccessMessage = message;
        }, b => IsSaving = b);
    }
}
