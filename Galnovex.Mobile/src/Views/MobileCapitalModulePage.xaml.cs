/*
 * Shows the capital module summary and reloads it every time the page appears; the assign button
 * opens the "assignments" desktop route.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Capital module summary; the button opens the capital assignment.</summary>
public partial class MobileCapitalModulePage : ContentPage
{
    private readonly MobileCapitalModuleViewModel _viewModel;

    public MobileCapitalModulePage(MobileCapitalModuleViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Loading runs on every appearance, not just once, so coming back to the page shows
        // current figures.
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnAssignClicked(object? sender, EventArgs e) => await MobileNavigator.GoToDesktopRouteAsync("assignments");
}
