/*
 * Sets up a view model's context from a numeric utility id in the route, or otherwise by a plain
 * load on appearing; one flag lets only the first path run, and a saved confirmation switches
 * tabs.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using System;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(UtilityIdText), "utilityId")]
public partial class MobileAssignCapitalPage : ContentPage
{
    private readonly MobileAssignCapitalViewModel _viewModel;
    /// <summary>
    /// Once set, later id values and later appearances do nothing, so the context is never replaced
    /// or reloaded.
    /// </summary>
    private bool _handled;

    public MobileAssignCapitalPage(MobileAssignCapitalViewModel vm)
    {
        InitializeComponent();
        _viewModel = vm;
        BindingContext = vm;
    }

    public string UtilityIdText
    {
        set
        {
            if (_handled)
                return;

            // The id arrives URL-escaped; a missing or non-numeric value leaves the view model
            // without context.
            var decoded = Uri.UnescapeDataString(value ?? string.Empty);
            if (!long.TryParse(decoded, out var id))
                return;

            _handled = true;
            _viewModel.SetContextCommand.Execute(id);
        }
    }

    /// <summary>Without a utility id in the route, the first pending utility is loaded.</summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_handled)
            return;
        _handled = true;
        // The load task is discarded, not awaited.
        _ = _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnConfirmClicked(object? sender, EventArgs e)
    {
        var result = await _viewModel.ConfirmWithOptionalAdjustmentAsync();
        // Any result other than Saved keeps the user on this page.
        if (result == CapitalAssignmentConfirmResult.Saved)
        {
            await MobileNavigator.SwitchToTabAsync(3);
        }
    }
}
