/*
 * Holds the channel id, the platform sound names and the notification ids for due reminders. Each
 * id is IdBase plus a slot index. AllScheduled yields slots 1 to MaxSlots, that is 931001 through
 * 931050, and never index 0.
 */
namespace Galnovex.Mobile.Infrastructure.Reminders;

internal static class DueReminderIds
{
    public const string AndroidChannelId = "galnovex_due_reminders_v1";

    public const string AlarmSoundNameAndroid = "galnovex_alarm";

    public const string AlarmSoundNameIos = "galnovex_alarm.wav";

    public static string AlarmSoundName => OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst()
        ? AlarmSoundNameIos
        : AlarmSoundNameAndroid;

    public const int IdBase = 931000;
    public const int MaxSlots = 50;

    public static int ForIndex(int index) => IdBase + index;

    public static IEnumerable<int> AllScheduled()
    {
        for (var i = 1; i <= MaxSlots; i++)
        {
            yield return ForIndex(i);
        }
    }
}
