/*
 * Runs the app's Android launcher activity and a separate activity for OAuth redirects. On create
 * and on each new intent, the launching intent goes to the local-notification plugin so that
 * notification taps get handled. On every resume it starts two background tasks through the app's
 * service container: a reminder reschedule, which runs only when a preference flag asks for it,
 * and a resume sync through the session host. Both tasks swallow every exception.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Microsoft.Extensions.DependencyInjection;
using Plugin.LocalNotification;

namespace Galnovex.Mobile;

/// <summary>
/// Listing these configuration changes stops Android from destroying and recreating the activity on
/// rotation, screen size or density changes, and AdjustResize resizes the window when the soft
/// keyboard opens.
/// </summary>
[Activity(
    Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    WindowSoftInputMode = SoftInput.AdjustResize,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        LocalNotificationCenter.NotifyNotificationTapped(Intent);
    }

    protected override void OnResume()
    {
        base.OnResume();
        // Neither task is awaited, so OnResume returns at once and both keep running after it.
        RescheduleRemindersIfNeededAsync();
        RunResumeSyncIfNeededAsync();
    }

    private static async Task RunResumeSyncIfNeededAsync()
    {
        try
        {
            await MauiProgram.Services
                .GetRequiredService<Galnovex.Mobile.Navigation.MobileSessionHost>()
                .RunResumeSyncAsync()
                .ConfigureAwait(false);
        }
        catch
        {
            // Background sync failure is non-fatal.
        }
    }

    private static async Task RescheduleRemindersIfNeededAsync()
    {
        try
        {
            if (!Microsoft.Maui.Storage.Preferences.Default.Get<bool>("galnovex_reminders_pending_reschedule", false))
            {
                return;
            }

            // The flag is cleared before scheduling starts, so a failed ScheduleAllAsync does not
            // run again on the next resume until the flag is set again.
            Microsoft.Maui.Storage.Preferences.Default.Set("galnovex_reminders_pending_reschedule", false);
            await MauiProgram.Services
                .GetRequiredService<Galnovex.Mobile.Shared.Abstractions.IMobileReminderCoordinator>()
                .ScheduleAllAsync()
                .ConfigureAwait(false);
        }
        catch
        {
            // Reminder rescheduling failure is non-fatal.
        }
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        // Replacing Intent means later reads of the activity's Intent see the newest intent, not
        // the one that first created the activity.
        Intent = intent;
        LocalNotificationCenter.NotifyNotificationTapped(intent);
    }
}

[Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
[IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "com.galnovex365.mobile",
    DataHost = "oauth2redirect")]
public class WebAuthenticationCallbackActivity : Microsoft.Maui.Authentication.WebAuthenticatorCallbackActivity
{
}
