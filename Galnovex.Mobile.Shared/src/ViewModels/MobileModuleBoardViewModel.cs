/*
 * Holds the bindable state of a mobile module board screen: KPI tiles, list rows, insight lines,
 * an optional flash message, flags that show action buttons or module-specific layouts, and text
 * counters for those layouts. The class has no methods. The CommunityToolkit.Mvvm generator turns
 * each private field into a public property that raises change notifications, which is why the
 * class is partial.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

public sealed partial class MobileModuleBoardViewModel : MobileViewModelBase
{
    [ObservableProperty] private string eyebrow;
    /// <summary>
    /// Notifications fire only when a whole new list is assigned, so updates must replace the list
    /// rather than change its contents.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<MobileBoardKpiItem> kpis;
    [ObservableProperty] private IReadOnlyList<MobileBoardListItem> items;
    [ObservableProperty] private IReadOnlyList<string> insights;
    [ObservableProperty] private string? flashMessage;
    [ObservableProperty] private bool showBackupAction;
    [ObservableProperty] private bool showVaultMovementAction;
    [ObservableProperty] private bool showVaultCreateAction;
    [ObservableProperty] private bool showAssetCreateAction;
    [ObservableProperty] private bool showCatalogCreateAction;
    [ObservableProperty] private bool showCategoryHelp;
    [ObservableProperty] private string catalogCreateLabel;
    [ObservableProperty] private bool showRecalculateAction;
    [ObservableProperty] private bool showExportAction;
    [ObservableProperty] private string exportActionLabel;
    [ObservableProperty] private bool showPurposesLayout;
    /// <summary>
    /// Counts are kept as display strings starting at "0", so bound labels show zero before real
    /// values are assigned.
    /// </summary>
    [ObservableProperty] private string purposeActiveCount = "0";
    [ObservableProperty] private string purposeArchivedCount = "0";
    [ObservableProperty] private string originActiveCount = "0";
    [ObservableProperty] private string originArchivedCount = "0";
    [ObservableProperty] private bool showPaymentMethodsLayout;
    [ObservableProperty] private string paymentActiveCount = "0";
    [ObservableProperty] private string paymentInactiveCount = "0";
    [ObservableProperty] private bool showCategoriesLayout;
    /// <summary>
    /// Category tiles are four fixed value and hint pairs rather than a list.
    /// </summary>
    [ObservableProperty] private string categoryKpi1Value = "0";
    [ObservableProperty] private string categoryKpi1Hint;
    [ObservableProperty] private string categoryKpi2Value = "0";
    [ObservableProperty] private string categoryKpi2Hint;
    [ObservableProperty] private string categoryKpi3Value = "0";
    [ObservableProperty] private string categoryKpi3Hint;
    [ObservableProperty] private string categoryKpi4Value = "0";
    [ObservableProperty] private string categoryKpi4Hint;
    [ObservableProperty] private bool showSuppliersLayout;
    [ObservableProperty] private bool showReportsLayout;
}
