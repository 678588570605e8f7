namespace Galnovex.Mobile.Infrastructure.HabitReminders;

internal static class HabitReminderIds
{
    /// <summary>
    /// Any change to the sound or importance settings needs a new id, because Android keeps the
    /// first settings it saw for a channel.
    /// </summary>
    public const string AndroidChannelId = "galnovex_habit_reminders_alarm_v3";

    /// <summary>Nombre del recurso de sonido sin extensión en Android.</summary>
    public const string AlarmSoundNameAndroid = "galnovex_alarm";

    /// <summary>En iOS y Mac Catalyst incluye la extensión.</summary>
    public const string AlarmSoundNameIos = "galnovex_alarm.wav";

    public static string AlarmSoundName => OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst()
        ? AlarmSoundNameIos
        : AlarmSoundNameAndroid;

    /// <summary>
    /// The id is habitId×10 + weekday, with weekday from 1 to 7. Habit 42 on day 3 gives 423. The
    /// result overflows int for very large habit ids.
    /// </summary>
    public static int For(long habitId, int weekday) => (int)(habitId * 10 + weekday);

    /// <summary>
    /// Yields the seven ids for a habit, so all of its weekday reminders can be cancelled together.
    /// </summary>
    public static IEnumerable<int> AllForHabit(long habitId)
    {
        for (var day = 1; day <= 7; day++)
        {
            yield return For(habitId, day);
        }
    }
}
