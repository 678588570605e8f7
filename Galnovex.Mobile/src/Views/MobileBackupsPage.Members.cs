/*
 * Runs the backups page: the view model reloads when the page appears and on pull-to-refresh, and
 * taps on providers, cloud versions and local archives become view-model calls behind confirmation
 * dialogs. Every cloud restore goes through OfferRestoreAsync, which asks for a recovery key only
 * when the view model reports that none is kept. Showing and regenerating the recovery key both
 * run through RecoveryKeyAsync. It resolves the ledger user id, runs the given step, shows the
 * result, and turns any exception into the view model's ErrorMessage. The nested TemplateRef
 * classes supply item templates to InitializeComponent and reach the page through their root
 * field.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Sync.Recovery;

namespace Galnovex.Mobile.Views;

/// <summary>
/// The backups page's view model, named controls, item templates and handlers. The page is built
/// in C# (InitializeComponent in the .xaml.cs part); cloud versions reuse the archive card.
/// </summary>
public partial class MobileBackupsPage
{
    private readonly MobileBackupsViewModel _vm;
    private readonly RecoveryKeyService _keys;
    private readonly ILedgerUserId _ledger;
    /// <summary>
    /// These controls are plain fields that InitializeComponent assigns. The constructor uses
    /// RefreshHost right after that call.
    /// </summary>
    private RefreshView RefreshHost;
    private Label SystemEyebrowLabel, CloudSectionLabel, RecoveryCardTitleLabel, RecoveryCardLeadLabel, SyncNowLabel, CreateBackupLabel,
        CloudVersionsSectionLabel, LocalArchivesSectionLabel;
    private Button ShowRecoveryKeyButton, RegenerateRecoveryKeyButton, RestoreLocalFileButton;
    private MobileEmptyStateView EmptyStateView;

    public MobileBackupsPage(MobileBackupsViewModel viewModel, RecoveryKeyService keys, ILedgerUserId ledger)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        (_vm, _keys, _ledger) = (viewModel, keys, ledger);
        BindingContext = _vm;
        // IsRefreshing is cleared after the reload finishes, which stops the pull-to-refresh
        // spinner.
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

    /// <summary>
    /// A connected provider offers to disconnect; a disconnected one starts its sign-in (the local folder asks
    /// for its path), then offers the newest copy found there.
    /// </summary>
    private async void OnProviderTapped(object? sender, TappedEventArgs e)
    {
        // Taps whose parameter is not a provider item are ignored.
        if (e.Parameter is not MobileCloudProviderItem provider)
            return;
        // A non-null ConnectionId marks a connected provider. The tap then only offers to
        // disconnect it and never starts a new connection.
        if (provider.ConnectionId is { } connectionId)
        {
            if (await DisplayAlert(provider.Name, GalnovexLocale.T("mobile.backups.disconnectConfirm", "¿Desconectar este proveedor?"), CommonUiStrings.Ok, CommonUiStrings.Cancel))
                await _vm.DisconnectProviderAsync(connectionId);
            return;
        }

        CloudRemoteOffer? offer;
        // The local-folder provider needs a typed path. A cancelled prompt (null) or a blank
        // answer ends the handler without connecting.
        if (provider.Key == MobileBackupsViewModel.FolderKey)
        {
            var path = await DisplayPromptAsync(BackupsUiStrings.SelectFolder, BackupsUiStrings.LocalStorageLead, CommonUiStrings.Ok, CommonUiStrings.Cancel,
                BackupsUiStrings.SaveLocationPlaceholder);
            if (string.IsNullOrWhiteSpace(path))
                return;
            offer = await _vm.ConnectFolderAsync(path);
        }
        else
            offer = await _vm.ConnectProviderAsync(provider.Key);
        // A null offer means there is nothing to restore. The title joins label, filename and
        // local modification time as day/month/year hour:minute. If ModifiedAt is null, the last
        // segment is empty.
        if (offer is not null)
            await OfferRestoreAsync(offer.ConnectionId, offer.RemoteId, $"{offer.Label} · {offer.Filename} · {offer.ModifiedAt?.LocalDateTime:dd/MM/yyyy HH:mm}");
    }

    /// <summary>Asks before restoring a cloud copy, and for the recovery key when this device keeps none.</summary>
    private async Task OfferRestoreAsync(int connectionId, string remoteId, string title)
    {
        // The composed title is shown as the dialog message. Cancelling returns before any key
        // prompt.
        if (!await DisplayAlert(BackupsUiStrings.RestoreBackup, title, BackupsUiStrings.Restore, CommonUiStrings.Cancel))
            return;
        string? key = null;
        // The key is asked for only when the device holds none. Otherwise key stays null and is
        // passed to RestoreRemoteAsync as null. A blank or cancelled entry aborts the restore.
        if (!_vm.HasRecoveryKey)
        {
            key = await DisplayPromptAsync(BackupsUiStrings.RecoveryKey,
                GalnovexLocale.T("mobile.backups.typeRecoveryKey", "Escribe la clave FNTY con la que se cifró la copia."), BackupsUiStrings.Restore, CommonUiStrings.Cancel);
            if (string.IsNullOrWhiteSpace(key))
                return;
        }
        await _vm.RestoreRemoteAsync(connectionId, remoteId, key);
    }

    /// <summary>Local archives can be restored, validated or deleted; cloud versions can be restored.</summary>
    private async void OnArchiveTapped(object? sender, TappedEventArgs e)
    {
        // Cloud versions share the archive card template, so this handler gets both kinds of item
        // and tells them apart by parameter type, checking cloud versions first.
        if (e.Parameter is MobileCloudVersionItem version)
        {
            await OfferRestoreAsync(version.ConnectionId, version.RemoteId, $"{version.Title} · {version.Subtitle}");
            return;
        }

        if (e.Parameter is not MobileBoardListItem archive)
            return;
        // The chosen button text is compared with the localized labels. Cancel or dismissing the
        // sheet matches none of them, so nothing happens.
        var action = await DisplayActionSheet(archive.Title, CommonUiStrings.Cancel, CommonUiStrings.Delete, BackupsUiStrings.Restore, BackupsUiStrings.Validate);
        if (action == BackupsUiStrings.Restore)
            await _vm.RestoreArchiveAsync((int)archive.Id);
        else if (action == BackupsUiStrings.Validate)
            await _vm.ValidateArchiveAsync((int)archive.Id);
        else if (action == CommonUiStrings.Delete)
            await _vm.DeleteArchiveAsync((int)archive.Id);
    }

    /// <summary>Picks a .p365 file, shows what it holds and restores it once confirmed.</summary>
    private async void OnRestoreLocalFileClicked(object? sender, EventArgs e)
    {
        FileResult? file;
        // Any exception from the picker becomes a localized error message on the view model
        // instead of propagating.
        try { file = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = BackupsUiStrings.SelectP365 }); }
        catch (Exception) { _vm.ErrorMessage = GalnovexLocale.T("mobile.backups.noFilePicker", "Este dispositivo no permite elegir un archivo."); return; }
        // A null file means the pick was cancelled. A null result from InspectFileAsync also stops
        // the flow before any dialog.
        if (file is null || await _vm.InspectFileAsync(file.FullPath) is not { } info)
            return;
        // The dialog lists filename, creation time, row count and size, and the restore reads the
        // same picked path.
        if (await DisplayAlert(BackupsUiStrings.RestoreBackup, $"{info.Filename} · {info.CreatedDisplay} · {info.TotalRows} · {info.SizeLabel}", BackupsUiStrings.Restore, CommonUiStrings.Cancel))
            await _vm.RestoreFromPathAsync(file.FullPath);
    }

    /// <summary>Shows the recovery key kept on this device and copies it to the clipboard.</summary>
    private async void OnShowRecoveryKeyClicked(object? sender, EventArgs e) => await RecoveryKeyAsync(async userId =>
    {
        // If no key is stored for the resolved user, the hint text is shown instead and the
        // clipboard is not touched.
        var key = _keys.Retrieve(userId);
        if (string.IsNullOrEmpty(key))
            return GalnovexLocale.T("mobile.backups.noRecoveryKey", "Este equipo aún no tiene clave. Usa «Regenerar» para crearla antes de sincronizar.");
        // A key that passes IsValid is shown in its formatted form; any other stored string is
        // shown as it is. The clipboard receives exactly the shown text.
        var shown = _keys.IsValid(key) ? _keys.Format(key) : key;
        await Clipboard.Default.SetTextAsync(shown);
        return shown;
    });

    /// <summary>Creates and stores a new recovery key, once confirmed, then shows and copies it.</summary>
    private async void OnRegenerateRecoveryKeyClicked(object? sender, EventArgs e)
    {
        if (await DisplayAlert(BackupsUiStrings.RecoveryKey, GalnovexLocale.T("mobile.backups.regenerateConfirm",
                "Se creará una clave nueva para las próximas copias en la nube. Guárdala: la necesitarás para restaurar en otro equipo."),
                BackupsUiStrings.Regenerate, CommonUiStrings.Cancel))
            await RecoveryKeyAsync(async userId =>
            {
                // After regenerating, the view model reloads before the dialog opens, so state
                // such as HasRecoveryKey reflects the new key.
                var generated = await _keys.RegenerateAsync(userId);
                await Clipboard.Default.SetTextAsync(generated.Formatted);
                await _vm.LoadCommand.ExecuteAsync(null);
                return generated.Formatted;
            });
    }

    /// <summary>
    /// Takes the ledger user id and returns the text to display. If ResolveAsync or the step
    /// throws, the message goes to ErrorMessage and no dialog is shown.
    /// </summary>
    private async Task RecoveryKeyAsync(Func<long, Task<string>> step)
    {
        string text;
        try { text = await step(await _ledger.ResolveAsync()); }
        catch (Exception ex) { _vm.ErrorMessage = ex.Message; return; }
        await DisplayAlert(BackupsUiStrings.RecoveryKey, text, CommonUiStrings.Ok);
    }

    /// <summary>Template holders the C# InitializeComponent names; each builds one card per item.</summary>
    private abstract class TemplateRef
    {
        /// <summary>
        /// root must be set before the derived LoadDataTemplate methods that use it are called. The
        /// KPI template does not use it.
        /// </summary>
        public MobileBackupsPage root = null!;
        public object[] parentValues = [];
    }

    private sealed class KpiTemplateRef : TemplateRef
    {
        public object LoadDataTemplate() => new KpiCardTemplate().LoadDataTemplate();
    }

    private sealed class ProviderTemplateRef : TemplateRef
    {
        /// <summary>
        /// Each call builds a fresh DataTemplate and creates its content, so every provider item
        /// gets its own view.
        /// </summary>
        public object LoadDataTemplate() => root.CreateProviderTemplate().CreateContent();
    }

    private sealed class CloudVersionTemplateRef : TemplateRef
    {
        /// <summary>
        /// Cloud versions reuse the archive item template, which is why OnArchiveTapped handles
        /// MobileCloudVersionItem.
        /// </summary>
        public object LoadDataTemplate() => root.CreateArchiveItemTemplate().CreateContent();
    }

    private sealed class ArchiveTemplateRef : TemplateRef
    {
        public object LoadDataTemplate() => root.CreateArchiveItemTemplate().CreateContent();
    }
}
