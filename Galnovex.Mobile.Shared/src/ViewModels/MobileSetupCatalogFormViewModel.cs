/*
 * One form creates or edits an entry in any of several setup catalogs. Kind turns CatalogKey into
 * an internal kind, and LoadAsync uses it to decide which fields and statuses the page shows and
 * to fill default picks. For a positive ItemId, LoadAsync also reads the entry from the matching
 * store into the properties. SaveAsync reads the same properties back, sends them to the writer
 * for that kind, and writes the resulting id into ItemId, so a second save edits rather than
 * creates. Icon and color are kept as an IsSelected flag on the choice lists rather than in a
 * selected property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Creates or edits one entry of a setup catalog (origins, payment methods, suppliers, purposes,
/// asset types, expense categories, income sources). <see cref="CatalogKey"/> picks the fields shown; writes go
/// through <see cref="SaveSetupCatalog"/>, <see cref="SaveAssetType"/>, <see cref="SaveExpenseCatalog"/> or,
/// for income sources, the engine.
/// </summary>
public sealed partial class MobileSetupCatalogFormViewModel : MobileViewModelBase
{
    private readonly SaveSetupCatalog _catalog;
    private readonly SaveAssetType _assetTypes;
    private readonly SaveExpenseCatalog _categories;
    /// <summary>
    /// Used only for reading: asset types and expense categories are loaded from module lists
    /// rather than by id.
    /// </summary>
    private readonly LoadModuleList _loadModuleList;
    private readonly IFinancialEngine _engine;
    private readonly ILedgerUserId _ledgerUserId;

    [ObservableProperty] private string pageTitle = "";
    [ObservableProperty] private string eyebrow = MobileModuleUiStrings.ConfigFinanceEyebrow;
    [ObservableProperty] private string name = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private string phone = "";
    [ObservableProperty] private string email = "";
    /// <summary>
    /// Kept as text for the entry field; SaveAsync parses it and uses 0 when it is not a whole
    /// number.
    /// </summary>
    [ObservableProperty] private string sortOrderText = "0";
    [ObservableProperty] private bool isActive = true;
    [ObservableProperty] private bool generatesIncome;
    [ObservableProperty] private bool includesInNetWorth = true;
    [ObservableProperty] private bool isDepreciable;
    [ObservableProperty] private bool isLiquid;
    [ObservableProperty] private MobilePickerItem? selectedOriginType;
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private MobilePickerItem? selectedPaymentType;
    [ObservableProperty] private MobilePickerItem? selectedSupplierType;
    [ObservableProperty] private MobilePickerItem? selectedStatus;
    [ObservableProperty] private MobilePickerItem? selectedAssetCategory;
    [ObservableProperty] private bool showDescription;
    [ObservableProperty] private bool showNotes;
    [ObservableProperty] private bool showOriginFields;
    [ObservableProperty] private bool showPaymentFields;
    [ObservableProperty] private bool showSupplierFields;
    [ObservableProperty] private bool showIconColor;
    [ObservableProperty] private bool showStatusPicker;
    [ObservableProperty] private bool showActiveSwitch;
    [ObservableProperty] private bool showAssetFlags;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    /// <summary>Catalog being edited ("financial-origins", "payment-methods", "suppliers", "financial-purposes", "asset-types", "expense-categories", "income-sources").</summary>
    public string CatalogKey { get; set; } = "";

    /// <summary>Id of the entry being edited; 0 creates a new one.</summary>
    public long ItemId { get; set; }

    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesIncome;
    public IReadOnlyList<MobilePickerItem> OriginTypes { get; } = Options(("salary", "Salario"), ("business", "Negocio"), ("investment", "Inversión"), ("rent", "Renta"), ("other", "Otro"));
    public IReadOnlyList<MobilePickerItem> PaymentTypes { get; } = Options(("cash", "Efectivo"), ("bank", "Cuenta bancaria"), ("card", "Tarjeta"), ("wallet", "Billetera digital"), ("other", "Otro"));
    public IReadOnlyList<MobilePickerItem> SupplierTypes { get; } = Options(("company", "Empresa"), ("person", "Persona"));
    /// <summary>
    /// Replaced in LoadAsync with the subset allowed for the current kind.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> statusOptions = AllStatuses;

    /// <summary>Every status; suppliers keep active/inactive, payment methods and purposes active/archived (what their store saves).</summary>
    private static readonly IReadOnlyList<MobilePickerItem> AllStatuses = Options(("active", "Activo"), ("inactive", "Inactivo"), ("archived", "Archivado"));
    public IReadOnlyList<MobilePickerItem> AssetCategories { get; } =
    [
        new() { Id = 1, Name = MobileModuleUiStrings.FilterLiquidity, Subtitle = "liquidity" },
        new() { Id = 2, Name = MobileModuleUiStrings.FilterStocks, Subtitle = "stocks" },
        new() { Id = 3, Name = MobileModuleUiStrings.FilterBusiness, Subtitle = "business" },
        new() { Id = 4, Name = MobileModuleUiStrings.FilterRealEstate, Subtitle = "real_estate" },
        new() { Id = 5, Name = MobileModuleUiStrings.FilterVehicles, Subtitle = "vehicles" },
        new() { Id = 6, Name = MobileModuleUiStrings.FilterCrypto, Subtitle = "crypto" },
        new() { Id = 7, Name = MobileModuleUiStrings.FilterOthers, Subtitle = "others" },
    ];
    public IReadOnlyList<MobileVisualChoice> IconChoices { get; } =
        MobileFormCatalog.IconSwatches("credit-card", "wallet", "landmark", "coins", "briefcase", "target", "layers", "home", "car", "shield");
    public IReadOnlyList<MobileVisualChoice> ColorChoices { get; } =
        MobileFormCatalog.ColorSwatches("#6D5DF6", "#159A91", "#3B82F6", "#F59E0B", "#EF4444", "#EC4899", "#10B981", "#64748B");

    public MobileSetupCatalogFormViewModel(SaveSetupCatalog catalog, SaveAssetType assetTypes, SaveExpenseCatalog categories, LoadModuleList loadModuleList,
        IFinancialEngine engine, ILedgerUserId ledgerUserId)
    {
        _catalog = catalog;
        _assetTypes = assetTypes;
        _categories = categories;
        _loadModuleList = loadModuleList;
        _engine = engine;
        _ledgerUserId = ledgerUserId;
    }

    /// <summary>
    /// Case and surrounding spaces are ignored, so " Suppliers " gives "supplier". Both
    /// "expense-categories" and "categories" map to "category", and any other key gives an empty
    /// kind.
    /// </summary>
    private string Kind => CatalogKey.Trim().ToLowerInvariant() switch
    {
        "financial-origins" => "origin",
        "payment-methods" => "payment",
        "suppliers" => "supplier",
        "financial-purposes" => "purpose",
        "asset-types" => "asset-type",
        "expense-categories" or "categories" => "category",
        "income-sources" => "income-source",
        _ => "",
    };

    [RelayCommand]
    private void SelectIcon(MobileVisualChoice? choice) => Select(IconChoices, choice);

    [RelayCommand]
    private void SelectColor(MobileVisualChoice? choice) => Select(ColorChoices, choice);

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        var kind = Kind;
        // Description, icon and color appear for the same five kinds; notes appear only for
        // origins and suppliers.
        ShowDescription = kind is "payment" or "purpose" or "asset-type" or "category" or "income-source";
        ShowNotes = kind is "origin" or "supplier";
        ShowOriginFields = kind == "origin";
        ShowPaymentFields = kind == "payment";
        ShowSupplierFields = kind == "supplier";
        ShowIconColor = kind is "payment" or "purpose" or "asset-type" or "category" or "income-source";
        // The status picker and the active switch never show together: payment, supplier, purpose
        // and asset-type use a status, while origin, category and income-source use the switch.
        ShowStatusPicker = kind is "payment" or "supplier" or "purpose" or "asset-type";
        ShowActiveSwitch = kind is "origin" or "category" or "income-source";
        ShowAssetFlags = kind == "asset-type";
        PageTitle = ItemId > 0 ? CommonUiStrings.Edit : MobileModuleUiStrings.Create;
        // Set before the status default and before Fill, both of which pick from this list.
        StatusOptions = kind switch
        {
            "supplier" => [AllStatuses[0], AllStatuses[1]],
            "payment" or "purpose" => [AllStatuses[0], AllStatuses[2]],
            _ => AllStatuses,
        };
        // ??= keeps existing picks, so a reload does not overwrite choices already made. The
        // defaults are the last origin type and asset category and the first entry of the other
        // lists.
        SelectedOriginType ??= OriginTypes[^1];
        SelectedCurrency ??= Currencies[0];
        SelectedPaymentType ??= PaymentTypes[0];
        SelectedSupplierType ??= SupplierTypes[0];
        SelectedStatus ??= StatusOptions[0];
        SelectedAssetCategory ??= AssetCategories[^1];
        // Re-selecting the current icon and color, or the first when none is flagged, leaves
        // exactly one of each flagged.
        Select(IconChoices, IconChoices.FirstOrDefault(c => c.IsSelected) ?? IconChoices[0]);
        Select(ColorChoices, ColorChoices.FirstOrDefault(c => c.IsSelected) ?? ColorChoices[0]);
        // The check comes after the defaults, so an unsupported key still leaves the pickers
        // populated when the error is raised.
        if (kind.Length == 0)
            throw new InvalidOperationException(string.Format(MobileViewModelUiStrings.CatalogUnsupported, CatalogKey));
        // A zero or negative ItemId means create, so nothing is read.
        if (ItemId <= 0)
            return;
        switch (kind)
        {
            case "origin":
                var o = await _catalog.GetFinancialOriginAsync(ItemId, cancellationToken: ct);
                // Origins have no description, icon, color or status in this form; their active
                // state comes from IsArchived instead.
                Fill(o.Name, "", o.Notes, null, null, null);
                SelectedOriginType = Pick(OriginTypes, o.Type, true);
                // Currencies are matched by Name, the same value SaveAsync sends, and an unknown
                // code keeps the current pick.
                SelectedCurrency = Currencies.FirstOrDefault(c => c.Name == o.Currency) ?? SelectedCurrency;
                IsActive = !o.IsArchived;
                break;
            case "payment":
                var p = await _catalog.GetPaymentMethodAsync(ItemId, cancellationToken: ct);
                Fill(p.Name, p.Description, null, p.Icon, p.Color, p.Status);
                SelectedPaymentType = Pick(PaymentTypes, p.Type, true);
                break;
            case "supplier":
                var s = await _catalog.GetSupplierAsync(ItemId, cancellationToken: ct);
                Fill(s.Name, "", s.Notes, null, null, s.Status);
                // Supplier types use the default Pick, so an unknown type becomes the first
                // option, "company".
                SelectedSupplierType = Pick(SupplierTypes, s.Type);
                Phone = s.Phone ?? "";
                Email = s.Email ?? "";
                break;
            case "purpose":
                var f = await _catalog.GetFinancialPurposeAsync(ItemId, cancellationToken: ct);
                Fill(f.Name, f.Description, null, f.Icon, f.Color, f.Status);
                break;
            case "asset-type":
                // Asset types are not read by id: the whole "asset-types" list is loaded and
                // searched for ItemId.
                var types = await _loadModuleList.ExecuteAsync("asset-types", ct);
                var t = types.AssetTypeCards.FirstOrDefault(x => x.Id == ItemId);
                // When no card has that id, only the name is filled from the plain row list, or
                // left blank if the rows lack it too.
                if (t is null)
                {
                    Name = types.Rows.FirstOrDefault(r => r.Id == ItemId)?.Primary ?? "";
                    break;
                }

                Fill(t.Name, t.Description, null, t.Icon, t.Color, t.StatusKey);
                SelectedAssetCategory = Pick(AssetCategories, t.CategoryKey, true);
                SortOrderText = t.SortOrder.ToString();
                GeneratesIncome = t.GeneratesIncome;
                IncludesInNetWorth = t.IncludesInNetWorth;
                IsDepreciable = t.IsDepreciable;
                IsLiquid = t.IsLiquid;
                break;
            case "category":
                // First, unlike the asset-type lookup, throws when no category card has this id.
                var c = (await _loadModuleList.ExecuteAsync("categories", ct)).ExpenseCategoryCards.First(x => x.Id == ItemId);
                Fill(c.Name, c.Description, null, c.Icon, c.Color, null);
                IsActive = c.IsActive;
                break;
        }
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // Name is the only field every kind requires.
        if (string.IsNullOrWhiteSpace(Name))
            throw new InvalidOperationException(GalnovexLocale.T("mobile.catalogForm.nameRequired", "El nombre es obligatorio."));
        var name = Name.Trim();
        // Opt turns blank text into null; the writers that take a plain string get desc ?? ""
        // instead.
        var desc = Opt(Description);
        // These fallbacks apply only when no choice is flagged, which LoadAsync normally prevents.
        var icon = IconChoices.FirstOrDefault(c => c.IsSelected)?.Key ?? "circle";
        var color = ColorChoices.FirstOrDefault(c => c.IsSelected)?.Key ?? "#6D5DF6";
        // status is computed for every kind but only read by payment, supplier, purpose and
        // asset-type.
        var status = SelectedStatus?.Subtitle ?? "active";
        var id = ItemId;
        var isNew = id <= 0;
        switch (Kind)
        {
            case "origin":
                var type = SelectedOriginType?.Subtitle ?? "other";
                var currency = SelectedCurrency?.Name ?? "COP";
                // A new origin is created first and then archived if IsActive is off. An existing
                // one is archived or restored to match the switch, and a new active origin needs
                // neither call.
                if (isNew) id = await _catalog.CreateFinancialOriginAsync(name, type, currency, Opt(Notes), cancellationToken: ct);
                else await _catalog.UpdateFinancialOriginAsync(id, name, type, currency, Opt(Notes), cancellationToken: ct);
                if (!IsActive) await _catalog.ArchiveFinancialOriginAsync(id, cancellationToken: ct);
                else if (!isNew) await _catalog.RestoreFinancialOriginAsync(id, cancellationToken: ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.OriginCreated : MobileViewModelUiStrings.OriginUpdated;
                break;
            case "payment":
                var ptype = SelectedPaymentType?.Subtitle ?? "other";
                // For payment methods, suppliers, purposes and income sources, create and update
                // are separate calls and only create returns an id. Asset types and categories use
                // one call that takes a null id to create.
                if (isNew) id = await _catalog.CreatePaymentMethodAsync(name, ptype, icon, color, desc, status, cancellationToken: ct);
                else await _catalog.UpdatePaymentMethodAsync(id, name, ptype, icon, color, desc, status, cancellationToken: ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.PaymentMethodCreated : MobileViewModelUiStrings.PaymentMethodUpdated;
                break;
            case "supplier":
                var stype = SelectedSupplierType?.Subtitle ?? "company";
                if (isNew) id = await _catalog.CreateSupplierAsync(name, stype, status, Opt(Phone), Opt(Email), Opt(Notes), cancellationToken: ct);
                else await _catalog.UpdateSupplierAsync(id, name, stype, status, Opt(Phone), Opt(Email), Opt(Notes), cancellationToken: ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.SupplierCreated : MobileViewModelUiStrings.SupplierUpdated;
                break;
            case "purpose":
                if (isNew) id = await _catalog.CreateFinancialPurposeAsync(name, icon, color, status, desc, cancellationToken: ct);
                else await _catalog.UpdateFinancialPurposeAsync(id, name, icon, color, status, desc, cancellationToken: ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.PurposeCreated : MobileViewModelUiStrings.PurposeUpdated;
                break;
            case "asset-type":
                // Sort order "12" saves as 12; "abc" or "1.5" saves as 0 because int.TryParse
                // fails.
                var data = new AssetTypeWriteData(name, desc ?? "", icon, color, SelectedAssetCategory?.Subtitle ?? "others", status,
                    GeneratesIncome, IncludesInNetWorth, IsDepreciable, IsLiquid, int.TryParse(SortOrderText, out var order) ? order : 0);
                // isNew ? null : id tells the single save call whether to create or update, and
                // its result replaces id either way.
                id = await _assetTypes.ExecuteAsync(isNew ? null : id, data, ct: ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.AssetTypeCreated : MobileViewModelUiStrings.AssetTypeUpdated;
                break;
            case "category":
                // Categories have no status picker; the active switch is stored as the "active" or
                // "archived" status.
                var cat = new ExpenseCatalogCategoryWriteData(name, desc ?? "", icon, color, IsActive ? "active" : "archived");
                id = await _categories.SaveCategoryAsync(isNew ? null : id, cat, ct: ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.CategoryCreated : MobileViewModelUiStrings.CategoryUpdated;
                break;
            case "income-source":
                var source = new IncomeSourceWriteData(name, desc ?? "", color, icon, IsActive);
                // Only creating an income source needs the ledger user id.
                if (isNew) id = await _engine.RegisterIncomeSourceAsync(await _ledgerUserId.ResolveAsync(ct), source, ct);
                else await _engine.UpdateIncomeSourceAsync(id, source, ct);
                SuccessMessage = isNew ? MobileViewModelUiStrings.IncomeSourceCreated : MobileViewModelUiStrings.SourceUpdated;
                break;
            // An empty or unknown kind fails here without any write.
            default:
                throw new InvalidOperationException(string.Format(MobileViewModelUiStrings.CatalogUnsupported, CatalogKey));
        }

        // After a save, ItemId holds the stored id, so saving again edits the same entry.
        ItemId = id;
    }, b => IsSaving = b);

    /// <summary>
    /// Fills the shared fields. A null icon, color or status leaves the current choice, while a
    /// null description or notes clears that field.
    /// </summary>
    private void Fill(string name, string? description, string? notes, string? icon, string? color, string? status)
    {
        Name = name;
        Description = description ?? "";
        Notes = notes ?? "";
        // Icon keys are compared exactly and colors case-insensitively, so "#6d5df6" matches
        // "#6D5DF6". An unmatched key gives a null choice, which Select ignores.
        if (icon != null) Select(IconChoices, IconChoices.FirstOrDefault(c => c.Key == icon));
        if (color != null) Select(ColorChoices, ColorChoices.FirstOrDefault(c => string.Equals(c.Key, color, StringComparison.OrdinalIgnoreCase)));
        // Status is picked from the already narrowed StatusOptions and falls back to its first
        // entry.
        if (status != null) SelectedStatus = Pick(StatusOptions, status);
    }

    /// <summary>
    /// Flags only the given instance, compared by reference, and unflags the rest; a null choice
    /// leaves all flags unchanged.
    /// </summary>
    private static void Select(IReadOnlyList<MobileVisualChoice> choices, MobileVisualChoice? choice)
    {
        if (choice is null)
            return;
        foreach (var c in choices)
            c.IsSelected = ReferenceEquals(c, choice);
    }

    /// <summary>The option with that key; unknown keys give the first option (or the last, "other").</summary>
    private static MobilePickerItem Pick(IReadOnlyList<MobilePickerItem> items, string? key, bool last = false) =>
        items.FirstOrDefault(i => i.Subtitle == key) ?? (last ? items[^1] : items[0]);

    /// <summary>
    /// "  x  " becomes "x", and empty or whitespace text becomes null.
    /// </summary>
    private static string? Opt(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Ids start at 1 in argument order, and labels are localized by key with the given label as
    /// fallback. The key is kept in Subtitle for Pick and for saving.
    /// </summary>
    private static IReadOnlyList<MobilePickerItem> Options(params (string Key, string Label)[] options) =>
        options.Select((o, i) => new MobilePickerItem { Id = i + 1, Name = GalnovexLocale.T($"mobile.catalogForm.option.{o.Key}", o.Label), Subtitle = o.Key }).ToList();
}
