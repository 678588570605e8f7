/*
 * A view serving as a mobile tab that lists quick-registration options grouped into sections. The
 * constructor wires localized label text, sets the view model as binding context, and builds each
 * section's header and two-column card grid from the view model's sections. Tapping a card opens
 * voice quick entry for one reserved route value, and otherwise navigates to the card's desktop
 * route. The separate voice tap always opens voice quick entry.
 */
using System.Threading.Tasks;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileQuickActionPage : ContentView, IMobileTab
{
    public MobileQuickActionPage(MobileQuickActionViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        BindingContext = viewModel;
        BuildSections(viewModel);
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(RegisterEyebrowLabel, MobileModuleUiStrings.RegisterEyebrow);
        MauiUiLocalizer.SetText(RegisterTitleLabel, MobileModuleUiStrings.WhatToRegister);
        MauiUiLocalizer.SetText(RegisterSubtitleLabel, MobileModuleUiStrings.SameRulesAsDesktop);
        MauiUiLocalizer.SetText(VoiceTitleLabel, MobileModuleUiStrings.VoiceRegisterTitle);
        MauiUiLocalizer.SetText(VoiceSubtitleLabel, MobileModuleUiStrings.VoiceRegisterSubtitle);
    }

    /// <summary>
    /// Selecting this tab triggers no reload and returns an already-completed task.
    /// </summary>
    public Task OnSelectedAsync()
    {
        return Task.CompletedTask;
    }

    private void BuildSections(MobileQuickActionViewModel viewModel)
    {
        // Clearing first means a repeated call replaces the sections instead of appending
        // duplicates.
        SectionsHost.Children.Clear();

        var sectionTemplate = (DataTemplate)Resources["RegisterSectionHeaderTemplate"];
        var cardTemplate = (DataTemplate)Resources["RegisterCardTemplate"];

        foreach (var section in viewModel.Sections)
        {
            var header = (View)sectionTemplate.CreateContent();
            header.BindingContext = section;
            SectionsHost.Children.Add(header);

            var grid = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 10,
                HorizontalOptions = LayoutOptions.Fill
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            // Rounds half the item count up, so 5 items give 3 rows. Zero items still get one row
            // through the Math.Max floor.
            var rows = System.Math.Max(1, (section.Items.Count + 1) / 2);
            for (var rowIndex = 0; rowIndex < rows; rowIndex++)
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            for (var i = 0; i < section.Items.Count; i++)
            {
                var card = (View)cardTemplate.CreateContent();
                card.BindingContext = section.Items[i];
                card.VerticalOptions = LayoutOptions.Fill;
                // Item i goes to row i/2 and column i%2, so item 4 lands at row 2, column 0.
                Grid.SetRow(card, i / 2);
                Grid.SetColumn(card, i % 2);
                grid.Children.Add(card);
            }

            SectionsHost.Children.Add(grid);
        }
    }

    private async void OnOptionTapped(object? sender, TappedEventArgs e)
    {
        // Taps whose parameter is not an option are ignored.
        if (e.Parameter is not MobileQuickActionOption option)
            return;

        // The reserved route is matched ordinally, so case must match exactly. Any other route
        // goes to desktop navigation.
        if (string.Equals(option.Route, "__voice-quick-entry", StringComparison.Ordinal))
        {
            await MobileNavigator.GoToVoiceQuickEntryAsync().ConfigureAwait(true);
            return;
        }

        await MobileNavigator.GoToDesktopRouteAsync(option.Route).ConfigureAwait(true);
    }

    private async void OnVoiceTapped(object? sender, TappedEventArgs e)
    {
        await MobileNavigator.GoToVoiceQuickEntryAsync().ConfigureAwait(true);
    }
}
