/*
 * Builds the Home tab from three reads: the live dashboard, the dashboard snapshot for the
 * resolved ledger user, and the "funds" module's fund cards. LoadAsync runs the reads in that
 * order and passes the results to Apply. Apply turns them into formatted labels and short lists
 * for the view. Most money figures use the dashboard's base currency, falling back to COP. Where
 * the snapshot has a value, it takes precedence over one derived from the dashboard lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The Home tab: month totals, capital, alerts and short lists from the live dashboard.</summary>
public sealed partial class MobileHomeViewModel : MobileViewModelBase
{
    private readonly LoadLiveDashboard _loadLiveDashboard;
    private readonly LoadModuleList _loadModuleList;
    private readonly GetDashboardSnapshot _getSnapshot;
    private readonly ILedgerUserId _ledgerUserId;

    [ObservableProperty] private string availableCapitalLabel = "$0";
    [ObservableProperty] private string monthIncomeLabel = "$0";
    [ObservableProperty] private string monthExpenseLabel = "$0";
    [ObservableProperty] private string freeCapitalLabel = "$0";
    [ObservableProperty] private string assignedLabel = "$0";
    [ObservableProperty] private string netWorthValue = "$0";
    [ObservableProperty] private string totalAssetsValue = "$0";
    [ObservableProperty] private string totalLiabilitiesValue = "$0";
    [ObservableProperty] private string savingsValue = "0%";
    [ObservableProperty] private string? firstPendingSetupRoute;
    [ObservableProperty] private bool showSetupBanner;
    [ObservableProperty] private bool hasAlerts;
    [ObservableProperty] private IReadOnlyList<MobileAlertItem> alerts = [];
    [ObservableProperty] private IReadOnlyList<MobileDashboardFooterItem> recentMovements = [];
    [ObservableProperty] private IReadOnlyList<MobileDashboardFooterItem> goals = [];
    [ObservableProperty] private IReadOnlyList<MobileDistributionItem> funds = [];
    [ObservableProperty] private IReadOnlyList<MobileProjectDashboardRow> projects = [];
    [ObservableProperty] private IReadOnlyList<MobileHabitDashboardItem> habits = [];
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private bool hasFunds;

    public MobileHomeViewModel(LoadLiveDashboard loadLiveDashboard, LoadModuleList loadModuleList, GetDashboardSnapshot getSnapshot, ILedgerUserId ledgerUserId)
    {
        _loadLiveDashboard = loadLiveDashboard;
        _loadModuleList = loadModuleList;
        _getSnapshot = getSnapshot;
        _ledgerUserId = ledgerUserId;
    }

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        await RunAsync(async () =>
        {
            var m = await _loadLiveDashboard.ExecuteAsync(null, ct);
            // Assigned capital and the fund balances are the figures the Funds tab shows.
            var snap = await _getSnapshot.ExecuteAsync(await _ledgerUserId.ResolveAsync(ct), ct);
            // Fund balances come from the funds module cards, not from the dashboard's own fund
            // list, which is only used for the empty check.
            Apply(m, snap.AssignedCapital, (await _loadModuleList.ExecuteAsync("funds", ct)).CapitalFundCards);
        });
    }

    private void Apply(LiveDashboardReadModel m, decimal assigned, IReadOnlyList<CapitalFundCardRow> fundCards)
    {
        // A dashboard error is surfaced but doesn't stop the rest of the labels from being filled.
        if (m.ErrorMessage is not null)
            ErrorMessage = m.ErrorMessage;
        var cur = string.IsNullOrWhiteSpace(m.BaseCurrency) ? "COP" : m.BaseCurrency;
        string Money(decimal v) => MobileMoneyFormatter.FormatKpi(v, cur);

        // Takes the engine value first, then the snapshot's available capital, then 0.
        var available = m.EngineAvailableCapital ?? m.Snapshot?.AvailableCapital ?? 0m;
        AvailableCapitalLabel = Money(available);
        MonthIncomeLabel = Money(m.Period.MonthIncome);
        MonthExpenseLabel = Money(m.Period.MonthExpenses);
        FreeCapitalLabel = Money(m.Period.PendingUtility);
        AssignedLabel = Money(assigned);
        // Without a snapshot, liabilities are the sum of the remaining debt balances.
        var liabilities = m.Snapshot?.TotalDebts ?? m.Debts.Sum(d => d.RemainingBalance);
        TotalAssetsValue = Money(m.Period.TotalAssets);
        TotalLiabilitiesValue = Money(liabilities);
        // The snapshot net worth wins; otherwise it is assets minus liabilities, e.g. 1,000 − 300
        // gives 700.
        NetWorthValue = Money(m.Snapshot?.NetWorth ?? m.Period.TotalAssets - liabilities);
        // At most one decimal: 12.34 shows as "12.3%" and 12 as "12%".
        SavingsValue = m.SavingsRate.ToString("0.#") + "%";

        // Points at the first unconfigured setup item, but only when its nav tag is non-empty;
        // otherwise null.
        FirstPendingSetupRoute = m.Setup.Items.FirstOrDefault(i => !i.Configured)?.NavTag is { Length: > 0 } tag ? tag : null;
        // The banner needs setup to be incomplete and to have at least one item.
        ShowSetupBanner = !m.Setup.Complete && m.Setup.Total > 0;

        var alerts = new List<MobileAlertItem>();
        // A status chip becomes an alert unless its tone is Good; Critical maps to "error" and any
        // other tone to "warning".
        if (m.Status is { Tone: not DashboardChipTone.Good } status)
        {
            alerts.Add(new MobileAlertItem
            {
                Title = status.Title,
                Message = status.Message,
                Severity = status.Tone == DashboardChipTone.Critical ? "error" : "warning",
            });
        }

        // Up to three upcoming dues follow the status alert, all as warnings.
        alerts.AddRange(m.UpcomingDues.Take(3).Select(d => new MobileAlertItem
        {
            Title = $"{d.KindLabel}: {d.Description}",
            Message = $"{Money(d.Amount)} · {d.DueAt}",
            Severity = "warning",
        }));
        Alerts = alerts;
        HasAlerts = alerts.Count > 0;

        // Shows the five most recent movements. Types starting with "ingreso" or "income", in any
        // case, link to incomes; everything else links to expenses.
        RecentMovements = m.RecentCash.Take(5).Select(c => new MobileDashboardFooterItem
        {
            Title = c.Concepto,
            MetaLabel = c.Fecha,
            AmountLabel = Money(c.Monto),
            Route = c.Tipo.StartsWith("ingreso", StringComparison.OrdinalIgnoreCase)
                || c.Tipo.StartsWith("income", StringComparison.OrdinalIgnoreCase) ? "incomes" : "expenses",
        }).ToList();
        // The progress percent is current over target times 100 with no decimals, e.g. 250 of
        // 1,000 gives "25%". A target of zero or less shows "—". Amounts use each goal's own
        // currency.
        Goals = m.Goals.Take(3).Select(g => new MobileDashboardFooterItem
        {
            Title = g.Title,
            MetaLabel = g.TargetAmount > 0 ? (g.CurrentAmount / g.TargetAmount * 100m).ToString("0") + "%" : "—",
            AmountLabel = MobileMoneyFormatter.FormatKpi(g.CurrentAmount, g.Currency),
            Route = "goals",
        }).ToList();
        // Archived fund cards are left out.
        Funds = fundCards.Where(f => !f.IsArchived).Select(f => new MobileDistributionItem
        {
            Label = f.Name,
            AmountLabel = f.BalanceLabel,
            AccentColor = f.Color,
        }).ToList();
        HasFunds = Funds.Count > 0;
        Projects = m.Projects.Take(3).Select(p => new MobileProjectDashboardRow
        {
            Name = p.Name,
            QuoteLabel = Money(p.Quote),
            CostsLabel = Money(p.Costs),
            UtilityLabel = Money(p.Utility),
            MarginLabel = p.MarginPercent.ToString("0.0") + "%",
        }).ToList();
        Habits = m.Habits.Take(5).Select(h => new MobileHabitDashboardItem { Name = h.Name, Meta = h.Meta }).ToList();
        // No database, or a month with no income, no expenses, no recent cash and no dashboard
        // funds, counts as empty.
        IsEmpty = !m.DatabaseFound
            || (m.Period.MonthIncome == 0 && m.Period.MonthExpenses == 0 && m.RecentCash.Count == 0 && m.Funds.Count == 0);
        // The no-database message is only used when no dashboard error was already set.
        if (!m.DatabaseFound)
            ErrorMessage ??= GalnovexLocale.T("mobile.home.noDatabase", "No se encontró la base de datos.");
    }
}
