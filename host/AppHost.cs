using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Galnovex.Host;

/// <summary>
/// Does the phone platform's part of starting the app: UI thread, Essentials, MauiApp, window,
/// Created. The program and the tests start the app through <see cref="Start"/>.
/// </summary>
public sealed class AppHost
{
    private AppHost(UiThread ui, Window window, Dialogs dialogs, TextWriter output)
    {
        Ui = ui;
        Window = window;
        Dialogs = dialogs;
        Screen = new Screen(this, output);
    }

    public UiThread Ui { get; }

    public Window Window { get; }

    public Dialogs Dialogs { get; }

    public Screen Screen { get; }

    /// <summary>
    /// Starts the app with <paramref name="dataFolder"/> as the phone's storage: Preferences,
    /// app data and cache live there, and HOME and the XDG folders point into it, so the app's
    /// database (under LocalApplicationData) does too. An empty folder is a fresh install.
    /// </summary>
    public static AppHost Start(string dataFolder, Func<MauiApp> createMauiApp, Assembly app, TextWriter output)
    {
        dataFolder = Directory.CreateDirectory(Path.GetFullPath(dataFolder)).FullName;
        var home = Directory.CreateDirectory(Path.Combine(dataFolder, "home")).FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        // The folders must exist: GetFolderPath answers "" for a missing one.
        foreach (var (variable, folder) in new[] { ("XDG_DATA_HOME", ".local/share"), ("XDG_CONFIG_HOME", ".config"), ("XDG_CACHE_HOME", ".cache") })
        {
            Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(home, folder)).FullName);
        }

        var dialogs = new Dialogs(output);
        HostEssentials.Install(dataFolder, app, dialogs, output);
        var ui = new UiThread();
        ui.Error += ex => output.WriteLine($"-- error on the UI thread: {ex.GetType().Name}: {ex.Message}");

        var host = ui.Invoke(() =>
        {
            var mauiApp = createMauiApp();
            var context = new MauiContext(new HostServices(mauiApp.Services, dialogs));
            var application = mauiApp.Services.GetRequiredService<IApplication>();
            var window = (Window)application.CreateWindow(new ActivationState(context));

            // A handler carrying the MauiContext, whose services answer the dialog keys.
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
            ServeDialogs(window);

            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return new AppHost(ui, window, dialogs, output);
        });

        // The app shows a splash page first and sets its real root when start-up is done.
        var splash = ui.Invoke(() => host.Screen.ShownPage());
        var end = Environment.TickCount64 + 20_000;
        while (Environment.TickCount64 < end && ReferenceEquals(ui.Invoke(() => host.Screen.ShownPage()), splash))
        {
            Thread.Sleep(50);
        }

        return host;
    }

    /// <summary>
    /// Serves the dialogs. The window's AlertManager subscribes when a page gets a handler and
    /// unsubscribes when the page changes; pages have no handlers here, so the host subscribes it,
    /// again each time a page joins the window. A page shows its alerts only once it is "on the
    /// platform": every page is, as it joins. Both happen before the page appears.
    /// </summary>
    private static void ServeDialogs(Window window)
    {
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        void Subscribe()
        {
            var manager = typeof(Window).GetProperty("AlertManager", flags)!.GetValue(window)!;
            if (manager.GetType().GetProperty("Subscription", flags)!.GetValue(manager) is null)
            {
                manager.GetType().GetMethod("Subscribe", flags)!.Invoke(manager, null);
            }
        }

        Subscribe();
        window.ChildAdded += (_, e) => Subscribe();
        window.Page?.IsPlatformEnabled = true;
        window.DescendantAdded += (_, e) =>
        {
            if (e.Element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
        };
    }

    /// <summary>A window handler with no platform view: it only carries the MauiContext.</summary>
    private sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }
}
