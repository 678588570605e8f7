using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Hábitos tab. Refreshes its view model when the page appears; both
/// create buttons open the editor through the view model.
/// </summary>
public partial class MobileHabitsPage : ContentPage
{
    public MobileHabitsPage() => InitializeComponent();

    /// <summary>
    /// async void is required by the OnAppearing override; exceptions thrown by RefreshAsync are
    /// not caught here and escape the page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The pattern check skips the refresh when no MobileHabitsViewModel is bound.
        if (BindingContext is MobileHabitsViewModel vm)
        {
            await vm.RefreshAsync();
        }
    }

    /// <summary>
    /// Both the header button and the empty-state button use this handler.
    /// </summary>
    private void OnCreateClicked(object? sender, EventArgs e)
    {
        if (BindingContext is MobileHabitsViewModel vm)
        {
            vm.OpenCreateCommand.Execute(null);
        }
    }
}
