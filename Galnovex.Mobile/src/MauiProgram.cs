using Galnovex.Application.Abstractions;
using Galnovex.Infrastructure.DependencyInjection;
using Galnovex.Sync;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Mobile.Navigation;
#if ANDROID
using Galnovex.Mobile.Platforms.Android.Play;
using Galnovex.Mobile.Platforms.Android.Voice;
#endif
using Galnovex.Mobile.Services;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;
using Galnovex.Mobile.Views;
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;
using System.IO;
using System.Threading.Tasks;
using ZXing.Net.Maui.Controls;
using CameraViewExtensions = ZXing.Net.Maui.Controls.CameraViewExtensions;
using AppBuilderExtensions = CommunityToolkit.Maui.AppBuilderExtensions;

namespace Galnovex.Mobile;

/// <summary>Shared MAUI startup: DI + extracted packaged financial desktop seed (no separate login).</summary>
public static class MauiProgram
{
    /// <summary>
    /// Guards against subscribing to CloudSyncErrorRaised more than once if CreateMauiApp runs
    /// again in the same process.
    /// </summary>
    private static bool _syncNotifyWired;
    /// <summary>
    /// The last sync message shown and the time it was shown, used to drop repeats of the same
    /// message within two minutes.
    /// </summary>
    private static string? _lastSyncAlertMessage;
    private static DateTimeOffset _lastSyncAlertAt;

    public static IServiceProvider? Services { get; private set; }

    /// <summary>
    /// Builds the app. Packaged settings and the OAuth environment variable are applied before
    /// Build, and Services is assigned before the background task and the sync handler read it.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var b = MauiApp.CreateBuilder();
        b.UseMauiApp<App>();
        AppBuilderExtensions.UseMauiCommunityToolkit(b);

        CameraViewExtensions.UseBarcodeReader(b);

        LocalNotificationExtensions.UseLocalNotification(b, config =>
        {
            config.AddAndroid(android =>
            {
                // Android does not let an app change a channel's sound or importance after the
                // channel exists, so changing these settings needs a new Id.
                android.AddChannel(new Plugin.LocalNotification.AndroidOption.NotificationChannelRequest
                {
                    Id = "galnovex_habit_reminders_alarm_v3",
                    Name = "Recordatorios de hábitos",
                    Description = "Alertas con sonido de alarma para hábitos (POP / pantalla bloqueada)",
                    Importance = Plugin.LocalNotification.AndroidOption.AndroidImportance.Max,
                    EnableSound = true,
                    Sound = "galnovex_alarm",
                    EnableVibration = true,
                    VibrationPattern = new long[] { 0, 400, 200, 400, 200, 600 },
                    EnableLights = true,
                    ShowBadge = true,
                    LockScreenVisibility = Plugin.LocalNotification.AndroidOption.AndroidVisibilityType.Public,
                    CanBypassDnd = true,
                });
                // Same settings as the habit channel, but with a shorter vibration pattern so the
                // two kinds of reminder feel different.
                android.AddChannel(new Plugin.LocalNotification.AndroidOption.NotificationChannelRequest
                {
                    Id = "galnovex_due_reminders_v1",
                    Name = "Vencimientos y deudas",
                    Description = "Avisos de gastos pendientes y cuotas de deuda próximas a vencer",
                    Importance = Plugin.LocalNotification.AndroidOption.AndroidImportance.Max,
                    EnableSound = true,
                    Sound = "galnovex_alarm",
                    EnableVibration = true,
                    VibrationPattern = new long[] { 0, 300, 150, 300, 150, 500 },
                    EnableLights = true,
                    ShowBadge = true,
                    LockScreenVisibility = Plugin.LocalNotification.AndroidOption.AndroidVisibilityType.Public,
                    CanBypassDnd = true,
                });
            });
        });

#if ANDROID
        b.Services.AddSingleton<IPlayStoreBillingService, AndroidPlayStoreBillingService>();
#else
        // Off Android there is no Play billing: the null service answers unpaid.
        b.Services.AddSingleton<IPlayStoreBillingService, NullPlayStoreBillingService>();
#endif
        b.Services.AddSingleton<ICloudOAuthBrowserBridge, MobileAndroidLoopbackOAuthBrowserBridge>();
        b.Services.AddSingleton<Galnovex.Application.Abstractions.ICloudSyncRecoveryKeyPrompt, MobileCloudSyncRecoveryKeyPrompt>();
        b.Services.AddSingleton<Galnovex.Application.Abstractions.ILinkedDeviceCloudBootstrap, MobileLinkedDeviceCloudBootstrap>();

