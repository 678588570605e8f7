/*
 * Sets a stored flag after the device boots or this app package is replaced, so reminders can be
 * rescheduled later. The receiver only writes the flag to Preferences and leaves the rescheduling
 * to code that reads PendingRescheduleKey.
 */
using Android.App;
using Android.Content;
using Microsoft.Maui.Storage;

namespace Galnovex.Mobile.Platforms.Android;

/// <summary>
/// Tras reinicio o actualización: marca que los avisos deben reprogramarse.
/// </summary>
[BroadcastReceiver(Enabled = true, Exported = true)]
[IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionMyPackageReplaced })]
public sealed class ReminderBootReceiver : BroadcastReceiver
{
    // Preferences key for the boolean flag, public so that code outside this receiver can read and
    // clear the same key.
    public const string PendingRescheduleKey = "galnovex_reminders_pending_reschedule";

    public override void OnReceive(Context? context, Intent? intent)
    {
        // Checks the action again so only the two filtered broadcasts set the flag; a null context
        // also exits.
        if (context is null || intent?.Action is not
            (Intent.ActionBootCompleted or Intent.ActionMyPackageReplaced))
        {
            return;
        }

        // Repeated broadcasts just rewrite true, because the flag is a single boolean and not a
        // counter.
        Preferences.Default.Set(PendingRescheduleKey, true);
    }
}
