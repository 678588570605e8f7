/*
 * Adds a contribution to a goal. The title, labels, picker title and save button text come from UI
 * string tables through MauiUiLocalizer. On the first appearance the view model loads once, and a
 * "goalId" that parses as a long preselects that goal.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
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
        // This runs after InitializeComponent, so every named control that ApplyLocalizedStrings
        // touches already exists.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public string? GoalIdText { get; set; }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, FormUiStrings.GoalContribution);
        MauiUiLocalizer.SetText(EyebrowLabel, MobileModuleUiStrings.GoalSavingsEyebrow);
        MauiUiLocalizer.SetText(TitleLabel, FormUiStrings.GoalContribution);
        MauiUiLocalizer.SetText(LeadLabel, MobileModuleUiStrings.GoalContributionLead);
        MauiUiLocalizer.SetText(GoalFieldLabel, MobileModuleUiStrings.GoalField);
        // The picker's title is assigned directly, because the other entries go through
        // MauiUiLocalizer.SetText on labels and the button.
        GoalPicker.Title = MobileModuleUiStrings.SelectGoal;
        MauiUiLocalizer.SetText(AmountFieldLabel, MobileModuleUiStrings.ContributionAmount);
        MauiUiLocalizer.SetText(SaveButton, MobileModuleUiStrings.RegisterContribution);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        // The flag is set before loading, so returning to the page keeps the chosen goal and the
        // typed amount.
        _loaded = true;
        // For example, "7" loads with goal 7 preselected. A missing or non-numeric value passes
        // null, which leaves no goal preselected.
        await _viewModel.LoadAsync(long.TryParse(GoalIdText, out var id) ? id : null);
    }
}