        // Each argument is a file path, or null when nothing was extracted.
        b.Services.AddGalnovexMobileInfrastructure(
            PackagedDesktopSeed.ExtractIfPresent(),
            PackagedSchemaDonor.ExtractIfPresent());
        b.Services.AddSingleton<IAppVersionProvider, MobileAppVersionProvider>();
        b.Services.AddSingleton<IUpdatePlatformProvider, MobileUpdatePlatformProvider>();
        b.Services.AddSingleton<IUpdateStoreNavigator, MobileUpdateNavigator>();
        b.Services.AddSingleton<MobileUpdatePromptService>();
        PackagedLicensingConfig.ApplyIfPresent();
        PackagedLandingConfig.ApplyIfPresent();
        PackagedUpdatesConfig.ApplyIfPresent();
        // The variable is set only when packaged credentials were found, so an existing value is
        // never overwritten with an empty one.
        var oauthPackaged = PackagedOAuthCredentials.ExtractIfPresent();
        if (!string.IsNullOrWhiteSpace(oauthPackaged))
        {
            System.Environment.SetEnvironmentVariable("GALNOVEX365_OAUTH_CONFIG", oauthPackaged);
        }

        b.Services.AddGalnovexSync();
        b.Services.AddGalnovexMobileApp();

        var app = b.Build();
        // Exposed statically for code that cannot take constructor injection, such as
        // MobileCurrentUser and the handlers below.
        Services = app.Services;
        WireCloudSyncNotifications();

        // Fire-and-forget, so nothing here can delay or fail the return of the app. The first step
        // waits about 4 s and the reminder step about 2 s more.
        _ = Task.Run(async () =>
        {
            // Each block has its own try, so a failure while priming presentation still lets
            // reminders be scheduled.
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(4)).ConfigureAwait(false);
                var presentation = Services.GetRequiredService<MobilePresentationCoordinator>();
                await presentation.PrimeAsync().ConfigureAwait(false);
            }
            catch
            {
                // never block app startup
            }

            try
            {
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                // Makes sure both channels exist before anything is scheduled on them.
                Galnovex.Mobile.Infrastructure.HabitReminders.HabitReminderChannelBootstrap.Ensure();
                Galnovex.Mobile.Infrastructure.Reminders.DueReminderChannelBootstrap.Ensure();
                var mobileReminders = Services.GetRequiredService<IMobileReminderCoordinator>();
                await mobileReminders.ScheduleAllAsync().ConfigureAwait(false);

                var habitReminders = Services.GetRequiredService<IHabitReminderScheduler>();
                // An exact, case-sensitive "1" forces the smoke test on every launch. Without it,
                // the test runs only until it first succeeds.
                var smokeEnv = string.Equals(
                    System.Environment.GetEnvironmentVariable("GALNOVEX365_NOTIF_SMOKE"),
                    "1",
                    System.StringComparison.Ordinal);
                if (smokeEnv || !Preferences.Default.Get("galnovex_notif_smoke_v3_done", false))
                {
                    var smoke = await habitReminders.ScheduleSoundSmokeTestAsync().ConfigureAwait(false);
                    // The flag is set only on success, so a launch that returns false tries again
                    // next launch. Changing the preference key makes every install run the test
                    // once more.
                    if (smoke)
                    {
                        Preferences.Default.Set("galnovex_notif_smoke_v3_done", true);
                    }
                }
            }
            catch
            {
                // never block app startup on reminder scheduling
            }
        });

        return app;
    }

    /// <summary>
    /// Subscribes once to sync errors and shows those that pass the policy as an alert on the first
    /// window's page.
    /// </summary>
    private static void WireCloudSyncNotifications()
    {
        if (_syncNotifyWired)
        {
            return;
        }

        _syncNotifyWired = true;
        Galnovex.Application.Events.CloudSyncErrorRaised.Raised += async (_, e) =>
        {
            if (!Galnovex.Application.Events.CloudSyncNotificationPolicy.ShouldNotifyUser(e.Message))
            {
                return;
            }

            var now = DateTimeOffset.UtcNow;
            // Only an identical message within two minutes is suppressed. Example: the same
            // message at 0:00 is shown, at 1:30 it is dropped, and at 2:10 it is shown again. A
            // different message is always shown.
            if (string.Equals(_lastSyncAlertMessage, e.Message, System.StringComparison.Ordinal)
                && (now - _lastSyncAlertAt) < TimeSpan.FromMinutes(2))
            {
                return;
            }

            // The timestamp changes only when an alert is actually shown, so dropped repeats do
            // not extend the two-minute window.
            _lastSyncAlertMessage = e.Message;
            _lastSyncAlertAt = now;
            try
            {
                // Events can be raised from background threads. DisplayAlert must run on the UI
                // thread.
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var page = Microsoft.Maui.Controls.Application.Current?.Windows
                        .FirstOrDefault()?.Page;
                    // Before a window exists, or after it is gone, the alert is skipped and not
                    // queued.
                    if (page is null)
                    {
                        return;
                    }

                    await page.DisplayAlert("Sincronización", e.Message, "Entendido").ConfigureAwait(true);
                }).ConfigureAwait(false);
            }
            catch
            {
                /* ignore UI shutdown races */
            }
        };
    }
}

