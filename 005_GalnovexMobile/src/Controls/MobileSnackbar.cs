using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Threading.Tasks;

namespace Galnovex.Mobile.Controls;

public sealed class MobileSnackbar
{
    private static readonly Color SnackbarBackground = Color.FromArgb("#24313A");
    private static readonly Color SnackbarForeground = Color.FromArgb("#F7FAFC");
    private static readonly Color SnackbarActionForeground = Color.FromArgb("#FFE08A");

    public static void Show(
        Page page,
        string message,
        string actionText = "OK",
        TimeSpan? duration = null)
    {
        if (page.BindingContext is not NotificationToastViewModel viewModel)
        {
            // The task is not awaited, so Show returns before the fallback snackbar appears.
            _ = ShowFallbackAsync(page, message, actionText);
            return;
        }

        // Durations of three seconds or less, including zero, show as Success; a null or longer
        // duration shows as Info. The action text is not passed on this path.
        _ = viewModel.ShowAsync(message, null, duration is { } value && value.TotalSeconds <= 3 ? NotificationToastKind.Success : NotificationToastKind.Info);
    }

    private static async Task ShowFallbackAsync(Page page, string message, string actionText)
    {
        var snackbar = Snackbar.Make(
            message,
            async () =>
            {
                // Blank action text makes the tap do nothing instead of opening an alert.
                if (string.IsNullOrWhiteSpace(actionText))
                {
                    return;
                }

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

        await snackbar.Show();
    }
}
