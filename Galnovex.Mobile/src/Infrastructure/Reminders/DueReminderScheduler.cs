/*
 * Rebuilds the local notifications that warn about upcoming expense and debt dues.
 * RescheduleAllAsync ensures the channel and permission, cancels every slot id, reads the
 * dashboard snapshot, and schedules one one-shot notification per qualifying due in the next free
 * slot. ResolveNotifyDateTime picks the firing moment, BuildDescription the body text and
 * BuildRequest the platform options. Each run replaces the previous set instead of adding to it.
 */
using System.Globalization;
using Galnovex.Application.Finance;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Abstractions;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Galnovex.Mobile.Infrastructure.Reminders;

/// <summary>
/// Avisos locales de gastos pendientes y cuotas de deuda próximas a vencer (D-3).
/// </summary>
public sealed class DueReminderScheduler : IDueReminderScheduler
{
    private const int DefaultDueSoonDays = 3;
    private static readonly TimeOnly NotifyTime = new(07, 30);

    private readonly LoadDashboardKpis _loadDashboard;

    public DueReminderScheduler(LoadDashboardKpis loadDashboard) => _loadDashboard = loadDashboard;

    public async Task RescheduleAllAsync(CancellationToken cancellationToken = default)
    {
        DueReminderChannelBootstrap.Ensure();
        if (!await MobileNotificationPermission.EnsureAsync().ConfigureAwait(false))
        {
            return;
        }

        // All 50 slot ids are cancelled before the snapshot is read, so an early return below
        // leaves no reminders from the previous run.
        foreach (var id in DueReminderIds.AllScheduled())
        {
            LocalNotificationCenter.Current.Cancel(id);
        }

        var snapshot = await _loadDashboard.ExecuteAsync(null, cancellationToken).ConfigureAwait(false);
        if (!snapshot.DatabaseFound || snapshot.ErrorMessage is not null)
        {
            return;
        }

        var title = GalnovexLocale.T("mobile.dueReminder.title", "Vencimiento próximo");
        var today = DateOnly.FromDateTime(DateTime.Now);
        // Slots are assigned in list order and advance only when a notification is shown, so
        // skipped rows use none. Dues beyond the fiftieth scheduled one are dropped.
        var slot = 1;

        var candidates = snapshot.UpcomingDues
            .Where(d => d.Kind is "debt" or "expense")
            .ToList();

        foreach (var due in candidates)
        {
            // If cancellation comes mid-loop, the notifications already shown stay in place.
            cancellationToken.ThrowIfCancellationRequested();
            if (slot > DueReminderIds.MaxSlots)
            {
                break;
            }

            if (!TryParseDueDate(due.DueAt, out var dueDate))
            {
                continue;
            }

            var notifyAt = ResolveNotifyDateTime(dueDate, today);
            if (notifyAt is null)
            {
                continue;
            }

            var description = BuildDescription(due, dueDate, today);
            var request = BuildRequest(DueReminderIds.ForIndex(slot), title, description, notifyAt.Value);
            await LocalNotificationCenter.Current.Show(request).ConfigureAwait(false);
            slot++;
        }
    }

    /// <summary>
    /// Aims for 07:30 three days before the due date, clamped to today. If that moment has passed,
    /// a due today or later fires two minutes from now and an overdue one is skipped. Example at
    /// 09:00 on the 10th: a due on the 20th gives the 17th at 07:30. A due on the 12th clamps to
    /// the 10th at 07:30, already past, so it fires at now plus 2 minutes. A due on the 8th also
    /// clamps, but returns null. Run before 07:30, that same due would fire at 07:30 today.
    /// </summary>
    private static DateTime? ResolveNotifyDateTime(DateOnly dueDate, DateOnly today)
    {
        var notifyDate = dueDate.AddDays(-DefaultDueSoonDays);
        if (notifyDate < today)
        {
            notifyDate = today;
        }

        var candidate = notifyDate.ToDateTime(NotifyTime);
        if (candidate <= DateTime.Now)
        {
            if (dueDate >= today)
            {
                candidate = DateTime.Now.AddMinutes(2);
            }
            else
            {
                return null;
            }
        }

        return candidate;
    }

    private static string BuildDescription(UpcomingDueRow due, DateOnly dueDate, DateOnly today)
    {
        // The whole-day difference picks the wording: 0 means today, 1 tomorrow, a negative number
        // overdue, and anything else a count, so a due three days out uses the in-days text with
        // 3.
        var delta = dueDate.DayNumber - today.DayNumber;
        var soon = delta switch
        {
            0 => GalnovexLocale.T("mobile.dueReminder.today", "vence hoy"),
            1 => GalnovexLocale.T("mobile.dueReminder.tomorrow", "vence mañana"),
            < 0 => GalnovexLocale.T("mobile.dueReminder.overdue", "vencido"),
            _ => string.Format(
                CultureInfo.CurrentCulture,
                GalnovexLocale.T("mobile.dueReminder.inDays", "vence en {0} días"),
                delta),
        };

        return string.Format(
            CultureInfo.CurrentCulture,
            GalnovexLocale.T("mobile.dueReminder.body", "{0} · {1}"),
            due.Description,
            soon);
    }

    /// <summary>
    /// The invariant culture is tried first and the device culture only if that fails. A due whose
    /// date parses in neither is skipped.
    /// </summary>
    private static bool TryParseDueDate(string raw, out DateOnly dueDate)
    {
        if (DateOnly.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate))
        {
            return true;
        }

        return DateOnly.TryParse(raw, CultureInfo.CurrentCulture, DateTimeStyles.None, out dueDate);
    }

    private static NotificationRequest BuildRequest(
        int notificationId,
        string title,
        string description,
        DateTime notifyTime)
    {
        // The Android vibration pattern repeats the channel's pattern. RepeatType No makes each
        // reminder fire once, and the RTC alarm type schedules against wall-clock time.
        return new NotificationRequest
        {
            NotificationId = notificationId,
            Title = title,
            Description = description,
            CategoryType = NotificationCategoryType.Alarm,
            Sound = DueReminderIds.AlarmSoundName,
            Schedule = new NotificationRequestSchedule
            {
                NotifyTime = notifyTime,
                RepeatType = NotificationRepeat.No,
                Android = { AlarmType = AndroidAlarmType.Rtc },
            },
            Android = new AndroidOptions
            {
                ChannelId = DueReminderIds.AndroidChannelId,
                Priority = AndroidPriority.Max,
                VisibilityType = AndroidVisibilityType.Public,
                AutoCancel = true,
                VibrationPattern = [0, 300, 150, 300, 150, 500],
            },
            iOS = new iOSOptions
            {
                PlayForegroundSound = true,
                Priority = iOSPriority.TimeSensitive,
            },
        };
    }
}
