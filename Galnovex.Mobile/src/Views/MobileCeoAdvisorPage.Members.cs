/*
 * Runs the CEO advisor on the module board view model. ModuleKey is set to "ceo" before each load,
 * and pull-to-refresh reloads the same board. Insight cards come from CardTemplateBuilder, which
 * receives the page through parentValues. When a card button is bound, OnActionBound gives it a
 * CeoAdvisorAction holding accept and dismiss commands for that card's item.
 */
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The CEO advisor runs on the module board view model with the "ceo" module; each opportunity offers accept or dismiss.</summary>
public partial class MobileCeoAdvisorPage
{
    private readonly MobileModuleBoardViewModel _viewModel;

    public MobileCeoAdvisorPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // parentValues = [this] gives the card builder the page that owns OnActionBound and the
        // view model.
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
        // The key is set before every load, so the board always loads the "ceo" module.
        _viewModel.ModuleKey = "ceo";
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnAnalyzeClicked(object? sender, TappedEventArgs e) => await _viewModel.AnalyzeCeoCommand.ExecuteAsync(null);

    /// <summary>Gives an opportunity card's button its action: accept (the default) or dismiss.</summary>
    private void OnActionBound(object? sender, EventArgs e)
    {
        // Only buttons whose item has CanAcceptDismiss true get an action. Any other button keeps
        // its current CommandParameter.
        if (sender is not Button { BindingContext: MobileBoardListItem { CanAcceptDismiss: true } item } button)
            return;
        // Both commands capture this card's item. accept is passed first as the default action and
        // also as the first choice.
        var accept = new AsyncRelayCommand(() => _viewModel.AcceptCeoOpportunityAsync(item));
        var dismiss = new AsyncRelayCommand(() => _viewModel.DismissCeoOpportunityAsync(item));
        button.CommandParameter = new CeoAdvisorAction(accept, item.Title,
            [new(GalnovexLocale.T("mobile.ceo.accept", "Aceptar"), accept), new(GalnovexLocale.T("mobile.ceo.dismiss", "Descartar"), dismiss)]);
    }

    private sealed partial class CardTemplateBuilder
    {
        internal object[] parentValues = [];
    }
}
