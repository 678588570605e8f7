using Galnovex.Host;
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
    public void A_fresh_install_starts_on_the_welcome_page()
    {
        var data = Path.Combine(Path.GetTempPath(), "galnovex-host-test-" + Guid.NewGuid().ToString("N"));
        string[] variables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME"];
        var saved = variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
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
            foreach (var (variable, value) in saved)
            {
                Environment.SetEnvironmentVariable(variable, value);
            }
        }
    }
}
