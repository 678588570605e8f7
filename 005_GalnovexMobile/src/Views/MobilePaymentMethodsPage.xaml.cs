using Galnovex.Mobile.ViewModels;
using Galnovex.Mobile.Services;

namespace Galnovex.Mobile.Views;

public partial class MobilePaymentMethodsPage : ContentPage
{
    /// <summary>
    /// The view model comes in through the constructor, so the page must be created by dependency
    /// injection.
    /// </summary>
    public MobilePaymentMethodsPage(PaymentMethodsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// Both create buttons use this handler, so they open the same route.
    /// </summary>
    private async void OnCreateClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//tabs/payment-methods/create");
    }
}
