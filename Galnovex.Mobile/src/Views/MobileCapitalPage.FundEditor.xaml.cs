/*
 * Backs a capital editing tab that keeps funds and quick records on the device and reconciles them
 * with the server through the API client. Edits go to the shared model first, are saved locally,
 * and are then sent to the server in one sync call. A successful sync triggers a refresh that
 * merges cloud funds with funds created locally and not yet sent. The selected fund in the model
 * drives what the form shows, so `PopulateForm` is called after nearly every change to the model.
 */
using System.Collections.ObjectModel;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Contracts;
using Galnovex.Mobile.Features.Capital;
using Galnovex.Mobile.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views;

public partial class MobileCapitalPage : ContentView, IMobileTab
{
    private readonly IApiClient _apiClient;
    /// <summary>
    /// Taken from the MAUI service container when one is available; otherwise a fresh instance is
    /// created, so the page still works outside the app host.
    /// </summary>
    private readonly MobileCapitalService _capitalService;
    private readonly MobileCapitalModel _model = new();
    /// <summary>
    /// Mirrors the item last passed to `PopulateForm`, while `_model.SelectedItem` is what save and
    /// delete act on.
    /// </summary>
    private MobileCapitalDetailModel? _selectedCapital;

    public MobileCapitalPage(IApiClient apiClient)
    {
        InitializeComponent();
        _apiClient = apiClient;
        _capitalService = App.Current?.Handler?.MauiContext?.Services.GetService<MobileCapitalService>() ?? new MobileCapitalService();
        FundsList.ItemsSource = _model.Funds;
        QuickRecordsList.ItemsSource = _model.QuickRecords;
        VisibilityPicker.ItemsSource = Enum.GetValues<MobileCapitalVisibility>();
        VisibilityPicker.SelectedItem = _model.Visibility;
        UpdateSummaryPills();
        PopulateForm(_model.SelectedItem);
    }

    /// <summary>
    /// The tab's load hook reads only device storage, never the server.
    /// </summary>
    public Task LoadDataAsync() => LoadFromDeviceAsync();

    private async Task LoadFromDeviceAsync()
    {
        var snapshot = await _capitalService.LoadAsync();
        _model.LoadFunds(snapshot.Funds);
        _model.ReplaceQuickRecords(snapshot.QuickRecords);
        UpdateSummaryPills();
        PopulateForm(_model.SelectedItem);
        ErrorLabel.IsVisible = false;
    }

    /// <summary>
    /// With `syncAfterSave` true, a failed fetch leaves the list and error label untouched, because
    /// the save already reported its own status.
    /// </summary>
    private async Task RefreshAsync(bool syncAfterSave = false)
    {
        var updated = await _apiClient.GetCapitalAsync();
        if (updated.Success && updated.Data != null)
        {
            // Server funds replace local copies, and only `PendingCreate` funds are carried over.
            // A local `PendingUpdate` fund whose id also comes back from the server is therefore
            // represented by the server copy.
            var cloudItems = updated.Data.Select(MobileCapitalMappings.ToModel).ToList();
            var localItems = _model.Funds.Where(x => x.SyncStatus == MobileCapitalSyncStatus.PendingCreate).ToList();
            _model.LoadFunds(cloudItems.Concat(localItems));
            _model.ReplaceQuickRecords(await _capitalService.LoadQuickRecordsAsync());
            // The snapshot stores only `Synced` funds, so pending local ones live only in the
            // capital service's storage.
            MobileLocalSnapshotService.SaveCapital(_model.Funds.Where(x => x.SyncStatus == MobileCapitalSyncStatus.Synced));
            MobileLocalSnapshotService.SaveCapitalQuickRecords(_model.QuickRecords);
            UpdateSummaryPills();
            PopulateForm(_model.SelectedItem);
            ErrorLabel.IsVisible = false;
            return;
        }

        if (!syncAfterSave)
        {
            // On a failed normal refresh, only unsynced funds are kept in the list, for example 3
            // synced plus 1 pending create leaves 1.
            _model.LoadFunds(_model.Funds.Where(x => x.SyncStatus != MobileCapitalSyncStatus.Synced));
            ErrorLabel.Text = updated.Error ?? "No se pudieron cargar los capitales";
            ErrorLabel.IsVisible = true;
        }
    }

