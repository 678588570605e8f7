/*
 * Builds the dashboard read model: it loads period figures from the legacy store, overlays
 * balances from the financial engine, and then converts every money amount into the display
 * currency. ExecuteAsync drives the sequence. It calls the store, then either MergeEngineSnapshot,
 * or WithStatusFromProjections if the engine path throws, then ConvertToDisplayCurrencyAsync. Each
 * step produces a new model through Clone rather than changing the one it received. The status
 * teaser and savings rate are computed again at each step, so they always match the amounts shown
 * in that step's output.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Dashboard;
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Dashboard query: period KPIs from the legacy read store, authoritative balances from the financial engine.
/// </summary>
public sealed class LoadDashboardKpis
{
    /// <summary>
    /// Currency code that store and engine amounts are taken to be in. It is also the source
    /// currency of any amount whose row names no currency.
    /// </summary>
    private const string LedgerCurrency = "COP";

    private readonly ILegacyFinanceReadStore _store;
    private readonly IFinancialEngine _engine;
    private readonly ICurrencyService _currency;
    private readonly ILedgerUserId _ledgerUserId;

    public LoadDashboardKpis(
        ILegacyFinanceReadStore store,
        IFinancialEngine engine,
        ICurrencyService currency,
        ILedgerUserId ledgerUserId)
    {
        _store = store;
        _engine = engine;
        _currency = currency;
        _ledgerUserId = ledgerUserId;
    }

    public async Task<LiveDashboardReadModel> ExecuteAsync(
        FinancePeriodSelection? period = null,
        CancellationToken cancellationToken = default)
    {
        // The store decides the period window; a null period is passed straight through to it.
        var model = await _store.LoadDashboardAsync(period, cancellationToken).ConfigureAwait(false);
        // With no database or with a load error, the model is returned as loaded, skipping both
        // the engine overlay and the currency conversion.
        if (!model.DatabaseFound || model.ErrorMessage is not null)
            return model;

        LiveDashboardReadModel result;
        // The bare catch means any exception from resolving the user or taking the snapshot,
        // cancellation included, leads to WithStatusFromProjections instead of failing the query.
        try
        {
            var userId = await _ledgerUserId.ResolveAsync(cancellationToken).ConfigureAwait(false);
            var snap = await _engine.SnapshotAsync(userId, cancellationToken).ConfigureAwait(false);
            result = MergeEngineSnapshot(model, snap);
        }
        catch
        {
            result = WithStatusFromProjections(model);
        }

        // Both the engine path and the fallback path pass through conversion, so the display
        // currency is applied whichever one produced the result.
        return await ConvertToDisplayCurrencyAsync(result, cancellationToken).ConfigureAwait(false);
    }

    private async Task<LiveDashboardReadModel> ConvertToDisplayCurrencyAsync(
        LiveDashboardReadModel model,
        CancellationToken ct)
    {
        // The target is the model's base currency, trimmed and upper-cased, for example " usd "
        // becomes "USD". A blank value means the ledger currency, and the early return below then
        // leaves every figure as it is.
        var target = string.IsNullOrWhiteSpace(model.BaseCurrency)
            ? LedgerCurrency
            : model.BaseCurrency.Trim().ToUpperInvariant();
        if (string.Equals(target, LedgerCurrency, StringComparison.OrdinalIgnoreCase))
            return model;

        // Converts one amount from a source currency (the ledger currency unless given) into the
        // display currency. When the service returns null, the original amount passes through
        // unchanged and the model is returned unconverted, in the ledger currency, below; the
        // figures after it are then not sent to the service.
        var missingRate = false;
        // The service call passes 1 as its first argument, and only the returned Amount is used.
        async Task<decimal> Conv(decimal amount, string from = LedgerCurrency)
        {
            if (missingRate || string.Equals(from, target, StringComparison.OrdinalIgnoreCase))
                return amount;
            var r = await _currency.ConvertAsync(1, amount, from, target, ct).ConfigureAwait(false);
            missingRate |= r is null;
            return r?.Amount ?? amount;
        }

        async Task<decimal?> ConvOpt(decimal? amount, string from = LedgerCurrency)
        {
            if (amount is null)
                return null;
            return await Conv(amount.Value, from).ConfigureAwait(false);
        }

        // Series values are doubles, so each point is cast to decimal for Conv and back to double
        // afterwards.
        async Task<IReadOnlyList<double>> ConvSeries(IReadOnlyList<double> values)
        {
            var list = new List<double>(values.Count);
            foreach (var v in values)
                list.Add((double)await Conv((decimal)v).ConfigureAwait(false));
            return list;
        }

        // Each money figure in the period is converted. The six conversions run one after another
        // because Conv shares the missingRate flag.
        var period = new PeriodKpis
        {
            MonthIncome = await Conv(model.Period.MonthIncome).ConfigureAwait(false),
            YearIncome = await Conv(model.Period.YearIncome).ConfigureAwait(false),
            MonthExpenses = await Conv(model.Period.MonthExpenses).ConfigureAwait(false),
            PendingUtility = await Conv(model.Period.PendingUtility).ConfigureAwait(false),
            TotalAssets = await Conv(model.Period.TotalAssets).ConfigureAwait(false),
            ReservedVaults = await Conv(model.Period.ReservedVaults).ConfigureAwait(false)
        };

        SnapshotStrip? snapshot = null;
        if (model.Snapshot is not null)
        {
            // Currency is set to the target because every amount in the strip has now been
            // converted. A null figure stays null.
            snapshot = new SnapshotStrip
            {
                NetWorth = await ConvOpt(model.Snapshot.NetWorth).ConfigureAwait(false),
                CashFlow = await ConvOpt(model.Snapshot.CashFlow).ConfigureAwait(false),
                TotalDebts = await ConvOpt(model.Snapshot.TotalDebts).ConfigureAwait(false),
                AvailableCapital = await ConvOpt(model.Snapshot.AvailableCapital).ConfigureAwait(false),
                Currency = target,
                SnapshotDate = model.Snapshot.SnapshotDate
            };
        }

        // Labels are reused unchanged, since only the amounts depend on currency.
        var trend = new TrendSeries
        {
            Labels = model.Trend.Labels,
            Income = await ConvSeries(model.Trend.Income).ConfigureAwait(false),
            Expenses = await ConvSeries(model.Trend.Expenses).ConfigureAwait(false),
            CashFlow = await ConvSeries(model.Trend.CashFlow).ConfigureAwait(false),
            Savings = await ConvSeries(model.Trend.Savings).ConfigureAwait(false)
        };

        var expenseCategories = new List<ExpenseCategoryRow>();
        foreach (var c in model.ExpenseCategories)
        {
            expenseCategories.Add(new ExpenseCategoryRow
            {
                Label = c.Label,
                Amount = await Conv(c.Amount).ConfigureAwait(false),
                Percent = c.Percent
            });
        }

        var funds = new List<FundRow>();
        foreach (var f in model.Funds)
        {
            funds.Add(new FundRow
            {
                Id = f.Id,
                Name = f.Name,
                BalanceAfter = f.BalanceAfter is null ? null : await Conv(f.BalanceAfter.Value).ConfigureAwait(false),
                Color = f.Color
            });
        }

        var goals = new List<GoalRow>();
        foreach (var g in model.Goals)
        {
            // Goals can be held in their own currency. Conv makes no service call when that
            // currency already equals the target, and the row is then labelled with the target.
            var goalFrom = string.IsNullOrWhiteSpace(g.Currency) ? LedgerCurrency : g.Currency;
            goals.Add(new GoalRow
            {
                Id = g.Id,
                Title = g.Title,
                CurrentAmount = await Conv(g.CurrentAmount, goalFrom).ConfigureAwait(false),
                TargetAmount = await Conv(g.TargetAmount, goalFrom).ConfigureAwait(false),
                Status = g.Status,
                Currency = target,
                TargetDate = g.TargetDate
            });
        }

        var debts = new List<DebtRow>();
        foreach (var d in model.Debts)
        {
            // Debts use the same per-row source currency rule as goals, and the remaining balance
            // is converted from it.
            var debtFrom = string.IsNullOrWhiteSpace(d.Currency) ? LedgerCurrency : d.Currency;
            debts.Add(new DebtRow
            {
                Id = d.Id,
                Creditor = d.Creditor,
                RemainingBalance = await Conv(d.RemainingBalance, debtFrom).ConfigureAwait(false),
                Status = d.Status,
                Priority = d.Priority,
                Currency = target
            });
        }

        var recentCash = new List<CashEventRow>();
        foreach (var row in model.RecentCash)
        {
            recentCash.Add(new CashEventRow
            {
                Fecha = row.Fecha,
                Concepto = row.Concepto,
                Monto = await Conv(row.Monto).ConfigureAwait(false),
                Tipo = row.Tipo
            });
        }

        var upcomingDues = new List<UpcomingDueRow>();
        foreach (var row in model.UpcomingDues)
        {
            upcomingDues.Add(new UpcomingDueRow
            {
                Kind = row.Kind,
                KindLabel = row.KindLabel,
                Description = row.Description,
                Amount = await Conv(row.Amount).ConfigureAwait(false),
                DueAt = row.DueAt
            });
        }

        var projects = new List<ProjectRow>();
        foreach (var row in model.Projects)
        {
            projects.Add(new ProjectRow
            {
                Name = row.Name,
                Client = row.Client,
                Quote = await Conv(row.Quote).ConfigureAwait(false),
                Costs = await Conv(row.Costs).ConfigureAwait(false),
                Utility = await Conv(row.Utility).ConfigureAwait(false),
                MarginPercent = row.MarginPercent,
                Status = row.Status
            });
        }

        // Engine figures are converted only when present, so a null from the engine or fallback
        // path stays null.
        decimal? engineAvail = model.EngineAvailableCapital is null
            ? null
            : await Conv(model.EngineAvailableCapital.Value).ConfigureAwait(false);
        decimal? engineGross = model.EngineGrossLiquidity is null
            ? null
            : await Conv(model.EngineGrossLiquidity.Value).ConfigureAwait(false);

        // If any rate was missing, everything converted above is discarded. The loaded figures,
        // status and engine values come back unchanged, with the base currency forced to the
        // ledger currency so the label matches the unconverted amounts.
        if (missingRate)
            return Clone(model, model.Snapshot, model.Period, model.Status, model.SavingsRate,
                model.EngineAvailableCapital, model.EngineGrossLiquidity, model.EngineIdentityOk, baseCurrency: LedgerCurrency);

        // Status and savings rate are computed again from the converted figures so the teaser
        // agrees with the amounts shown.
        var savingsRate = DashboardStatusPresentation.SavingsRate(period.MonthIncome, period.MonthExpenses);
        var netWorth = snapshot?.NetWorth ?? 0m;
        // Total debts come from the snapshot, or else from the sum of the converted debt rows.
        var debtsTotal = snapshot?.TotalDebts ?? debts.Sum(d => d.RemainingBalance);
        // When converted total assets are not positive, they are estimated as net worth plus
        // debts. For example, a net worth of 800 and debts of 200 give 1000.
        var totalAssets = period.TotalAssets > 0 ? period.TotalAssets : netWorth + debtsTotal;
        var status = DashboardStatusPresentation.Build(
            engineAvail ?? snapshot?.AvailableCapital ?? 0m,
            period.MonthExpenses,
            debtsTotal,
            totalAssets,
            savingsRate,
            period.CashFlow,
            period.ReservedVaults,
            netWorth);

        return Clone(
            model,
            snapshot,
            period,
            status,
            savingsRate,
            engineAvail,
            engineGross,
            model.EngineIdentityOk,
            baseCurrency: target,
            trend: trend,
            expenseCategories: expenseCategories,
            funds: funds,
            goals: goals,
            debts: debts,
            recentCash: recentCash,
            upcomingDues: upcomingDues,
            projects: projects);
    }

    /// <summary>
    /// Keeps the store's income and expense figures for the period but takes pending utility,
    /// reserved vaults and balances from the engine. The engine's total assets replace the store's
    /// unless they are exactly zero. The strip keeps the loaded snapshot's currency and date when a
    /// snapshot exists; otherwise it uses the model's base currency and today's date formatted
    /// yyyy-MM-dd. The engine's consistency flag becomes EngineIdentityOk.
    /// </summary>
    private static LiveDashboardReadModel MergeEngineSnapshot(
        LiveDashboardReadModel model,
        FinancialSnapshot snap)
    {
        var period = new PeriodKpis
        {
            MonthIncome = model.Period.MonthIncome,
            YearIncome = model.Period.YearIncome,
            MonthExpenses = model.Period.MonthExpenses,
            PendingUtility = snap.PendingUtility,
            TotalAssets = snap.TotalAssets != 0 ? snap.TotalAssets : model.Period.TotalAssets,
            ReservedVaults = snap.ReservedInVaults
        };

        var savingsRate = DashboardStatusPresentation.SavingsRate(period.MonthIncome, period.MonthExpenses);
        // The strip's cash flow and the status use the period's cash flow, not a figure from the
        // engine.
        var cashFlow = period.CashFlow;

        var strip = new SnapshotStrip
        {
            NetWorth = snap.NetWorth,
            CashFlow = cashFlow,
            TotalDebts = snap.TotalDebts,
            AvailableCapital = snap.AvailableCapital,
            Currency = model.Snapshot?.Currency ?? model.BaseCurrency,
            SnapshotDate = model.Snapshot?.SnapshotDate ?? DateTime.Today.ToString("yyyy-MM-dd")
        };

        var status = DashboardStatusPresentation.Build(
            snap.AvailableCapital,
            period.MonthExpenses,
            snap.TotalDebts,
            period.TotalAssets,
            savingsRate,
            cashFlow,
            period.ReservedVaults,
            snap.NetWorth);

        return Clone(
            model,
            strip,
            period,
            status,
            savingsRate,
            snap.AvailableCapital,
            snap.GrossLiquidity,
            snap.IsConsistent);
    }

    /// <summary>
    /// Used when the engine is unavailable. It rebuilds the status only from what the store loaded:
    /// available capital and net worth come from the snapshot or default to 0. Debts come from the
    /// snapshot or from the sum of the debt rows. Total assets use the same fallback as the
    /// conversion step, so 800 net worth and 200 debts give 1000.
    /// </summary>
    private static LiveDashboardReadModel WithStatusFromProjections(LiveDashboardReadModel model)
    {
        var p = model.Period;
        var savingsRate = DashboardStatusPresentation.SavingsRate(p.MonthIncome, p.MonthExpenses);
        var available = model.Snapshot?.AvailableCapital ?? 0m;
        var debts = model.Snapshot?.TotalDebts ?? model.Debts.Sum(d => d.RemainingBalance);
        var net = model.Snapshot?.NetWorth ?? 0m;
        var total = p.TotalAssets > 0 ? p.TotalAssets : net + debts;
        var status = DashboardStatusPresentation.Build(
            available,
            p.MonthExpenses,
            debts,
            total,
            savingsRate,
            p.CashFlow,
            p.ReservedVaults,
            net);

        // The store's available capital, or 0, is reported as the engine's available capital,
        // which lets the conversion step treat it like an engine figure. Gross liquidity and
        // identity are kept as loaded.
        return Clone(model, model.Snapshot, p, status, savingsRate,
            available, model.EngineGrossLiquidity, model.EngineIdentityOk);
    }

    /// <summary>
    /// Copies every field of the model into a new instance, replacing only the parts supplied. Each
    /// optional argument left null keeps the model's value, so callers pass just what they changed.
    /// Strip, period, status, savings rate and engine values are always replaced, and a null strip
    /// or engine value is stored as null. Habits, setup and backup sync are always copied from the
    /// model unchanged.
    /// </summary>
    private static LiveDashboardReadModel Clone(
        LiveDashboardReadModel model,
        SnapshotStrip? strip,
        PeriodKpis period,
        DashboardStatusTeaser status,
        decimal savingsRate,
        decimal? engineAvailable,
        decimal? engineGross,
        bool? identityOk,
        string? baseCurrency = null,
        TrendSeries? trend = null,
        IReadOnlyList<ExpenseCategoryRow>? expenseCategories = null,
        IReadOnlyList<FundRow>? funds = null,
        IReadOnlyList<GoalRow>? goals = null,
        IReadOnlyList<DebtRow>? debts = null,
        IReadOnlyList<CashEventRow>? recentCash = null,
        IReadOnlyList<UpcomingDueRow>? upcomingDues = null,
        IReadOnlyList<ProjectRow>? projects = null)
    {
        return new LiveDashboardReadModel
        {
            DatabaseFound = model.DatabaseFound,
            SourceLabel = model.SourceLabel,
            DatabasePath = model.DatabasePath,
            ErrorMessage = model.ErrorMessage,
            UserDisplayName = model.UserDisplayName,
            BaseCurrency = baseCurrency ?? model.BaseCurrency,
            TodayLabel = model.TodayLabel,
            PeriodHint = model.PeriodHint,
            Snapshot = strip,
            Period = period,
            Funds = funds ?? model.Funds,
            Goals = goals ?? model.Goals,
            Debts = debts ?? model.Debts,
            RecentCash = recentCash ?? model.RecentCash,
            UpcomingDues = upcomingDues ?? model.UpcomingDues,
            Trend = trend ?? model.Trend,
            ExpenseCategories = expenseCategories ?? model.ExpenseCategories,
            Projects = projects ?? model.Projects,
            Habits = model.Habits,
            Setup = model.Setup,
            BackupSync = model.BackupSync,
            Status = status,
            SavingsRate = savingsRate,
            EngineAvailableCapital = engineAvailable,
            EngineGrossLiquidity = engineGross,
            EngineIdentityOk = identityOk
        };
    }
}
