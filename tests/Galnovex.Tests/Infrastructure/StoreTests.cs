/*
 * Runs the app's module lists and financial engine against a freshly bootstrapped database, with
 * one FreshInstall per test, and checks that writes land in the right lists, snapshots and
 * dashboards. Each test starts an install with a registered first account, writes through the
 * engine or the use cases, and reads back through ModuleAsync. ModuleAsync fails the test on any
 * logged exception or on the error subtitle. Many tests end with AssertNoFaults, so exceptions
 * that the stores swallow and log after the last read still fail the test.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;

namespace Galnovex.Tests.Infrastructure;

/// <summary>
/// The module lists and the engine's writes on a database made by the fresh-install path
/// (<see cref="FreshInstall"/>), through the services the app resolves.
/// </summary>
[Collection(StoreTestsCollection.Name)]
public sealed class StoreTests
{
    private static DateOnly Today => FreshInstall.Today;

    /// <summary>
    /// Yields one theory case per module id, so each module list gets its own fresh install and its
    /// own pass or fail.
    /// </summary>
    public static TheoryData<string> ModuleIds => new(FreshInstall.ModuleIds);

    [Theory]
    [MemberData(nameof(ModuleIds))]
    public async Task Every_module_list_loads_on_a_fresh_install(string moduleId)
    {
        // Disposing the install clears the session, restores the environment variables and deletes
        // its temporary folder.
        await using var app = await FreshInstall.StartAsync();

        var model = await app.ModuleAsync(moduleId);

        Assert.False(string.IsNullOrWhiteSpace(model.Title));
    }

    [Fact]
    public async Task Module_lists_carry_the_users_base_currency()
    {
        await using var app = await FreshInstall.StartAsync();
        await app.Get<SaveCurrencySettings>().ExecuteAsync(app.UserId, "EUR", "automatic", false, 7);

        // The EUR base currency has to reach the lists that show money, checked here on capital
        // and goals.
        Assert.Equal("EUR", (await app.ModuleAsync("capital")).DisplayCurrency);
        Assert.Equal("EUR", (await app.ModuleAsync("goals")).DisplayCurrency);
    }

    [Fact]
    public async Task Dashboard_without_a_rate_for_the_base_currency_stays_in_the_ledger_currency()
    {
        await using var app = await FreshInstall.StartAsync();
        await app.Get<SaveCurrencySettings>().ExecuteAsync(app.UserId, "EUR", "automatic", false, 7);
        await app.IncomeAsync(1000m);

        var dashboard = await app.Get<LoadDashboardKpis>().ExecuteAsync();

        // The test never fetches an EUR rate, and the dashboard is expected to keep COP as its
        // base and show the 1000 COP income unconverted.
        Assert.Equal(("COP", 1000m), (dashboard.BaseCurrency, dashboard.Period.MonthIncome));
    }

    [Fact]
    public async Task Income_utility_and_distribution_reach_the_funds_in_the_snapshot()
    {
        await using var app = await FreshInstall.StartAsync();
        var engine = app.Engine;
        await app.IncomeAsync(1000m);
        var savings = await app.FundAsync("Ahorro", 60m);
        var investing = await app.FundAsync("Inversión", 40m);

        // The income left one utility pending, offered for assignment on the capital screen.
        var capital = await app.ModuleAsync("capital");
        // One income of 1000 leaves exactly one utility, fully pending, and it is the one the
        // capital screen offers first.
        var utility = Assert.Single(capital.CapitalUtilities);
        Assert.Equal(1000m, utility.Pending);
        Assert.Equal(utility.Id, capital.FirstPendingUtilityId);
        Assert.Equal(1000m, (await engine.DistributableForAsync(app.UserId, utility.Id)).Effective);

        // Splitting the 1000 as 60 and 40 should put 600 in savings and 400 in investing, which
        // the history labels below check.
        await app.Get<AssignCapital>().ExecuteAsync(
            utility.Id, [new FundAllocation(savings, 60m, null), new FundAllocation(investing, 40m, null)], null, app.UserId);

        // With the whole utility assigned, assigned capital equals total income and nothing stays
        // pending.
        var snapshot = await engine.SnapshotAsync(app.UserId);
        Assert.Equal(1000m, snapshot.TotalIncome);
        Assert.Equal(1000m, snapshot.AssignedCapital);
        Assert.Equal(0m, snapshot.PendingUtility);
        Assert.Equal(2, snapshot.ActiveFunds);
        var after = await app.ModuleAsync("capital");
        Assert.Equal(0m, after.PendingUtilityAmount);
        Assert.Null(after.FirstPendingUtilityId);
        Assert.Equal(2, after.CapitalHistory.Count);
        Assert.Contains(after.CapitalHistory, h => h.FundName == "Ahorro" && h.AmountLabel.Contains("600"));
        Assert.Contains(after.CapitalHistory, h => h.FundName == "Inversión" && h.AmountLabel.Contains("400"));

        // Nothing is left to distribute: a second assignment of the same utility is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            engine.DistributeToFundsAsync(app.UserId, utility.Id, [new FundAllocation(savings, 100m, null)]));
        app.AssertNoFaults();
    }

    [Fact]
    public async Task Another_accounts_money_stays_out_of_the_users_lists_and_dashboard()
    {
        await using var app = await FreshInstall.StartAsync();
        var engine = app.Engine;
        // A second account on the phone puts its own income in a fund and leaves a bill pending.
        var (ok, error, other) = await app.Get<RegisterUser>()
            .ExecuteAsync("Beto Prueba", "beto@example.com", "secreta123", "secreta123");
        Assert.True(ok, error);
        var source = await engine.RegisterIncomeSourceAsync(other,
            new IncomeSourceWriteData("Sueldo Beto", "", "#22AA66", "briefcase", true));
        await engine.RegisterIncomeAsync(other, new IncomeWriteData(700m, "Nómina", Today, source, "COP", false));
        var otherFund = await engine.RegisterCapitalFundAsync(other, new CapitalFundWriteData(
            "Viajes", "", "wallet", "#3366FF", "active", "high", 100m, null, null, 0, "", true));
        // At this point only the second account has income, so the first pending utility on the
        // capital list can only be its own.
        var otherUtility = (await app.ModuleAsync("capital")).FirstPendingUtilityId!.Value;
        await app.Get<AssignCapital>().ExecuteAsync(otherUtility, [new FundAllocation(otherFund, 100m, null)], null, other);
        await engine.RegisterExpenseAsync(other, new ExpenseWriteData(90m, "Luz de Beto", Today, "pending", true));

        // The session is bound to the first account, so the lists and dashboard below are loaded
        // for Ana.
        app.Get<IAuthSession>().Bind(app.UserId, "ana@example.com", "Ana Prueba", remember: true);
        await app.IncomeAsync(1000m);
        var savings = await app.FundAsync("Ahorro", 100m);
        var utility = (await app.ModuleAsync("capital")).FirstPendingUtilityId!.Value;
        await app.Get<AssignCapital>().ExecuteAsync(utility, [new FundAllocation(savings, 100m, null)], null, app.UserId);

        // Ana's funds hold exactly her liquidity: no excess and no reset is asked.
        var funds = await app.ModuleAsync("funds");
        // Ana's fund holds her 1000 against her 1000 of liquidity, so counting Beto's 700 fund
        // here would show up as an excess.
        Assert.Equal(0m, funds.FundsExcessOverLiquidity);
        Assert.False(funds.FundsNeedsReset);
        var dashboard = await app.Get<ILegacyFinanceReadStore>().LoadDashboardAsync();
        // Beto's pending bill must stay off Ana's upcoming dues.
        Assert.DoesNotContain(dashboard.UpcomingDues, d => d.Description == "Luz de Beto");
        Assert.Equal("Ahorro", Assert.Single((await app.ModuleAsync("capital")).CapitalHistory).FundName);
        Assert.Single((await app.ModuleAsync("incomes")).Rows);
        Assert.Empty((await app.ModuleAsync("expenses")).RecurringRows);
        app.AssertNoFaults();
    }

    [Fact]
    public async Task An_older_month_of_the_journal_lists_its_entry_behind_a_hundred_newer_ones()
    {
        await using var app = await FreshInstall.StartAsync();
        var old = Today.AddMonths(-6);
        await app.Engine.UpsertJournalEntryAsync(app.UserId, new JournalWriteData(old, "Mes viejo", "Plan", "good", []));
        // The hundred daily entries run from today back 99 days, so every one of them is newer
        // than the entry placed six months back.
        for (var day = 0; day < 100; day++)
            await app.Engine.UpsertJournalEntryAsync(app.UserId, new JournalWriteData(Today.AddDays(-day), "Día", "Nota", "good", []));

        // The month key is the old entry's date formatted as yyyy-MM.
        var month = await app.Get<IModuleListStore>().LoadJournalModuleAsync(old.ToString("yyyy-MM"));

        // Only the six-month-old entry belongs to that month, however many newer entries come
        // before it.
        Assert.Equal("Mes viejo", Assert.Single(month.JournalEntries).Primary);
    }

    [Fact]
    public async Task Debt_payment_lowers_the_remaining_balance_until_paid()
    {
        await using var app = await FreshInstall.StartAsync();
        var engine = app.Engine;
        var debt = await engine.RegisterDebtAsync(app.UserId,
            new DebtWriteData("Banco Uno", 1200m, 1200m, Installment: 100m, TotalInstallments: 12, StartDate: Today));

        // Paying 300 of the 1200 balance leaves 900. This is checked in the payment result, the
        // debts list, the snapshot and the payment history.
        var partial = await engine.RegisterDebtPaymentAsync(app.UserId, debt, new DebtPaymentWriteData(300m, Today));

        Assert.Equal(900m, partial.RemainingBalance);
        Assert.Equal(300m, partial.PaidAmount);
        Assert.Equal(900m, Assert.Single((await app.ModuleAsync("debts")).DebtRows, r => r.Id == debt).Remaining);
        Assert.Equal(900m, (await engine.SnapshotAsync(app.UserId)).TotalDebts);
        var form = await app.Get<LoadDebtPaymentForm>().ExecuteAsync(debt);
        Assert.Equal(300m, Assert.Single(form!.PaymentHistory).Amount);

        // Paying the remaining 900 brings the balance to 0, and the debt's status becomes paid.
        var rest = await engine.RegisterDebtPaymentAsync(app.UserId, debt, new DebtPaymentWriteData(900m, Today));
        Assert.Equal(0m, rest.RemainingBalance);
        Assert.Equal("paid", rest.Status);
        Assert.Equal(0m, (await engine.SnapshotAsync(app.UserId)).TotalDebts);
        // A debt is paid only by its owner.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            engine.RegisterDebtPaymentAsync(app.UserId + 1, debt, new DebtPaymentWriteData(10m, Today)));
        app.AssertNoFaults();
    }

    [Fact]
    public async Task Vault_reserve_is_capped_by_free_money_and_aligned_to_liquidity()
    {
        await using var app = await FreshInstall.StartAsync();
        var engine = app.Engine;
        await app.IncomeAsync(1000m);
        var vault = await app.Get<SaveMoneyVault>().CreateAsync(app.UserId,
            new MoneyVaultWriteData { Name = "Emergencias", TargetAmount = 5000m });

        // The deposit reserves 600 of the 1000 income.
        await engine.RecordVaultMovementAsync(vault, VaultMovementKind.Deposit, 600m, "Reserva");
        Assert.Equal(600m, (await engine.SnapshotAsync(app.UserId)).ReservedInVaults);
        // Only free money (1000 - 600) can be reserved.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            engine.RecordVaultMovementAsync(vault, VaultMovementKind.Deposit, 500m, null));
        // Releasing 100 lowers the reserve from 600 to 500.
        await app.Get<RecordMoneyVaultMovement>().ExecuteAsync(vault, release: true, 100m, "Liberar");
        Assert.Equal(500m, (await engine.SnapshotAsync(app.UserId)).ReservedInVaults);

        // Paying 800 leaves 200 of liquidity: the reserve above it is released.
        await engine.RegisterExpenseAsync(app.UserId, new ExpenseWriteData(800m, "Arriendo", Today, "paid", true));
        await engine.AlignVaultReservesAsync(app.UserId);

        var board = await app.Get<LoadMoneyVaultsBoard>().ExecuteAsync(app.UserId);
        // After alignment the board and the snapshot agree, and the 500 reserve has been cut to
        // the 200 of gross liquidity.
        Assert.Equal(200m, Assert.Single(board.Vaults, v => v.Id == vault).ReservedBalance);
        var snapshot = await engine.SnapshotAsync(app.UserId);
        Assert.Equal(200m, snapshot.ReservedInVaults);
        Assert.Equal(200m, snapshot.GrossLiquidity);
        app.AssertNoFaults();
    }

    [Fact]
    public async Task A_habit_checked_unchecked_and_checked_again_adds_its_goal_contribution_once()
    {
        await using var app = await FreshInstall.StartAsync();
        var engine = app.Engine;
        var goal = await engine.RegisterGoalAsync(app.UserId, new GoalWriteData(
            "Viaje", null, 5000m, 0m, "COP", null, "active", null, 0m, "#3366FF", "plane"));
        var habit = await engine.RegisterHabitAsync(app.UserId, new HabitWriteData(
            "Ahorrar", null, null, "piggy-bank", "#AA3366", 1m, "count", goal, 100m, HabitPlanningData.Defaults));

        // Each toggle returns the new checked state: checked, then unchecked, then checked again.
        Assert.True(await engine.ToggleHabitTodayAsync(habit));
        Assert.False(await engine.ToggleHabitTodayAsync(habit));
        Assert.True(await engine.ToggleHabitTodayAsync(habit));

        // The habit's contribution of 100 is counted once, not twice, even though it was checked a
        // second time.
        Assert.Equal(100m, Assert.Single((await app.ModuleAsync("goals")).GoalCards, g => g.Id == goal).CurrentAmount);
        app.AssertNoFaults();
    }

    [Fact]
    public async Task Deleting_a_paid_project_expense_takes_it_off_the_project_total()
    {
        await using var app = await FreshInstall.StartAsync();
        await app.IncomeAsync(1000m);
        var project = await app.Engine.RegisterProjectAsync(app.UserId, new ProjectWriteData(
            "Tienda web", "ACME", "Ana", 2000m, "COP", Today, null, "in_progress", "high", 10, ""));
        var expense = await app.Engine.RegisterExpenseAsync(app.UserId,
            new ExpenseWriteData(300m, "Hosting", Today, "paid", true, ProjectId: project));
        // A paid expense linked to the project shows up in the project card's expenses.
        Assert.Equal(300m, Assert.Single((await app.ModuleAsync("projects")).ProjectCards).ExpensesAmount);

        await app.Engine.DeleteExpenseAsync(expense);

        var card = Assert.Single((await app.ModuleAsync("projects")).ProjectCards);
        Assert.Equal(0m, card.ExpensesAmount);
        // Once the 300 expense is deleted, the card's utility returns to the project's full 2000.
        Assert.Equal(2000m, card.UtilityAmount);
        app.AssertNoFaults();
    }

    [Fact]
    public async Task Other_writes_show_up_in_their_module_lists()
    {
        await using var app = await FreshInstall.StartAsync();
        var engine = app.Engine;
        var u = app.UserId;
        await app.IncomeAsync(2000m);
        var typeId = await engine.RegisterAssetTypeAsync(u, new AssetTypeWriteData(
            "Inmuebles", "", "home", "#AA6633", "real_estate", "active", false, true, false, false, 0));

        var expense = await engine.RegisterExpenseAsync(u, new ExpenseWriteData(120m, "Mercado", Today, "paid", true, Category: "Alimentación"));
        var asset = await engine.RegisterAssetAsync(u, new AssetWriteData(
            "Apartamento", "real_estate", 250000m, 200000m, "COP", false, null, null, typeId, ""));
        var goal = await engine.RegisterGoalAsync(u, new GoalWriteData(
            "Viaje", null, 5000m, 0m, "COP", null, "active", null, 0m, "#3366FF", "plane"));
        var habit = await engine.RegisterHabitAsync(u, new HabitWriteData(
            "Leer", null, null, "book", "#AA3366", 30m, "min", null, 0m, HabitPlanningData.Defaults));
        var entry = await engine.UpsertJournalEntryAsync(u, new JournalWriteData(Today, "Buen día", "Ahorré", "happy", []));
        var project = await engine.RegisterProjectAsync(u, new ProjectWriteData(
            "Tienda web", "ACME", "Ana", 2000m, "COP", Today, null, "in_progress", "high", 10, ""));
        // This 500 advance is what the income count and the liquidity check below add on top of
        // the payroll income.
        await engine.RegisterProjectPaymentAsync(u, new ProjectPaymentWriteData(project, "advance", "Anticipo", 500m, Today, "COP"));

        Assert.Contains((await app.ModuleAsync("expenses")).ExpenseRows, r => r.Id == expense && r.Amount == 120m);
        Assert.Contains((await app.ModuleAsync("asset-items")).AssetCards, r => r.Id == asset && r.CurrentValue == 250000m);
        Assert.Contains((await app.ModuleAsync("goals")).GoalCards, r => r.Id == goal && r.TargetAmount == 5000m);
        Assert.Contains((await app.ModuleAsync("habits")).HabitCards, r => r.Id == habit && r.Name == "Leer");
        Assert.Contains((await app.ModuleAsync("journal")).JournalEntries, r => r.Id == entry && r.Primary == "Buen día");
        Assert.Equal(500m, Assert.Single((await app.ModuleAsync("projects")).ProjectCards, r => r.Id == project).PaidAmount);
        // The payment is synced as an income of the project. The built incomes loader fills Rows
        // (the phone's income screens read IncomeRows: see report).
        var incomes = (await app.ModuleAsync("incomes")).Rows;
        // There are two rows: the payroll income and the project payment synced as an income.
        Assert.Equal(2, incomes.Count);
        Assert.Contains(incomes, r => r.Primary == "Nómina");
        // Gross liquidity is the 2000 income plus the 500 advance, less the 120 paid expense:
        // 2380.
        Assert.Equal(2500m - 120m, (await engine.SnapshotAsync(u)).GrossLiquidity);

        // With rows in every table, every module list still loads.
        foreach (var id in FreshInstall.ModuleIds)
            await app.ModuleAsync(id);
    }
}
