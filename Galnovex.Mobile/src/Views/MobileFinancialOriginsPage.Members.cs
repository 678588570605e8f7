/*
 * Shows financial origins as a catalog on the module board view model. Loading and item taps go
 * through MobileCatalogPageActions with the "financial-origins" key, pull-to-refresh reloads the
 * board, and create opens the setup catalog form for the same key.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Financial origins on the module board view model ("financial-origins"); cards from the C# template.</summary>
public partial class MobileFinancialOriginsPage
{
    /// <summary>
    /// This one constant keeps loading and the create route on the same module.
    /// </summary>
    private const string ModuleKey = "financial-origins";
    private readonly MobileModuleBoardViewModel _viewModel;

    public MobileFinancialOriginsPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // The item template is set once, in the constructor, from the C# CreateOriginItemTemplate.
        BindableLayout.SetItemTemplate(OriginsHost, CreateOriginItemTemplate());
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await MobileCatalogPageActions.LoadAsync(_viewModel, ModuleKey);
    }

    private async void OnCreateClicked(object? sender, EventArgs e) => await MobileNavigator.GoToSetupCatalogFormAsync(ModuleKey);

    private async void OnItemTapped(object? sender, TappedEventArgs e) => await MobileCatalogPageActions.OnItemTappedAsync(this, _viewModel, e.Parameter);
}
