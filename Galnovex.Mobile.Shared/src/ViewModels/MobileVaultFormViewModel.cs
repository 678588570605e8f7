/*
 * Backs a form that creates or edits one money vault and then archives, restores or deletes it.
 * LoadAsync fills the fund options from the "capital" module list and, when given a positive id,
 * copies the matching vault from the board into the bound properties. SaveAsync gathers those
 * properties into write data, passes it through MoneyVaultWriteRules.Normalize, and then updates
 * or creates the vault. _vaultId is the state shared by every command: archive, restore and delete
 * do nothing until it is set, and delete clears it. Remote work runs through RunAsync, so a thrown
 * exception becomes ErrorMessage; saves and toggles raise IsSaving instead of IsLoading.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Money vault form: create or edit a vault (SaveMoneyVault), archive or restore, delete.</summary>
public sealed partial class MobileVaultFormViewModel : MobileViewModelBase
{
    private readonly LoadMoneyVaultsBoard _loadBoard;
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveMoneyVault _saveMoneyVault;
    private readonly ToggleMoneyVaultArchive _toggleArchive;
    private readonly DeleteMoneyVault _deleteMoneyVault;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Null means the form is in create mode. LoadAsync, a successful create, and delete set or
    /// clear it.
    /// </summary>
    private long? _vaultId;
    /// <summary>
    /// SaveAsync sends this as the vault's SortOrder. LoadAsync sets it either from the edited
    /// vault or as one past the board's highest value.
    /// </summary>
    private int _sortOrder;

    /// <summary>
    /// These are the create-mode labels. A successful edit load or save switches both to their edit
    /// wording.
    /// </summary>
    [ObservableProperty] private string pageTitle = GalnovexLocale.T("vaultForm.new", "Nueva bóveda");
    [ObservableProperty] private string saveButtonLabel = GalnovexLocale.T("vaultForm.create", "Crear bóveda");
    [ObservableProperty] private string name = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private string targetText = "";
    [ObservableProperty] private string autoPercentText = "";
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private MobilePickerItem? selectedPriority;
    [ObservableProperty] private MobilePickerItem? selectedStatus;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> fundOptions = [];
    [ObservableProperty] private bool showFundSection;
    [ObservableProperty] private bool showArchive;
    [ObservableProperty] private bool showRestore;
    [ObservableProperty] private bool showDelete;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileVaultFormViewModel(
        LoadMoneyVaultsBoard loadBoard,
        LoadModuleList loadModuleList,
        SaveMoneyVault saveMoneyVault,
        ToggleMoneyVaultArchive toggleArchive,
        DeleteMoneyVault deleteMoneyVault,
        ILedgerUserId ledgerUserId)
    {
        _loadBoard = loadBoard;
        _loadModuleList = loadModuleList;
        _saveMoneyVault = saveMoneyVault;
        _toggleArchive = toggleArchive;
        _deleteMoneyVault = deleteMoneyVault;
        _ledgerUserId = ledgerUserId;
        // The defaults are the first currency, the second priority and the first status. This
        // needs Currencies to be non-empty and Priorities to hold at least two entries.
        SelectedCurrency = Currencies[0];
        SelectedPriority = Priorities[1];
        SelectedStatus = Statuses[0];
        MobileFormHelpers.Select(IconChoices, "landmark");
        MobileFormHelpers.Select(ColorChoices, MobileFormHelpers.Colors[0]);
    }

    /// <summary>
    /// Each currency's code goes in Subtitle, which SaveAsync sends as the vault's currency.
    /// </summary>
    public IReadOnlyList<MobilePickerItem> Currencies { get; } =
        MoneyVaultsBoardReadModel.DefaultCurrencies.Select(c => new MobilePickerItem { Name = c.Label, Subtitle = c.Code }).ToList();

    public IReadOnlyList<MobilePickerItem> Priorities => MobileFormHelpers.Priorities;

    public IReadOnlyList<MobilePickerItem> Statuses { get; } =
    [
        MobileFormHelpers.Pick("active", "vaultForm.status.active", "Activa"),
        MobileFormHelpers.Pick("archived", "vaultForm.status.archived", "Archivada"),
    ];

    public IReadOnlyList<MobileVisualChoice> IconChoices { get; } = MobileFormCatalog.IconSwatches(MoneyVaultsBoardReadModel.DefaultIcons);
    public IReadOnlyList<MobileVisualChoice> ColorChoices { get; } = MobileFormCatalog.ColorSwatches(MobileFormHelpers.Colors);
    /// <summary>
    /// Rows left without a selected fund are dropped when the form is saved.
    /// </summary>
    public ObservableCollection<MobileVaultFundAllocationItem> FundAllocations { get; } = [];

    [RelayCommand]
    private void SelectIcon(MobileVisualChoice? choice) => MobileFormHelpers.Select(IconChoices, choice?.Key);

    [RelayCommand]
    private void SelectColor(MobileVisualChoice? choice) => MobileFormHelpers.Select(ColorChoices, choice?.Key);

    [RelayCommand]
    private void AddFundRow() => FundAllocations.Add(new MobileVaultFundAllocationItem());

    [RelayCommand]
    private void RemoveFundRow(MobileVaultFundAllocationItem? row)
    {
        if (row is not null)
            FundAllocations.Remove(row);
    }

    /// <summary>Loads the fund options and, when an id is given, the vault to edit.</summary>
    public async Task LoadAsync(long? vaultId, CancellationToken ct = default)
    {
        // A null, zero or negative id means create mode. For example, LoadAsync(0) leaves _vaultId
        // null.
        _vaultId = vaultId is > 0 ? vaultId : null;
        await RunAsync(async () =>
        {
            // Only active capital fund templates become options. The fund section is shown only
            // when at least one exists, and Normalize also receives that flag.
            var capital = await _loadModuleList.ExecuteAsync("capital", ct);
            FundOptions = capital.CapitalFundTemplates.Where(f => f.IsActive)
                .Select(f => new MobilePickerItem { Id = f.Id, Name = f.Name }).ToList();
            ShowFundSection = FundOptions.Count > 0;
            // The filter is "all" so that an archived vault can still be opened for editing.
            var board = await _loadBoard.ExecuteAsync(filter: "all", cancellationToken: ct);
            // In create mode only the sort order is set. For example, vaults with sort orders 0, 3
            // and 5 give 6, and an empty board gives 0.
            if (_vaultId is not { } id)
            {
                // A new vault goes last, so moving vaults up or down has distinct positions to swap.
                _sortOrder = board.AllVaults.Select(v => v.SortOrder + 1).DefaultIfEmpty(0).Max();
                return;
            }

            // AllVaults is searched before Vaults, and the first vault with the id wins.
            var vault = board.AllVaults.Concat(board.Vaults).FirstOrDefault(v => v.Id == id);
            if (vault is null)
            {
                // The rest of the load is skipped, so the form keeps its create-mode labels and
                // defaults.
                ErrorMessage = GalnovexLocale.T("vaultForm.notFound", "No se encontró la bóveda.");
                return;
            }

            PageTitle = GalnovexLocale.T("vaultForm.edit", "Editar bóveda");
            SaveButtonLabel = GalnovexLocale.T("vaultForm.save", "Guardar cambios");
            Name = vault.Name;
            Description = vault.Description ?? "";
            TargetText = vault.TargetAmount is { } target ? MobileFormHelpers.Amount(target) : "";
            AutoPercentText = vault.AutomaticPercentage is { } pct ? MobileFormHelpers.Amount(pct) : "";
            SelectedCurrency = MobileFormHelpers.Find(Currencies, vault.Currency);
            SelectedPriority = MobileFormHelpers.Find(Priorities, vault.Priority);
            SelectedStatus = MobileFormHelpers.Find(Statuses, vault.IsArchived ? "archived" : "active");
            _sortOrder = vault.SortOrder;
            MobileFormHelpers.Select(IconChoices, vault.Icon);
            MobileFormHelpers.Select(ColorChoices, vault.Color);
            // The rows are cleared first so that loading twice does not duplicate the linked
            // funds.
            FundAllocations.Clear();
            foreach (var link in vault.LinkedFunds)
            {
                // A linked fund that is not among the active options gets a null SelectedFund, so
                // SaveAsync leaves that row out.
                FundAllocations.Add(new MobileVaultFundAllocationItem
                {
                    SelectedFund = FundOptions.FirstOrDefault(f => f.Id == link.FundId),
                    SharePercentText = MobileFormHelpers.Amount(link.SharePercent),
                });
            }

            // Only edit mode shows delete, together with whichever of archive or restore fits the
            // vault's current state.
            ShowArchive = !vault.IsArchived;
            ShowRestore = vault.IsArchived;
            ShowDelete = true;
        });
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        // The name check runs before RunAsync, so a missing name never raises IsSaving.
        if (string.IsNullOrWhiteSpace(Name))
        {
            ErrorMessage = GalnovexLocale.T("vaultForm.nameRequired", "Indica el nombre de la bóveda.");
            return;
        }

        await RunAsync(async () =>
        {
            // Parsed values of zero or below are sent as null. For example, a target of "0" stores
            // no target.
            var target = MobileFormHelpers.ParseAmount(TargetText);
            var auto = MobileFormHelpers.ParseAmount(AutoPercentText);
            var data = MoneyVaultWriteRules.Normalize(new MoneyVaultWriteData
            {
                Name = Name.Trim(),
                Description = string.IsNullOrWhiteSpace(Description) ? null : Description,
                Icon = IconChoices.FirstOrDefault(c => c.IsSelected)?.Key ?? "landmark",
                Color = ColorChoices.FirstOrDefault(c => c.IsSelected)?.Key ?? MobileFormHelpers.Colors[0],
                TargetAmount = target > 0 ? target : null,
                Currency = SelectedCurrency?.Subtitle ?? "COP",
                AutomaticPercentage = auto > 0 ? auto : null,
                Status = SelectedStatus?.Subtitle ?? "active",
                Priority = SelectedPriority?.Subtitle ?? "medium",
                SortOrder = _sortOrder,
                FundAllocations = FundAllocations
                    .Where(a => a.SelectedFund is not null)
                    .Select(a => new VaultFundAllocationWrite
                    {
                        CapitalFundId = a.SelectedFund!.Id,
                        SharePercentage = MobileFormHelpers.ParseAmount(a.SharePercentText),
                    })
                    .ToList(),
            }, ShowFundSection);
            var userId = await _ledgerUserId.ResolveAsync();
            // The id returned by a create is kept, so a second tap on save updates that vault
            // instead of creating another.
            if (_vaultId is { } id)
                await _saveMoneyVault.UpdateAsync(userId, id, data);
            else
                _vaultId = await _saveMoneyVault.CreateAsync(userId, data);
            SuccessMessage = GalnovexLocale.T("vaultForm.saved", "Bóveda guardada.");
            PageTitle = GalnovexLocale.T("vaultForm.edit", "Editar bóveda");
            SaveButtonLabel = GalnovexLocale.T("vaultForm.save", "Guardar cambios");
            ShowDelete = true;
            // Archive visibility follows the last load or toggle through ShowRestore, not the
            // status picked in the form.
            ShowArchive = !ShowRestore;
        }, b => IsSaving = b);
    }

    [RelayCommand]
    private Task ArchiveAsync() => ToggleAsync(archived: true);

    [RelayCommand]
    private Task RestoreAsync() => ToggleAsync(archived: false);

    /// <summary>
    /// The use case receives only the id. The archived argument only decides which button, status
    /// and message the form shows afterwards.
    /// </summary>
    private async Task ToggleAsync(bool archived)
    {
        if (_vaultId is not { } id)
            return;
        await RunAsync(async () =>
        {
            await _toggleArchive.ExecuteAsync(await _ledgerUserId.ResolveAsync(), id);
            ShowArchive = !archived;
            ShowRestore = archived;
            SelectedStatus = MobileFormHelpers.Find(Statuses, archived ? "archived" : "active");
            SuccessMessage = archived
                ? GalnovexLocale.T("vaultForm.archived", "Bóveda archivada.")
                : GalnovexLocale.T("vaultForm.restored", "Bóveda restaurada.");
        }, b => IsSaving = b);
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (_vaultId is not { } id)
            return;
        await RunAsync(async () =>
        {
            await _deleteMoneyVault.ExecuteAsync(await _ledgerUserId.ResolveAsync(), id);
            // With the id cleared, the archive, restore and delete commands return early, and a
            // further save creates a new vault from the fields still on screen.
            _vaultId = null;
            ShowArchive = ShowRestore = ShowDelete = false;
            SuccessMessage = GalnovexLocale.T("vaultForm.deleted", "Bóveda eliminada.");
        }, b => IsSaving = b);
    }
}
