/*
 * Shows the project list page, with the injected view model as binding context, reloaded on each
 * appearance and on pull-to-refresh. Each card button carries its project item as
 * CommandParameter, and the click handlers turn it into navigation by id to the project workspace
 * or edit form. Visible strings are applied through a localizer callback.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileProjectsPage : ContentPage
{
    private readonly MobileProjectsViewModel _viewModel;

    public MobileProjectsPage(MobileProjectsViewModel viewModel)
    {
        InitializeComponent();
        BindableLayout.SetItemTemplate(ProjectsHost, new DataTemplate(new ProjectCardTemplate { root = this }.LoadDataTemplate));
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // IsRefreshing is cleared only after the load completes, so the refresh indicator stays
        // visible for the whole reload.
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, ModuleUiStrings.ProjectsTitle);
        MauiUiLocalizer.SetText(CreateButton, MobileModuleUiStrings.NewPlus);
        MauiUiLocalizer.SetText(FilterPeriodTitleLabel, MobileModuleUiStrings.ProjectsFilterPeriodTitle);
        MauiUiLocalizer.SetText(FilterPeriodHintLabel, ModuleUiStrings.ProjectsFilterHint);
        PeriodFilterField.LabelText = ModuleUiStrings.ProjectsFilterPeriod;
        YearFilterField.LabelText = ModuleUiStrings.ProjectsFilterYear;
        DetailFilterField.LabelText = ModuleUiStrings.ProjectsFilterDetail;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloads on every appearance, so returning from the form or workspace shows current data.
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Without an id the form opens for a new project, while OnEditClicked passes the item's id.
    /// </summary>
    private async void OnCreateClicked(object? sender, EventArgs e)
        => await MobileNavigator.GoToProjectFormAsync();

    private async void OnOpenClicked(object? sender, EventArgs e)
    {
        if (ResolveItem(sender) is { } item)
        {
            await MobileNavigator.GoToProjectWorkspaceAsync(item.Id);
        }
    }

    private async void OnEditClicked(object? sender, EventArgs e)
    {
        if (ResolveItem(sender) is { } item)
        {
            await MobileNavigator.GoToProjectFormAsync(item.Id);
        }
    }

    /// <summary>
    /// Quote and profit buttons open the same workspace route as OnOpenClicked.
    /// </summary>
    private async void OnQuoteClicked(object? sender, EventArgs e)
    {
        if (ResolveItem(sender) is { } item)
        {
            await MobileNavigator.GoToProjectWorkspaceAsync(item.Id);
        }
    }

    private async void OnProfitClicked(object? sender, EventArgs e)
    {
        if (ResolveItem(sender) is { } item)
        {
            await MobileNavigator.GoToProjectWorkspaceAsync(item.Id);
        }
    }

    /// <summary>
    /// Yields the card's item only when the sender is a Button whose CommandParameter is a
    /// MobileProjectListItem; any other sender gives null, and the calling handler does nothing.
    /// </summary>
    private static MobileProjectListItem? ResolveItem(object? sender)
    {
        return sender is Button { CommandParameter: MobileProjectListItem item } ? item : null;
    }
}
