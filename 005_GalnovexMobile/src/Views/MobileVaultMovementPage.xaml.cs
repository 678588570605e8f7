using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Records a vault withdrawal or release.</summary>
public partial class MobileVaultMovementPage : ContentPage
{
    private readonly MobileVaultMovementViewModel _viewModel;

    public MobileVaultMovementPage(MobileVaultMovementViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }
}
