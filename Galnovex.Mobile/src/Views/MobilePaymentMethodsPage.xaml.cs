/*
 * Displays payment methods bound to the injected board view model, and opens the setup catalog
 * form when the create handler fires.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobilePaymentMethodsPage : ContentPage
{
    public MobilePaymentMethodsPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        // Each item in MethodsHost is built by LoadDataTemplate on a template object that holds a
        // reference to this page.
        BindableLayout.SetItemTemplate(MethodsHost, new DataTemplate(new PaymentMethodItemTemplate(this).LoadDataTemplate));
    }

    private async void OnCreateClicked(object? sender, EventArgs e)
    {
        await MobileNavigator.GoToSetupCatalogFormAsync(ModuleKey);
    }
}
