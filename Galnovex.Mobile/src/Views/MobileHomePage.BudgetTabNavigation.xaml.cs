/*
 * Serves as the Home tab of the mobile tabbed page, reporting its title and icon through
 * IMobileTab. When the view loads, it resolves repositories from the app's service provider and
 * stops early if any is missing. Otherwise it gives the view model a navigation callback that
 * switches tabs or pushes new pages. It then awaits any preload task a caller assigned beforehand.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Galnovex.Application.Interfaces;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
    public MobileHomePage()
    {
        InitializeComponent();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public string TabTitle => "Home";
    public string TabImageSource => "house.png";
    /// <summary>
    /// Assigned from outside before the view loads; if it is still null, OnLoaded has nothing to
    /// await.
    /// </summary>
    public Task? PreloadTask { get; set; }

    private async void OnLoaded(object? sender, EventArgs e)
    {
        // Get services from DI
        var cacheRepo = MauiProgram.ServiceProvider?.GetService<ICacheRepository>();
        var accountRepo = MauiProgram.ServiceProvider?.GetService<IAccountRepository>();
        var monthRepo = MauiProgram.ServiceProvider?.GetService<IMonthRepository>();
        var categoryRepo = MauiProgram.ServiceProvider?.GetService<ICategoryRepository>();
        var insightsRepo = MauiProgram.ServiceProvider?.GetService<IInsightsRepository>();
        var databaseService = MauiProgram.ServiceProvider?.GetService<Galnovex.Infrastructure.Database.DatabaseService>();

        // A single missing service returns here, so neither the navigation callback nor the
        // preload await happens on this load.
        if (cacheRepo == null || accountRepo == null || monthRepo == null || 
            categoryRepo == null || insightsRepo == null || databaseService == null)
        {
            return;
        }

        // Set up navigation callback
        if (HomePageContent.BindingContext is MobileHomePageViewModel viewModel)
        {
            // Assigned on every Loaded event, so a later load replaces the earlier callback rather
            // than adding another.
            viewModel.OnNavigationRequested = async (pageName, parameter) =>
            {
                var navigationPage = Microsoft.Maui.Controls.Application.Current?.MainPage as NavigationPage;
                // Requests are ignored unless the main page is a NavigationPage currently showing
                // the tabbed page.
                if (navigationPage?.CurrentPage is MobileMainTabbedPage tabbedPage)
                {
                    // Any page name not listed below falls through with no navigation.
                    switch (pageName)
                    {
                        case "Accounts":
                            await tabbedPage.NavigateToTabByTitleAsync("Accounts");
                            break;
                        case "Budget":
                            await tabbedPage.NavigateToTabByTitleAsync("Budget");
                            // Only a BudgetCategory parameter triggers the follow-up message;
                            // other parameters just switch to the Budget tab.
                            if (parameter is Galnovex.Domain.Models.BudgetCategory category)
                            {
                                // Schedule message send after page is shown
                                Dispatcher.Dispatch(async () =>
                                {
                                    // Dispatch queues this work, so the callback finishes once the
                                    // tab switch is awaited, and the message is sent later.
                                    await Task.Delay(300); // Wait for navigation animation
                                    WeakReferenceMessenger.Default.Send(new Galnovex.Mobile.Messages.BudgetCategoryViewRequestMessage(category));
                                });
                            }
                            break;
                        case "PersonalExpenses":
                            // Each request pushes a fresh page instance.
                            await Navigation.PushAsync(new MobilePersonalExpensesPage());
                            break;
                        case "Reimbursement":
                            await Navigation.PushAsync(new MobileReimbursementPage());
                            break;
                        case "Graphs":
                            await Navigation.PushAsync(new MobileGraphsPage());
                            break;
                        case "Trends":
                            await Navigation.PushAsync(new MobileTrendsPage());
                            break;
                    }
                }
            };
        }

        // If preload task exists, await it
        if (PreloadTask != null)
        {
            // OnLoaded is async void, so a faulted preload is caught and logged here instead of
            // escaping the event handler.
            try
            {
                await PreloadTask;
                Console.WriteLine("[Mobile MobileHomePage] Preload task completed");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Mobile MobileHomePage] Preload task error: {ex.Message}");
            }
        }
    }

    private void OnUnloaded(object? sender, EventArgs e)
    {
    }
}
