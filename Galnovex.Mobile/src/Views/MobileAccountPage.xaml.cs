/*
 * Resolves a tapped tab's name from the gesture, passes it to the view model's tab command and
 * then repaints the tabs.
 */
namespace Galnovex.Mobile.Views;

/// <summary>
/// Code-behind for the Account page.
/// </summary>
public partial class MobileAccountPage : ContentPage
{
    internal static void ApplyChipBackground(Border chip, bool on)
    {
        chip.BackgroundColor = on ? Color.FromArgb("#EDE9FE") : Colors.White;
    }

    async void OnTabTapped(object? sender, TappedEventArgs e)
    {
        // Prefers a string gesture parameter, else a string binding context on the sender.
        string? tab = e.Parameter as string
                      ?? (sender as BindableObject)?.BindingContext as string;
        if (string.IsNullOrWhiteSpace(tab) && sender is Element el)
            tab = el is Border ? e.Parameter as string : null;
        // Non-string parameters, such as a number, fall back to their text form.
        tab ??= e.Parameter?.ToString();
        if (string.IsNullOrWhiteSpace(tab)) return;
        // Repainting waits until the command finishes.
        await _viewModel.SelectTabCommand.ExecuteAsync(tab);
        PaintTabs();
    }
}
