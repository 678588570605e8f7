/*
 * Runs executive reports on the module board view model, with ModuleKey set to "reports" before
 * each load. Pull-to-refresh reloads the board and the export button runs ExportCommand. Financial
 * and patrimonial KPI templates receive the page through parentValues, and movement lines use
 * CreateReportLineTemplate.
 */
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Executive reports run on the module board view model with the "reports" module; the cards use the C# templates.</summary>
public partial class MobileExecutiveReportsPage
{
    private readonly MobileModuleBoardViewModel _viewModel;
    /// <summary>
    /// InitializeComponent assigns this field, and the constructor sets its command right after
    /// that call.
    /// </summary>
    private RefreshView RefreshHost;

    public MobileExecutiveReportsPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The key is set before the load on every appearance, so the board shows the "reports"
        // module.
        _viewModel.ModuleKey = "reports";
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnExportClicked(object? sender, TappedEventArgs e) => await _viewModel.ExportCommand.ExecuteAsync(null);

    private object LoadFinancialKpiTemplate() => new FinancialKpiTemplate { parentValues = [this] }.LoadDataTemplate();

    private object LoadPatrimonialKpiTemplate() => new PatrimonialKpiTemplate { parentValues = [this] }.LoadDataTemplate();

    /// <summary>
    /// Each call builds a new DataTemplate and creates its content, so every movement line gets its
    /// own view.
    /// </summary>
    private object LoadMovementTemplate() => CreateReportLineTemplate().CreateContent();

    private sealed partial class FinancialKpiTemplate
    {
        internal object[] parentValues = [];
    }

    private sealed partial class PatrimonialKpiTemplate
    {
        internal object[] parentValues = [];
    }
}
