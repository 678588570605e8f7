using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileSuppliersPage : ContentPage
{
    public MobileSuppliersPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        BindableLayout.SetItemTemplate(SuppliersHost, LoadDataTemplate());
    }

    private async void OnCreateClicked(object? sender, EventArgs e)
    {
        // Suppliers are created in the shared setup-catalog form, like the other catalogs.
        await MobileNavigator.GoToSetupCatalogFormAsync(ModuleKey);
    }
}
