using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The diagnosis page gets its view model from DI; the first-commit part reads it from BindingContext.</summary>
public partial class MobileDiagnosisPage
{
    public MobileDiagnosisPage(MobileDiagnosisViewModel viewModel)
        : this()
    {
        BindingContext = viewModel;
        RefreshHost.Command = new Command(async () =>
        {
            await viewModel.InitializeAsync();
            RefreshHost.IsRefreshing = false;
        });
    }
}
