/*
 * Asks for notification permission before local reminders are scheduled and reports whether they
 * can be shown. EnsureAsync runs on the main thread and requests permission through the
 * notification plugin, including exact alarms on Android and time-sensitive alerts on iOS. It then
 * checks that notifications are enabled, and on Android 13 or later it also checks
 * POST_NOTIFICATIONS through MAUI and requests it if needed. It returns true only when every check
 * passes.
 */
using Microsoft.Maui.ApplicationModel;
using Plugin.LocalNotification;
using Plugin.LocalNotification.iOSOption;

namespace Galnovex.Mobile.Infrastructure.Reminders;

/// <summary>
/// Solicita notificaciones (y alarma exacta en Android) antes de programar avisos locales.
/// </summary>
internal static class MobileNotificationPermission
{
    /// <summary>Se ejecuta en el hilo principal (MAUI).</summary>
    public static async Task<bool> EnsureAsync()
    {
        if (!MainThread.IsMainThread)
        {
            // Off the main thread, the method calls itself there and returns that call's result.
            return await MainThread.InvokeOnMainThreadAsync(EnsureAsync).ConfigureAwait(false);
        }

        var permission = new NotificationPermission
        {
            AskPermission = true,
            Android =
            {
                RequestPermissionToScheduleExactAlarm = true,
            },
            IOS =
            {
                NotificationAuthorization = iOSAuthorizationOptions.Alert
                    | iOSAuthorizationOptions.Sound
                    | iOSAuthorizationOptions.Badge
                    | iOSAuthorizationOptions.TimeSensitive,
            },
        };

        // ConfigureAwait(true) keeps the continuations on the main thread, where the following
        // permission calls run.
        await LocalNotificationCenter.Current.RequestNotificationPermission(permission).ConfigureAwait(true);

        if (!await LocalNotificationCenter.Current.AreNotificationsEnabled(permission).ConfigureAwait(true))
        {
            return false;
        }

        if (OperatingSystem.IsAndroidVersionAtLeast(33))
        {
#pragma warning disable CA1416
            var status = await Permissions
                .CheckStatusAsync<Permissions.PostNotifications>().ConfigureAwait(true);
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions
                    .RequestAsync<Permissions.PostNotifications>().ConfigureAwait(true);
            }

            if (status != PermissionStatus.Granted)
            {
                return false;
            }
#pragma warning restore CA1416
        }

        return true;
    }
}
