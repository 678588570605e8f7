using Galnovex.Host;
using Microsoft.Extensions.DependencyInjection;
using Galnovex.Mobile;
using Galnovex.Mobile.Views.Auth;

namespace Galnovex.Tests.Host;

/// <summary>The host sets process-wide state (HOME, Essentials, the dispatcher): these tests run alone.</summary>
[CollectionDefinition(nameof(AppStartCollection), DisableParallelization = true)]
public sealed class AppStartCollection;

[Collection(nameof(AppStartCollection))]
public sealed class AppStartTests
{
    [Fact]
    public void Every_page_and_view_model_the_app_registers_resolves()
    {
        var saved = SaveEnvironment();
        try
        {
            var host = AppHost.Start(NewDataFolder(), MauiProgram.CreateMauiApp, typeof(MauiProgram).Assembly, TextWriter.Null);
            host.Ui.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(15));
            var failed = host.Ui.Invoke(() => new ServiceCollection().AddGalnovexMobileApp()
                .Where(d => !d.ServiceType.IsGenericTypeDefinition && !d.IsKeyedService)
                .Where(d =>
                {
                    try { return MauiProgram.Services!.GetRequiredService(d.ServiceType) is null; }
                    catch (Exception) { return true; }
                })
                .Select(d => d.ServiceType.Name).ToList());
            Assert.Empty(failed);
        }
        finally
        {
            RestoreEnvironment(saved);
        }
    }

    private static readonly string[] Variables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME"];

    private static Dictionary<string, string?> SaveEnvironment() => Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);

    private static void RestoreEnvironment(Dictionary<string, string?> saved)
    {
        foreach (var (variable, value) in saved)
        {
            Environment.SetEnvironmentVariable(variable, value);
        }
    }

    private static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "galnovex-host-test-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void A_fresh_install_starts_on_the_welcome_page()
    {
        var data = NewDataFolder();
        var saved = SaveEnvironment();
        try
        {
            var host = AppHost.Start(data, MauiProgram.CreateMauiApp, typeof(MauiProgram).Assembly, TextWriter.Synchronized(new StringWriter()));
            host.Ui.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(15));

            Assert.IsType<MobileWelcomePage>(host.Ui.Invoke(host.Screen.ShownPage));
            var screen = host.Ui.Invoke(host.Screen.Print);
            Assert.StartsWith("== MobileWelcomePage", screen);
            Assert.Contains("tap: ", screen);
            Assert.True(File.Exists(Path.Combine(data, "home", ".local", "share", "Galnovex365-Mobile", "database", "database.sqlite")));
        }
        finally
        {
            RestoreEnvironment(saved);
        }
    }
}
