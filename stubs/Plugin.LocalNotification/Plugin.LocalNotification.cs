// Stand-in for the Plugin.LocalNotification package, which the package registry does not serve.
// Notifications are an OS feature; here nothing is shown. Only what the app calls: the builder hook
// and Android channels (MauiProgram, Infrastructure/*/…ChannelBootstrap), Show/Cancel and the
// permission calls (Infrastructure/Reminders/DueReminderScheduler, MobileNotificationPermission),
// and the request types they fill in. Channels and requests are kept in lists the stand-in exposes:
// LocalNotificationCenter.Channels and LocalNotificationCenter.Current.Pending.
using Microsoft.Maui.Hosting;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Plugin.LocalNotification
{
    public static class LocalNotificationExtensions
    {
        /// <summary>
        /// Only runs the configure callback and returns the builder unchanged; the package's own
        /// extension also wires the notification service into the app's platform lifecycle, which
        /// nothing here does.
        /// </summary>
        public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder, Action<LocalNotificationBuilder>? configure = null)
        {
            configure?.Invoke(new LocalNotificationBuilder());
            return builder;
        }
    }

    public sealed class LocalNotificationBuilder
    {
        public LocalNotificationBuilder AddAndroid(Action<AndroidLocalNotificationBuilder> configure)
        {
            configure(new AndroidLocalNotificationBuilder());
            return this;
        }
    }

    public sealed class AndroidLocalNotificationBuilder
    {
        public AndroidLocalNotificationBuilder AddChannel(NotificationChannelRequest channel)
        {
            LocalNotificationCenter.CreateNotificationChannels([channel]);
            return this;
        }
    }

    public static class LocalNotificationCenter
    {
        private static readonly List<NotificationChannelRequest> CreatedChannels = [];

        public static INotificationService Current { get; } = new NotificationService();

        /// <summary>The channels created so far; a channel with an existing Id replaces it.</summary>
        public static IReadOnlyList<NotificationChannelRequest> Channels
        {
            get { lock (CreatedChannels) return CreatedChannels.ToArray(); }
        }

        public static void CreateNotificationChannels(IEnumerable<NotificationChannelRequest> channels)
        {
            lock (CreatedChannels)
            {
                foreach (var channel in channels)
                {
                    // A repeated Id replaces every setting of the earlier channel here, whereas
                    // Android keeps most settings of an existing channel, such as its importance,
                    // when the app creates it again.
                    CreatedChannels.RemoveAll(c => c.Id == channel.Id);
                    CreatedChannels.Add(channel);
                }
            }
        }
    }

    public interface INotificationService
    {
        /// <summary>Requests shown or scheduled and not cancelled, in the order they were shown.</summary>
        IReadOnlyList<NotificationRequest> Pending { get; }
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIds);
        Task<bool> RequestNotificationPermission(NotificationPermission? permission = null);
        Task<bool> AreNotificationsEnabled(NotificationPermission? permission = null);
    }

    /// <summary>
    /// Keeps requests in a list instead of showing them. Permission is granted by a request that asks
    /// for it (<see cref="NotificationPermission.AskPermission"/>), and only then are notifications enabled.
    /// </summary>
    internal sealed class NotificationService : INotificationService
    {
        private readonly List<NotificationRequest> _pending = [];
        private bool _granted;

        public IReadOnlyList<NotificationRequest> Pending
        {
            get { lock (_pending) return _pending.ToArray(); }
        }

        public Task<bool> Show(NotificationRequest request)
        {
            lock (_pending)
            {
                _pending.RemoveAll(r => r.NotificationId == request.NotificationId);
                _pending.Add(request);
            }
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIds)
        {
            lock (_pending) _pending.RemoveAll(r => notificationIds.Contains(r.NotificationId));
            return true;
        }

        public Task<bool> RequestNotificationPermission(NotificationPermission? permission = null)
        {
            if (permission?.AskPermission ?? true)
                _granted = true;
            return Task.FromResult(_granted);
        }

        public Task<bool> AreNotificationsEnabled(NotificationPermission? permission = null) => Task.FromResult(_granted);
    }

    public sealed class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public NotificationCategoryType CategoryType { get; set; }
        public string Sound { get; set; } = "";
        public NotificationRequestSchedule Schedule { get; set; } = new();
        public AndroidOptions Android { get; set; } = new();
        public iOSOptions iOS { get; set; } = new();
    }

    /// <summary>
    /// The package's enum has more categories than these two.
    /// </summary>
    public enum NotificationCategoryType { None, Alarm }

    /// <summary>
    /// Only No exists here; the package also offers repeating schedules.
    /// </summary>
    public enum NotificationRepeat { No }

    public sealed class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
        public NotificationRepeat RepeatType { get; set; }
        public AndroidScheduleOptions Android { get; } = new();
    }

    public sealed class NotificationPermission
    {
        public bool AskPermission { get; set; } = true;
        public AndroidNotificationPermission Android { get; } = new();
        public iOSNotificationPermission IOS { get; } = new();
    }

    public sealed class AndroidNotificationPermission
    {
        public bool RequestPermissionToScheduleExactAlarm { get; set; }
    }

    public sealed class iOSNotificationPermission
    {
        public iOSAuthorizationOptions NotificationAuthorization { get; set; }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    /// <summary>
    /// These Android enums carry only the members the app uses; the package's versions have more
    /// levels and options.
    /// </summary>
    public enum AndroidImportance { Default, Max }

    public enum AndroidVisibilityType { Private, Public }

    public enum AndroidAlarmType { Rtc }

    public enum AndroidPriority { Default, Max }

    public sealed class NotificationChannelRequest
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public AndroidImportance Importance { get; set; }
        public bool EnableSound { get; set; }
        public string Sound { get; set; } = "";
        public bool EnableVibration { get; set; }
        public long[] VibrationPattern { get; set; } = [];
        public bool EnableLights { get; set; }
        public bool ShowBadge { get; set; }
        public AndroidVisibilityType LockScreenVisibility { get; set; }
        public bool CanBypassDnd { get; set; }
    }

    public sealed class AndroidOptions
    {
        public string ChannelId { get; set; } = "";
        public AndroidPriority Priority { get; set; }
        public AndroidVisibilityType VisibilityType { get; set; }
        public bool AutoCancel { get; set; }
        public long[] VibrationPattern { get; set; } = [];
    }

    public sealed class AndroidScheduleOptions
    {
        public AndroidAlarmType AlarmType { get; set; }
    }
}

namespace Plugin.LocalNotification.iOSOption
{
    public enum iOSPriority { Active, TimeSensitive }

    [Flags]
    public enum iOSAuthorizationOptions { None = 0, Alert = 1, Sound = 2, Badge = 4, TimeSensitive = 8 }

    public sealed class iOSOptions
    {
        public bool PlayForegroundSound { get; set; }
        public iOSPriority Priority { get; set; }
    }
}