    private void PopulateForm(MobileCapitalDetailModel? item)
    {
        _selectedCapital = item;
        if (item == null)
        {
            DeleteButton.IsEnabled = false;
            IsActiveSwitch.IsToggled = true;
            HideFieldByFundCheckBox.IsChecked = false;
            HideTotalCheckBox.IsChecked = false;
            VisibilityPicker.SelectedItem = MobileCapitalVisibility.Mixed;
            ColorPreview.Background = Colors.Transparent;
            FormTitleLabel.Text = _model.GetFormTitle();
            FormHintLabel.Text = _model.GetFormSubtitle();
            StatusLabel.IsVisible = false;
            ErrorLabel.IsVisible = false;
            return;
        }

        FormTitleLabel.Text = _model.GetFormTitle();
        FormHintLabel.Text = _model.GetFormSubtitle();
        NameEntry.Text = item.Name;
        DescriptionEntry.Text = item.Description;
        ColorEntry.Text = item.ColorHex;
        DeleteButton.IsEnabled = true;
        IsActiveSwitch.IsToggled = item.IsActive;
        HideFieldByFundCheckBox.IsChecked = item.HideFieldByFund;
        HideTotalCheckBox.IsChecked = item.HideTotal;
        VisibilityPicker.SelectedItem = item.Visibility;
        ColorPreview.Background = ParseColor(item.ColorHex);

        // `false` is passed to the factory; together with `includeRemoveButton: false` below, the
        // rows are built without remove buttons.
        var labels = MobileCapitalUiFactory.BuildFieldEntries(item, false);
        RenderFieldEntries(labels);
        StatusLabel.Text = item.SyncStatus switch
        {
            MobileCapitalSyncStatus.PendingCreate => "Capital local pendiente de sincronizar",
            MobileCapitalSyncStatus.PendingUpdate => "Cambios locales pendientes de sincronizar",
            _ => "Listo para guardar"
        };
        StatusLabel.IsVisible = true;
        ErrorLabel.IsVisible = false;
    }

    private void RenderFieldEntries(IReadOnlyList<MobileCapitalFieldEntry> fieldEntries)
    {
        // The host controls and `_model.FieldEntries` are cleared together so the model list
        // matches the rendered rows one to one.
        FieldEntriesHost.Children.Clear();
        _model.FieldEntries.Clear();
        foreach (var entry in fieldEntries)
        {
            _model.FieldEntries.Add(entry);
            FieldEntriesHost.Children.Add(MobileCapitalUiFactory.BuildFieldEntryControl(entry, includeRemoveButton: false));
        }
    }

