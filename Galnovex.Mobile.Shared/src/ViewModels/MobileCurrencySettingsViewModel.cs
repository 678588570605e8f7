/*
 * Loads and edits the currency settings: base currency, rate mode, auto-update, fallback age and
 * manual exchange rates. LoadAsync reads the currency board, throws on its error text, and
 * rebuilds the pickers, keeping the chosen manual source currency when it is still offered. The
 * save-settings, refresh and manual-rate commands all go through Act. Act clears the flash
 * message, runs the action with IsSaving as the busy flag and, only on success, reloads the board
 * and then shows the action's message. Each write use case receives a fixed first argument of 1.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Base currency, rate mode and exchange rates: <see cref="LoadCurrencyBoard"/>, <see cref="SaveCurrencySettings"/>,
/// <see cref="SaveManualExchangeRate"/> and <see cref="RefreshExchangeRates"/>.
/// </summary>
public sealed partial class MobileCurrencySettingsViewModel : MobileViewModelBase
{
    private readonly LoadCurrencyBoard _load;
    private readonly SaveCurrencySettings _saveSettings;
    private readonly SaveManualExchangeRate _saveRate;
    private readonly RefreshExchangeRates _refresh;

    [ObservableProperty] private IReadOnlyList<MobilePickerItem> currencyOptions = [];
    [ObservableProperty] private MobilePickerItem? selectedBaseCurrency;
    /// <summary>
    /// Changing the mode notifies both derived flags that read it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowManualRateForm))]
    [NotifyPropertyChangedFor(nameof(UsesProviderRates))]
    private MobilePickerItem? selectedMode;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> manualFromOptions = [];
    /// <summary>
    /// ManualRateLabel names this currency, so it is notified on change. Base-currency changes are
    /// notified separately through OnSelectedBaseCurrencyChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ManualRateLabel))]
    private MobilePickerItem? selectedManualFrom;
    [ObservableProperty] private bool autoUpdateEnabled;
    /// <summary>
    /// Kept as text for the entry field. SaveAsync sends 7 when the text is not a positive integer.
    /// </summary>
    [ObservableProperty] private string fallbackDays = "7";
    [ObservableProperty] private string manualRateText = "";
    [ObservableProperty] private IReadOnlyList<CurrencyRateRow> rates = [];
    [ObservableProperty] private string baseCurrencyLabel = "";
    [ObservableProperty] private string lastSuccessHuman = "";
    [ObservableProperty] private string statusMeta = "";
    [ObservableProperty] private bool isSaving;
    /// <summary>
    /// Cleared at the start of every Act and set only after a successful action and reload.
    /// </summary>
    [ObservableProperty] private string? flashMessage;

    /// <summary>
    /// Name is the mode key sent to SaveCurrencySettings and matched against the board's Mode.
    /// Subtitle is the localized display text.
    /// </summary>
    public IReadOnlyList<MobilePickerItem> ModeOptions { get; } =
    [
        new() { Id = 1, Name = "automatic", Subtitle = GalnovexLocale.T("mobile.currency.modeAutomatic", "Automático") },
        new() { Id = 2, Name = "manual", Subtitle = GalnovexLocale.T("mobile.currency.modeManual", "Manual") },
        new() { Id = 3, Name = "mixed", Subtitle = GalnovexLocale.T("mobile.currency.modeMixed", "Mixto") },
    ];

    /// <summary>
    /// With "mixed" or a null mode both flags are true. "manual" shows only the manual form, and
    /// "automatic" only uses provider rates.
    /// </summary>
    public bool UsesProviderRates => SelectedMode?.Name != "manual";
    public bool ShowManualRateForm => SelectedMode?.Name != "automatic";

    /// <summary>
    /// For example, source USD with base COP gives "1 USD = ? COP". A null picker leaves its slot
    /// empty.
    /// </summary>
    public string ManualRateLabel => string.Format(
        GalnovexLocale.T("mobile.currency.manualRateLabel", "1 {0} = ? {1}"), SelectedManualFrom?.Name ?? "", SelectedBaseCurrency?.Name ?? "");

    public MobileCurrencySettingsViewModel(LoadCurrencyBoard load, SaveCurrencySettings saveSettings, SaveManualExchangeRate saveRate, RefreshExchangeRates refresh)
    {
        _load = load;
        _saveSettings = saveSettings;
        _saveRate = saveRate;
        _refresh = refresh;
    }

    /// <summary>
    /// Needed because the NotifyPropertyChangedFor attribute for ManualRateLabel sits only on the
    /// manual-from field.
    /// </summary>
    partial void OnSelectedBaseCurrencyChanged(MobilePickerItem? value) => OnPropertyChanged(nameof(ManualRateLabel));

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var b = await _load.ExecuteAsync(ct: ct);
        // A non-empty board error aborts the load by throwing before any property is touched.
        if (b.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        // Picker ids are list positions starting at 1. Name holds the currency code and Subtitle
        // its label.
        CurrencyOptions = b.CurrencyOptions.Select((c, i) => new MobilePickerItem { Id = i + 1, Name = c.Code, Subtitle = c.Label }).ToList();
        // Falls back to the first option when the board's base code is not offered, and stays null
        // when there are no options.
        SelectedBaseCurrency = CurrencyOptions.FirstOrDefault(c => c.Name == b.BaseCurrency) ?? CurrencyOptions.FirstOrDefault();
        SelectedMode = ModeOptions.FirstOrDefault(m => m.Name == b.Mode) ?? ModeOptions[0];
        // The manual source options exclude the board's base code.
        ManualFromOptions = CurrencyOptions.Where(c => c.Name != b.BaseCurrency).ToList();
        // SelectedManualFrom is read before it is reassigned. A reload therefore keeps the user's
        // source currency when it is still offered, and otherwise picks the first option.
        SelectedManualFrom = ManualFromOptions.FirstOrDefault(c => c.Name == SelectedManualFrom?.Name) ?? ManualFromOptions.FirstOrDefault();
        AutoUpdateEnabled = b.AutoUpdateEnabled;
        FallbackDays = b.FallbackMaxAgeDays.ToString();
        Rates = b.Rates;
        BaseCurrencyLabel = b.BaseCurrencyLabel;
        LastSuccessHuman = b.LastSuccessHuman;
        // A last error, when present, is shown in place of the status meta.
        StatusMeta = b.LastError ?? b.StatusMeta;
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => Act(async () =>
    {
        // For example, "0", "-3" and "abc" all save 7, while "14" saves 14.
        var days = int.TryParse(FallbackDays, out var d) && d > 0 ? d : 7;
        await _saveSettings.ExecuteAsync(1, SelectedBaseCurrency?.Name ?? "COP", SelectedMode?.Name ?? "automatic", AutoUpdateEnabled, days, ct);
        return GalnovexLocale.T("mobile.currency.saved", "Configuración de moneda guardada.");
    }, ct);

    [RelayCommand]
    private Task RefreshRatesAsync(CancellationToken ct) => Act(async () =>
    {
        var r = await _refresh.ExecuteAsync(1, ct);
        // A failed refresh throws, so Act neither reloads nor sets a flash message. The refresh's
        // own error text is preferred over the localized default.
        if (!r.Success)
            throw new InvalidOperationException(r.Error ?? GalnovexLocale.T("mobile.currency.refreshFailed", "No se pudieron actualizar las tasas."));
        return string.Format(GalnovexLocale.T("mobile.currency.refreshed", "{0} tasas actualizadas."), r.RatesCount);
    }, ct);

    [RelayCommand]
    private Task SaveManualRateAsync(CancellationToken ct) => Act(async () =>
    {
        if (SelectedManualFrom is null || SelectedBaseCurrency is null)
            throw new InvalidOperationException(MobileViewModelUiStrings.SelectValidCurrency);
        // The rate is read with the shared amount parser and must be strictly positive, so 0 is
        // rejected.
        if (!MobileMoneyFormatter.TryParseAmount(ManualRateText, out var rate) || rate <= 0)
            throw new InvalidOperationException(MobileViewModelUiStrings.InvalidExchangeRate);
        await _saveRate.ExecuteAsync(1, SelectedManualFrom.Name, SelectedBaseCurrency.Name, rate, ct);
        // Cleared only after the save returns, so a failed save keeps the typed rate.
        ManualRateText = "";
        return GalnovexLocale.T("mobile.currency.rateSaved", "Tasa manual guardada.");
    }, ct);

    /// <summary>
    /// RunAsync returns a success flag and receives the IsSaving setter as its busy callback. The
    /// board is reloaded only after success, and the flash message is set after that reload.
    /// </summary>
    private async Task Act(Func<Task<string>> action, CancellationToken ct)
    {
        FlashMessage = null;
        // The lambda captures this variable, so the action's message is still available after
        // RunAsync completes.
        string? message = null;
        if (await RunAsync(async () => message = await action(), b => IsSaving = b))
        {
            await LoadAsync(ct);
            FlashMessage = message;
        }
    }
}
