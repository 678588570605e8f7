/*
 * Runs the backups page for local archives and cloud copies. LoadAsync combines the backups board,
 * the sync status and the stored folder connection into provider cards, KPIs, cloud versions and
 * archive items. Every action runs through Act, which resolves the ledger user, marks the page
 * busy, runs the action, reloads and then shows either the action's message or its error. Cloud
 * connections, syncing and remote restores go to the sync service and store; local archives go to
 * the backup use cases.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Local backups and cloud copies: <see cref="LoadBackupsBoard"/>, <see cref="CreateLocalBackup"/>,
/// <see cref="RestoreLocalBackup"/>, <see cref="ValidateBackupArchive"/>, <see cref="DeleteBackupArchive"/>,
/// <see cref="ConnectLocalFolder"/>, <see cref="DisconnectCloudProvider"/>; connecting, syncing and cloud
/// restores go to <see cref="ICloudSyncService"/>, which no use case wraps.
/// </summary>
public sealed partial class MobileBackupsViewModel : MobileViewModelBase
{
    /// <summary>Connection key and name of the local-folder provider, as the sync engine stores it.</summary>
    public const string FolderKey = "folder";
    /// <summary>
    /// The display name given to the folder connection and to its restore offer.
    /// </summary>
    private const string FolderName = "Carpeta local";

    private readonly LoadBackupsBoard _load;
    private readonly LoadShellSyncStatus _status;
    private readonly CreateLocalBackup _create;
    private readonly RestoreLocalBackup _restore;
    private readonly InspectBackupArchive _inspect;
    private readonly ValidateBackupArchive _validate;
    private readonly DeleteBackupArchive _delete;
    private readonly ConnectLocalFolder _connectFolder;
    private readonly DisconnectCloudProvider _disconnect;
    private readonly ICloudSyncService _cloud;
    private readonly ICloudSyncStore _syncStore;
    /// <summary>
    /// All registered storage providers; ConnectFolderAsync picks the one whose key equals
    /// FolderKey.
    /// </summary>
    private readonly IEnumerable<ICloudStorageProvider> _storage;
    private readonly ICloudSyncCredentialProbe _keys;
    private readonly ILedgerUserId _ledger;

    [ObservableProperty] private string subtitle = "";
    [ObservableProperty] private IReadOnlyList<MobileBoardKpiItem> kpis = [];
    [ObservableProperty] private IReadOnlyList<MobileCloudProviderItem> providers = [];
    [ObservableProperty] private IReadOnlyList<MobileCloudVersionItem> cloudVersions = [];
    [ObservableProperty] private bool hasCloudVersions;
    [ObservableProperty] private IReadOnlyList<MobileBoardListItem> archives = [];
    [ObservableProperty] private bool hasArchives;
    [ObservableProperty] private bool canCreate = true;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private bool hasRecoveryKey;
    [ObservableProperty] private string? flashMessage;

    public string Title => MobileModuleUiStrings.BackupsTitle;

    public MobileBackupsViewModel(LoadBackupsBoard load, LoadShellSyncStatus status, CreateLocalBackup create, RestoreLocalBackup restore,
        InspectBackupArchive inspect, ValidateBackupArchive validate, DeleteBackupArchive delete, ConnectLocalFolder connectFolder,
        DisconnectCloudProvider disconnect, ICloudSyncService cloud, ICloudSyncStore syncStore, IEnumerable<ICloudStorageProvider> storage,
        ICloudSyncCredentialProbe keys, ILedgerUserId ledger)
    {
        (_load, _status, _create, _restore, _inspect, _validate, _delete) = (load, status, create, restore, inspect, validate, delete);
        (_connectFolder, _disconnect, _cloud, _syncStore, _storage, _keys, _ledger) = (connectFolder, disconnect, cloud, syncStore, storage, keys, ledger);
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        // Every step of the load uses the ledger's user id.
        var userId = await _ledger.ResolveAsync(ct);
        var b = await _load.ExecuteAsync(userId, cancellationToken: ct);
        if (b.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        var status = await _status.ExecuteAsync(userId, ct);
        var folder = await _syncStore.GetConnectionAsync(userId, FolderKey, ct);
        // The lead is appended after " · " only when it is not empty.
        Subtitle = string.IsNullOrEmpty(b.HeroStatus.Lead) ? b.HeroStatus.Title : $"{b.HeroStatus.Title} · {b.HeroStatus.Lead}";
        Providers =
        [
            .. new[] { b.GoogleDrive, b.OneDrive }.OfType<BackupsProviderCard>().Select(p => Provider(p.Key, p.Name, p.Enabled, p.ConnectionId, p.Account, p.LastSyncHuman, p.LastError)),
            Provider(FolderKey, BackupsUiStrings.LocalStorage, folder?.IsEnabled == true, folder?.Id, folder?.AccountIdentifier ?? BackupsUiStrings.NoFolder,
                folder?.LastSyncAt?.ToString("dd/MM/yyyy HH:mm") ?? BackupsUiStrings.Never, folder?.LastError),
        ];
        // One overall status KPI comes first, then one KPI per provider, so there is always one
        // more KPI than providers.
        Kpis =
        [
            new() { Label = status.ProviderTitle, Value = status.MetaLine, Hint = b.HeroStatus.PendingLabel, Icon = status.Warn ? "alert-triangle" : "shield" },
            .. Providers.Select(p => new MobileBoardKpiItem { Label = p.Name, Value = p.StatusLabel, Hint = p.LastSyncHuman, Icon = "cloud" }),
        ];
        CloudVersions = b.Versions.Select(v => new MobileCloudVersionItem
        {
            Id = v.Id, ConnectionId = v.ConnectionId, RemoteId = v.RemoteId, Title = v.ConnectionName, Subtitle = v.SyncedDisplay, SizeLabel = v.SizeLabel,
        }).ToList();
        Archives = b.Archives.Select(a => new MobileBoardListItem
        {
            Id = a.Id, Title = a.Filename, Subtitle = $"{a.CreatedDisplay} · {a.TypeLabel}", AmountLabel = a.SizeLabel, Badge = a.StatusLabel,
            MetaIcon = "archive", StatusKey = a.IsValid ? "active" : "inactive",
        }).ToList();
        HasCloudVersions = CloudVersions.Count > 0;
        HasArchives = Archives.Count > 0;
        // The empty state shows only when there are no local archives and no cloud copies.
        IsEmpty = !HasArchives && !HasCloudVersions;
        HasRecoveryKey = _keys.HasRecoveryKeyInVault(userId);
    });

    /// <summary>A provider counts as connected while its connection is enabled; a disconnected one keeps its id.</summary>
    private static MobileCloudProviderItem Provider(string key, string name, bool connected, int? connectionId, string account, string? lastSync, string? lastError) => new()
    {
        Key = key, Name = name, Enabled = connected, ConnectionId = connected ? connectionId : null, Account = account,
        LastSyncHuman = lastSync ?? "", LastError = lastError,
        StatusLabel = connected ? BackupsUiStrings.Connected : MobileModuleUiStrings.DisconnectedDefault,
        StatusColor = connected ? "#159A91" : "#6B7280",
        StatusBackground = connected ? "#E7F6F0" : "#F3F4F6",
    };

    [RelayCommand]
    private Task CreateBackupAsync(CancellationToken ct) => Act(async userId =>
    {
        await _create.ExecuteAsync(userId, cancellationToken: ct);
        return MobileViewModelUiStrings.BackupCreated;
    });

    /// <summary>Uploads the current data now to every connected provider; a failure the engine reports is shown.</summary>
    [RelayCommand]
    private Task SyncNowAsync(CancellationToken ct) => Act(async userId =>
    {
        // Fails before changing any settings when no connection is enabled.
        if ((await _syncStore.GetEnabledConnectionsAsync(userId, ct)).Count == 0)
            throw new InvalidOperationException(BackupsUiStrings.NotConnectedHint);
        // A "local"-only mode is switched to "local_cloud" before the forced upload.
        if ((await _syncStore.GetOrCreateSettingsAsync(userId, ct)).Mode == "local")
            await _syncStore.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate { Mode = "local_cloud" }, ct);
        // The data is marked dirty and then uploaded with force. An advisory left by the engine
        // afterwards is reported as an error.
        await _cloud.MarkDirtyAsync(ct);
        await _cloud.SyncIfDueAsync(forceUpload: true, ct: ct);
        if (_cloud.CurrentAdvisory is { } advisory)
            throw new InvalidOperationException(advisory.Message);
        return MobileViewModelUiStrings.CloudUploadSuccess;
    });

    /// <summary>Signs in to Google Drive or OneDrive; returns the newest copy already there, if any, to offer restoring it.</summary>
    public async Task<CloudRemoteOffer?> ConnectProviderAsync(string provider)
    {
        // Filled inside the action; it stays null when the connection fails.
        CloudRemoteOffer? offer = null;
        await Act(async userId =>
        {
            var result = await _cloud.ConnectOAuthAsync(provider, userId);
            if (!result.Success)
                throw new InvalidOperationException(result.Message);
            offer = result.RemoteOffer;
            return result.Message;
        });
        return offer;
    }

    /// <summary>
    /// Makes a folder the local backups' place (<see cref="ConnectLocalFolder"/>) and the folder provider's
    /// target; returns the newest copy already in it, if any.
    /// </summary>
    public async Task<CloudRemoteOffer?> ConnectFolderAsync(string path)
    {
        CloudRemoteOffer? offer = null;
        await Act(async userId =>
        {
            // Whitespace and trailing separators are removed, so " D:\Copias\ " is stored as
            // "D:\Copias".
            var folder = (path ?? "").Trim().TrimEnd('\\', '/');
            await _connectFolder.ExecuteAsync(folder, userId);
            var settings = new Dictionary<string, string> { ["path"] = folder };
            // The upsert returns the connection id used for the listing and the offer below.
            var id = await _syncStore.UpsertConnectionAsync(new CloudConnectionUpsert
            {
                UserId = userId, Provider = FolderKey, DisplayName = FolderName, AccountIdentifier = folder, IsEnabled = true, Status = "connected", Settings = settings,
            });
            // First needs a registered provider whose key is FolderKey.
            var versions = await _storage.First(s => s.Key == FolderKey).ListVersionsAsync(new CloudConnectionState
            {
                ConnectionId = id, UserId = userId, Provider = FolderKey, DisplayName = FolderName, AccountIdentifier = folder, Settings = settings,
            });
            // The most recently modified version becomes the offer, and the full version list
            // travels with it.
            if (versions.MaxBy(v => v.ModifiedAt) is { } top)
                offer = new CloudRemoteOffer(id, FolderKey, FolderName, folder, top.RemoteId, top.Name, top.Size, top.ModifiedAt, versions);
            return GalnovexLocale.T("sync.connected", "Cuenta conectada.");
        });
        return offer;
    }

    public Task DisconnectProviderAsync(int connectionId) => Act(async _ =>
    {
        await _disconnect.ExecuteAsync(connectionId);
        return MobileViewModelUiStrings.ProviderDisconnected;
    });

    /// <summary>
    /// A failed restore report becomes an exception through Report, so Act shows it as an error.
    /// </summary>
    public Task RestoreArchiveAsync(int archiveId) => Act(async _ => Report(await _restore.ExecuteAsync(archiveId)));

    /// <summary>Checks a local archive and shows what the check says; a damaged archive shows as an error.</summary>
    public Task ValidateArchiveAsync(int archiveId) => Act(async _ =>
    {
        var (valid, message) = await _validate.ExecuteAsync(archiveId);
        // An invalid result is thrown, so its message shows as an error instead of a confirmation.
        return valid ? message : throw new InvalidOperationException(message);
    });

    /// <summary>Reads a picked .p365 file; null (with the reason shown) when it cannot be restored.</summary>
    public async Task<BackupInspectionResult?> InspectFileAsync(string path)
    {
        BackupInspectionResult? result = null;
        // This runs through RunAsync directly, with no busy flag, no reload and no flash message.
        await RunAsync(async () =>
        {
            result = await _inspect.ExecuteFromPathAsync(path);
            if (!result.Valid)
                throw new InvalidOperationException(result.Message);
        });
        // Returns the inspection only when ErrorMessage is null after the run.
        return ErrorMessage is null ? result : null;
    }

    public Task RestoreFromPathAsync(string path) => Act(async _ => Report(await _restore.ExecuteFromPathAsync(path)));

    public Task RestoreCloudVersionAsync(MobileCloudVersionItem version, string? recoveryKey = null) =>
        RestoreRemoteAsync(version.ConnectionId, version.RemoteId, recoveryKey);

    /// <summary>Downloads and restores a cloud copy; the typed recovery key is used, else the one kept on this device.</summary>
    public Task RestoreRemoteAsync(int connectionId, string remoteId, string? recoveryKey = null) => Act(async userId =>
    {
        // A blank key is sent as null; otherwise the key is trimmed first.
        await _cloud.RestoreRemoteAsync(connectionId, remoteId, string.IsNullOrWhiteSpace(recoveryKey) ? null : recoveryKey.Trim(), userId);
        return GalnovexLocale.T("sync.restore.done", "Copia de la nube restaurada.");
    });

    public Task DeleteArchiveAsync(int archiveId) => Act(async _ =>
    {
        await _delete.ExecuteAsync(archiveId);
        return MobileViewModelUiStrings.BackupDeleted;
    });

    private static string Report(BackupRestoreReport report) =>
        report.Success ? report.Message : throw new InvalidOperationException(report.Message);

    /// <summary>Runs one action for the ledger's user with the page marked busy, then reloads and shows the action's message or error.</summary>
    private async Task Act(Func<long, Task<string>> action)
    {
        // The page reloads after every action, whether it succeeded or not.
        FlashMessage = null;
        string? message = null;
        // The user id is resolved inside the run without a cancellation token.
        var done = await RunAsync(async () => message = await action(await _ledger.ResolveAsync()), b => IsBusy = b);
        // The error is read before the reload and written back afterwards, so the reload's
        // handling of ErrorMessage cannot replace the action's error.
        var error = ErrorMessage;
        await LoadAsync(CancellationToken.None);
        if (done)
            FlashMessage = message;
        else
            ErrorMessage = error;
    }
}