    /// <summary>
    /// Each tap item carries its fund as the command parameter; taps without one are ignored.
    /// </summary>
    private async void OnFundTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is MobileCapitalDetailModel item)
        {
            _model.SelectedItem = item;
            PopulateForm(item);
        }
    }

    private async void OnNewCapitalClicked(object? sender, EventArgs e)
    {
        _model.PrepareNew();
        // Text entries are cleared here because `PopulateForm(null)` leaves them as they were.
        NameEntry.Text = string.Empty;
        DescriptionEntry.Text = string.Empty;
        ColorEntry.Text = string.Empty;
        PopulateForm(null);
        NameEntry.Focus();
    }

    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        ErrorLabel.IsVisible = false;
        StatusLabel.IsVisible = false;

        var name = NameEntry.Text?.Trim() ?? string.Empty;
        var description = string.IsNullOrWhiteSpace(DescriptionEntry.Text) ? null : DescriptionEntry.Text.Trim();
        // An empty colour falls back to the same default that `ParseColor` uses for the preview.
        var color = string.IsNullOrWhiteSpace(ColorEntry.Text) ? "#F59E0B" : ColorEntry.Text.Trim();
        var hideField = HideFieldByFundCheckBox.IsChecked;
        var hideTotal = HideTotalCheckBox.IsChecked;
        var ordered = _model.BuildOrderedFieldEntries();

        // Validation runs after all values are read, and nothing in the model changes when the
        // name is blank.
        if (string.IsNullOrWhiteSpace(name))
        {
            ErrorLabel.Text = "El nombre del capital es obligatorio";
            ErrorLabel.IsVisible = true;
            return;
        }

        string savedCapitalId;

        // No selected item means this is a new capital. It gets a local id of the form `capital:`
        // plus a 32-digit hex GUID, and that prefix is how delete recognises funds the server has
        // never seen.
        if (_model.SelectedItem == null)
        {
            savedCapitalId = $"capital:{Guid.NewGuid():N}";
            _model.AddOrReplaceFund(new MobileCapitalDetailModel
            {
                Id = savedCapitalId,
                Name = name,
                Description = description,
                ColorHex = color,
                IsActive = IsActiveSwitch.IsToggled,
                HideFieldByFund = hideField,
                HideTotal = hideTotal,
                Visibility = (MobileCapitalVisibility?)VisibilityPicker.SelectedItem ?? MobileCapitalVisibility.Mixed,
                FieldEntries = new ObservableCollection<MobileCapitalFieldEntry>(ordered),
                SyncStatus = MobileCapitalSyncStatus.PendingCreate
            });
        }
        else
        {
            savedCapitalId = _model.SelectedItem.Id;
            // An existing capital is updated in place, keeping its id so the later lookup by
            // `savedCapitalId` finds it.
            _model.UpdateSelected(
                name,
                description,
                color,
                IsActiveSwitch.IsToggled,
                hideField,
                hideTotal,
                (MobileCapitalVisibility?)VisibilityPicker.SelectedItem ?? MobileCapitalVisibility.Mixed,
                ordered);
        }

        // The fund is persisted locally before any network call, so a failed sync still keeps the
        // change on the phone.
        await PersistLocalAsync();
        PopulateForm(_model.Funds.First(x => x.Id == savedCapitalId));

        // The whole fund list is sent, not only the edited fund.
        var syncResult = await _apiClient.SyncCapitalAsync(_model.Funds);
        if (syncResult.Success)
        {
            await RefreshAsync(syncAfterSave: true);
            // This is set after the refresh because the refresh's own `PopulateForm` overwrites
            // the status label.
            StatusLabel.Text = "Capital guardado en el teléfono y sincronizado";
            StatusLabel.IsVisible = true;
        }
        else
        {
            StatusLabel.Text = "Capital guardado localmente. Se enviará cuando haya conexión.";
            StatusLabel.IsVisible = true;
            ErrorLabel.IsVisible = false;
        }
    }

    private async void OnDeleteClicked(object? sender, EventArgs e)
    {
        ErrorLabel.IsVisible = false;
        StatusLabel.IsVisible = false;

        if (_model.SelectedItem == null)
            return;

        var capitalId = _model.SelectedItem.Id;

        // Ids with the local prefix have no server copy, so they are removed from device storage
        // only, and the server delete is skipped.
        if (capitalId.StartsWith("capital:", StringComparison.OrdinalIgnoreCase))
        {
            _model.RemoveFund(capitalId);
            await PersistLocalAsync();
            PopulateForm(_model.SelectedItem);
            // The refresh re-merges server funds with remaining pending creates so the list
            // matches the server after the removal.
            await RefreshAsync();
            StatusLabel.Text = "Capital local eliminado";
            StatusLabel.IsVisible = true;
            return;
        }

        // For server funds, the local copy is removed only after the server confirms. On failure
        // the fund stays and the error is shown.
        var result = await _apiClient.DeleteCapitalAsync(capitalId);
        if (result.Success)
        {
            _model.RemoveFund(capitalId);
            await PersistLocalAsync();
            PopulateForm(_model.SelectedItem);
            await RefreshAsync();
            StatusLabel.Text = "Capital eliminado del teléfono y del servidor";
            StatusLabel.IsVisible = true;
        }
        else
        {
            ErrorLabel.Text = result.Error ?? "No se pudo eliminar el capital";
            ErrorLabel.IsVisible = true;
        }
    }

    /// <summary>
    /// Writes both stores: the capital service gets every fund, including pending ones, while the
    /// snapshot gets only `Synced` funds.
    /// </summary>
    private async Task PersistLocalAsync()
    {
        await _capitalService.SaveAsync(_model.Funds, _model.QuickRecords);
        MobileLocalSnapshotService.SaveCapital(_model.Funds.Where(x => x.SyncStatus == MobileCapitalSyncStatus.Synced));
        MobileLocalSnapshotService.SaveCapitalQuickRecords(_model.QuickRecords);
    }

    private void UpdateSummaryPills()
    {
        OnPropertyChanged(nameof(_model.TotalLabel));
        OnPropertyChanged(nameof(_model.CountLabel));
        OnPropertyChanged(nameof(_model.TemplateLabel));
    }

    /// <summary>
    /// Normalises user input before parsing: null becomes `#F59E0B`, `F59E0B` gains a leading `#`,
    /// and any value that fails to parse, such as `#ZZZ`, falls back to `#F59E0B`.
    /// </summary>
    private static Color ParseColor(string? hex)
    {
        var candidate = (hex ?? "#F59E0B").Trim();
        if (!candidate.StartsWith('#'))
            candidate = "#" + candidate;

        return Color.TryParse(candidate, out var parsed) ? parsed : Color.FromArgb("#F59E0B");
    }
}
