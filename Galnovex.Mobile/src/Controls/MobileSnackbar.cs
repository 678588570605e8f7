/*
 * Shows a short styled message bar with one action button on top of the app. Show starts
 * ShowFallbackAsync and returns at once. Tapping the action opens a modal alert on the given page
 * that repeats the message, unless the action text is blank.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Threading.Tasks;

namespace Galnovex.Mobile.Controls;

public sealed class MobileSnackbar
{
    /// <summary>
    /// Fixed colors for the bar, its text and its action button, shared by every snackbar this
    /// class shows.
    /// </summary>
    private static readonly Color SnackbarBackground = Color.FromArgb("#24313A");
    private static readonly Color SnackbarForeground = Color.FromArgb("#F7FAFC");
    private static readonly Color SnackbarActionForeground = Color.FromArgb("#FFE08A");

    public static void Show(
        Page page,
        string message,
        string actionText = "OK",
        TimeSpan? duration = null)
    {
        // The toast view-model path (NotificationToastViewModel) had no definition anywhere; the toolkit
        // snackbar is the only path. The task is not awaited, so Show returns before it appears.
        _ = ShowFallbackAsync(page, message, actionText);
    }

    private static async Task ShowFallbackAsync(Page page, string message, string actionText)
    {
        var snackbar = Snackbar.Make(
            message,
            async () =>
            {
                // With a blank action text, tapping the action does nothing.
                if (string.IsNullOrWhiteSpace(actionText))
                {
                    return;
                }

                // The alert's only button uses the action text as its label.
                await page.DisplayAlert("Galnovex", message, actionText);
            },
            actionText,
            TimeSpan.FromSeconds(4),
            new SnackbarOptions
            {
                CornerRadius = new CornerRadius(18),
                BackgroundColor = SnackbarBackground,
                TextColor = SnackbarForeground,
                ActionButtonTextColor = SnackbarActionForeground,
                CharacterSpacing = 0.1
            });

        // The snackbar stays visible for the fixed four seconds.
        await snackbar.Show();
    }
}
