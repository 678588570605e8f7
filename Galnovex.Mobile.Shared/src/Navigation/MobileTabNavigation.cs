/*
 * Static hand-off for tab switches: RequestSwitch stores a non-null filter in
 * PendingMovementsFilter, keeping the previous one otherwise, then raises TabSwitchRequested,
 * which does nothing without subscribers.
 */
namespace Galnovex.Mobile.Shared.Navigation;

public static class MobileTabNavigation
{
    public static string? PendingMovementsFilter { get; set; }
    public static int? PendingTabIndex { get; set; }
    public static string? PendingFundsSection { get; set; }

    public static void RequestSwitch(int tabIndex, string? movementsFilter = null)
    {
        if (movementsFilter != null)
        {
            PendingMovementsFilter = movementsFilter;
        }

        TabSwitchRequested?.Invoke(tabIndex);
    }

    public static event Action<int>? TabSwitchRequested;
}
