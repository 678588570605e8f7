/*
 * Schedules habit reminders as local notifications. RescheduleAllAsync loads the "habits" board
 * and runs ScheduleAsync for each card. SyncHabitAsync does the same for one habit, and
 * CancelHabitAsync only removes that habit's ids. ScheduleAsync always cancels first, then queues
 * one non-repeating notification for each distinct valid weekday. The time is the habit time minus
 * the offset, at its next future occurrence. Because nothing repeats, each notification fires once
 * and the set must be rebuilt to continue. The channel bootstrap runs before each step that may
 * schedule.
 */
using System.Globalization;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Infrastructure.Reminders;
using Galnovex.Mobile.Shared.Abstractions;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Galnovex.Mobile.Infrastructure.HabitReminders;

/// <summary>
/// Avisos locales de hábitos: uno por día de la semana planificado, a la hora del hábito menos el
/// aviso previo, en la próxima fecha de ese día (se reprograman en cada arranque).
/// </summary>
public sealed class HabitReminderScheduler : IHabitReminderScheduler
{
    /// <summary>Id of the one-off sound check, outside the habit (habitId×10 + day) and due ranges.</summary>
    private const int SmokeTestId = 939999;

    private readonly LoadModuleList _loadModuleList;

    public HabitReminderScheduler(LoadModuleList loadModuleList) => _loadModuleList = loadModuleList;

    public async Task RescheduleAllAsync(CancellationToken cancellationToken = default)
    {
        HabitReminderChannelBootstrap.Ensure();
        // If permission is refused, the method returns without cancelling anything, so reminders
        // that are already queued stay in place.
        if (!await MobileNotificationPermission.EnsureAsync().ConfigureAwait(false))
            return;

        var board = await _loadModuleList.ExecuteAsync("habits", cancellationToken).ConfigureAwait(false);
        foreach (var habit in board.HabitCards)
        {
            // Cancellation is checked between habits. Habits already handled keep their new
            // schedule.
            cancellationToken.ThrowIfCancellationRequested();
            await ScheduleAsync(habit.Id, habit.Name, habit.Planning, habit.IsArchived).ConfigureAwait(false);
        }
    }

    public async Task SyncHabitAsync(
        long habitId,
        string habitName,
        HabitPlanningData planning,
        bool isArchived,
        CancellationToken cancellationToken = default)
    {
        HabitReminderChannelBootstrap.Ensure();
        // Permission is requested only when this habit would actually get reminders. Archived or
        // disabled habits go straight to ScheduleAsync, which then only cancels, so clearing works
        // even without permission.
        if (!isArchived && planning.ReminderEnabled && !await MobileNotificationPermission.EnsureAsync().ConfigureAwait(false))
            return;

        await ScheduleAsync(habitId, habitName, planning, isArchived).ConfigureAwait(false);
    }

    public Task CancelHabitAsync(long habitId, CancellationToken cancellationToken = default)
    {
        // This cancels the same ids that ScheduleAsync clears. It needs neither the channel
        // bootstrap nor permission.
        LocalNotificationCenter.Current.Cancel(HabitReminderIds.AllForHabit(habitId).ToArray());
        return Task.CompletedTask;
    }

    public async Task<bool> ScheduleSoundSmokeTestAsync(CancellationToken cancellationToken = default)
    {
        HabitReminderChannelBootstrap.Ensure();
        if (!await MobileNotificationPermission.EnsureAsync().ConfigureAwait(false))
            return false;

        // The test uses the same request shape as real reminders, so it plays the same sound on
        // the same channel, and it is due ten seconds from now.
        var request = BuildRequest(
            SmokeTestId,
            GalnovexLocale.T("mobile.habitReminder.smokeTitle", "Prueba de sonido"),
            GalnovexLocale.T("mobile.habitReminder.smokeBody", "Así sonarán tus recordatorios de hábitos."),
            DateTime.Now.AddSeconds(10));
        // The result of Show is returned as is. If permission is refused, the method returns false
        // earlier.
        return await LocalNotificationCenter.Current.Show(request).ConfigureAwait(false);
    }

