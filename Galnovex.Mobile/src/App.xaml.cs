/*
 * Restores the saved light or dark theme, shows a spinner splash window, then replaces it with the
 * real root page once startup bootstrap and session resolution finish. CreateWindow points several
 * triggers at one gated loader, so the root is loaded at most once per window. Any failure, or a
 * 12-second timeout, falls back to the welcome root. A restored session passes a product-access
 * check and then opens the shell or onboarding with background jobs. Sleep, resume and window
 * destruction hand off to MobileSessionHost sync methods, and their errors are swallowed.
 */
#nullable disable
namespace Galnovex.Mobile;

using Galnovex.Application.Abstractions;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.Shared.Abstractions;
using Microsoft.Extensions.DependencyInjection;

public partial class App : Microsoft.Maui.Controls.Application
{
    /// <summary>
    /// Preferences key whose stored value is "dark" or "light".
    /// </summary>
    private const string ThemePreferenceKey = "galnovex.mobile.theme";

    public App()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the XAML-loaded resource dictionary exists before its
        // colors are overwritten.
        ApplyStoredTheme();
    }

    /// <summary>
    /// Any theme other than Dark, including Unspecified, is stored as "light", so the next launch
    /// restores Light.
    /// </summary>
    public static void ApplyThemePreference(AppTheme theme)
    {
        Current.UserAppTheme = theme;
        Preferences.Default.Set(ThemePreferenceKey, theme == AppTheme.Dark ? "dark" : "light");
        SwapThemeColors(theme == AppTheme.Dark);
    }

    public static void ApplyStoredTheme()
    {
        // A missing key defaults to "light", and the case-insensitive match accepts "Dark" or
        // "DARK"; any other stored text gives Light.
        var dark = string.Equals(
            Preferences.Default.Get(ThemePreferenceKey, "light"),
            "dark",
            StringComparison.OrdinalIgnoreCase);
        Current!.UserAppTheme = dark ? AppTheme.Dark : AppTheme.Light;
        SwapThemeColors(dark);
    }

    private static void SwapThemeColors(bool dark)
    {
        // With no current application or no resources, the palette is left unchanged.
        if (Current?.Resources is not { } res)
        {
            return;
        }

        // Replaces named color keys in the app dictionary in place; the key "White" becomes a dark
        // background in dark mode.
        SetColor(res, "Gray500", dark ? "#AEB7C5" : "#8D8D8D");
        SetColor(res, "Gray400", dark ? "#94A3B8" : "#B0B0B0");
        SetColor(res, "Gray200", dark ? "#334155" : "#E8ECF2");
        SetColor(res, "Gray100", dark ? "#0F172A" : "#F7F8FA");
        SetColor(res, "White", dark ? "#111827" : "#FFFFFF");
        SetColor(res, "Ink", dark ? "#F8FAFC" : "#111827");
        SetColor(res, "InkMuted", dark ? "#CBD5E1" : "#6B7280");
    }

    private static void SetColor(ResourceDictionary res, string key, string hex)
    {
        // An unparsable hex value leaves the existing resource as it was instead of throwing.
        if (Color.TryParse(hex, out var color))
        {
            res[key] = color;
        }
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var splash = new ContentPage
        {
            BackgroundColor = Color.FromArgb("#F3F4F6"),
            Content = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 16,
                Children =
                {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        Color = Color.FromArgb("#159A91"),
                        WidthRequest = 36,
                        HeightRequest = 36,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    new Label
                    {
                        Text = Galnovex.Application.Localization.GalnovexLocale.T("common.loadingApp", "Cargando Finty365…"),
                        TextColor = Color.FromArgb("#6B7280"),
                        FontSize = 14,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            }
        };

        // The splash page is shown at once with fixed colors that do not follow the theme palette.
        var window = new Window(splash)
        {
            Title = "Finty365 Mobile",
            Width = 420,
            Height = 860,
            MinimumWidth = 360,
            MinimumHeight = 640
        };

        var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
        // The host gets the window before any loader runs, because later steps ask the host to
        // show pages.
        host.Attach(window);
        window.Destroying += async (_, _) => await host.RunBackupSyncOnCloseAsync().ConfigureAwait(true);
        // Gate for the local loader: 0 means not started, 1 means claimed.
        var rootGate = 0;

        async Task LoadRootAsync()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and proceeds;
            // every later trigger returns at once, even if that first load failed.
            if (Interlocked.Exchange(ref rootGate, 1) != 0)
            {
                return;
            }

            try
            {
                await App.LoadRootAsync(window, host).ConfigureAwait(true);
            }
            catch (Exception)
            {
                // Any exception escaping the load replaces the splash with the welcome root.
                window.Page = MobileSessionHost.CreateWelcomeRoot();
            }
        }

        // Created, HandlerChanged, and delayed dispatches at 250 ms and 2 s all call the gated
        // loader, and whichever fires first does the load.
        window.Created += (_, _) => _ = LoadRootAsync();

        window.HandlerChanged += (_, _) =>
        {
            if (window.Handler is not null)
            {
                _ = LoadRootAsync();
            }
        };

        window.Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(250), () => _ = LoadRootAsync());
        window.Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(2), () => _ = LoadRootAsync());
        return window;
    }

    private static async Task LoadRootAsync(Window window, MobileSessionHost host)
    {
        const int rootTimeoutSeconds = 12;

        Task<Galnovex.Application.UseCases.AuthLaunchDecision> resolveTask;
        try
        {
            // Bootstrap and session resolution run at the same time, with resolution on the thread
            // pool.
            var bootstrapTask = MobileBootstrapRunner.EnsureAsync(MauiProgram.Services);
            resolveTask = Task.Run(async () =>
                await host.ResolveAsync().ConfigureAwait(false));

            var combined = Task.WhenAll(bootstrapTask, resolveTask);
            // Races both tasks against a 12-second delay; if the delay wins, the welcome root is
            // shown and the unfinished tasks are left running.
            var completed = await Task.WhenAny(combined, Task.Delay(TimeSpan.FromSeconds(rootTimeoutSeconds)))
                .ConfigureAwait(true);
            if (!ReferenceEquals(completed, combined))
            {
                window.Page = MobileSessionHost.CreateWelcomeRoot();
                return;
            }

            // Rethrows a failure from either task so the catch below shows the welcome root.
            await combined.ConfigureAwait(true);
        }
        catch
        {
            window.Page = MobileSessionHost.CreateWelcomeRoot();
            return;
        }

        // resolveTask has already completed here, so this only reads its decision.
        var decision = await resolveTask.ConfigureAwait(true);

        // A restored session (MainApp or Onboarding, with a positive user id) enters the app;
        // Login and Register show the welcome stack.
        if (decision is Galnovex.Application.UseCases.AuthLaunchDecision.MainApp
            or Galnovex.Application.UseCases.AuthLaunchDecision.Onboarding
            && host.Session.UserId is { } startupUserId and > 0)
        {
            var access = await MauiProgram.Services
                .GetRequiredService<Galnovex.Application.UseCases.EnsureProductAccess>()
                .ExecuteAsync().ConfigureAwait(true);

            // Only a trial-expired denial diverts to the host's continuation flow; other denied
            // modes continue into the app.
            if (!access.Allowed && access.Mode == ProductAccessMode.TrialExpired)
            {
                host.ShowTrialContinuation();
                return;
            }

            if (decision is Galnovex.Application.UseCases.AuthLaunchDecision.MainApp)
            {
                // Shell is resolved from the container; backup sync, the update check and
                // reminders start after it is set.
                window.Page = MauiProgram.Services.GetRequiredService<AppShell>();
                host.StartBackgroundBackupSync();
                ScheduleUpdateCheck();
                ScheduleLocalReminders();

                // Cloud bootstrap uses the user id captured by the pattern above, runs unawaited,
                // and swallows its errors.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await host.EnsureLinkedCloudBootstrapAsync(startupUserId).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                });
                return;
            }

            // Onboarding starts only reminders, with no backup sync or update check.
            host.ShowOnboardingWizard();
            ScheduleLocalReminders();
            return;
        }

        // Reached for Login or Register, or for a restored decision without a positive user id.
        window.Page = MobileSessionHost.CreateWelcomeRoot();
    }

    private static void ScheduleLocalReminders()
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // Waits 2 seconds, then schedules reminders off the UI thread; errors are
                // discarded.
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                var coordinator = MauiProgram.Services.GetRequiredService<IMobileReminderCoordinator>();
                await coordinator.ScheduleAllAsync().ConfigureAwait(false);
            }
            catch
            {
            }
        });
    }

    private static void ScheduleUpdateCheck()
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // Waits 3 seconds, then checks for an update as a non-user-initiated prompt.
                await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                var updatePrompts = MauiProgram.Services.GetRequiredService<MobileUpdatePromptService>();
                await updatePrompts.CheckAndPromptAsync(userInitiated: false).ConfigureAwait(false);
            }
            catch
            {
            }
        });
    }

    protected override void OnSleep()
    {
        base.OnSleep();
        // The lifecycle callback returns at once while the sync runs on the thread pool.
        _ = Task.Run(async () =>
        {
            try
            {
                var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
                await host.RunOnSleepSyncAsync().ConfigureAwait(false);
            }
            catch
            {
            }
        });
    }

    protected override void OnResume()
    {
        base.OnResume();
        _ = Task.Run(async () =>
        {
            try
            {
                var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
                await host.RunResumeSyncAsync().ConfigureAwait(false);
            }
            catch
            {
            }
        });
    }
}
