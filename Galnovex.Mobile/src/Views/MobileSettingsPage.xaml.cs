using Galnovex.Mobile.Navigation;

namespace Galnovex.Mobile.Views;

/// <summary>Settings hub: each button opens the desktop route in its CommandParameter.</summary>
public partial class MobileSettingsPage : ContentPage
{
    public MobileSettingsPage() => InitializeComponent();

    private async void OnLinkClicked(object? sender, EventArgs e)
    {
        if (sender is Button { CommandParameter: string route })
            await MobileNavigator.GoToDesktopRouteAsync(route);
    }
}