    /// <summary>Clears the habit's seven slots, then schedules its planned days unless archived or reminders are off.</summary>
    private static async Task ScheduleAsync(long habitId, string habitName, HabitPlanningData planning, bool isArchived)
    {
        // Cancelling first means dropped weekdays or changed times leave no stale notifications.
        // It also runs when the checks below return early, so an archived habit, disabled
        // reminders or a time that does not parse all end with the habit cleared.
        LocalNotificationCenter.Current.Cancel(HabitReminderIds.AllForHabit(habitId).ToArray());
        if (isArchived || !planning.ReminderEnabled
            || !TimeOnly.TryParse(planning.Time, CultureInfo.InvariantCulture, out var time))
            return;

        // The offset is in minutes, and text that does not parse counts as 0.
        var offset = int.TryParse(planning.ReminderOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out var minutes) ? minutes : 0;
        var title = GalnovexLocale.T("mobile.habitReminder.title", "Recordatorio de hábito");
        // The body always shows the habit's own time as HH:mm, not the earlier notification time.
        // For example: "Read · 07:30".
        var body = string.Format(
            CultureInfo.CurrentCulture,
            GalnovexLocale.T("mobile.habitReminder.body", "{0} · {1}"),
            habitName,
            time.ToString("HH:mm", CultureInfo.InvariantCulture));
        // Weekdays outside 1–7 are dropped, and repeated days are scheduled once.
        foreach (var weekday in planning.Weekdays.Where(d => d is >= 1 and <= 7).Distinct())
        {
            // TimeOnly arithmetic wraps around midnight. For example, 00:10 with a 30-minute
            // offset gives 23:40, which is still scheduled on that same weekday.
            var notifyAt = NextOccurrence(weekday, time.AddMinutes(-offset));
            await LocalNotificationCenter.Current
                .Show(BuildRequest(HabitReminderIds.For(habitId, weekday), title, body, notifyAt))
                .ConfigureAwait(false);
        }
    }

    /// <summary>The next moment after now on the ISO weekday (1 Monday … 7 Sunday) at the given time.</summary>
    private static DateTime NextOccurrence(int isoWeekday, TimeOnly at)
    {
        var now = DateTime.Now;
        var today = DateOnly.FromDateTime(now);
        // DayOfWeek numbers Sunday 0 and Monday 1 through Saturday 6. Only Sunday needs remapping
        // to 7 to match ISO numbering.
        var todayIso = today.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)today.DayOfWeek;
        // This gives the days ahead. For example, today Wednesday (3) and target Monday (1): (1 −
        // 3 + 7) % 7 = 5 days.
        var candidate = today.AddDays((isoWeekday - todayIso + 7) % 7).ToDateTime(at);
        // If today's slot has already passed, or is exactly now, the reminder moves one week
        // ahead.
        return candidate > now ? candidate : candidate.AddDays(7);
    }

    /// <summary>
    /// Every request is a one-shot alarm-category notification using a wall-clock (RTC) alarm. On
    /// Android it has max priority, public visibility, auto-dismiss on tap and a vibration pattern
    /// given as alternating off/on milliseconds. On iOS it is time-sensitive and also plays its
    /// sound in the foreground.
    /// </summary>
    private static NotificationRequest BuildRequest(int notificationId, string title, string description, DateTime notifyTime) => new()
    {
        NotificationId = notificationId,
        Title = title,
        Description = description,
        CategoryType = NotificationCategoryType.Alarm,
        Sound = HabitReminderIds.AlarmSoundName,
        Schedule = new NotificationRequestSchedule
        {
            NotifyTime = notifyTime,
            RepeatType = NotificationRepeat.No,
            Android = { AlarmType = AndroidAlarmType.Rtc },
        },
        Android = new AndroidOptions
        {
            ChannelId = HabitReminderIds.AndroidChannelId,
            Priority = AndroidPriority.Max,
            VisibilityType = AndroidVisibilityType.Public,
            AutoCancel = true,
            VibrationPattern = [0, 400, 200, 400, 200, 600],
        },
        iOS = new iOSOptions
        {
            PlayForegroundSound = true,
            Priority = iOSPriority.TimeSensitive,
        },
    };
}
