using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Loads the "suppliers" module into the board view model; a tapped entry opens the catalog action sheet.</summary>
public partial class MobileSuppliersPage
{
    private const string ModuleKey = "suppliers";
    private readonly MobileModuleBoardViewModel _viewModel;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await MobileCatalogPageActions.LoadAsync(_viewModel, ModuleKey);
    }

    private async void OnItemTapped(object? sender, TappedEventArgs e) => await MobileCatalogPageActions.OnItemTappedAsync(this, _viewModel, e.Parameter);
}