/// <summary>
/// Falls back to user 1 when the session user id is null, zero or negative.
/// </summary>
internal static class MobileCurrentUser
{
    /// <summary>Current session user id, or 1 when the session has none.</summary>
    public static long Id => MauiProgram.Services.GetRequiredService<IAuthSession>().UserId is { } uid && uid > 0
        ? uid
        : 1;
}

/// <summary>Registers <see cref="MobileAppState"/>, bootstrap, and mobile MVVM types.</summary>
public static class MobileServiceCollectionExtensions
{
    /// <summary>
    /// Page and most view-model registrations are transient, so each navigation gets a new
    /// instance. The few singletons keep their state for the whole process.
    /// </summary>
    public static IServiceCollection AddGalnovexMobileApp(this IServiceCollection services)
    {
        services.AddSingleton<MobileAppState>();
        services.AddSingleton<IMobileSystemActions, MauiMobileSystemActions>();
        services.AddSingleton<MobileBootstrapService>();
        services.AddSingleton<MobilePresentationCoordinator>();
        services.AddSingleton<MobileSessionHost>();
        services.AddSingleton<IHabitReminderScheduler, Galnovex.Mobile.Infrastructure.HabitReminders.HabitReminderScheduler>();
        services.AddSingleton<Shared.Abstractions.IDueReminderScheduler, Galnovex.Mobile.Infrastructure.Reminders.DueReminderScheduler>();
        services.AddSingleton<IMobileReminderCoordinator, Galnovex.Mobile.Infrastructure.Reminders.MobileReminderCoordinator>();
#if ANDROID
        services.AddSingleton<IVoiceSpeechCapture, AndroidVoiceSpeechCapture>();
#else
        services.AddSingleton<IVoiceSpeechCapture, Galnovex.Mobile.Infrastructure.Voice.MobileVoiceSpeechCapture>();
#endif
        services.AddTransient<VoiceQuickEntrySaver>();

        services.AddTransient<MobileHomeViewModel>();
        services.AddTransient<MobileCapitalViewModel>();
        services.AddTransient<MobileMovementsViewModel>();
        services.AddTransient<MobileIncomeFormViewModel>();
        services.AddTransient<MobileExpenseFormViewModel>();
        services.AddTransient<MobileGoalContributionViewModel>();
        services.AddTransient<MobileGoalsListViewModel>();
        services.AddTransient<MobileGoalFormViewModel>();
        services.AddTransient<MobileCapitalModuleViewModel>();
        services.AddTransient<MobileAssignCapitalViewModel>();
        services.AddTransient<MobileAssetFormViewModel>();
        services.AddTransient<MobileModuleBoardViewModel>();
        services.AddTransient<MobileHabitsViewModel>();
        services.AddTransient<MobileHabitFormViewModel>();
        services.AddTransient<MobileJournalViewModel>();
        services.AddTransient<MobileJournalFormViewModel>();
        services.AddTransient<MobileProjectsViewModel>();
        services.AddTransient<MobileProjectFormViewModel>();
        services.AddTransient<MobileProjectWorkspaceViewModel>();
        services.AddTransient<MobileDebtFormViewModel>();
        services.AddTransient<MobileDebtPaymentViewModel>();
        services.AddTransient<MobileDebtsViewModel>();
        services.AddTransient<MobileVaultMovementViewModel>();
        services.AddTransient<MobileVaultFormViewModel>();
        services.AddTransient<MobileFundFormViewModel>();
        services.AddTransient<MobileAccountViewModel>();
        services.AddTransient<MobileAppearanceSettingsViewModel>();
        services.AddTransient<MobileCurrencySettingsViewModel>();
        services.AddTransient<MobileBackupsViewModel>();
        services.AddTransient<MobileMirrorMapViewModel>();
        services.AddTransient<MobileSetupCatalogFormViewModel>();
        services.AddTransient<MobileDiagnosisViewModel>();
        // Registered as singletons, so these two view models keep their state across navigations,
        // unlike the transient ones.
        services.AddSingleton<MobileMoreViewModel>();
        services.AddSingleton<MobileQuickActionViewModel>();
        services.AddTransient<MobileVoiceQuickEntryViewModel>();
        services.AddTransient<MobilePlayDesktopLicenseViewModel>();
        services.AddTransient<MobileOnboardingWizardViewModel>();

        services.AddTransient<MobileHomePage>();
        services.AddTransient<MobileCapitalPage>();
        services.AddTransient<MobileMovementsPage>();
        services.AddTransient<MobileMorePage>();
        services.AddTransient<MobileQuickActionPage>();
        services.AddTransient<MobileVoiceQuickEntryPage>();
        services.AddTransient<MobileIncomeFormPage>();
        services.AddTransient<MobileExpenseFormPage>();
        services.AddTransient<MobileGoalContributionPage>();
        services.AddTransient<MobileGoalsListPage>();
        services.AddTransient<MobileGoalFormPage>();
        services.AddTransient<MobileAssignCapitalPage>();
        services.AddTransient<MobileCapitalModulePage>();
        services.AddTransient<MobileAssetFormPage>();
        services.AddTransient<MobileModuleBoardPage>();
        services.AddTransient<MobileFinancialPurposesPage>();
        services.AddTransient<MobileFinancialOriginsPage>();
        services.AddTransient<MobilePaymentMethodsPage>();
        services.AddTransient<MobileAssetTypesPage>();
        services.AddTransient<MobileCategoriesPage>();
        services.AddTransient<MobileSuppliersPage>();
        services.AddTransient<MobileExecutiveReportsPage>();
        services.AddTransient<MobileDiagnosisPage>();
        services.AddTransient<MobileCeoAdvisorPage>();
        services.AddTransient<MobileSettingsPage>();
        services.AddTransient<MobileMoneyVaultsPage>();
        services.AddTransient<MobileHabitsPage>();
        services.AddTransient<MobileHabitFormPage>();
        services.AddTransient<MobileJournalPage>();
        services.AddTransient<MobileJournalFormPage>();
        services.AddTransient<MobileProjectsPage>();
        services.AddTransient<MobileProjectFormPage>();
        services.AddTransient<MobileProjectWorkspacePage>();
        services.AddTransient<MobileDebtFormPage>();
        services.AddTransient<MobileDebtPaymentPage>();
        services.AddTransient<MobileDebtsPage>();
        services.AddTransient<MobileVaultMovementPage>();
        services.AddTransient<MobileVaultFormPage>();
        services.AddTransient<MobileFundFormPage>();
        services.AddTransient<MobileAccountPage>();
        services.AddTransient<MobileAppearanceSettingsPage>();
        services.AddTransient<MobileCurrencySettingsPage>();
        services.AddTransient<MobileBackupsPage>();
        services.AddTransient<MobileMirrorMapPage>();
        services.AddTransient<MobilePlayDesktopLicensePage>();
        services.AddTransient<MobileSetupCatalogFormPage>();
        services.AddTransient<MobileMainPage>();

        services.AddTransient<AppShell>();

        return services;
    }
}

