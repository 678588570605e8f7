/*
 * Connects the habits page to its view model: the constructor sets the binding context, installs
 * the item template on the habits host and sets the pull-to-refresh command, and edit buttons open
 * the habit form for their item's id.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The habits page gets its view model from DI; habit cards come from the C# template.</summary>
public partial class MobileHabitsPage
{
    public MobileHabitsPage(MobileHabitsViewModel viewModel)
        : this()
    {
        BindingContext = viewModel;
        BindableLayout.SetItemTemplate(HabitsHost, new DataTemplate(LoadDataTemplate));
        RefreshHost.Command = new Command(async () =>
        {
            await viewModel.RefreshAsync();
            // Cleared only after RefreshAsync completes, so the refresh indicator stays visible
            // for the whole reload.
            RefreshHost.IsRefreshing = false;
        });
    }

    private async void OnEditClicked(object? sender, EventArgs e)
    {
        // Clicks from anything but a button whose CommandParameter is a MobileHabitListItem are
        // ignored.
        if (sender is Button { CommandParameter: MobileHabitListItem habit })
            await MobileNavigator.GoToHabitFormAsync(habit.Id);
    }
}
