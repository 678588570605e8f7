/*
 * Shows one project's workspace: the projectId query value lands in ProjectIdText, is parsed into
 * the view model when the page appears, and then the view model's LoadCommand fills the bound
 * page. Pull-to-refresh reruns the same load, and the edit button opens the project form for the
 * current id.
 */
namespace Galnovex.Mobile.Views;

using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

[QueryProperty(nameof(ProjectIdText), "projectId")]
public partial class MobileProjectWorkspacePage : ContentPage
{
    private readonly MobileProjectWorkspaceViewModel _viewModel;

    public string ProjectIdText { get; set; } = "";

    public MobileProjectWorkspacePage(MobileProjectWorkspaceViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // Pull-to-refresh runs the load, then clears IsRefreshing itself so the refresh indicator
        // stops once loading finishes.
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.ProjectPageTitle);
        MauiUiLocalizer.SetText(WorkspaceEyebrowLabel, MobileModuleUiStrings.WorkspaceEyebrow);
        EditButton.Text = CommonUiStrings.Edit;
        PaymentFormTitleLabel.Text = MobileModuleUiStrings.RegisterEditPayment;
        PaymentTypePicker.Title = MobileModuleUiStrings.TypeField;
        PaymentConceptEntry.Placeholder = FormUiStrings.Concept;
        PaymentAmountEntry.Placeholder = CommonUiStrings.Amount;
        CancelEditButton.Text = MobileModuleUiStrings.CancelEdit;
        PaymentsSectionLabel.Text = MobileModuleUiStrings.PaymentsSection;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // An empty or non-numeric query value leaves ProjectId as it was, yet the load below still
        // runs.
        if (long.TryParse(ProjectIdText, out var id))
        {
            _viewModel.ProjectId = id;
        }

        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnEditClicked(object? sender, EventArgs e)
    {
        // With no positive id, for example the default 0, the click does nothing.
        if (_viewModel.ProjectId > 0)
        {
            await MobileNavigator.GoToProjectFormAsync(_viewModel.ProjectId).ConfigureAwait(true);
        }
    }
}
