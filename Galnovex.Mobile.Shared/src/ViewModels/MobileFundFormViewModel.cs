/*
 * Edits one capital fund. LoadAsync lists the unarchived goals and, for an edit, copies the stored
 * fund into the fields and decides whether archive or restore is offered. SaveAsync writes the
 * fields back with the sort order and purpose id kept from the load, then stores the returned id
 * in _fundId. Archive, delete and restore go through a private RunAsync overload that needs that
 * id, so on a form that has never been saved they do nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Capital fund form: create or edit a fund, archive (soft delete), restore.</summary>
public sealed partial class MobileFundFormViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveCapitalFund _saveCapitalFund;
    private readonly DeleteCapitalFund _deleteCapitalFund;
    private readonly RestoreCapitalFund _restoreCapitalFund;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Null until a fund is loaded or first saved; the archive, delete and restore commands act
    /// only when it has a value.
    /// </summary>
    private long? _fundId;
    /// <summary>
    /// Sort order and purpose are not edited here: they are carried from the loaded fund into the
    /// save, and are 0 and null for a new fund.
    /// </summary>
    private int _sortOrder;
    private long? _purposeId;

    [ObservableProperty] private string pageTitle = GalnovexLocale.T("fundForm.new", "Nuevo fondo");
    [ObservableProperty] private string name = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private string percentText = "0";
    [ObservableProperty] private MobilePickerItem? selectedStatus;
    [ObservableProperty] private MobilePickerItem? selectedPriority;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> goals = [];
    [ObservableProperty] private MobilePickerItem? selectedGoal;
    [ObservableProperty] private bool allowsAutomaticAssignments = true;
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private bool showArchive;
    [ObservableProperty] private bool showRestore;
    [ObservableProperty] private bool showDelete;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileFundFormViewModel(
        LoadModuleList loadModuleList,
        SaveCapitalFund saveCapitalFund,
        DeleteCapitalFund deleteCapitalFund,
        RestoreCapitalFund restoreCapitalFund,
        ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _saveCapitalFund = saveCapitalFund;
        _deleteCapitalFund = deleteCapitalFund;
        _restoreCapitalFund = restoreCapitalFund;
        _ledgerUserId = ledgerUserId;
        SelectedStatus = Statuses[0];
        // Index 1 of the shared priorities is "medium"; the icon starts on "wallet" and the color
        // on the first swatch color.
        SelectedPriority = Priorities[1];
        MobileFormHelpers.Select(IconChoices, "wallet");
        MobileFormHelpers.Select(ColorChoices, MobileFormHelpers.Colors[0]);
    }

    public IReadOnlyList<MobilePickerItem> Statuses { get; } =
    [
        MobileFormHelpers.Pick("active", "form.status.active", "Activo"),
        MobileFormHelpers.Pick("inactive", "form.status.inactive", "Inactivo"),
    ];

    public IReadOnlyList<MobilePickerItem> Priorities => MobileFormHelpers.Priorities;
    public IReadOnlyList<MobileVisualChoice> IconChoices { get; } = MobileFormCatalog.IconSwatches(MobileFormHelpers.Icons);
    public IReadOnlyList<MobileVisualChoice> ColorChoices { get; } = MobileFormCatalog.ColorSwatches(MobileFormHelpers.Colors);

    [RelayCommand]
    private void SelectIcon(MobileVisualChoice? choice) => MobileFormHelpers.Select(IconChoices, choice?.Key);

    [RelayCommand]
    private void SelectColor(MobileVisualChoice? choice) => MobileFormHelpers.Select(ColorChoices, choice?.Key);

    /// <summary>Loads the goals and, when an id is given, the fund to edit.</summary>
    public async Task LoadAsync(long? fundId, CancellationToken ct = default)
    {
        // Null, zero and negative ids all mean a new fund.
        _fundId = fundId is > 0 ? fundId : null;
        await RunAsync(async () =>
        {
            var goalsModel = await _loadModuleList.ExecuteAsync("goals", ct);
            // The none goal comes first and archived goals are left out; each load resets the
            // choice to none before an edit picks the fund's goal.
            Goals = new[] { MobileFormCatalog.NoneGoal }
                .Concat(goalsModel.GoalCards.Where(g => !g.IsArchived).Select(g => new MobilePickerItem { Id = g.Id, Name = g.Title }))
                .ToList();
            SelectedGoal = Goals[0];
            if (_fundId is not { } id)
                return;

            var fund = await _loadModuleList.ExecuteCapitalFundFormAsync(id, ct);
            if (fund is null)
            {
                ErrorMessage = GalnovexLocale.T("fundForm.notFound", "No se encontró el fondo.");
                return;
            }

            PageTitle = GalnovexLocale.T("fundForm.edit", "Editar fondo");
            Name = fund.Name;
            Description = fund.Description;
            PercentText = MobileFormHelpers.Amount(fund.DefaultPercentage);
            _sortOrder = fund.SortOrder;
            _purposeId = fund.FinancialPurposeId;
            Notes = fund.Notes;
            AllowsAutomaticAssignments = fund.AllowsAutomaticAssignments;
            MobileFormHelpers.Select(IconChoices, fund.Icon);
            MobileFormHelpers.Select(ColorChoices, fund.Color);
            // Find matches the stored priority against either its key or its label, ignoring case.
            SelectedPriority = MobileFormHelpers.Find(Priorities, fund.Priority) ?? Priorities[1];
            // The status picker has only active and inactive; any stored status other than
            // "inactive", archived included, selects active.
            SelectedStatus = fund.Status == "inactive" ? Statuses[1] : Statuses[0];
            SelectedGoal = Goals.FirstOrDefault(g => g.Id == fund.PrimaryGoalId) ?? Goals[0];
            // Deleting a fund archives it (DeleteCapitalFund), so "archived" is what Restore undoes.
            var archived = fund.Status == "archived";
            ShowArchive = !archived;
            ShowRestore = archived;
            // Delete is shown for every loaded fund, whatever its status.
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
            // Unselected pickers and swatches fall back to the defaults the constructor sets, and
            // an unreadable percent becomes 0.
            var data = new CapitalFundWriteData(
                Name,
                Description ?? "",
                IconChoices.FirstOrDefault(c => c.IsSelected)?.Key ?? "wallet",
                ColorChoices.FirstOrDefault(c => c.IsSelected)?.Key ?? MobileFormHelpers.Colors[0],
                SelectedStatus?.Subtitle ?? "active",
                SelectedPriority?.Subtitle ?? "medium",
                MobileFormHelpers.ParseAmount(PercentText),
                _purposeId,
                SelectedGoal is { Id: > 0 } goal ? goal.Id : null,
                _sortOrder,
                Notes ?? "",
                AllowsAutomaticAssignments);
            // The id returned by the save becomes _fundId, so the next save and the archive
            // commands target this fund.
            _fundId = await _saveCapitalFund.ExecuteAsync(_fundId, data, await _ledgerUserId.ResolveAsync());
            SuccessMessage = GalnovexLocale.T("fundForm.saved", "Fondo guardado.");
            PageTitle = GalnovexLocale.T("fundForm.edit", "Editar fondo");
            ShowDelete = true;
            // After a save, archive is offered unless restore is showing: a new fund gets archive
            // and an archived one keeps restore.
            ShowArchive = !ShowRestore;
        }, b => IsSaving = b);
    }

    [RelayCommand]
    private Task ArchiveAsync() => RunAsync(id => _deleteCapitalFund.ExecuteAsync(id), archived: true,
        GalnovexLocale.T("fundForm.archived", "Fondo archivado."));

    [RelayCommand]
    private Task DeleteAsync() => RunAsync(id => _deleteCapitalFund.ExecuteAsync(id), archived: true,
        GalnovexLocale.T("fundForm.deleted", "Fondo eliminado."));

    [RelayCommand]
    private Task RestoreAsync() => RunAsync(id => _restoreCapitalFund.ExecuteAsync(id), archived: false,
        GalnovexLocale.T("fundForm.restored", "Fondo restaurado."));

    /// <summary>
    /// Overloads the base RunAsync. Without an id it returns at once; otherwise it runs the action
    /// with IsSaving toggled and then flips the archive and restore flags to the new state, so
    /// archived true hides archive and shows restore.
    /// </summary>
    private async Task RunAsync(Func<long, Task> action, bool archived, string message)
    {
        if (_fundId is not { } id)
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
