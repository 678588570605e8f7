/*
 * Builds separate app installs under one temporary root and checks two things: that a backup made
 * on one install can be restored on another, and the order and timing of calls made by the
 * background sync host. Device points the data and config folders at a per-device subfolder
 * through environment variables, builds the service provider, then puts the variables back.
 * Because those variables are process-wide, the collection disables parallel runs. The first test
 * shares a local folder connection between two devices and passes the recovery key from one to the
 * other. The second replaces the sync service with RecordingCloud and inspects the calls it logs.
 */
using System.Collections.Concurrent;
using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Events;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Infrastructure.DependencyInjection;
using Galnovex.Sync;
using Galnovex.Sync.Recovery;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Tests.Sync;

/// <summary>The sync tests switch the data folders by environment variable, so they run alone.</summary>
[CollectionDefinition(nameof(CloudSyncTests), DisableParallelization = true)]
public sealed class CloudSyncCollection;

/// <summary>Devices installed fresh (own database and recovery-key vault) sharing a local folder as their cloud.</summary>
[Collection(nameof(CloudSyncTests))]
public sealed class CloudSyncTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own root, which Dispose
    /// deletes.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("galnovex-sync-").FullName;

    [Fact]
    public async Task Backup_made_on_one_device_is_restored_on_another()
    {
        using var a = Device("a");
        using var b = Device("b");
        var folder = Directory.CreateDirectory(Path.Combine(_root, "cloud")).FullName;
        var userA = await UseFolderAsync(a, folder);
        var userB = await UseFolderAsync(b, folder);
        // The key is generated on device a and is only handed to device b later, so b's earlier
        // pull has no key to use.
        var key = await a.GetRequiredService<RecoveryKeyService>().RegenerateAsync(userA);
        await a.GetRequiredService<SaveMoneyVault>().CreateAsync(userA, new MoneyVaultWriteData { Name = "Viaje a Cartagena" });
        var cloudA = a.GetRequiredService<ICloudSyncService>();
        await cloudA.MarkDirtyAsync();
        // Marking dirty first makes SyncIfDueAsync upload the new vault to the shared folder.
        await cloudA.SyncIfDueAsync();

        var remote = Path.Combine(folder, "Proyecto365", CloudSyncManager.RemoteName);
        // The first 11 bytes are compared because the expected header is 10 ASCII characters plus
        // the newline.
        Assert.StartsWith("P365CLOUD1\n", Encoding.ASCII.GetString(File.ReadAllBytes(remote), 0, 11));
        var cloudB = b.GetRequiredService<ICloudSyncService>();
        var empty = b.GetRequiredService<IFinancialActivityProbe>();
        var errors = new ConcurrentQueue<string>();
        EventHandler<CloudSyncErrorEventArgs> onError = (_, e) => errors.Enqueue(e.Message);
        // The event is static, so the handler is removed in finally to keep later tests from
        // receiving it.
        CloudSyncErrorRaised.Raised += onError;
        // Without the key the pull returns false and must still raise at least one error.
        try { Assert.False(await cloudB.PullIfRemoteNewerAsync(userB)); }
        finally { CloudSyncErrorRaised.Raised -= onError; }
        Assert.NotEmpty(errors);

        var connection = (await b.GetRequiredService<ICloudSyncStore>().GetEnabledConnectionsAsync(userB)).Single();
        var wrongKey = b.GetRequiredService<RecoveryKeyService>().Generate().Formatted;
        // A freshly generated key does not match, so the restore throws and device b stays
        // financially empty.
        await Assert.ThrowsAsync<InvalidOperationException>(() => cloudB.RestoreRemoteAsync(connection.Id, remote, wrongKey, userB));
        Assert.True(await empty.IsFinanciallyEmptyAsync(userB));

        await b.GetRequiredService<RecoveryKeyService>().ConfirmAndStoreAsync(userB, key.Formatted);
        // With the real key stored, the pull returns true and b's vault board now contains the
        // vault created on a.
        Assert.True(await cloudB.PullIfRemoteNewerAsync(userB));
        var vaults = await b.GetRequiredService<LoadMoneyVaultsBoard>().ExecuteAsync(userB);
        Assert.Contains("Viaje a Cartagena", System.Text.Json.JsonSerializer.Serialize(vaults));
        Assert.Equal("local_cloud", (await b.GetRequiredService<ICloudSyncStore>().GetOrCreateSettingsAsync(userB)).Mode);
        // A second pull returns false because the remote is no longer newer than local data.
        Assert.False(await cloudB.PullIfRemoteNewerAsync(userB));
    }

    [Fact]
    public async Task Host_pulls_first_then_debounces_upload_and_local_backup()
    {
        var cloud = new RecordingCloud();
        // Microsoft DI resolves the last registration of a service, so this recorder replaces the
        // sync service the infrastructure registered.
        using var device = Device("host", s => s.AddSingleton<ICloudSyncService>(cloud));
        var userId = await device.GetRequiredService<ILedgerUserId>().ResolveAsync();
        await device.GetRequiredService<ICloudSyncStore>().UpdateSettingsAsync(userId,
            new CloudSyncSettingsUpdate { Mode = "local_cloud", Frequency = "realtime", SyncOnStart = true });
        using var host = device.GetRequiredService<BackupSyncHostService>();
        host.Start();
        await UntilAsync(() => cloud.Calls.Any(c => c.Call == "sync"));

        // Taken before the change notification so the timing asserts below measure delays from it.
        var changed = DateTime.UtcNow;
        device.GetRequiredService<IProjectChangeNotifier>().NotifyChanged();
        var root = device.GetRequiredService<IAppDataPaths>().RootDirectory;
        // The local backup file may appear in any subfolder of the data root, so the search is
        // recursive.
        await UntilAsync(() => Directory.EnumerateFiles(root, "Proyecto365.p365", SearchOption.AllDirectories).Any());
        var backupAt = DateTime.UtcNow;

        var calls = cloud.Calls.ToList();
        // Calls other than mark start with a forced pull, so the host pulls before any sync or
        // push.
        Assert.Equal("pull-first", calls.First(c => c.Call != "mark").Call);
        Assert.Single(calls, c => c.Call == "pull-first");
        Assert.Contains(calls, c => c.Call == "mark" && c.At >= changed);
        // The push comes at least one second after the change, and the local backup at least five
        // seconds after it.
        Assert.True(calls.First(c => c.Call == "push").At - changed >= TimeSpan.FromSeconds(1));
        Assert.True(backupAt - changed >= TimeSpan.FromSeconds(5));
    }

    public void Dispose()
    {
        // An IOException is ignored, so a root that cannot be fully deleted does not fail the
        // test.
        try { Directory.Delete(_root, recursive: true); }
        catch (IOException) { }
    }

    /// <summary>A fresh install through the app's own path: data and recovery-key vault under this device's folder.</summary>
    private ServiceProvider Device(string name, Action<IServiceCollection>? configure = null)
    {
        var home = Path.Combine(_root, name);
        string[] vars = ["GALNOVEX365_SQLITE", "XDG_DATA_HOME", "XDG_CONFIG_HOME"];
        // Prior values are saved so finally can restore them; a null value unsets the variable
        // again.
        var saved = vars.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        try
        {
            // The database path variable is cleared so it cannot point outside this device's
            // folder.
            Environment.SetEnvironmentVariable("GALNOVEX365_SQLITE", null);
            // The slice vars[1..] skips the first entry and gives each XDG variable its own
            // created folder.
            foreach (var v in vars[1..])
                Environment.SetEnvironmentVariable(v, Directory.CreateDirectory(Path.Combine(home, v)).FullName);
            var services = new ServiceCollection().AddGalnovexMobileInfrastructure().AddGalnovexSync();
            configure?.Invoke(services);
            var provider = services.BuildServiceProvider();
            // Both calls run inside try, before the variables are restored, so they see this
            // device's folders.
            provider.GetRequiredService<IAppDataPaths>().EnsureDatabaseFile();
            provider.GetRequiredService<DpapiRecoveryKeyStore>();
            return provider;
        }
        finally
        {
            foreach (var (v, value) in saved) Environment.SetEnvironmentVariable(v, value);
        }
    }

    private static async Task<long> UseFolderAsync(IServiceProvider device, string folder)
    {
        var userId = await device.GetRequiredService<ILedgerUserId>().ResolveAsync();
        var store = device.GetRequiredService<ICloudSyncStore>();
        await store.UpsertConnectionAsync(new CloudConnectionUpsert
        {
            UserId = userId, Provider = "folder", DisplayName = "Carpeta local", IsEnabled = true,
            Settings = new Dictionary<string, string> { ["path"] = folder }
        });
        // Realtime frequency is set so a later SyncIfDueAsync call counts as due.
        await store.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate { Mode = "local_cloud", Frequency = "realtime" });
        return userId;
    }

    private static async Task UntilAsync(Func<bool> condition)
    {
        // Polls every 100 ms and fails once 20,000 ms have been waited, that is after 200 delays.
        for (var waited = 0; !condition(); waited += 100)
        {
            Assert.True(waited < 20_000, "Timed out.");
            await Task.Delay(100);
        }
    }

    /// <summary>Records what the host asks of the sync engine.</summary>
    private sealed class RecordingCloud : ICloudSyncService
    {
        /// <summary>
        /// Each entry pairs the call name with the UTC time it was made, in the order the calls
        /// arrived.
        /// </summary>
        public ConcurrentQueue<(string Call, DateTime At)> Calls { get; } = new();
        public CloudSyncAdvisory? CurrentAdvisory => null;
        public Task MarkDirtyAsync(CancellationToken ct = default) => Add("mark");
        /// <summary>
        /// Forced uploads are logged as "push" and ordinary syncs as "sync", so the test can tell
        /// them apart.
        /// </summary>
        public Task SyncIfDueAsync(bool forceUpload = false, CancellationToken ct = default) => Add(forceUpload ? "push" : "sync");

        public async Task<bool> PullIfRemoteNewerAsync(long userId, bool promptConflictIfLocalDirty = false, CancellationToken ct = default, bool force = false)
        {
            // A forced pull is logged as "pull-first". It always returns false, so the host is
            // never told the remote is newer.
            await Add(force ? "pull-first" : "pull");
            return false;
        }

        /// <summary>
        /// These operations are not exercised by the host test and throw NotSupportedException.
        /// </summary>
        public Task<CloudConnectResult> ConnectOAuthAsync(string provider, long userId, CancellationToken ct = default) => throw new NotSupportedException();
        public Task DisconnectAsync(int connectionId, CancellationToken ct = default) => throw new NotSupportedException();
        public Task RefreshConnectionStatusAsync(long userId, CancellationToken ct = default) => throw new NotSupportedException();
        public Task RestoreRemoteAsync(int connectionId, string remoteId, string? recoveryKey, long userId, CancellationToken ct = default) => throw new NotSupportedException();

        private Task Add(string call)
        {
            Calls.Enqueue((call, DateTime.UtcNow));
            return Task.CompletedTask;
        }
    }
}
