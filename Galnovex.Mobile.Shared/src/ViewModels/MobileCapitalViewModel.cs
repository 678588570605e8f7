/*
 * Defines the Funds tab view model and its pending, history and section-chip row types. LoadAsync
 * reads the "capital" list, then the dashboard snapshot for the resolved ledger user, then the
 * "funds" list. It formats every money figure in the capital list's display currency.
 * ApplySectionKey normalizes a section key, stores it in SectionKey and syncs the chip selection,
 * while OnSectionKeyChanged raises the three Show* notifications. UpdateEmpty reads whichever list
 * belongs to the current section, so it runs both after a section switch and at the end of each
 * load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Navigation;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>A pending utility row of the Funds tab.</summary>
public sealed class MobileCapitalPendingItem
{
    public long Id { get; init; }
    public required string TypeLabel { get; init; }
    public required string FriendlyName { get; init; }
    public required string ReceivedLabel { get; init; }
    /// <summary>
    /// Despite its name, this holds the row's pending label, because LoadAsync fills it from
    /// PendingLabel.
    /// </summary>
    public required string AssignedAmountLabel { get; init; }
}

/// <summary>An assignment history row of the Funds tab.</summary>
public sealed class MobileCapitalHistoryItem
{
    public required string Concept { get; init; }
    public required string TimestampLabel { get; init; }
    public required string Summary { get; init; }
}

/// <summary>A section chip of the Funds tab (funds, pending, history).</summary>
public sealed partial class MobileCapitalSectionOption : ObservableObject
{
    public required string Value { get; init; }
    public required string Title { get; init; }
    /// <summary>
    /// Label mirrors Title, so bindings to either name show the same text.
    /// </summary>
    public string Label => Title;
    /// <summary>
    /// ApplySectionKey sets this on every chip. Exactly one chip ends up selected, because the
    /// normalized key always equals one of the three Values.
    /// </summary>
    [ObservableProperty] private bool isSelected;
}

/// <summary>The Funds tab: capital totals, funds, pending utilities and assignment history.</summary>
public sealed partial class MobileCapitalViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly GetDashboardSnapshot _getSnapshot;
    private readonly ILedgerUserId _ledgerUserId;

    /// <summary>
    /// Money labels read "$0" until LoadAsync replaces them with values formatted in the list's
    /// display currency.
    /// </summary>
    [ObservableProperty] private string capitalTotalLabel = "$0";
    [ObservableProperty] private string productiveLabel = "$0";
    [ObservableProperty] private string availableLabel = "$0";
    [ObservableProperty] private string freeCapitalLabel = "$0";
    [ObservableProperty] private string protectedLabel = "$0";
    [ObservableProperty] private int pendingUtilityCount;
    [ObservableProperty] private string pendingUtilityLabel = "$0";
    [ObservableProperty] private bool hasPendingUtilities;
    /// <summary>
    /// This is null when the capital list has no first pending utility. In that case
    /// HasPendingUtilities is false even if the count is positive.
    /// </summary>
    [ObservableProperty] private long? firstPendingUtilityId;
    [ObservableProperty] private string templateHeadline = "";
    [ObservableProperty] private string templateDetail = "";
    [ObservableProperty] private IReadOnlyList<CapitalFundCardRow> funds = [];
    [ObservableProperty] private IReadOnlyList<MobileCapitalPendingItem> pendingUtilities = [];
    [ObservableProperty] private IReadOnlyList<MobileCapitalHistoryItem> assignmentHistory = [];
    /// <summary>
    /// ApplySectionKey only ever stores "funds", "pending" or "history". UpdateEmpty's default
    /// branch treats any other value as funds.
    /// </summary>
    [ObservableProperty] private string sectionKey = "funds";
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private string emptyTitle = "";
    [ObservableProperty] private string emptyMessage = "";

    public MobileCapitalViewModel(LoadModuleList loadModuleList, GetDashboardSnapshot getSnapshot, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _getSnapshot = getSnapshot;
        _ledgerUserId = ledgerUserId;
        // The first chip starts selected to match SectionKey's initial "funds". Chip titles are
        // localized once here, at construction.
        SectionOptions =
        [
            new MobileCapitalSectionOption { Value = "funds", Title = GalnovexLocale.T("mobile.capital.funds", "Fondos"), IsSelected = true },
            new MobileCapitalSectionOption { Value = "pending", Title = GalnovexLocale.T("mobile.capital.pending", "Pendientes") },
            new MobileCapitalSectionOption { Value = "history", Title = GalnovexLocale.T("mobile.capital.history", "Historial") },
        ];
    }

    public IReadOnlyList<MobileCapitalSectionOption> SectionOptions { get; }

    public bool ShowFundsSection => SectionKey == "funds";
    public bool ShowPendingSection => SectionKey == "pending";
    public bool ShowHistorySection => SectionKey == "history";

    /// <summary>Shows one section: "funds", "pending" or "history"; other keys show the funds.</summary>
    public void ApplySectionKey(string key)
    {
        // For example, " Pending " is trimmed and lowered to "pending", and "Assignments" maps to
        // "history". A null key makes the switch input null, so it falls to "funds".
        var normalized = key?.Trim().ToLowerInvariant() switch
        {
            "pending" or "utilities" => "pending",
            "history" or "assignments" => "history",
            _ => "funds",
        };
        SectionKey = normalized;
        foreach (var option in SectionOptions)
            option.IsSelected = option.Value == normalized;
        // The empty state depends on the selected section's list, so it is recomputed on every
        // switch, not only after a load.
        UpdateEmpty();
    }

    [RelayCommand]
    private void SelectSection(string key) => ApplySectionKey(key);

    /// <summary>
    /// This is the generated hook for SectionKey. The Show* properties are computed, so they need
    /// explicit change notifications.
    /// </summary>
    partial void OnSectionKeyChanged(string value)
    {
        OnPropertyChanged(nameof(ShowFundsSection));
        OnPropertyChanged(nameof(ShowPendingSection));
        OnPropertyChanged(nameof(ShowHistorySection));
    }

    /// <summary>
    /// Navigates through Shell to the assign-capital route with the utility id in the query string.
    /// It does not reload anything itself.
    /// </summary>
    [RelayCommand]
    private Task AssignUtilityAsync(long utilityId) =>
        Shell.Current.GoToAsync($"{MobileRoutes.AssignCapital}?utilityId={utilityId}");

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        await RunAsync(async () =>
        {
            var m = await _loadModuleList.ExecuteAsync("capital", ct);
            // The ledger user id is resolved before the snapshot call. The capital, snapshot and
            // funds fetches run one after another, not in parallel.
            var snap = await _getSnapshot.ExecuteAsync(await _ledgerUserId.ResolveAsync(ct), ct);
            var cur = m.DisplayCurrency;
            // The snapshot's figures are formatted in the capital list's currency, because the
            // snapshot supplies no currency of its own here.
            string Money(decimal v) => MobileMoneyFormatter.FormatKpi(v, cur);
            CapitalTotalLabel = Money(snap.GrossLiquidity);
            ProductiveLabel = Money(snap.AssignedCapital);
            AvailableLabel = Money(snap.AvailableCapital);
            FreeCapitalLabel = Money(snap.FreeMoney);
            ProtectedLabel = Money(snap.ReservedInVaults);
            PendingUtilityCount = m.PendingUtilityCount;
            PendingUtilityLabel = MobileMoneyFormatter.FormatKpi(m.PendingUtilityAmount, cur);
            // Both a positive count and a non-null first id are required. So whenever the flag is
            // true, FirstPendingUtilityId holds an id to route with.
            HasPendingUtilities = m.PendingUtilityCount > 0 && m.FirstPendingUtilityId is not null;
            FirstPendingUtilityId = m.FirstPendingUtilityId;
            TemplateHeadline = m.TemplateDistributionHeadline;
            TemplateDetail = m.TemplateDistributionDetail;
            // The "funds" list also carries archived (deleted) funds, so the card's sheet can offer Restore.
            Funds = (await _loadModuleList.ExecuteAsync("funds", ct)).CapitalFundCards;
            // Only rows with CanAssign set become pending items. PendingUtilities.Count can
            // therefore differ from PendingUtilityCount, which comes straight from the list.
            PendingUtilities = m.CapitalUtilities.Where(u => u.CanAssign).Select(u => new MobileCapitalPendingItem
            {
                Id = u.Id,
                TypeLabel = u.BusinessUnit,
                FriendlyName = u.Origin,
                ReceivedLabel = u.DateLabel,
                AssignedAmountLabel = u.PendingLabel,
            }).ToList();
            // Concept joins the fund name and amount with a middle dot. Summary is trimmed, so an
            // empty origin or percent leaves no stray space: origin "Sales" with an empty percent
            // gives "Sales".
            AssignmentHistory = m.CapitalHistory.Select(h => new MobileCapitalHistoryItem
            {
                Concept = $"{h.FundName} · {h.AmountLabel}",
                TimestampLabel = h.DateLabel,
                Summary = $"{h.Origin} {h.PercentLabel}".Trim(),
            }).ToList();
            // This runs last, after Funds, PendingUtilities and AssignmentHistory are all
            // replaced, so the empty state reflects the new lists.
            UpdateEmpty();
        });
    }

    /// <summary>
    /// Picks the current section's list and sets the empty flag, title and message in one tuple
    /// assignment. Any key other than "pending" or "history" uses the funds list.
    /// </summary>
    private void UpdateEmpty()
    {
        (IsEmpty, EmptyTitle, EmptyMessage) = SectionKey switch
        {
            "pending" => (PendingUtilities.Count == 0,
                GalnovexLocale.T("mobile.capital.emptyPendingTitle", "Sin utilidades pendientes"),
                GalnovexLocale.T("mobile.capital.emptyPendingMessage", "Todo tu capital está asignado.")),
            "history" => (AssignmentHistory.Count == 0,
                GalnovexLocale.T("mobile.capital.emptyHistoryTitle", "Sin asignaciones"),
                GalnovexLocale.T("mobile.capital.emptyHistoryMessage", "Aún no has distribuido capital a tus fondos.")),
            _ => (Funds.Count == 0,
                GalnovexLocale.T("mobile.capital.emptyFundsTitle", "Sin fondos"),
                GalnovexLocale.T("mobile.capital.emptyFundsMessage", "Crea tu primer fondo de capital.")),
        };
    }
}
