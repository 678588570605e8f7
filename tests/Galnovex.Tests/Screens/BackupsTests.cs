/*
 * Drives the backups screen through a ScreenHost: a local backup restored over later changes, and
 * a damaged archive refused at inspect, validate and restore. A local folder and a Google Drive
 * server run by the test each receive a synced backup from one install, and a second fresh install
 * restores it with the recovery key. Money vault names act as the marker data, read back as JSON
 * text by Vaults. Until polls for what the app writes to the host output, such as the URL it opens
 * and the key it shows.
 */
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Views;
using Galnovex.Stubs;
using Galnovex.Tests.Host;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Galnovex.Tests.Screens;

/// <summary>The backups screen's jobs: local backup and restore, the folder provider and a drive through its stand-in.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class BackupsTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder for folder and drive data, which Dispose
    /// deletes.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("galnovex-backups-").FullName;

    [Fact]
    public void Local_backup_is_restored_over_later_changes_and_a_corrupt_one_is_refused()
    {
        using var app = new ScreenHost();
        var vm = app.Get<MobileBackupsViewModel>();
        AddVault(app, "Antes del respaldo");
        app.Run(() => vm.CreateBackupCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.BackupCreated, vm.FlashMessage);
        AddVault(app, "Después del respaldo");

        // Restoring the single archive brings back the vaults as they were at backup time,
        // dropping the later one.
        app.Run(() => vm.RestoreArchiveAsync((int)Assert.Single(vm.Archives).Id));
        Assert.Null(vm.ErrorMessage);
        Assert.Contains("Antes del respaldo", Vaults(app));
        Assert.DoesNotContain("Después del respaldo", Vaults(app));

        app.Run(() => vm.CreateBackupCommand.ExecuteAsync(null));
        // The archive's file path comes from the LoadBackupsBoard use case.
        var archive = Assert.Single(app.Run(() => app.Get<LoadBackupsBoard>().ExecuteAsync(app.UserId)).Archives);
        // The archive is overwritten with text that is not a zip.
        File.WriteAllText(archive.Path, "no es un zip");
        Assert.Null(app.Run(() => vm.InspectFileAsync(archive.Path)));
        Assert.NotNull(vm.ErrorMessage);
        app.Run(() => vm.ValidateArchiveAsync(archive.Id));
        Assert.NotNull(vm.ErrorMessage);
        // After failed validation the archive is marked inactive.
        Assert.Equal("inactive", Assert.Single(vm.Archives).StatusKey);
        app.Run(() => vm.RestoreArchiveAsync(archive.Id));
        Assert.NotNull(vm.ErrorMessage);
        // The refused restore leaves the current data in place.
        Assert.Contains("Antes del respaldo", Vaults(app));
    }

    [Fact]
    public void Folder_provider_syncs_and_restores_on_a_fresh_install()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_root, "carpeta")).FullName;
        string key;
        using (var a = new ScreenHost())
        {
            var vm = a.Get<MobileBackupsViewModel>();
            a.Run(() => vm.SyncNowCommand.ExecuteAsync(null));
            Assert.Equal(BackupsUiStrings.NotConnectedHint, vm.ErrorMessage);
            a.Run(() => vm.ConnectFolderAsync(Path.Combine(_root, "no-existe")));
            Assert.Contains("no está disponible", vm.ErrorMessage);

            // An empty folder connects without a remote offer, so the result is null; the same
            // folder later returns an offer once it holds a backup.
            Assert.Null(a.Run(() => vm.ConnectFolderAsync(folder)));
            Assert.True(vm.Providers.Single(p => p.Key == MobileBackupsViewModel.FolderKey).Enabled);
            a.Run(() => vm.SyncNowCommand.ExecuteAsync(null));
            // Syncing is refused until a recovery key exists.
            Assert.Contains("Clave de Recuperación", vm.ErrorMessage);

            // The key is kept to restore in the second install.
            key = RegenerateKey(a);
            AddVault(a, "Viaje a Cartagena");
            a.Run(() => vm.SyncNowCommand.ExecuteAsync(null));
            Assert.Equal(MobileViewModelUiStrings.CloudUploadSuccess, vm.FlashMessage);
            Assert.Equal("Carpeta local", Assert.Single(vm.CloudVersions).Title);
        }

        // A second ScreenHost is a separate fresh install; connecting the same folder finds the
        // synced backup and returns an offer.
        using var b = new ScreenHost();
        var fresh = b.Get<MobileBackupsViewModel>();
        var offer = b.Run(() => fresh.ConnectFolderAsync(folder));
        Assert.NotNull(offer);
        // A key other than the regenerated one is refused, and the vault does not appear.
        b.Run(() => fresh.RestoreRemoteAsync(offer.ConnectionId, offer.RemoteId, "FNTY-0000-0000"));
        Assert.NotNull(fresh.ErrorMessage);
        Assert.DoesNotContain("Viaje a Cartagena", Vaults(b));
        b.Run(() => fresh.RestoreRemoteAsync(offer.ConnectionId, offer.RemoteId, key));
        Assert.Null(fresh.ErrorMessage);
        Assert.Contains("Viaje a Cartagena", Vaults(b));
        // After restoring with the right key, this install holds a recovery key as well.
        Assert.True(fresh.HasRecoveryKey);
    }

    [Fact]
    public void Google_Drive_through_its_stand_in_syncs_and_restores_on_a_fresh_install()
    {
        using var drive = new CloudDriveServer(Path.Combine(_root, "drive"));
        var url = drive.Start();
        // These variables send the Google API, authorize and token calls to the local drive
        // server; their earlier values are saved and put back in finally.
        string[] names = ["GALNOVEX365_GOOGLE_API_URL", "GOOGLE_DRIVE_CLIENT_ID", "GOOGLE_DRIVE_AUTHORIZE_URL", "GOOGLE_DRIVE_TOKEN_URL"];
        var saved = names.ToDictionary(n => n, Environment.GetEnvironmentVariable);
        string[] values = [url, "galnovex-test", url + "o/oauth2/v2/auth", url + "token"];
        for (var i = 0; i < names.Length; i++)
            Environment.SetEnvironmentVariable(names[i], values[i]);
        try
        {
            string key;
            using (var a = new ScreenHost())
            {
                var vm = a.Get<MobileBackupsViewModel>();
                // Drive starts empty, so connecting returns no offer.
                Assert.Null(Connect(a, vm));
                Assert.Equal("drive-user@example.test", vm.Providers.Single(p => p.Key == "google_drive").Account);
                key = RegenerateKey(a);
                AddVault(a, "Fondo de emergencia");
                a.Run(() => vm.SyncNowCommand.ExecuteAsync(null));
                Assert.Equal(MobileViewModelUiStrings.CloudUploadSuccess, vm.FlashMessage);
            }

            using var b = new ScreenHost();
            var fresh = b.Get<MobileBackupsViewModel>();
            var offer = Connect(b, fresh);
            Assert.NotNull(offer);
            b.Run(() => fresh.RestoreRemoteAsync(offer.ConnectionId, offer.RemoteId, key));
            Assert.Null(fresh.ErrorMessage);
            Assert.Contains("Fondo de emergencia", Vaults(b));
            Assert.Equal("Google Drive", Assert.Single(fresh.CloudVersions).Title);
        }
        finally
        {
            foreach (var (name, value) in saved)
                Environment.SetEnvironmentVariable(name, value);
        }
    }

    public void Dispose()
    {
        // Files still held open leave the folder behind; that IOException is ignored.
        try { Directory.Delete(_root, recursive: true); }
        catch (IOException) { }
    }

    /// <summary>
    /// Creates a money vault with the given name for the signed-in user, used as marker data.
    /// </summary>
    private static void AddVault(ScreenHost app, string name) =>
        app.Run(() => app.Get<SaveMoneyVault>().CreateAsync(app.UserId, new MoneyVaultWriteData { Name = name }));

    private static string Vaults(ScreenHost app) => JsonSerializer.Serialize(app.Run(() => app.Get<LoadMoneyVaultsBoard>().ExecuteAsync(app.UserId)));

    /// <summary>Starts the Google sign-in and does the browser's part: follows the URL the app opened back to its loopback listener.</summary>
    private static CloudRemoteOffer? Connect(ScreenHost app, MobileBackupsViewModel vm)
    {
        // The connect task is started on the UI thread but not awaited: it completes only after
        // the browser step below reaches the loopback listener.
        var connecting = app.App.Ui.Invoke(() => vm.ConnectProviderAsync("google_drive"));
        // The sign-in URL is taken from the last "-- opens " line the host printed.
        var opened = Until(() => app.Output.ToString().Split('\n').LastOrDefault(l => l.StartsWith("-- opens ")));
        using var browser = new HttpClient();
        // HttpClient follows redirects by default, so this GET ends at the app's loopback listener
        // and finishes the sign-in.
        browser.GetAsync(opened["-- opens ".Length..].Trim()).GetAwaiter().GetResult().Dispose();
        var offer = connecting.GetAwaiter().GetResult();
        Assert.Null(vm.ErrorMessage);
        return offer;
    }

    /// <summary>Taps "Regenerar" on the backups page, confirms, and reads the key the page shows.</summary>
    private static string RegenerateKey(ScreenHost app)
    {
        var page = app.Get<MobileBackupsPage>();
        // The page must be the window's page for its button and dialogs to work.
        app.App.Ui.Invoke(() => app.App.Window.Page = page);
        app.App.Ui.Invoke(() => ((IButton)page.FindByName<Button>("RegenerateRecoveryKeyButton")).Clicked());
        // Two confirmation dialogs follow the tap; for each one the loop waits until it is open,
        // then answers "1".
        for (var i = 0; i < 2; i++)
        {
            Until(() => app.App.Dialogs.IsOpen ? "" : null);
            Assert.True(app.App.Ui.Invoke(() => app.App.Dialogs.Answer("1", out _)));
        }
        // The key is the last output line that starts with FNTY-.
        return Until(() => app.Output.ToString().Split('\n').LastOrDefault(l => l.StartsWith("FNTY-")))!.Trim();
    }

    /// <summary>
    /// Polls every 100 ms for up to 30 seconds and returns the first non-null result; an empty
    /// string counts as found, which the dialog wait relies on.
    /// </summary>
    private static string Until(Func<string?> probe)
    {
        for (var waited = 0; ; waited += 100)
        {
            if (probe() is { } found)
                return found;
            Assert.True(waited < 30_000, "Timed out.");
            Thread.Sleep(100);
        }
    }
}
