/*
 * Drives the asset create-and-edit form. LoadAsync fills the type and fund pickers from the module
 * lists and, when EditingId is positive, copies that asset into the fields. SaveAsync validates
 * the fields, sends them and stores the returned id, so a new asset switches to edit mode. The
 * archive and delete commands act on EditingId, and SetArchived keeps _isArchived and the button
 * states in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Creates or edits an asset. Types, funds and the edited asset come from <see cref="LoadModuleList"/>;
/// writes go through <see cref="SaveAsset"/>, <see cref="ToggleAssetArchive"/> and <see cref="DeleteAsset"/>.
/// </summary>
public sealed partial class MobileAssetFormViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveAsset _save;
    private readonly ToggleAssetArchive _toggleArchive;
    private readonly DeleteAsset _delete;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Tracks the archive state for the button label; ArchiveAsync flips it locally instead of
    /// reloading the asset.
    /// </summary>
    private bool _isArchived;

    /// <summary>
    /// An EditingId of 0 or less means a new asset; a positive value is the asset being edited.
    /// </summary>
    [ObservableProperty] private long editingId;
    [ObservableProperty] private string pageTitle = MobileViewModelUiStrings.NewAssetTitle;
    [ObservableProperty] private string name = "";
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> assetTypes = [];
    [ObservableProperty] private MobilePickerItem? selectedType;
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> funds = [];
    [ObservableProperty] private MobilePickerItem? selectedFund;
    [ObservableProperty] private string currentValueText = "";
    [ObservableProperty] private string purchaseValueText = "";
    [ObservableProperty] private DateTime purchaseDate = DateTime.Today;
    [ObservableProperty] private bool producesIncome;
    [ObservableProperty] private string monthlyIncomeText = "";
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private string archiveButtonText = GalnovexLocale.T("mobile.assetForm.archive", "Archivar");
    [ObservableProperty] private bool showArchive;
    [ObservableProperty] private bool showDelete;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public string SaveButtonText => MobileViewModelUiStrings.SaveAssetButton;
    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesIncome;

    public MobileAssetFormViewModel(LoadModuleList loadModuleList, SaveAsset save, ToggleAssetArchive toggleArchive, DeleteAsset delete,
        ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _save = save;
        _toggleArchive = toggleArchive;
        _delete = delete;
        _ledgerUserId = ledgerUserId;
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        var types = await _loadModuleList.ExecuteAsync("asset-types", ct);
        // Active type cards are used when any exist, with their LegacyKey as Subtitle. Otherwise
        // the plain rows are used with Subtitle "other". Save sends the Subtitle as the type key.
        AssetTypes = types.AssetTypeCards.Count > 0
            ? types.AssetTypeCards.Where(t => t.IsActive).Select(t => new MobilePickerItem { Id = t.Id, Name = t.Name, Subtitle = t.LegacyKey }).ToList()
            : types.Rows.Select(r => new MobilePickerItem { Id = r.Id, Name = r.Primary, Subtitle = "other" }).ToList();
        var funds = await _loadModuleList.ExecuteAsync("funds", ct);
        // NoneFunding is always the first item, so Funds[0] is safe to use as the fallback below.
        Funds = [MobileFormCatalog.NoneFunding, .. funds.CapitalFundCards.Where(f => !f.IsArchived).Select(f => new MobilePickerItem { Id = f.Id, Name = f.Name })];
        // A reload keeps the previously chosen fund by id; if that fund is gone, it falls back to
        // no funding.
        SelectedFund = Funds.FirstOrDefault(f => f.Id == SelectedFund?.Id) ?? Funds[0];
        // The type is matched by id again because the picker list was replaced; it becomes null if
        // the type is no longer active.
        SelectedType = AssetTypes.FirstOrDefault(t => t.Id == SelectedType?.Id);
        SelectedCurrency ??= Currencies[0];
        if (EditingId <= 0)
            return;
        // The asset being edited is looked up in the full asset list, and a missing id stops the
        // load with an error.
        var asset = (await _loadModuleList.ExecuteAsync("asset-items", ct)).AssetCards.FirstOrDefault(a => a.Id == EditingId)
            ?? throw new InvalidOperationException(MobileViewModelUiStrings.AssetNotFound);
        PageTitle = MobileViewModelUiStrings.EditAssetTitle;
        Name = asset.Name;
        SelectedType = AssetTypes.FirstOrDefault(t => t.Id == asset.AssetTypeId);
        // The currency is matched by name; an unknown code keeps the current selection.
        SelectedCurrency = Currencies.FirstOrDefault(c => c.Name == asset.Currency) ?? SelectedCurrency;
        SelectedFund = Funds.FirstOrDefault(f => f.Id == asset.CapitalFundId) ?? Funds[0];
        // The "0.##" format drops trailing zeros: 1500 shows "1500" and 1500.5 shows "1500.5".
        CurrentValueText = asset.CurrentValue.ToString("0.##");
        PurchaseValueText = asset.PurchaseValue?.ToString("0.##") ?? "";
        // An unparseable date leaves PurchaseDate unchanged.
        if (DateTime.TryParse(asset.PurchaseDateIso, out var bought))
            PurchaseDate = bought;
        ProducesIncome = asset.ProducesIncome;
        MonthlyIncomeText = asset.MonthlyIncome?.ToString("0.##") ?? "";
        Notes = asset.Notes ?? "";
        SetArchived(asset.IsArchived);
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        if (string.IsNullOrWhiteSpace(Name))
            throw new InvalidOperationException(MobileViewModelUiStrings.AssetNameRequired);
        if (SelectedType is null)
            throw new InvalidOperationException(MobileViewModelUiStrings.AssetTypeRequired);
        // A blank, unparseable or negative current value stops the save.
        if (!MobileMoneyFormatter.TryParseAmount(CurrentValueText, out var value) || value < 0)
            throw new InvalidOperationException(MobileViewModelUiStrings.AssetValueRequired);
        // Optional turns bad input into null. Monthly income is sent only when ProducesIncome is
        // set. A fund id of 0 or less, such as no funding, is sent as null.
        var data = new AssetWriteData(
            Name.Trim(), SelectedType.Subtitle ?? "other", value, Optional(PurchaseValueText),
            SelectedCurrency?.Name ?? "COP", ProducesIncome, ProducesIncome ? Optional(MonthlyIncomeText) : null,
            SelectedFund is { Id: > 0 } fund ? fund.Id : null, SelectedType.Id, Notes.Trim(), DateOnly.FromDateTime(PurchaseDate));
        var isEdit = EditingId > 0;
        // Create passes a null id. The returned id is kept, so the next save edits this asset
        // instead of creating another.
        EditingId = await _save.ExecuteAsync(isEdit ? EditingId : null, data, await _ledgerUserId.ResolveAsync(ct), ct);
        SuccessMessage = isEdit ? MobileViewModelUiStrings.AssetUpdated : MobileViewModelUiStrings.AssetCreated;
        // After a create, the form becomes an edit form and shows the archive and delete buttons.
        if (!isEdit)
        {
            PageTitle = MobileViewModelUiStrings.EditAssetTitle;
            SetArchived(false);
        }
    }, b => IsSaving = b);

    [RelayCommand]
    private Task ArchiveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        await _toggleArchive.ExecuteAsync(EditingId, ct: ct);
        // The local flag is flipped after the toggle call returns, and the message is chosen from
        // the new state.
        SetArchived(!_isArchived);
        SuccessMessage = _isArchived ? MobileViewModelUiStrings.AssetArchived : MobileViewModelUiStrings.AssetRestored;
    }, b => IsSaving = b);

    [RelayCommand]
    private Task DeleteAsync(CancellationToken ct) => RunAsync(async () =>
    {
        await _delete.ExecuteAsync(EditingId, ct: ct);
        // Resetting the id makes a later save create a new asset, and hiding the buttons stops
        // further actions on the deleted one.
        EditingId = 0;
        ShowArchive = ShowDelete = false;
        SuccessMessage = MobileViewModelUiStrings.AssetDeleted;
    }, b => IsSaving = b);

    /// <summary>
    /// Both buttons are shown whenever an asset exists; only the label depends on the archive
    /// state.
    /// </summary>
    private void SetArchived(bool archived)
    {
        _isArchived = archived;
        ShowArchive = ShowDelete = true;
        ArchiveButtonText = archived ? GalnovexLocale.T("mobile.assetForm.restore", "Restaurar") : GalnovexLocale.T("mobile.assetForm.archive", "Archivar");
    }

    /// <summary>
    /// Invalid or negative text becomes null, so "-5" sends no value.
    /// </summary>
    private static decimal? Optional(string text) =>
        MobileMoneyFormatter.TryParseAmount(text, out var v) && v >= 0 ? v : null;
}
