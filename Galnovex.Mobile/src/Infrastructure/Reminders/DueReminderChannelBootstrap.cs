/*
 * Creates the Android notification channel for expense and debt due reminders at most once per
 * process, guarded by a lock on a static gate. The channel uses maximum importance, the alarm
 * sound resource, public lock-screen visibility, Do Not Disturb bypass, and the same vibration
 * pattern that DueReminderScheduler sets on each request.
 */
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;

namespace Galnovex.Mobile.Infrastructure.Reminders;

internal static class DueReminderChannelBootstrap
{
    private static readonly object Gate = new();
    private static bool _ensured;

    public static void Ensure()
    {
        lock (Gate)
        {
            if (_ensured)
            {
                return;
            }

            var channels = new[]
            {
                new NotificationChannelRequest
                {
                    Id = DueReminderIds.AndroidChannelId,
                    Name = "Vencimientos y deudas",
                    Description = "Avisos de gastos pendientes y cuotas de deuda próximas a vencer",
                    Importance = AndroidImportance.Max,
                    EnableSound = true,
                    Sound = DueReminderIds.AlarmSoundNameAndroid,
                    EnableVibration = true,
                    VibrationPattern = [0, 300, 150, 300, 150, 500],
                    EnableLights = true,
                    ShowBadge = true,
                    LockScreenVisibility = AndroidVisibilityType.Public,
                    CanBypassDnd = true,
                },
            };

            LocalNotificationCenter.CreateNotificationChannels(channels);
            // Set only after creation returns, so if creation throws, the next Ensure call tries
            // again.
            _ensured = true;
        }
    }
}
