using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>
/// The backups page's view model, named controls, item templates and handlers. The page is built
/// in C# (InitializeComponent in the .xaml.cs part); cloud versions reuse the archive card.
/// </summary>
public partial class MobileBackupsPage
{
    private readonly MobileBackupsViewModel _vm;
    private RefreshView RefreshHost;
    private Label SystemEyebrowLabel, CloudSectionLabel, RecoveryCardTitleLabel, RecoveryCardLeadLabel, SyncNowLabel, CreateBackupLabel,
        CloudVersionsSectionLabel, LocalArchivesSectionLabel;
    private Button ShowRecoveryKeyButton, RegenerateRecoveryKeyButton, RestoreLocalFileButton;
    private MobileEmptyStateView EmptyStateView;

    public MobileBackupsPage(MobileBackupsViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _vm = viewModel;
        BindingContext = _vm;
        RefreshHost.Command = new Command(async () =>
        {
            await _vm.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.BackupsTitle);
        MauiUiLocalizer.SetText(RecoveryCardTitleLabel, BackupsUiStrings.RecoveryKey);
        MauiUiLocalizer.SetText(RecoveryCardLeadLabel, BackupsUiStrings.RestoreLead);
        MauiUiLocalizer.SetText(ShowRecoveryKeyButton, BackupsUiStrings.ShowCopyKey);
        MauiUiLocalizer.SetText(RegenerateRecoveryKeyButton, BackupsUiStrings.Regenerate);
        MauiUiLocalizer.SetText(RestoreLocalFileButton, BackupsUiStrings.LocalFile);
        MauiUiLocalizer.SetText(SyncNowLabel, BackupsUiStrings.SyncNow);
        MauiUiLocalizer.SetText(CreateBackupLabel, MobileModuleUiStrings.CreateLocalBackup);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }

    private async void OnCreateBackupTapped(object? sender, TappedEventArgs e) => await _vm.CreateBackupCommand.ExecuteAsync(null);

    private async void OnSyncNowTapped(object? sender, TappedEventArgs e) => await _vm.SyncNowCommand.ExecuteAsync(null);

    /// <summary>A connected provider offers to disconnect; a disconnected one starts its sign-in.</summary>
    private async void OnProviderTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not MobileCloudProviderItem provider)
            return;
        if (provider.ConnectionId is not { } connectionId)
            await _vm.ConnectProviderAsync(provider.Key);
        else if (await DisplayAlert(provider.Name, GalnovexLocale.T("mobile.backups.disconnectConfirm", "¿Desconectar este proveedor?"), CommonUiStrings.Ok, CommonUiStrings.Cancel))
            await _vm.DisconnectProviderAsync(connectionId);
    }

    /// <summary>Local archives can be restored or deleted; cloud versions can be restored.</summary>
    private async void OnArchiveTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is MobileCloudVersionItem version)
        {
            if (await DisplayAlert(BackupsUiStrings.RestoreBackup, version.Title, BackupsUiStrings.Restore, CommonUiStrings.Cancel))
                await _vm.RestoreCloudVersionAsync(version);
            return;
        }

        if (e.Parameter is not MobileBoardListItem archive)
            return;
        var action = await DisplayActionSheet(archive.Title, CommonUiStrings.Cancel, CommonUiStrings.Delete, BackupsUiStrings.Restore);
        if (action == BackupsUiStrings.Restore)
            await _vm.RestoreArchiveAsync((int)archive.Id);
        else if (action == CommonUiStrings.Delete)
            await _vm.DeleteArchiveAsync((int)archive.Id);
    }

    private async void OnRestoreLocalFileClicked(object? sender, EventArgs e)
    {
        var file = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = BackupsUiStrings.RestoreBackup });
        if (file is not null)
            await _vm.RestoreFromPathAsync(file.FullPath);
    }

    /// <summary>No use case reads or regenerates the recovery key yet, so both buttons only say so.</summary>
    private async void OnShowRecoveryKeyClicked(object? sender, EventArgs e) =>
        await DisplayAlert(BackupsUiStrings.RecoveryKey, MobileViewModelUiStrings.SyncNotAvailable, CommonUiStrings.Ok);

    private void OnRegenerateRecoveryKeyClicked(object? sender, EventArgs e) => OnShowRecoveryKeyClicked(sender, e);

    /// <summary>Template holders the C# InitializeComponent names; each builds one card per item.</summary>
    private abstract class TemplateRef
    {
        public MobileBackupsPage root = null!;
        public object[] parentValues = [];
    }

    private sealed class eb : TemplateRef
    {
        public object LoadDataTemplate() => new DataTemplateBuilder().LoadDataTemplate();
    }

    private sealed class ec : TemplateRef
    {
        public object LoadDataTemplate() => root.CreateProviderTemplate().CreateContent();
    }

    private sealed class ed : TemplateRef
    {
        public object LoadDataTemplate() => root.CreateArchiveItemTemplate().CreateContent();
    }

    private sealed class ee : TemplateRef
    {
        public object LoadDataTemplate() => root.CreateArchiveItemTemplate().CreateContent();
    }
}
