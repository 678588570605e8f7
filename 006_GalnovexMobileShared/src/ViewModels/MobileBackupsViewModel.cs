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
/// <see cref="RestoreLocalBackup"/>, <see cref="DeleteBackupArchive"/>, <see cref="DisconnectCloudProvider"/>;
/// connecting, syncing and cloud restores go to <see cref="ICloudSyncService"/>, which no use case wraps.
/// </summary>
public sealed partial class MobileBackupsViewModel : MobileViewModelBase
{
    private readonly LoadBackupsBoard _load;
    private readonly CreateLocalBackup _create;
    private readonly RestoreLocalBackup _restore;
    private readonly DeleteBackupArchive _delete;
    private readonly DisconnectCloudProvider _disconnect;
    private readonly ICloudSyncService _cloud;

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
    [ObservableProperty] private string? flashMessage;

    public string Title => MobileModuleUiStrings.BackupsTitle;

    public MobileBackupsViewModel(LoadBackupsBoard load, CreateLocalBackup create, RestoreLocalBackup restore, DeleteBackupArchive delete,
        DisconnectCloudProvider disconnect, ICloudSyncService cloud)
    {
        _load = load;
        _create = create;
        _restore = restore;
        _delete = delete;
        _disconnect = disconnect;
        _cloud = cloud;
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var b = await _load.ExecuteAsync(cancellationToken: ct);
        if (b.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        Subtitle = string.IsNullOrEmpty(b.HeroStatus.Lead) ? b.HeroStatus.Title : $"{b.HeroStatus.Title} · {b.HeroStatus.Lead}";
        Providers = new[] { b.GoogleDrive, b.OneDrive }.OfType<BackupsProviderCard>().Select(Provider).ToList();
        Kpis =
        [
            new() { Label = MobileModuleUiStrings.KpiStatus, Value = b.HeroStatus.StatusLabel ?? b.HeroStatus.Title, Icon = "shield" },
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
        IsEmpty = !HasArchives && !HasCloudVersions;
    });

    private static MobileCloudProviderItem Provider(BackupsProviderCard p)
    {
        var connected = p.ConnectionId is not null;
        return new MobileCloudProviderItem
        {
            Key = p.Key, Name = p.Name, Enabled = p.Enabled, ConnectionId = p.ConnectionId, Account = p.Account,
            LastSyncHuman = p.LastSyncHuman ?? "", LastError = p.LastError,
            StatusLabel = connected ? BackupsUiStrings.Connected : MobileModuleUiStrings.DisconnectedDefault,
            StatusColor = connected ? "#159A91" : "#6B7280",
            StatusBackground = connected ? "#E7F6F0" : "#F3F4F6",
        };
    }

    [RelayCommand]
    private Task CreateBackupAsync(CancellationToken ct) => Act(async () =>
    {
        await _create.ExecuteAsync(cancellationToken: ct);
        return MobileViewModelUiStrings.BackupCreated;
    });

    [RelayCommand]
    private Task SyncNowAsync(CancellationToken ct) => Act(async () =>
    {
        if (!Providers.Any(p => p.ConnectionId is not null))
            throw new InvalidOperationException(BackupsUiStrings.NotConnectedHint);
        await _cloud.SyncIfDueAsync(forceUpload: true, ct: ct);
        return MobileViewModelUiStrings.CloudUploadSuccess;
    });

    public Task ConnectProviderAsync(string provider) => Act(async () =>
    {
        var result = await _cloud.ConnectOAuthAsync(provider, 1);
        if (!result.Success)
            throw new InvalidOperationException(result.Message);
        return MobileViewModelUiStrings.ProviderConnectedSynced;
    });

    public Task DisconnectProviderAsync(int connectionId) => Act(async () =>
    {
        await _disconnect.ExecuteAsync(connectionId);
        return MobileViewModelUiStrings.ProviderDisconnected;
    });

    public Task RestoreArchiveAsync(int archiveId) => Act(async () => Report(await _restore.ExecuteAsync(archiveId)));

    public Task RestoreFromPathAsync(string path) => Act(async () => Report(await _restore.ExecuteFromPathAsync(path)));

    public Task RestoreCloudVersionAsync(MobileCloudVersionItem version) => Act(async () =>
    {
        await _cloud.RestoreRemoteAsync(version.ConnectionId, version.RemoteId, null, 1);
        return GalnovexLocale.T("mobile.backups.cloudRestored", "Copia de la nube restaurada.");
    });

    public Task DeleteArchiveAsync(int archiveId) => Act(async () =>
    {
        await _delete.ExecuteAsync(archiveId);
        return MobileViewModelUiStrings.BackupDeleted;
    });

    private static string Report(BackupRestoreReport report) =>
        report.Success ? report.Message : throw new InvalidOperationException(report.Message);

    /// <summary>Runs one action with the page marked busy, then reloads and shows the action's message.</summary>
    private async Task Act(Func<Task<string>> action)
    {
        FlashMessage = null;
        string? message = null;
        if (await RunAsync(async () => message = await action(), b => IsBusy = b))
        {
            await LoadAsync(CancellationToken.None);
            FlashMessage = message;
        }
    }
}
