using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.Navigation;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Shell root ("main"): shows one of the five tabs (0 home, 1 movements, 2 quick action, 3 funds,
/// 4 more) above the bottom <see cref="MobileTabBar"/>, and follows <see cref="MobileTabNavigation"/> requests.
/// </summary>
public sealed class MobileMainPage : ContentPage
{
    private readonly View[] _tabs;
    private readonly ContentView _host = new();
    private readonly MobileTabBar _tabBar = new();
    private bool _appeared;

    public MobileMainPage(
        MobileHomePage home,
        MobileMovementsPage movements,
        MobileQuickActionPage quickAction,
        MobileCapitalPage capital,
        MobileMorePage more)
    {
        _tabs = [home, movements, quickAction, capital, more];
        Shell.SetNavBarIsVisible(this, false);
        Content = new Grid { Children = { _host, _tabBar } };
        _tabBar.TabSelected += (_, index) => _ = SelectAsync(index);
        // MobileNavigator raises the request after "//main", possibly off the UI thread.
        MobileTabNavigation.TabSwitchRequested += index => Dispatcher.Dispatch(() => _ = SelectAsync(index));
        _ = SelectAsync(MobileTabNavigation.PendingTabIndex ?? 0);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (MobileTabNavigation.PendingTabIndex is { } pending)
            _ = SelectAsync(pending);
        else if (_host.Content is IMobileTab shown && _appeared)
            _ = shown.OnSelectedAsync(); // back from a pushed page: the shown tab reloads what that page changed
        _appeared = true;
    }

    /// <summary>Shows the tab, marks it in the bar, clears the pending index and lets the tab refresh.</summary>
    private Task SelectAsync(int index)
    {
        if (index < 0 || index >= _tabs.Length)
            return Task.CompletedTask;

        MobileTabNavigation.PendingTabIndex = null;
        _tabBar.SelectedIndex = index;
        _host.Content = _tabs[index];
        return ((IMobileTab)_tabs[index]).OnSelectedAsync();
    }
}
