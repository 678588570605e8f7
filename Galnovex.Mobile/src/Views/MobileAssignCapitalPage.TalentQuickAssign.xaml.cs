/*
 * Takes a utility id from the navigation query and, on each appearance, resets the quick date and
 * starts the view model's loads without awaiting them.
 */
using Galnovex.Mobile.ViewModels;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(UtilityIdText), "utilityId")]
public partial class MobileAssignCapitalPage : ContentPage
{
    public string? UtilityIdText { get; set; }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is MobileAssignCapitalPageViewModel viewModel)
        {
            viewModel.QuickDate = DateTime.Today;

            // Load talent data first
            _ = viewModel.LoadTalentDataAsync();

            // A missing or malformed id skips the assign data load, but talent data still loads.
            if (Guid.TryParse(UtilityIdText, out var utilityId))
            {
                _ = viewModel.LoadAssignPageDataCommand.ExecuteAsync(utilityId);
            }
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
