/*
 * Drives one generic module page whose content depends on ModuleKey. LoadAsync first resets every
 * layout flag, then dispatches on the normalized key to the vaults, CEO, reports or help loader,
 * or to the generic list loader. Each loader fills the shared header fields and the unfiltered
 * _allItems, and the asset filter then copies _allItems into Items. Item actions go through Act,
 * which runs a use case, reloads the board unless told not to, and then shows the returned
 * message. Toggle and delete dispatch on each item's ManageKind, which the loaders set per module.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Infrastructure;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Shared.Presentation;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The shared board behind the module pages: <see cref="ModuleKey"/> picks what Load reads
/// (<see cref="LoadModuleList"/> for most modules; vaults, CEO and reports through their own use
/// cases; help from <see cref="MobileModuleRegistry"/>) and which item actions apply.
/// </summary>
public sealed partial class MobileModuleBoardViewModel
{
    private readonly LoadModuleList _loadModuleList;
    private readonly LoadMoneyVaultsBoard _loadVaults;
    private readonly ToggleMoneyVaultArchive _toggleVault;
    private readonly DeleteMoneyVault _deleteVault;
    private readonly LoadCeoAdvisorBoard _loadCeo;
    private readonly LoadExecutiveReport _loadReport;
    private readonly ExportExecutiveReport _exportReport;
    private readonly ExportModuleReport _exportModule;
    private readonly SaveSetupCatalog _saveCatalog;
    private readonly SaveAssetType _saveAssetType;
    private readonly SaveExpenseCatalog _saveExpenseCatalog;
    private readonly ToggleAssetArchive _toggleAsset;
    private readonly DeleteAsset _deleteAsset;
    private readonly CreateLocalBackup _createBackup;
    private readonly RecalculateEngine _recalculate;
    private readonly AnalyzeCeo _analyzeCeo;
    private readonly AcceptCeoOpportunity _acceptCeo;
    private readonly DismissCeoOpportunity _dismissCeo;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Holds every item loaded for the current module. Items is this list after the asset filter.
    /// </summary>
    private IReadOnlyList<MobileBoardListItem> _allItems = [];
    /// <summary>
    /// The section name of the open help article. BuildHelp resets it when it no longer matches any
    /// listed section.
    /// </summary>
    private string _helpCategory = "";

    [ObservableProperty] private string moduleKey = "";
    [ObservableProperty] private string title = "";
    [ObservableProperty] private string subtitle = "";
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private bool hasInsights;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> assetFilters = [];
    [ObservableProperty] private MobilePickerItem? selectedAssetFilter;
    [ObservableProperty] private bool showAssetFilter;
    [ObservableProperty] private bool showAnalyzeCeoAction;
    [ObservableProperty] private bool showHelpLayout;
    [ObservableProperty] private string helpQuery = "";
    [ObservableProperty] private bool helpHasResults = true;
    [ObservableProperty] private string helpEmptyText = "";
    [ObservableProperty] private IReadOnlyList<MobileHelpCategoryItem> helpCategories = [];
    [ObservableProperty] private bool showHelpArticle;
    [ObservableProperty] private string helpArticleTitle = "";
    [ObservableProperty] private string helpArticleBody = "";
    [ObservableProperty] private IReadOnlyList<MobileHelpBlockItem> helpArticleBlocks = [];
    [ObservableProperty] private string vaultAccountLabel = "";
    [ObservableProperty] private string vaultActiveCountLabel = "";
    [ObservableProperty] private string vaultReservedLabel = "";
    [ObservableProperty] private string vaultReservedPctLabel = "";
    [ObservableProperty] private string vaultTargetLabel = "";
    [ObservableProperty] private string vaultCompletionLabel = "";
    [ObservableProperty] private double vaultCompletionProgress;
    [ObservableProperty] private string ceoHealthLabel = "";
    [ObservableProperty] private string ceoHealthScoreLabel = "";
    [ObservableProperty] private double ceoHealthProgress;
    [ObservableProperty] private string ceoOpportunityCount = "0";
    [ObservableProperty] private string ceoOpportunitySaving = "";
    [ObservableProperty] private string ceoDisclaimer = "";
    [ObservableProperty] private IReadOnlyList<MobileDiagnosisInsightItem> ceoInsights = [];
    [ObservableProperty] private IReadOnlyList<MobileBoardKpiItem> reportKpiFinancial = [];
    [ObservableProperty] private IReadOnlyList<MobileBoardKpiItem> reportKpiPatrimonial = [];
    [ObservableProperty] private MobileBoardKpiItem? reportKpiRentability;
    [ObservableProperty] private string reportRentabilitySparkColor = "#ED7E03";
    [ObservableProperty] private string reportUpdatedHint = "";
    [ObservableProperty] private string supplierTotalCount = "0";
    [ObservableProperty] private string supplierActiveCount = "0";
    [ObservableProperty] private string supplierInactiveCount = "0";
    [ObservableProperty] private string supplierArchivedCount = "0";

    public MobileModuleBoardViewModel(
        LoadModuleList loadModuleList, LoadMoneyVaultsBoard loadVaults, ToggleMoneyVaultArchive toggleVault, DeleteMoneyVault deleteVault,
        LoadCeoAdvisorBoard loadCeo, LoadExecutiveReport loadReport, ExportExecutiveReport exportReport, ExportModuleReport exportModule,
        SaveSetupCatalog saveCatalog, SaveAssetType saveAssetType, SaveExpenseCatalog saveExpenseCatalog,
        ToggleAssetArchive toggleAsset, DeleteAsset deleteAsset, CreateLocalBackup createBackup, RecalculateEngine recalculate,
        AnalyzeCeo analyzeCeo, AcceptCeoOpportunity acceptCeo, DismissCeoOpportunity dismissCeo, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _loadVaults = loadVaults;
        _toggleVault = toggleVault;
        _deleteVault = deleteVault;
        _loadCeo = loadCeo;
        _loadReport = loadReport;
        _exportReport = exportReport;
        _exportModule = exportModule;
        _saveCatalog = saveCatalog;
        _saveAssetType = saveAssetType;
        _saveExpenseCatalog = saveExpenseCatalog;
        _toggleAsset = toggleAsset;
        _deleteAsset = deleteAsset;
        _createBackup = createBackup;
        _recalculate = recalculate;
        _analyzeCeo = analyzeCeo;
        _acceptCeo = acceptCeo;
        _dismissCeo = dismissCeo;
        _ledgerUserId = ledgerUserId;
        // These are the backing fields of generated observable properties. Assigning the fields
        // directly sets start values without raising change notifications.
        eyebrow = MobileModuleUiStrings.ModuleEyebrow;
        kpis = [];
        items = [];
        insights = [];
        catalogCreateLabel = "";
        exportActionLabel = MobileModuleUiStrings.ExportReport;
        categoryKpi1Hint = categoryKpi2Hint = categoryKpi3Hint = categoryKpi4Hint = "";
    }

    /// <summary>
    /// ModuleKey normalized, so " Assets " and "assets" load the same board.
    /// </summary>
    private string Key => ModuleKey.Trim().ToLowerInvariant();

    /// <summary>
    /// Each edit of the help search rebuilds the help list; BuildHelp ignores it outside the help
    /// layout.
    /// </summary>
    partial void OnHelpQueryChanged(string value) => BuildHelp();

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        // Runs first so flags, insights and KPIs from a previously shown module never carry into
        // this one.
        ResetLayout();
        switch (Key)
        {
            // Vaults, CEO, reports and help have their own loaders. Any other key goes through the
            // generic module list.
            case "money-vaults": await LoadVaultsAsync(ct); break;
            case "ceo": await LoadCeoAsync(ct); break;
            case "reports": await LoadReportAsync(ct); break;
            case "help": LoadHelp(); break;
            default: await LoadListAsync(ct); break;
        }

        // Counts either the plain insights or the CEO insights.
        HasInsights = Insights.Count > 0 || CeoInsights.Count > 0;
        // Runs for every module. Outside assets the filter is hidden, so Items gets the full list.
        ApplyAssetFilter();
    });

    private void ResetLayout()
    {
        // Also clears the flash message, which is why Act sets its message only after reloading.
        FlashMessage = null;
        ShowAssetCreateAction = ShowAssetFilter = ShowCatalogCreateAction = ShowCategoryHelp = ShowExportAction = false;
        ShowHelpLayout = ShowAnalyzeCeoAction = ShowRecalculateAction = ShowBackupAction = false;
        ShowVaultCreateAction = ShowVaultMovementAction = false;
        ShowPaymentMethodsLayout = ShowCategoriesLayout = ShowPurposesLayout = ShowSuppliersLayout = ShowReportsLayout = false;
        Insights = [];
        CeoInsights = [];
        Kpis = [];
    }

    private async Task LoadListAsync(CancellationToken ct)
    {
        // Both category keys read the same "categories" list, and that mapped key drives the
        // switch below.
        var key = Key is "expense-categories" or "income-categories" ? "categories" : Key;
        var m = await _loadModuleList.ExecuteAsync(key, ct);
        Eyebrow = m.Eyebrow;
        Title = m.Title;
        Subtitle = m.Subtitle;
        Insights = m.Insights;
        // Six label, value and hint slots. A slot is dropped when its label is empty or its value
        // is an em dash, so a model with only Kpi1 and Kpi2 filled gives two tiles.
        Kpis = new[] { (m.Kpi1Label, m.Kpi1, m.Kpi1Hint), (m.Kpi2Label, m.Kpi2, m.Kpi2Hint), (m.Kpi3Label, m.Kpi3, m.Kpi3Hint),
                (m.Kpi4Label, m.Kpi4, m.Kpi4Hint), (m.Kpi5Label, m.Kpi5, m.Kpi5Hint), (m.Kpi6Label, m.Kpi6, m.Kpi6Hint) }
            .Where(k => k.Item1.Length > 0 && k.Item2 != "\u2014")
            .Select(k => new MobileBoardKpiItem { Label = k.Item1, Value = k.Item2, Hint = k.Item3 }).ToList();
        // Default rows use an empty manage kind, so they cannot be managed and show their text
        // untranslated. The cases below replace them for their modules.
        _allItems = m.Rows.Select(r => Row(r, "")).ToList();
        switch (key)
        {
            // Assets come from asset cards instead of rows, and each card opens the asset form
            // with its id.
            case "assets" or "asset-items":
                ShowAssetCreateAction = true;
                _allItems = m.AssetCards.Select(a => new MobileBoardListItem
                {
                    Id = a.Id, Title = a.Name, Subtitle = a.TypeLabel, Detail = a.DetailsLine, AmountLabel = a.CurrentValueLabel,
                    Badge = a.GainLossPctLabel, Color = a.Color, StatusKey = a.IsArchived ? "archived" : "active",
                    MetaCategoryKey = a.CategoryKey, MetaCategoryLabel = a.TypeLabel, CanManage = true, ManageKind = "asset",
                    CanNavigate = true, NavigateRoute = MobileRoutes.AssetForm, NavigateItemId = a.Id,
                }).ToList();
                // The filter list is built only once, so the chosen filter survives reloads.
                if (AssetFilters.Count == 0)
                    AssetFilters =
                    [
                        Filter("", MobileModuleUiStrings.FilterAll), Filter("liquidity", MobileModuleUiStrings.FilterLiquidity),
                        Filter("investment", MobileModuleUiStrings.FilterStocks), Filter("business", MobileModuleUiStrings.FilterBusiness),
                        Filter("real_estate", MobileModuleUiStrings.FilterRealEstate), Filter("vehicles", MobileModuleUiStrings.FilterVehicles),
                        Filter("crypto", MobileModuleUiStrings.FilterCrypto), Filter("others", MobileModuleUiStrings.FilterOthers),
                        Filter("archived", MobileModuleUiStrings.FilterArchived),
                    ];
                SelectedAssetFilter ??= AssetFilters[0];
                // The filter is hidden when there are no assets.
                ShowAssetFilter = _allItems.Count > 0;
                break;
            case "liabilities" or "pasivos":
                _allItems = m.DebtRows.Select(d => new MobileBoardListItem
                {
                    Id = d.Id, Title = d.Acreedor, Subtitle = d.Estado, Detail = d.NextPayment,
                    AmountLabel = MobileMoneyFormatter.Format(d.Remaining, d.Currency), StatusKey = d.EstadoKey,
                    CanNavigate = true, NavigateRoute = MobileRoutes.DebtForm, NavigateItemId = d.Id,
                }).ToList();
                // Liabilities add the wealth totals after the module's own KPIs, and this board
                // can be exported.
                Kpis = [.. Kpis, new MobileBoardKpiItem { Label = MobileHomeUiStrings.TotalAssets, Value = m.WealthAssets },
                    new MobileBoardKpiItem { Label = MobileHomeUiStrings.NetWorth, Value = m.WealthNet }];
                ShowExportAction = true;
                break;
            case "income-sources":
                CatalogCreateLabel = MobileModuleUiStrings.NewIncomeSource;
                ShowCatalogCreateAction = true;
                break;
            case "asset-types":
                CatalogCreateLabel = MobileModuleUiStrings.NewAssetType;
                ShowCatalogCreateAction = true;
                // Without type cards, the plain rows are used and can still be managed as asset
                // types.
                if (m.AssetTypeCards.Count == 0)
                {
                    _allItems = m.Rows.Select(r => Row(r, "asset-type")).ToList();
                    break;
                }

                _allItems = m.AssetTypeCards.Select(t => new MobileBoardListItem
                {
                    Id = t.Id, Title = t.Name, Subtitle = t.CategoryLabel, Detail = t.Description, Badge = t.StatusLabel, Color = t.Color,
                    MetaIcon = t.Icon, MetaDescription = t.Description, MetaSortOrder = t.SortOrder, MetaCategoryKey = t.CategoryKey,
                    MetaCategoryLabel = t.CategoryLabel, MetaAssetsCount = t.AssetsCount, MetaGeneratesIncome = t.GeneratesIncome,
                    MetaIsDepreciable = t.IsDepreciable, MetaIsLiquid = t.IsLiquid, MetaIncludesInNetWorth = t.IncludesInNetWorth,
                    StatusKey = t.StatusKey, CanManage = true, ManageKind = "asset-type",
                }).ToList();
                break;
            case "categories":
                CatalogCreateLabel = MobileModuleUiStrings.NewCategory;
                // Standard categories are marked IsLocked. The detail line joins subcategory names
                // with " · ".
                ShowCatalogCreateAction = ShowCategoriesLayout = ShowCategoryHelp = true;
                var cards = m.ExpenseCategoryCards;
                _allItems = cards.Select(c => new MobileBoardListItem
                {
                    Id = c.Id, Title = c.Name, Subtitle = c.Description, Badge = c.StatusLabel, Color = c.Color, MetaIcon = c.Icon,
                    Detail = string.Join(" · ", c.Subcategories.Select(s => s.Name)), MetaSortOrder = c.SortOrder,
                    StatusKey = c.StatusKey, CanManage = true, ManageKind = "category", IsLocked = c.IsStandard,
                }).ToList();
                (CategoryKpi1Value, CategoryKpi1Hint, CategoryKpi2Value, CategoryKpi2Hint) = (m.Kpi1, m.Kpi1Hint, m.Kpi2, m.Kpi2Hint);
                (CategoryKpi3Value, CategoryKpi3Hint, CategoryKpi4Value, CategoryKpi4Hint) = (m.Kpi3, m.Kpi3Hint, m.Kpi4, m.Kpi4Hint);
                break;
            case "payment-methods":
                CatalogCreateLabel = MobileModuleUiStrings.NewPaymentMethod;
                ShowCatalogCreateAction = ShowPaymentMethodsLayout = true;
                _allItems = m.Rows.Select(r => Row(r, "payment-method")).ToList();
                // Anything not "active" counts as inactive; Row turns an empty status into
                // "active".
                PaymentActiveCount = _allItems.Count(i => i.StatusKey == "active").ToString();
                PaymentInactiveCount = _allItems.Count(i => i.StatusKey != "active").ToString();
                break;
            case "financial-purposes":
                CatalogCreateLabel = MobileModuleUiStrings.NewPurpose;
                ShowCatalogCreateAction = ShowPurposesLayout = true;
                Title = GalnovexLocale.T("mobile.purposes.title", "Finalidades financieras");
                _allItems = m.Rows.Select(r => Row(r, "purpose")).ToList();
                PurposeActiveCount = _allItems.Count(i => i.StatusKey == "active").ToString();
                PurposeArchivedCount = _allItems.Count(i => i.StatusKey != "active").ToString();
                break;
            case "suppliers":
                CatalogCreateLabel = MobileModuleUiStrings.NewSupplier;
                ShowCatalogCreateAction = ShowSuppliersLayout = true;
                _allItems = m.Rows.Select(r => Row(r, "supplier")).ToList();
                // Suppliers are counted per status value, and the total is the full list size.
                SupplierTotalCount = _allItems.Count.ToString();
                SupplierActiveCount = _allItems.Count(i => i.StatusKey == "active").ToString();
                SupplierInactiveCount = _allItems.Count(i => i.StatusKey == "inactive").ToString();
                SupplierArchivedCount = _allItems.Count(i => i.StatusKey == "archived").ToString();
                break;
            case "financial-origins":
                CatalogCreateLabel = MobileModuleUiStrings.NewOrigin;
                ShowCatalogCreateAction = true;
                Title = GalnovexLocale.T("mobile.origins.title", "Orígenes de ingreso");
                _allItems = m.Rows.Select(r => Row(r, "origin")).ToList();
                OriginActiveCount = _allItems.Count(i => i.StatusKey == "active").ToString();
                OriginArchivedCount = _allItems.Count(i => i.StatusKey != "active").ToString();
                break;
        }
    }

    private async Task LoadVaultsAsync(CancellationToken ct)
    {
        // An error on the board becomes an exception, so RunAsync receives it like any load
        // failure.
        var board = await _loadVaults.ExecuteAsync(filter: "all", cancellationToken: ct);
        if (board.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        Title = MobileModuleUiStrings.MoneyVaults;
        Subtitle = MobileModuleUiStrings.VaultManageSubtitle;
        ShowVaultCreateAction = ShowVaultMovementAction = true;
        var mt = board.Metrics;
        VaultAccountLabel = mt.AccountBalanceLabel;
        VaultActiveCountLabel = MobileVaultPresentation.FormatActiveCount(mt.ActiveCount);
        VaultReservedLabel = mt.ReservedLabel;
        VaultReservedPctLabel = mt.ReservedPctLabel;
        VaultTargetLabel = mt.TargetLabel;
        VaultCompletionLabel = mt.CompletionLabel;
        // Progress is derived from the text of the completion label.
        VaultCompletionProgress = MobileVaultPresentation.ParseLabelToFraction(mt.CompletionLabel);
        // When the vault has a target, the detail uses the localized "{0} de {1}" format with
        // progress and target. Otherwise it shows the vault's automatic label.
        _allItems = board.AllVaults.Select(v => new MobileBoardListItem
        {
            Id = v.Id, Title = v.Name, Subtitle = v.PriorityLabel, Detail = v.TargetLabel is { } target ? string.Format(GalnovexLocale.T("mobile.vaults.progressOf", "{0} de {1}"), v.ProgressLabel, target) : v.AutomaticLabel, AmountLabel = v.ReservedLabel,
            Badge = v.StatusLabel, Color = v.Color, MetaIcon = v.Icon, StatusKey = v.Status, ProgressFraction = MobileVaultPresentation.ToProgressFraction(v.ProgressPct),
            BadgeBackground = MobileVaultPresentation.ResolveBadgeBackground(v.Status), BadgeForeground = MobileVaultPresentation.ResolveBadgeForeground(v.Status),
            IconBackground = MobileVaultPresentation.SoftBackgroundFromColor(v.Color), IconTint = v.Color,
            CanManage = true, ManageKind = "vault", CanNavigate = true, NavigateRoute = MobileRoutes.VaultForm, NavigateItemId = v.Id,
        }).ToList();
    }

    private async Task LoadCeoAsync(CancellationToken ct)
    {
        var b = await _loadCeo.ExecuteAsync(ct: ct);
        Eyebrow = MobileModuleUiStrings.SectionAnalysis.ToUpperInvariant();
        Title = GalnovexLocale.T("mobile.ceo.title", "Asesor CEO");
        Subtitle = b.AnalyzedAtDisplay;
        ShowAnalyzeCeoAction = true;
        CeoHealthLabel = b.Health?.Label ?? "";
        CeoHealthScoreLabel = b.Health is { } h ? $"{h.Score}/100" : "—";
        // The score over 100, clamped to 0..1: 72 gives 0.72, and a missing health gives 0.
        CeoHealthProgress = Math.Clamp((b.Health?.Score ?? 0) / 100d, 0d, 1d);
        CeoOpportunityCount = b.OpportunityBoard.Count.ToString();
        CeoOpportunitySaving = b.OpportunityBoard.TotalMonthlySavingDisplay;
        // Falls back to the footer quote when there is no health explanation.
        CeoDisclaimer = b.Health?.Explanation ?? b.FooterQuote;
        CeoInsights = b.Insights.Select(i => new MobileDiagnosisInsightItem { Text = i.Text, Level = i.Tone }).ToList();
        // Opportunity items carry no Id. Accept and dismiss identify them by code and fingerprint.
        _allItems = b.Opportunities.Select(o => new MobileBoardListItem
        {
            Title = o.Title, Subtitle = o.Detection, Detail = o.Benefit, AmountLabel = o.MonthlySavingDisplay ?? "",
            Badge = $"{o.PriorityEmoji} {o.PriorityLabel}".Trim(), CeoCode = o.Code, CeoFingerprint = o.Fingerprint, CanAcceptDismiss = true,
        }).ToList();
    }

    private async Task LoadReportAsync(CancellationToken ct)
    {
        var r = await _loadReport.ExecuteAsync(ct: ct);
        // As with vaults, a report error is raised as an exception.
        if (r.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        Eyebrow = MobileModuleUiStrings.SectionAnalysis.ToUpperInvariant();
        Title = r.ReportTypeLabel;
        Subtitle = r.RangeLabel;
        ShowReportsLayout = ShowExportAction = true;
        // KPIs are split by key into financial and patrimonial groups. The rentability KPI is
        // picked out separately and keeps the default spark color when it is absent.
        ReportKpiFinancial = r.Kpis.Where(k => MobileReportPresentation.IsFinancialKey(k.Key)).Select(Kpi).ToList();
        ReportKpiPatrimonial = r.Kpis.Where(k => MobileReportPresentation.IsPatrimonialKey(k.Key)).Select(Kpi).ToList();
        var rent = r.Kpis.FirstOrDefault(k => k.Key == "rentability");
        ReportKpiRentability = rent is null ? null : Kpi(rent);
        ReportRentabilitySparkColor = rent is null ? "#ED7E03" : MobileReportPresentation.ResolveSparkStroke(rent);
        ReportUpdatedHint = r.GeneratedAt;
        // Each insight reads "Title: Body", or just the title when the body is empty.
        Insights = r.Insights.Select(i => string.IsNullOrEmpty(i.Body) ? i.Title : $"{i.Title}: {i.Body}").ToList();
        _allItems = r.Movements.Select(mv => new MobileBoardListItem
        {
            Title = mv.Description, Subtitle = $"{mv.TypeLabel} · {mv.Category}", Detail = mv.DateLabel, AmountLabel = mv.AmountLabel,
            IsIncome = mv.IsIncome, MetaIcon = MobileReportPresentation.MovementIcon(mv.IsIncome),
        }).ToList();
    }

    private static MobileBoardKpiItem Kpi(ExecutiveKpiRow k) => new()
    {
        Key = k.Key, Label = k.Title, Value = k.Display, Hint = k.VariationLabel, Sparkline = k.Sparkline,
        Icon = MobileReportPresentation.ResolveIcon(k.Key), IconBackground = MobileReportPresentation.ResolveIconBackground(k.Key),
        IconTint = MobileReportPresentation.ResolveIconTint(k.Key), ValueColor = MobileReportPresentation.ResolveValueColor(k),
        HintColor = MobileReportPresentation.ResolveHintColor(k),
    };

    /// <summary>
    /// A zero amount shows no label and an empty color gets a default. An empty status counts as
    /// "active", and only rows with a manage kind can be managed.
    /// </summary>
    private static MobileBoardListItem Row(ModuleListRow r, string manageKind) => new()
    {
        Id = r.Id, Title = r.Primary, Subtitle = r.Secondary, Detail = CatalogText(manageKind, r.Tertiary), AmountLabel = r.Amount != 0 ? MobileMoneyFormatter.Format(r.Amount) : "",
        Color = string.IsNullOrEmpty(r.Color) ? "#6D5DF6" : r.Color, MetaIcon = r.Icon, StatusKey = string.IsNullOrEmpty(r.Status) ? "active" : r.Status,
        Badge = CatalogText(manageKind, r.Status), CanManage = manageKind.Length > 0, ManageKind = manageKind,
    };

    /// <summary>Spanish label of a catalog row's stored key (status, payment type), with the catalog form's option keys; other text as is.</summary>
    private static string CatalogText(string manageKind, string key) => manageKind.Length == 0 ? key : key switch
    {
        "active" => GalnovexLocale.T("mobile.catalogForm.option.active", "Activo"),
        "inactive" => GalnovexLocale.T("mobile.catalogForm.option.inactive", "Inactivo"),
        "archived" => GalnovexLocale.T("mobile.catalogForm.option.archived", "Archivado"),
        "cash" => GalnovexLocale.T("mobile.catalogForm.option.cash", "Efectivo"),
        "bank" => GalnovexLocale.T("mobile.catalogForm.option.bank", "Cuenta bancaria"),
        "card" => GalnovexLocale.T("mobile.catalogForm.option.card", "Tarjeta"),
        "wallet" => GalnovexLocale.T("mobile.catalogForm.option.wallet", "Billetera digital"),
        "other" => GalnovexLocale.T("mobile.catalogForm.option.other", "Otro"),
        _ => key,
    };

    /// <summary>
    /// Filter items keep their key in Subtitle, which ApplyAssetFilter reads.
    /// </summary>
    private static MobilePickerItem Filter(string key, string name) => new() { Name = name, Subtitle = key };

    /// <summary>Re-applies the asset filter picked in the page to the loaded items.</summary>
    [RelayCommand]
    private void ChangeAssetFilter() => ApplyAssetFilter();

    private void ApplyAssetFilter()
    {
        // With the filter hidden the key is empty, so every item is shown.
        var f = ShowAssetFilter ? SelectedAssetFilter?.Subtitle ?? "" : "";
        // "archived" shows only archived items. Any other key shows the non-archived items of that
        // category, so "crypto" keeps the active crypto assets.
        Items = f switch
        {
            "" => _allItems,
            "archived" => _allItems.Where(i => i.StatusKey == "archived").ToList(),
            _ => _allItems.Where(i => i.MetaCategoryKey == f && i.StatusKey != "archived").ToList(),
        };
        // The help layout never shows the empty state, since it has no list items.
        IsEmpty = !ShowHelpLayout && Items.Count == 0;
    }

    // ── Help center: the app's own modules, grouped by their menu section ──

    private void LoadHelp()
    {
        Eyebrow = HelpUiStrings.PageCategory.ToUpperInvariant();
        Title = HelpUiStrings.PageTitle;
        Subtitle = HelpUiStrings.PageDescription;
        ShowHelpLayout = true;
        // Help has no list items; its content is built from the module registry.
        _allItems = [];
        BuildHelp();
    }

    /// <summary>Opens the help article of one section (the key is the section name).</summary>
    public void SelectHelpCategory(string? key)
    {
        _helpCategory = key ?? "";
        BuildHelp();
    }

    private void BuildHelp()
    {
        // Query edits on other boards do nothing.
        if (!ShowHelpLayout)
            return;
        var q = HelpQuery.Trim();
        // Only modules with a mobile route are listed, and the query matches title or subtitle,
        // ignoring case.
        var modules = MobileModuleRegistry.Modules
            .Where(m => m.MobileRoute != null && (q.Length == 0 || m.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
                || (m.Subtitle ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        // Sections keep the order in which they first appear. If the chosen section vanishes under
        // the query, the first section is used, or empty when there is none.
        var sections = modules.Select(m => m.Section).Distinct().ToList();
        if (!sections.Contains(_helpCategory))
            _helpCategory = sections.FirstOrDefault() ?? "";
        HelpCategories = sections.Select(s => new MobileHelpCategoryItem { Key = s, Title = s, IsActive = s == _helpCategory }).ToList();
        HelpHasResults = sections.Count > 0;
        // The empty text always carries the current query.
        HelpEmptyText = string.Format(HelpUiStrings.NoResults, q);
        ShowHelpArticle = HelpHasResults;
        HelpArticleTitle = _helpCategory;
        HelpArticleBody = MobileModuleUiStrings.HelpGuides;
        HelpArticleBlocks = modules.Where(m => m.Section == _helpCategory)
            .Select(m => new MobileHelpBlockItem { Title = m.Title, Body = m.Subtitle ?? "" }).ToList();
    }

    // ── Actions ──

    [RelayCommand]
    private Task CreateBackupAsync(CancellationToken ct) => Act(async () =>
    {
        // A backup does not change the board, so it runs with reload off.
        await _createBackup.ExecuteAsync(cancellationToken: ct);
        return MobileViewModelUiStrings.BackupCreated;
    }, reload: false);

    [RelayCommand]
    private Task RecalculateAsync(CancellationToken ct) => Act(async () =>
    {
        // Recalculation reloads so the board shows the new figures.
        await _recalculate.RecalculateAsync(cancellationToken: ct);
        return MobileViewModelUiStrings.EngineRecalculated;
    });

    /// <summary>Runs the CEO analysis, reloads the board and shows the analysis summary.</summary>
    [RelayCommand]
    private Task AnalyzeCeoAsync(CancellationToken ct) => Act(async () => (await _analyzeCeo.ExecuteAsync(ct)).Lede);

    /// <summary>Accepts a CEO opportunity; the board stops offering it.</summary>
    public Task AcceptCeoOpportunityAsync(MobileBoardListItem item) => Act(async () =>
    {
        // A missing code or fingerprint is sent as empty text.
        await _acceptCeo.ExecuteAsync(item.CeoCode ?? "", item.CeoFingerprint ?? "");
        return GalnovexLocale.T("mobile.ceo.accepted", "Oportunidad aceptada.");
    });

    /// <summary>Dismisses a CEO opportunity; the board stops offering it.</summary>
    public Task DismissCeoOpportunityAsync(MobileBoardListItem item) => Act(async () =>
    {
        await _dismissCeo.ExecuteAsync(item.CeoCode ?? "", item.CeoFingerprint ?? "");
        return GalnovexLocale.T("mobile.ceo.dismissed", "Oportunidad descartada.");
    });

    /// <summary>Exports the current module (reports as PDF and XLSX, liabilities as PDF) and hands the files to the system save dialog.</summary>
    [RelayCommand]
    private Task ExportAsync(CancellationToken ct) => Act(async () =>
    {
        // Files are written under a temporary folder first.
        var dir = Path.Combine(Path.GetTempPath(), "galnovex-exports");
        // Reports export both PDF and XLSX. Any other key exports one PDF of the current module.
        var paths = Key == "reports"
            ? [await _exportReport.ExecuteAsync(ModuleExportFormat.Pdf, dir, ct: ct), await _exportReport.ExecuteAsync(ModuleExportFormat.Xlsx, dir, ct: ct)]
            : new[] { await _exportModule.ExecuteAsync(Key, ModuleExportFormat.Pdf, dir, ct) };
        var saved = new List<string>();
        foreach (var path in paths)
            saved.Add(await MobileReportSaveHelper.SaveFileAsync(Path.GetFileName(path), path, ct) ?? path);
        return string.Format(MobileViewModelUiStrings.SavedPath, string.Join(", ", saved));
    }, reload: false);

    public Task ToggleManagedStatusAsync(MobileBoardListItem item) => Act(async () =>
    {
        // Active means the status is neither archived nor inactive. It picks the target status and
        // the message.
        var active = item.StatusKey is not ("archived" or "inactive");
        switch (item.ManageKind)
        {
            // Assets, asset types and vaults use their own toggles, which take no target status.
            case "asset": await _toggleAsset.ExecuteAsync(item.Id); break;
            case "asset-type": await _saveAssetType.ToggleArchiveAsync(item.Id); break;
            // Categories, payment methods and purposes go to "archived" when active and back to
            // "active" otherwise.
            case "category": await _saveExpenseCatalog.SetCategoryStatusAsync(item.Id, active ? "archived" : "active"); break;
            case "vault": await _toggleVault.ExecuteAsync(await _ledgerUserId.ResolveAsync(), item.Id); break;
            case "payment-method": await _saveCatalog.SetPaymentMethodStatusAsync(item.Id, active ? "archived" : "active"); break;
            case "purpose": await _saveCatalog.SetFinancialPurposeStatusAsync(item.Id, active ? "archived" : "active"); break;
            case "supplier":
                // Suppliers are saved again with their stored fields, and only the status switches
                // between inactive and active.
                var s = await _saveCatalog.GetSupplierAsync(item.Id);
                await _saveCatalog.UpdateSupplierAsync(item.Id, s.Name, s.Type, active ? "inactive" : "active", s.Phone, s.Email, s.Notes);
                break;
            case "origin":
                // Origins use separate archive and restore calls.
                if (active) await _saveCatalog.ArchiveFinancialOriginAsync(item.Id);
                else await _saveCatalog.RestoreFinancialOriginAsync(item.Id);
                break;
            // Unknown manage kinds throw a message naming the kind.
            default: throw new InvalidOperationException(string.Format(MobileViewModelUiStrings.CatalogUnsupported, item.ManageKind));
        }

        return active ? GalnovexLocale.T("mobile.board.archived", "Archivado.") : GalnovexLocale.T("mobile.board.restored", "Reactivado.");
    });

    public Task DeleteManagedItemAsync(MobileBoardListItem item) => Act(async () =>
    {
        switch (item.ManageKind)
        {
            case "asset": await _deleteAsset.ExecuteAsync(item.Id); break;
            case "asset-type": await _saveAssetType.DeleteAsync(item.Id); break;
            case "category": await _saveExpenseCatalog.DeleteCategoryAsync(item.Id); break;
            case "vault": await _deleteVault.ExecuteAsync(await _ledgerUserId.ResolveAsync(), item.Id); break;
            case "payment-method": await _saveCatalog.DeletePaymentMethodAsync(item.Id); break;
            case "origin": await _saveCatalog.DeleteFinancialOriginAsync(item.Id); break;
            case "purpose": await _saveCatalog.DeleteFinancialPurposeAsync(item.Id); break;
            case "supplier": await _saveCatalog.DeleteSupplierAsync(item.Id); break;
            default: throw new InvalidOperationException(string.Format(MobileViewModelUiStrings.CatalogUnsupported, item.ManageKind));
        }

        return GalnovexLocale.T("mobile.board.deleted", "Eliminado.");
    });

    public Task DuplicateManagedItemAsync(MobileBoardListItem item) => Act(async () =>
    {
        // Only categories are duplicated here.
        await _saveExpenseCatalog.DuplicateCategoryAsync(item.Id);
        return MobileViewModelUiStrings.CategoryDuplicated;
    });

    public Task MoveCategoryAsync(MobileBoardListItem item, string direction) => Act(async () =>
    {
        await _saveExpenseCatalog.MoveCategoryAsync(item.Id, direction);
        // Any direction other than "up" reports a move down.
        return direction == "up" ? MobileViewModelUiStrings.CategoryMovedUp : MobileViewModelUiStrings.CategoryMovedDown;
    });

    public Task CreateSubcategoryAsync(long parentId, string name) => Act(async () =>
    {
        // A null id creates a new subcategory with the trimmed name, an empty description and
        // active status.
        await _saveExpenseCatalog.SaveSubcategoryAsync(null, parentId, new ExpenseCatalogSubcategoryWriteData(name.Trim(), "", "active"));
        return MobileViewModelUiStrings.SubcategoryCreated;
    });

    /// <summary>Runs an item action, shows its message and reloads the board.</summary>
    private async Task Act(Func<Task<string>> action, bool reload = true)
    {
        // Holds the action's message across the run.
        string? message = null;
        // When RunAsync reports false, nothing is reloaded and no message is shown.
        if (!await RunAsync(async () => message = await action()))
            return;
        if (reload)
            await LoadAsync(CancellationToken.None);
        // Set after the reload, because LoadAsync's ResetLayout clears FlashMessage.
        FlashMessage = message;
    }
}
