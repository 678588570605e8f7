/*
 * Code-behind for a home dashboard tab whose controls bind to a MobileHomeViewModel. The
 * constructor sets up localization, a listener for balance changes, pull-to-refresh, a load when
 * the page is first loaded, and three header menus. The balance is cached in a field and shown
 * either as text or as a mask, depending on a toggle. The three menus share one overlay, and
 * opening one closes the others. Taps either go to a named desktop route or switch to a tab by
 * index through MobileNavigator.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Mobile home — clean dashboard with balance, alerts, quick actions and recent movements.
/// </summary>
public partial class MobileHomePage : IMobileTab
{
    private readonly MobileHomeViewModel _viewModel;
    /// <summary>
    /// The balance starts unmasked. Each tap on the eye icon flips this flag.
    /// </summary>
    private bool _balanceVisible = true;
    /// <summary>
    /// Unmasked balance text, kept so that unmasking can restore it. It stays "$0" until the first
    /// load or the first change to AvailableCapitalLabel.
    /// </summary>
    private string _balanceText = "$0";

    public MobileHomePage(MobileHomeViewModel viewModel)
    {
        InitializeComponent();
        // ApplyLocalizedStrings sets only named controls and menu titles and never reads
        // _viewModel, so it can be registered before the view model is assigned.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;

        ((CommunityToolkit.Mvvm.ComponentModel.ObservableObject)_viewModel).PropertyChanged += (_, e) =>
        {
            // Only this property is handled. The new label is cached and masking is applied again,
            // so a hidden balance stays hidden after a reload instead of showing the new value.
            if (e.PropertyName == nameof(MobileHomeViewModel.AvailableCapitalLabel))
            {
                _balanceText = _viewModel.AvailableCapitalLabel;
                ApplyBalanceVisibility();
            }
        };

        // Pull-to-refresh waits for the full load before clearing IsRefreshing, so the spinner
        // stays up for the whole reload.
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });

        // The first data load runs on Loaded, not in the constructor, so it starts only after the
        // page is attached.
        Loaded += OnPageLoaded;

        NavMenu.Items = MobileHeaderMenus.BuildNavigationItems();
        ProfileMenu.Items = MobileHeaderMenus.BuildProfileItems();
        // Notification items are built from the view model's current state, so they are rebuilt on
        // tab selection and each time the bell is tapped.
        NotifMenu.Items = MobileHeaderMenus.BuildNotificationItems(_viewModel);
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(TrialDismissLabel, MobileHomeUiStrings.Understood);
        MauiUiLocalizer.SetText(AvailableCapitalTitleLabel, MobileHomeUiStrings.AvailableCapital);
        MauiUiLocalizer.SetText(SummaryTitleLabel, MobileHomeUiStrings.Summary);
        MauiUiLocalizer.SetText(ThisMonthLabel, MobileHomeUiStrings.ThisMonth);
        MauiUiLocalizer.SetText(IncomesTitleLabel, MobileHomeUiStrings.Incomes);
        MauiUiLocalizer.SetText(ExpensesTitleLabel, MobileHomeUiStrings.Expenses);
        MauiUiLocalizer.SetText(FreeCapitalTitleLabel, MobileHomeUiStrings.FreeCapital);
        MauiUiLocalizer.SetText(AssignedTitleLabel, MobileHomeUiStrings.Assigned);
        MauiUiLocalizer.SetText(QuickIncomeLabel, MobileHomeUiStrings.QuickIncome);
        MauiUiLocalizer.SetText(QuickExpenseLabel, MobileHomeUiStrings.QuickExpense);
        MauiUiLocalizer.SetText(QuickDebtLabel, MobileHomeUiStrings.QuickDebt);
        MauiUiLocalizer.SetText(QuickMoreLabel, MobileHomeUiStrings.QuickMore);
        MauiUiLocalizer.SetText(VoiceTitleLabel, FormUiStrings.VoiceEntry);
        MauiUiLocalizer.SetText(VoiceSubtitleLabel, MobileHomeUiStrings.VoiceSubtitle);
        MauiUiLocalizer.SetText(SetupPendingLabel, MobileHomeUiStrings.SetupPending);
        MauiUiLocalizer.SetText(AttentionTitleLabel, MobileHomeUiStrings.Attention);
        MauiUiLocalizer.SetText(Last6MonthsLabel, MobileHomeUiStrings.Last6Months);
        MauiUiLocalizer.SetText(FinancialEvolutionLabel, MobileHomeUiStrings.FinancialEvolution);
        MauiUiLocalizer.SetText(CurrentMonthLabel, MobileHomeUiStrings.CurrentMonth);
        MauiUiLocalizer.SetText(ExpenseDistributionLabel, MobileHomeUiStrings.ExpenseDistribution);
        MauiUiLocalizer.SetText(SpentLabel, MobileHomeUiStrings.Spent);
        MauiUiLocalizer.SetText(HealthLabel, MobileHomeUiStrings.Health);
        MauiUiLocalizer.SetText(FinancialStatusLabel, MobileHomeUiStrings.FinancialStatus);
        MauiUiLocalizer.SetText(CompositionLabel, MobileHomeUiStrings.Composition);
        MauiUiLocalizer.SetText(NetWorthSummaryLabel, MobileHomeUiStrings.NetWorthSummary);
        MauiUiLocalizer.SetText(NetWorthLabel, MobileHomeUiStrings.NetWorth);
        MauiUiLocalizer.SetText(TotalAssetsLabel, MobileHomeUiStrings.TotalAssets);
        MauiUiLocalizer.SetText(TotalLiabilitiesLabel, MobileHomeUiStrings.TotalLiabilities);
        MauiUiLocalizer.SetText(SavingsLabel, MobileHomeUiStrings.Savings);
        MauiUiLocalizer.SetText(ActiveGoalsLabel, MobileHomeUiStrings.ActiveGoals);
        MauiUiLocalizer.SetText(ViewAllGoalsLabel, CommonUiStrings.ViewAll);
        MauiUiLocalizer.SetText(RecentMovementsLabel, MobileHomeUiStrings.RecentMovements);
        MauiUiLocalizer.SetText(ViewAllMovementsLabel, CommonUiStrings.ViewAll);
        EmptyStateView.Title = MobileHomeUiStrings.EmptyAccount;
        MauiUiLocalizer.SetText(RecommendationsLabel, MobileHomeUiStrings.Recommendations);
        MauiUiLocalizer.SetText(ExecutionLabel, MobileHomeUiStrings.Execution);
        MauiUiLocalizer.SetText(RecentProjectsLabel, MobileHomeUiStrings.RecentProjects);
        MauiUiLocalizer.SetText(ViewAllProjectsLabel, CommonUiStrings.ViewAll);
        MauiUiLocalizer.SetText(ProjectColumnLabel, MobileHomeUiStrings.Project);
        MauiUiLocalizer.SetText(QuoteColumnLabel, MobileHomeUiStrings.Quote);
        MauiUiLocalizer.SetText(CostsColumnLabel, MobileHomeUiStrings.Costs);
        MauiUiLocalizer.SetText(UtilityColumnLabel, MobileHomeUiStrings.Utility);
        MauiUiLocalizer.SetText(MarginColumnLabel, MobileHomeUiStrings.Margin);
        MauiUiLocalizer.SetText(ChecklistLabel, MobileHomeUiStrings.Checklist);
        MauiUiLocalizer.SetText(TodayHabitsLabel, MobileHomeUiStrings.TodayHabits);
        MauiUiLocalizer.SetText(ManageHabitsLabel, CommonUiStrings.Manage);
        MauiUiLocalizer.SetText(FundDistributionLabel, MobileHomeUiStrings.FundDistribution);
        MauiUiLocalizer.SetText(ViewAllFundsLabel, CommonUiStrings.ViewAll);
        MauiUiLocalizer.SetText(NoFundsLabel, MobileHomeUiStrings.NoFunds);
        NavMenu.Title = MobileHomeUiStrings.NavMenu;
        NotifMenu.Title = MobileHomeUiStrings.Notifications;
        ProfileMenu.Title = MobileHomeUiStrings.AccountMenu;
    }

    /// <summary>
    /// Rebuilds the notification items before starting the reload, so the items reflect data from
    /// the previous load. The load task is returned so the tab host can await it.
    /// </summary>
    public Task OnSelectedAsync()
    {
        NotifMenu.Items = MobileHeaderMenus.BuildNotificationItems(_viewModel);
        return _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Reloads data without rebuilding any menu.
    /// </summary>
    public Task RefreshQuietAsync() => _viewModel.LoadCommand.ExecuteAsync(null);

    /// <summary>
    /// After the load finishes, the label is copied and masking is applied. This sets the balance
    /// even if no PropertyChanged for AvailableCapitalLabel was raised during the load.
    /// </summary>
    private async void OnPageLoaded(object? sender, EventArgs e)
    {
        await _viewModel.LoadCommand.ExecuteAsync(null);
        _balanceText = _viewModel.AvailableCapitalLabel;
        ApplyBalanceVisibility();
    }

    private async void OnIncomeTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("incomes");

    private async void OnExpenseTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("expenses");

    private async void OnDebtTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("debts");

    private async void OnVoiceTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToVoiceQuickEntryAsync().ConfigureAwait(true);

    /// <summary>
    /// Opens the first pending setup route from the view model, or "settings" when there is none.
    /// </summary>
    private async void OnSetupBannerTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync(_viewModel.FirstPendingSetupRoute ?? "settings").ConfigureAwait(true);

    /// <summary>
    /// Switches to the tab at index 4, unlike the quick actions above it, which open desktop
    /// routes.
    /// </summary>
    private async void OnMoreTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.SwitchToTabAsync(4).ConfigureAwait(true);

    private async void OnRefreshTapped(object? sender, TappedEventArgs e) =>
        await _viewModel.LoadCommand.ExecuteAsync(null);

    private void OnMenuTapped(object? sender, TappedEventArgs e) =>
        ToggleMenu(NavMenu);

    /// <summary>
    /// The items are rebuilt before toggling, so an opened list shows current notifications.
    /// </summary>
    private void OnNotificationsTapped(object? sender, TappedEventArgs e)
    {
        NotifMenu.Items = MobileHeaderMenus.BuildNotificationItems(_viewModel);
        ToggleMenu(NotifMenu);
    }

    private void OnProfileTapped(object? sender, TappedEventArgs e) =>
        ToggleMenu(ProfileMenu);

    /// <summary>
    /// Visibility is read before HideAllMenus, because that call hides every menu. For example,
    /// tapping the menu button while NavMenu is open gives show = false, so everything closes.
    /// Tapping the bell while NavMenu is open gives show = true, so NavMenu closes and NotifMenu
    /// opens.
    /// </summary>
    private void ToggleMenu(MobileDropdownMenuView menu)
    {
        var show = !menu.IsVisible;
        HideAllMenus();
        if (show)
        {
            // The overlay catches taps outside the menu, which reach OnDismissMenus and close
            // every menu.
            MenuOverlay.InputTransparent = false;
            MenuOverlay.IsVisible = true;
            menu.Show();
        }
    }

    /// <summary>
    /// Handler for a tap on the overlay.
    /// </summary>
    private void OnDismissMenus(object? sender, TappedEventArgs e) => HideAllMenus();

    /// <summary>
    /// Handler for a menu's own dismiss event. Both paths end in the same full reset.
    /// </summary>
    private void OnMenuDismissed(object? sender, EventArgs e) => HideAllMenus();

    /// <summary>
    /// Hides all three menus unconditionally, then hides the overlay and makes it input-transparent
    /// again, so taps pass through to the page beneath.
    /// </summary>
    private void HideAllMenus()
    {
        NavMenu.Hide();
        NotifMenu.Hide();
        ProfileMenu.Hide();
        MenuOverlay.IsVisible = false;
        MenuOverlay.InputTransparent = true;
    }

    private async void OnCurrencyTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("currency-settings");

    /// <summary>
    /// The tab-switch task is discarded, so the handler returns at once without awaiting the
    /// switch.
    /// </summary>
    private void OnViewAllFundsTapped(object? sender, TappedEventArgs e) =>
        _ = MobileNavigator.SwitchToTabAsync(3);

    private void OnViewAllMovementsTapped(object? sender, TappedEventArgs e) =>
        _ = MobileNavigator.SwitchToTabAsync(1);

    /// <summary>
    /// Only flips the flag and redraws. The cached text is left unchanged, so toggling never needs
    /// a reload.
    /// </summary>
    private void OnToggleBalanceTapped(object? sender, TappedEventArgs e)
    {
        _balanceVisible = !_balanceVisible;
        ApplyBalanceVisibility();
    }

    /// <summary>
    /// When hidden, the balance label shows a fixed mask instead of the cached text. For example,
    /// "$1,200" becomes "••••••••" and the icon becomes "eye-off".
    /// </summary>
    private void ApplyBalanceVisibility()
    {
        BalanceLabel.Text = _balanceVisible ? _balanceText : "••••••••";
        BalanceEyeIcon.Icon = _balanceVisible ? "eye" : "eye-off";
    }

    private async void OnFeaturedGoalTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("goals").ConfigureAwait(true);

    private async void OnViewAllProjectsTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("projects").ConfigureAwait(true);

    private async void OnViewAllHabitsTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("habits").ConfigureAwait(true);

    private async void OnCeoTapped(object? sender, TappedEventArgs e) =>
        await MobileNavigator.GoToDesktopRouteAsync("ceo").ConfigureAwait(true);

    /// <summary>
    /// The route comes from the tapped item's parameter. A non-string, null or blank parameter is
    /// ignored and causes no navigation.
    /// </summary>
    private async void OnFooterItemTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is string route && !string.IsNullOrWhiteSpace(route))
            await MobileNavigator.GoToDesktopRouteAsync(route).ConfigureAwait(true);
    }
}
