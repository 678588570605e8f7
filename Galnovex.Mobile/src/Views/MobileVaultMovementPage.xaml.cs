using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Moves money into a vault or releases it back to free money.</summary>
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
