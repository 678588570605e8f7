/*
 * Registers the Android notification channel for habit reminders, under a lock that Ensure and
 * IsEnsured share. Each Ensure call first calls HabitReminderAndroidChannels.MigrateStaleChannels.
 * It then creates one channel with maximum importance, the alarm sound resource, a custom
 * vibration pattern, public lock-screen visibility and Do Not Disturb bypass, and marks the
 * bootstrap as ensured.
 */
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;

namespace Galnovex.Mobile.Infrastructure.HabitReminders;

/// <summary>
/// Crea canales Android con sonido de alarma y vibración.
/// </summary>
internal static class HabitReminderChannelBootstrap
{
    private static readonly object Gate = new();
    /// <summary>
    /// Set only after CreateNotificationChannels returns, so it stays false if creation throws.
    /// Ensure never reads it, so every call repeats the migration and the creation.
    /// </summary>
    private static bool _ensured;

    /// <summary>Reemplaza el canal actual (nombres internos sin "Alarma" visible en Ajustes).</summary>
    public static void Ensure()
    {
        lock (Gate)
        {
            HabitReminderAndroidChannels.MigrateStaleChannels();

            var channels = new[]
            {
                new NotificationChannelRequest
                {
                    Id = HabitReminderIds.AndroidChannelId,
                    Name = "Recordatorios de hábitos",
                    Description = "Alertas con sonido de alarma para hábitos (POP / pantalla bloqueada)",
                    Importance = AndroidImportance.Max,
                    EnableSound = true,
                    Sound = HabitReminderIds.AlarmSoundNameAndroid,
                    EnableVibration = true,
                    VibrationPattern = [0, 400, 200, 400, 200, 600],
                    EnableLights = true,
                    ShowBadge = true,
                    LockScreenVisibility = AndroidVisibilityType.Public,
                    CanBypassDnd = true,
                },
            };

            LocalNotificationCenter.CreateNotificationChannels(channels);
            _ensured = true;
        }
    }

    public static bool IsEnsured
    {
        get
        {
            lock (Gate)
            {
                return _ensured;
            }
        }
    }
}