/// <summary>
/// Extracts the packaged <c>desktop-seed.sqlite</c> inside <c>CacheDirectory</c> when the seed is enabled.
/// </summary>
internal static class PackagedDesktopSeed
{
    /// <summary>
    /// Returns the path to the extracted seed. It returns null when the seed is disabled, when any
    /// step throws (including a missing package file), or when the copy is empty.
    /// </summary>
    public static string? ExtractIfPresent()
    {
        if (!SeedEnabled())
        {
            return null;
        }

        try
        {
            // The cache directory can be cleared by the system, so the seed is copied again on
            // every launch where it is enabled.
            var dest = Path.Combine(FileSystem.CacheDirectory, "desktop-seed.sqlite");

            // Runs synchronously because CreateMauiApp is synchronous and needs the path before
            // services are registered.
            using var src = FileSystem.OpenAppPackageFileAsync("desktop-seed.sqlite").GetAwaiter().GetResult();
            // File.Create truncates any earlier copy, so a stale or partial file is replaced.
            using var dst = File.Create(dest);
            src.CopyTo(dst);

            return File.Exists(dest) && new FileInfo(dest).Length > 0 ? dest : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Enabled only when GALNOVEX365_MOBILE_SEED is "1". An unset variable or any other value leaves
    /// the seed off.
    /// </summary>
    private static bool SeedEnabled() =>
        string.Equals(
            System.Environment.GetEnvironmentVariable("GALNOVEX365_MOBILE_SEED"),
            "1",
            System.StringComparison.OrdinalIgnoreCase);
}
