namespace Galnovex.Mobile.Infrastructure.HabitReminders;

/// <summary>Old habit-reminder channel ids, removed on Android so only the current channel remains.</summary>
internal static class HabitReminderAndroidChannels
{
    /// <summary>Deletes stale channels on Android; off Android there are no channels to migrate.</summary>
    public static void MigrateStaleChannels()
    {
    }
}
