/*
 * Starts the whole mobile app in-process through AppHost or ScreenHost and drives it like a user.
 * The first test resolves every service the app registers from the app's own provider. The second
 * checks that a fresh install opens on the welcome page and creates its database file. The third
 * makes a backup in one install and restores it into a second install by answering the app's
 * dialogs. Host startup changes process-wide environment variables, so the tests share a
 * non-parallel collection and restore the variables afterwards.
 */
using Galnovex.Application.UseCases;
using Galnovex.Host;
using Microsoft.Extensions.DependencyInjection;
using Galnovex.Mobile;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Views;
using Galnovex.Mobile.Views.Auth;
using Galnovex.Tests.Screens;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Galnovex.Tests.Host;

/// <summary>The host sets process-wide state (HOME, Essentials, the dispatcher): these tests run alone.</summary>
[CollectionDefinition(nameof(AppStartCollection), DisableParallelization = true)]
public sealed class AppStartCollection;

/// <summary>
/// Joining AppStartCollection keeps these tests from running in parallel with each other.
/// </summary>
[Collection(nameof(AppStartCollection))]
public sealed class AppStartTests
{
    [Fact]
    public void Every_page_and_view_model_the_app_registers_resolves()
    {
        var saved = SaveEnvironment();
        try
        {
            // Each run gets a new data folder. TextWriter.Null discards the host's output.
            var host = AppHost.Start(NewDataFolder(), MauiProgram.CreateMauiApp, typeof(MauiProgram).Assembly, TextWriter.Null);
            // Lets startup settle before the services are resolved.
            host.Ui.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(15));
            // A fresh ServiceCollection is built only to list what AddGalnovexMobileApp registers.
            // Each type is then resolved from the running app's MauiProgram.Services on the UI
            // thread. Open generic and keyed registrations are skipped, because GetRequiredService
            // cannot resolve them by type alone.
            var failed = host.Ui.Invoke(() => new ServiceCollection().AddGalnovexMobileApp()
                .Where(d => !d.ServiceType.IsGenericTypeDefinition && !d.IsKeyedService)
                .Where(d =>
                {
                    // A null result or an exception both count as failures. Collecting type names
                    // lets the assertion show every one that failed.
                    try { return MauiProgram.Services!.GetRequiredService(d.ServiceType) is null; }
                    catch (Exception) { return true; }
                })
                .Select(d => d.ServiceType.Name).ToList());
            Assert.Empty(failed);
        }
        finally
        {
            // Runs even when the test fails, so the variables the host changed do not leak into
            // later tests.
            RestoreEnvironment(saved);
        }
    }

    private static readonly string[] Variables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME"];

    /// <summary>
    /// Variables that were unset are saved as null. Setting them back to null removes them again.
    /// </summary>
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
        // Through ScreenHost: the app bootstraps its database once per process, ScreenHost again for each folder.
        using var app = new ScreenHost(signedIn: false);
        var host = app.App;
        // Print returns a text dump of the shown screen that starts with the page name and lists
        // the tappable items.
        Assert.IsType<MobileWelcomePage>(host.Ui.Invoke(host.Screen.ShownPage));
        var screen = host.Ui.Invoke(host.Screen.Print);
        Assert.StartsWith("== MobileWelcomePage", screen);
        Assert.Contains("tap: ", screen);
        // The database lies under the host's data folder, in the home, .local and share path,
        // which shows that HOME was pointed into that folder.
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "home", ".local", "share", "Galnovex365-Mobile", "database", "database.sqlite")));
    }

    [Fact]
    public void A_local_backup_picked_by_path_is_restored_on_a_fresh_install()
    {
        // The copy is kept in the temp folder so it outlives the first host's data folder.
        var copy = Path.Combine(Path.GetTempPath(), $"galnovex-copy-{Guid.NewGuid():N}.p365");
        using (var a = new ScreenHost())
        {
            // The first install saves movements, makes a backup, and copies the single archive
            // listed on the backups board.
            TabsTests.SaveIncomeAndExpense(a);
            a.Run(() => a.Get<MobileBackupsViewModel>().CreateBackupCommand.ExecuteAsync(null));
            File.Copy(Assert.Single(a.Run(() => a.Get<LoadBackupsBoard>().ExecuteAsync(a.UserId)).Archives).Path, copy);
        }

        using var b = new ScreenHost();
        var page = b.Get<MobileBackupsPage>();
        b.App.Ui.Invoke(() => b.App.Window.Page = page);
        // Going through IButton raises the Clicked event without real input.
        b.App.Ui.Invoke(() => ((IButton)page.FindByName<Button>("RestoreLocalFileButton")).Clicked());
        // The first dialog gets the backup's path and the next one gets "1". Each answer waits up
        // to 30 seconds for a dialog to open, and each must return null.
        foreach (var answer in new[] { copy, "1" })
        {
            Assert.True(SpinWait.SpinUntil(() => b.App.Dialogs.IsOpen, TimeSpan.FromSeconds(30)));
            Assert.Null(b.App.Ui.Invoke(() => b.App.Screen.Execute($"answer {answer}")));
        }

        var home = b.Get<MobileHomeViewModel>();
        // The restore completes asynchronously, so the home screen is reloaded until the saved
        // "Mercado" movement appears. The host's output is the failure message.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            b.Run(() => home.LoadCommand.ExecuteAsync(null));
            return home.RecentMovements.Any(m => m.Title == "Mercado");
        }, TimeSpan.FromSeconds(30)), b.Output.ToString());
        // The copy sits outside both hosts' folders, so it is removed here.
        File.Delete(copy);
    }
}
