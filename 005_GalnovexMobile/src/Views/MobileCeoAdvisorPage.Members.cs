using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The CEO advisor runs on the module board view model with the "ceo" module.</summary>
public partial class MobileCeoAdvisorPage
{
    private readonly MobileModuleBoardViewModel _viewModel;

    public MobileCeoAdvisorPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        BindableLayout.SetItemTemplate(InsightsHost, new DataTemplate(new CardTemplateBuilder { parentValues = [this] }.LoadDataTemplate));
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.ModuleKey = "ceo";
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnAnalyzeClicked(object? sender, TappedEventArgs e) => await _viewModel.AnalyzeCeoCommand.ExecuteAsync(null);

    private sealed partial class CardTemplateBuilder
    {
        internal object[] parentValues = [];
    }
}
