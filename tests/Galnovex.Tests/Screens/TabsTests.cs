/*
 * Exercises the Home, Movements, Register and More tabs on a fresh app per test.
 * SaveIncomeAndExpense writes a 2,500,000 income and a pending 400,000 expense for the signed-in
 * user. The first test reads them back on home and on the movements tab, including its filters.
 * The last test shows the main shell, gathers every route from the More and Register sections, and
 * navigates to each one. It collects the routes that fail to open so a single assert reports all
 * of them.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Views;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;
using Microsoft.Maui.Controls;

namespace Galnovex.Tests.Screens;

/// <summary>The four main tabs: Home, Movements, Register and More, on the app as the host starts it.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class TabsTests
{
    /// <summary>Saves one income (with its source) and one unpaid expense through the engine, as the forms do.</summary>
    internal static void SaveIncomeAndExpense(ScreenHost app)
    {
        var engine = app.Get<IFinancialEngine>();
        app.Run(async () =>
        {
            // The user id comes from ILedgerUserId, resolved as the forms do, rather than from
            // ScreenHost.UserId.
            var user = await app.Get<ILedgerUserId>().ResolveAsync();
            var source = await engine.RegisterIncomeSourceAsync(user, new IncomeSourceWriteData("Salario", "", "#159A91", "wallet", true));
            await engine.RegisterIncomeAsync(user, new IncomeWriteData(2_500_000m, "Nómina diciembre", DateOnly.FromDateTime(DateTime.Today), source, "COP", false));
            // The expense is left pending, yet home's month expense label still shows its 400,000.
            await engine.RegisterExpenseAsync(user, new ExpenseWriteData(400_000m, "Mercado", DateOnly.FromDateTime(DateTime.Today), "pending", false));
        });
    }

    [Fact]
    public void Home_and_movements_show_the_saved_income_and_expense_and_movements_filter()
    {
        using var app = new ScreenHost();
        SaveIncomeAndExpense(app);

        var home = app.Get<MobileHomeViewModel>();
        app.Run(() => home.LoadCommand.ExecuteAsync(null));
        Assert.Null(home.ErrorMessage);
        Assert.Contains("2.500.000", home.MonthIncomeLabel);
        Assert.Contains("400.000", home.MonthExpenseLabel);
        Assert.False(home.IsEmpty);
        Assert.Contains(home.RecentMovements, m => m.Title == "Nómina diciembre" && m.Route == "incomes");
        Assert.Contains(home.RecentMovements, m => m.Title == "Mercado" && m.Route == "expenses");

        // Home's "Ingreso" shortcut opens the tab with the income filter preset.
        var page = app.Run(() => Task.FromResult(app.Get<MobileMovementsPage>()));
        // The filter is set before OnSelectedAsync, so the tab applies it on selection and shows
        // only the income.
        MobileTabNavigation.PendingMovementsFilter = "income";
        app.Run(page.OnSelectedAsync);
        var movements = (MobileMovementsViewModel)page.BindingContext;
        Assert.Null(movements.ErrorMessage);
        Assert.Equal("Nómina diciembre", Assert.Single(movements.Items).Title);
        Assert.Contains("2.500.000", movements.Items[0].AmountLabel);
        // The items change right after Execute, with no Run: expense leaves only the expense, and
        // all shows both rows.
        movements.SetFilterCommand.Execute("expense");
        Assert.Equal("Mercado", Assert.Single(movements.Items).Title);
        movements.SetFilterCommand.Execute("all");
        // Order sorts the titles, so the check does not depend on the list order.
        Assert.Equal(["Mercado", "Nómina diciembre"], movements.Items.Select(i => i.Title).Order());
    }

    [Fact]
    public void A_fresh_account_shows_empty_tabs()
    {
        // A newly registered user has no rows, so both tabs report empty and movements loads
        // without error.
        using var app = new ScreenHost();
        var home = app.Get<MobileHomeViewModel>();
        var movements = app.Get<MobileMovementsViewModel>();
        app.Run(() => home.LoadCommand.ExecuteAsync(null));
        app.Run(() => movements.LoadCommand.ExecuteAsync(null));
        Assert.True(home.IsEmpty);
        Assert.Empty(home.RecentMovements);
        Assert.True(movements.IsEmpty);
        Assert.Null(movements.ErrorMessage);
    }

    [Fact]
    public void Every_more_entry_and_register_tile_opens_a_page_or_a_tab()
    {
        using var app = new ScreenHost();
        app.Run(() =>
        {
            // The main shell is shown first so Shell.Current exists, both for navigation and for
            // popping back.
            app.Get<MobileSessionHost>().ShowMain();
            return Task.CompletedTask;
        });
        app.Idle();
        var routes = app.Get<MobileMoreViewModel>().Sections.SelectMany(s => s.Items).Select(i => i.Route)
            .Concat(app.Get<MobileQuickActionViewModel>().Sections.SelectMany(s => s.Items).Select(i => i.Route))
            .ToList();
        Assert.NotEmpty(routes);
        var failed = new List<string>();
        foreach (var route in routes)
        {
            // A route that is not served shows the "Próximamente" alert (the task then waits) or throws.
            Task? navigation = null;
            app.Run(() =>
            {
                // The navigation task is captured but not awaited, because an unserved route can
                // leave it waiting on an alert; Idle then lets it settle.
                navigation = MobileNavigator.GoToDesktopRouteAsync(route);
                return Task.CompletedTask;
            });
            app.Idle();
            // A route fails if its task has not completed successfully or if a dialog is still
            // open.
            if (navigation is not { IsCompletedSuccessfully: true } || app.App.Dialogs.IsOpen)
                failed.Add(route);
            // Open dialogs are answered until none remain, then the stack is popped to root, so
            // each route starts from the same place.
            while (app.App.Dialogs.IsOpen)
                app.App.Dialogs.Answer("1", out _);
            app.Run(() => Shell.Current.Navigation.PopToRootAsync());
            app.Idle();
        }

        // A single assert at the end lists every failing route together.
        Assert.Empty(failed);
    }
}
