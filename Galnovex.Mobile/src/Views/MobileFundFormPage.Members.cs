/*
 * Runs the fund form. The view model is bound before InitializeComponent builds the view, and
 * three texts are then set from locale keys. FundIdText turns the route value into _fundId, and
 * the first OnAppearing loads the form once with that id. Save runs the view model command; the
 * template and distribution buttons open the "funds" and "assignments" desktop routes.
 */
using Galnovex.Application.Localization;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The fund form's constructor, named elements and handlers; the view is built in MobileFundFormPage.xaml.cs.</summary>
public partial class MobileFundFormPage
{
    private readonly MobileFundFormViewModel _viewModel;
    private long? _fundId;
    private bool _loaded;

    /// <summary>
    /// These fields start as null! and InitializeComponent assigns them. The constructor writes to
    /// three of them only after that call.
    /// </summary>
    private MobileFundFormPage Root = null!;
    private Label SectionEyebrowLabel = null!, StrategyTitleLabel = null!, AllowsAutoAssignmentsLabel = null!;
    private Button TemplateButton = null!, DistributionButton = null!, SaveFundButton = null!, ArchiveButton = null!, RestoreButton = null!, DeleteButton = null!;
    private MobileFormFieldLabel NameField = null!, DescriptionField = null!, DefaultAllocationField = null!, IconField = null!, ColorField = null!,
        StatusField = null!, PriorityField = null!, MainGoalField = null!, NotesField = null!;

    public MobileFundFormPage(MobileFundFormViewModel viewModel)
    {
        _viewModel = viewModel;
        // The binding context is in place before InitializeComponent, so the controls it builds
        // bind to the view model from the start.
        BindingContext = viewModel;
        InitializeComponent();
        StrategyTitleLabel.Text = GalnovexLocale.T("fundForm.strategy", "Estrategia de distribución");
        TemplateButton.Text = GalnovexLocale.T("fundForm.template", "Plantilla");
        DistributionButton.Text = GalnovexLocale.T("fundForm.distribution", "Asignar capital");
    }

    /// <summary>
    /// Setting "42" stores 42. A null or unparsable value stores null, which loads a new fund. The
    /// getter returns the stored id as text, or null.
    /// </summary>
    public string? FundIdText
    {
        get => _fundId?.ToString();
        set => _fundId = long.TryParse(value, out var id) ? id : null;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        // Load-once guard: the flag is set before the await, so appearing again never reloads the
        // form.
        _loaded = true;
        await _viewModel.LoadAsync(_fundId);
    }

    /// <summary>
    /// Each choice template gets the page, so the icon and colour items can reach it.
    /// </summary>
    private object LoadIconChoiceTemplate() => new IconChoiceTemplate(this).LoadDataTemplate();

    private object LoadColorChoiceTemplate() => new ColorChoiceTemplate(this).LoadDataTemplate();

    private async void OnSaveClicked(object? sender, EventArgs e) => await _viewModel.SaveCommand.ExecuteAsync(null);

    private async void OnTemplateClicked(object? sender, EventArgs e) => await MobileNavigator.GoToDesktopRouteAsync("funds");

    private async void OnDistributionClicked(object? sender, EventArgs e) => await MobileNavigator.GoToDesktopRouteAsync("assignments");
}
