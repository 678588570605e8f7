/*
 * Tests the desktop licence purchase page, the scheduling of local reminders and the update check.
 * Reminders are read from the process-wide LocalNotificationCenter, so that test first cancels
 * what earlier tests scheduled. The update test points the GALNOVEX365_UPDATES_URL environment
 * variable at two local UpdateServer feeds in turn, and then clears it. It restores the previous
 * value in finally, because the variable is process-wide.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Views;
using Galnovex.Stubs;
using Galnovex.Tests.Host;
using Plugin.LocalNotification;

namespace Galnovex.Tests.Screens;

/// <summary>The Play licence page, local reminders through the notification stand-in, and the update check against its server stand-in.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class LicenceReminderUpdateTests
{
    [Fact]
    public void Buying_the_desktop_licence_on_play_answers_unpaid_and_gives_no_code()
    {
        using var app = new ScreenHost();
        // The view model is taken from the page's BindingContext, so the page's wiring is
        // exercised as well.
        var vm = (MobilePlayDesktopLicenseViewModel)app.Get<MobilePlayDesktopLicensePage>().BindingContext;
        app.Run(() => vm.PurchaseCommand.ExecuteAsync(null));
        Assert.Equal("La compra en Google Play no está disponible en este dispositivo.", vm.ErrorMessage);
        Assert.Null(vm.SuccessMessage);
        Assert.Null(vm.RedemptionCode);
        // A failed purchase clears IsBusy and leaves no success message or redemption code.
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public void A_debt_due_in_two_days_and_a_habit_with_a_time_get_reminders()
    {
        using var app = new ScreenHost();
        // Notifications are process-wide: drop what earlier apps in this run scheduled.
        LocalNotificationCenter.Current.Cancel(LocalNotificationCenter.Current.Pending.Select(n => n.NotificationId).ToArray());
        var debt = app.Get<MobileDebtFormViewModel>();
        app.Run(() => debt.LoadCommand.ExecuteAsync(null));
        debt.Creditor = "Banco Uno";
        debt.PrincipalText = "500000";
        debt.InstallmentsText = "5";
        debt.InstallmentText = "100000";
        // The debt's next date is two days ahead, which the description's "en 2 días" reflects.
        debt.NextDate = DateTime.Today.AddDays(2);
        app.Run(() => debt.SaveCommand.ExecuteAsync(null));
        Assert.Null(debt.ErrorMessage);

        var habit = app.Get<MobileHabitFormViewModel>();
        app.Run(() => habit.LoadAsync(null));
        habit.Name = "Leer";
        habit.SelectedCategory = habit.Categories[0];
        habit.Time = "21:30";
        // Only the first weekday is selected, and the later assert expects a Monday reminder.
        habit.Weekdays[0].IsSelected = true;
        habit.ReminderEnabled = true;
        app.Run(() => habit.SaveCommand.ExecuteAsync(null));
        Assert.Null(habit.ErrorMessage);

        // This time is taken before scheduling, so a reminder moved to "two minutes on" must fall
        // after it.
        var before = DateTime.Now;
        // The app schedules reminders by itself a few seconds after start, and a call made while that
        // run is busy returns at once: ask again until a run has seen the debt.
        IReadOnlyList<NotificationRequest> pending;
        var tries = 0;
        do
        {
            // The loop makes up to 40 tries, sleeping 250 ms before each retry, which is about ten
            // seconds in all.
            if (tries++ > 0)
                Thread.Sleep(250);
            app.Run(() => app.Get<IMobileReminderCoordinator>().ScheduleAllAsync());
            pending = LocalNotificationCenter.Current.Pending;
        }
        while (tries < 40 && !pending.Any(IsDueReminder));

        // Three days before is already past: the rule moves it to today at 07:30, or two minutes on once that has gone.
        var due = Assert.Single(pending, IsDueReminder);
        Assert.Equal("Banco Uno · vence en 2 días", due.Description);
        var at = due.Schedule.NotifyTime!.Value;
        // The time is accepted if it is today at 07:30 or falls within two minutes of now, and the
        // ISO time is printed on failure.
        Assert.True(at == DateTime.Today.AddHours(7.5) || (at > before && at <= DateTime.Now.AddMinutes(2)), at.ToString("O"));

        var habitReminders = pending.Where(n => n.Description == "Leer · 21:30").ToList();
        Assert.NotEmpty(habitReminders);
        // Every habit reminder fires at 21:30, whichever day it falls on.
        Assert.All(habitReminders, n => Assert.Equal(new TimeSpan(21, 30, 0), n.Schedule.NotifyTime!.Value.TimeOfDay));
        Assert.Contains(habitReminders, n => n.Schedule.NotifyTime!.Value.DayOfWeek == DayOfWeek.Monday);

        // Due reminders are recognised by their notification id range alone.
        static bool IsDueReminder(NotificationRequest n) => n.NotificationId is > 931000 and <= 931050;
    }

    [Fact]
    public void The_update_check_offers_a_newer_release_and_opens_its_download()
    {
        // The current value is kept so the finally block can put it back.
        var saved = Environment.GetEnvironmentVariable("GALNOVEX365_UPDATES_URL");
        // One feed offers a newer release and the other an older one, so the check can report both
        // outcomes.
        using var feed = new UpdateServer(new UpdateServer.Release("9.9.9", "https://downloads.example.test/galnovex-9.9.9.apk"));
        using var old = new UpdateServer(new UpdateServer.Release("0.0.1", "https://downloads.example.test/galnovex-0.0.1.apk"));
        try
        {
            // Start returns the feed's address, which the update check reads from the variable.
            Environment.SetEnvironmentVariable("GALNOVEX365_UPDATES_URL", feed.Start());
            using var app = new ScreenHost();
            var newer = app.Run(() => app.Get<IUpdateService>().CheckForUpdatesAsync(userInitiated: true));
            Assert.True(newer.UpdateAvailable, newer.Message);
            Assert.Equal("9.9.9", newer.Release!.Version);

            Environment.SetEnvironmentVariable("GALNOVEX365_UPDATES_URL", old.Start());
            // Against the older feed the check succeeds but finds no update.
            var same = app.Run(() => app.Get<CheckForAppUpdate>().ExecuteAsync());
            Assert.True(same.CheckSucceeded, same.Message);
            Assert.False(same.UpdateAvailable);

            Environment.SetEnvironmentVariable("GALNOVEX365_UPDATES_URL", null);
            // With the variable cleared the check fails, and its message names the variable.
            var none = app.Run(() => app.Get<CheckForAppUpdate>().ExecuteAsync());
            Assert.False(none.CheckSucceeded);
            Assert.Contains("GALNOVEX365_UPDATES_URL", none.Message);

            // "Instalar ahora" hands the release to the navigator, which opens its download through the system launcher.
            app.Run(() => app.Get<IUpdateStoreNavigator>().OpenUpdateAsync(newer.Release));
            // The host's Output records the opened download link.
            Assert.Contains("-- opens https://downloads.example.test/galnovex-9.9.9.apk", app.Output.ToString());
        }
        finally
        {
            // The variable is put back even when an assert fails.
            Environment.SetEnvironmentVariable("GALNOVEX365_UPDATES_URL", saved);
        }
    }
}
