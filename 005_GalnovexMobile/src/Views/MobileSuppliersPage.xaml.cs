using Galnovex.Mobile.Services;

namespace Galnovex.Mobile.Views;

public partial class MobileSuppliersPage : ContentPage
{
    public MobileSuppliersPage(MobileSuppliersViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    private async void OnCreateClicked(object? sender, EventArgs e)
    {
        // Do nothing unless the page is bound to its suppliers view model.
        if (BindingContext is not MobileSuppliersViewModel viewModel)
        {
            return;
        }

        // The action travels as a query parameter, so it is escaped; an unescaped & or = would
        // split it.
        await Shell.Current.GoToAsync($"{nameof(MobileSupplierFormPage)}?catalogAction={Uri.EscapeDataString(viewModel.CatalogCreateAction)}");
    }
}
