/*
 * Code-behind for a MAUI page that edits a mobile project. It takes a projectId from navigation
 * query text, labels its fields with localized strings, and leaves loading to
 * MobileProjectFormViewModel. The constructor registers ApplyLocalizedStrings with MauiUiLocalizer
 * and sets the view model as BindingContext. Each time the page appears, the id is copied to the
 * view model, then LoadCommand runs.
 */
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(ProjectIdText), "projectId")]
public partial class MobileProjectFormPage : ContentPage
{
    private readonly MobileProjectFormViewModel _viewModel;
    /// <summary>
    /// Starts empty, so if no projectId query value arrives, parsing fails and the view model's
    /// ProjectId is left unchanged.
    /// </summary>
    public string ProjectIdText { get; set; } = "";

    public MobileProjectFormPage(MobileProjectFormViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(SectionEyebrowLabel, Galnovex.Application.Localization.UiStrings.FormUiStrings.MobileProject);
        NameField.Text = Galnovex.Application.Localization.UiStrings.CommonUiStrings.Name;
        ClientField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.Client;
        ResponsibleField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.Responsible;
        QuoteField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.Quote;
        CurrencyField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.Currency;
        StatusField.Text = Galnovex.Application.Localization.UiStrings.CommonUiStrings.Status;
        PriorityField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.Priority;
        ProgressField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.ProgressPercent;
        StartDateField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.StartDate;
        EndDateField.Text = Galnovex.Application.Localization.UiStrings.FormUiStrings.EndDate;
        NotesField.Text = Galnovex.Application.Localization.UiStrings.CommonUiStrings.Notes;
        MauiUiLocalizer.SetText(SaveProjectButton, Galnovex.Application.Localization.UiStrings.FormUiStrings.SaveProject);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Text that is not a whole number, such as "" or "abc", skips the assignment, so ProjectId
        // keeps whatever value it already held.
        if (long.TryParse(ProjectIdText, out var projectId))
            _viewModel.ProjectId = projectId;

        // This runs on every appearance, so coming back to the page reloads it after ProjectId has
        // been set.
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }
}
