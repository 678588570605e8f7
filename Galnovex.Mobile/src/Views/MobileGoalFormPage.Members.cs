/*
 * Runs the goal form. The view model is bound before InitializeComponent assigns the named fields,
 * and the first OnAppearing loads the goal whose id GoalIdText carries, or null for a new goal.
 * Save runs the view model command. The colour and icon choice templates use root to reach the
 * page's swatch and icon option templates.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The goal form's constructor, named elements and handlers; the view is built in MobileGoalFormPage.xaml.cs.</summary>
public partial class MobileGoalFormPage
{
    private readonly MobileGoalFormViewModel _viewModel;
    private bool _loaded;

    /// <summary>
    /// These fields stay null! until InitializeComponent assigns them, so they must not be used
    /// before that call.
    /// </summary>
    private MobileGoalFormPage Root = null!;
    private Label SectionEyebrowLabel = null!, TargetDateLabel = null!;
    private Entry NameEntry = null!;
    private Button ArchiveButton = null!, RestoreButton = null!, DeleteButton = null!;
    private MobileFormFieldLabel NameField = null!, DescriptionField = null!, EconomicTargetField = null!, CurrentValueField = null!,
        CurrencyField = null!, StatusField = null!, CapitalFundField = null!, FundShareField = null!, ColorField = null!, IconField = null!;

    public MobileGoalFormPage(MobileGoalFormViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        // The flag is set before the await, so only the first appearance loads the form.
        _loaded = true;
        // A GoalIdText that does not parse as a long loads a new goal (null).
        await _viewModel.LoadAsync(long.TryParse(GoalIdText, out var id) ? id : null);
    }

    private async void OnSaveClicked(object? sender, EventArgs e) => await _viewModel.SaveCommand.ExecuteAsync(null);

    /// <summary>Colour swatch template (ColorSwatchTemplate in MobileGoalFormPage.ColorChoiceTemplate.xaml.cs).</summary>
    private sealed class ColorChoiceTemplate
    {
        /// <summary>
        /// root must be set before LoadDataTemplate runs; the swatch template is built with this
        /// page.
        /// </summary>
        public MobileGoalFormPage root = null!;

        public object LoadDataTemplate() => new ColorSwatchTemplate(root).LoadDataTemplate();
    }

    /// <summary>Icon tile template (LoadIconOptionTemplate in MobileGoalFormPage.IconChoiceTemplate.xaml.cs).</summary>
    private sealed class IconChoiceTemplate
    {
        public MobileGoalFormPage root = null!;

        /// <summary>
        /// Delegates to the page's own LoadIconOptionTemplate through root.
        /// </summary>
        public object LoadDataTemplate() => root.LoadIconOptionTemplate();
    }
}
