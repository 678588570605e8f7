using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Adds an amount to a goal; the route's goal id preselects it.</summary>
[QueryProperty(nameof(GoalIdText), "goalId")]
public partial class MobileGoalContributionPage : ContentPage
{
    private readonly MobileGoalContributionViewModel _viewModel;
    private bool _loaded;

    public MobileGoalContributionPage(MobileGoalContributionViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public string? GoalIdText { get; set; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        _loaded = true;
        await _viewModel.LoadAsync(long.TryParse(GoalIdText, out var id) ? id : null);
    }
}
