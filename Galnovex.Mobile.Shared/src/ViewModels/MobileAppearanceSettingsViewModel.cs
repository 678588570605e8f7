/*
 * Lets the user pick between full and abbreviated money display. LoadAsync reads the stored mode
 * and the two example amounts. SelectFull and SelectAbbreviated only flip IsFullSelected.
 * SaveAsync stores the mode, applies it to the running app and then shows a confirmation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>How money amounts are shown (full or abbreviated), through <see cref="LoadAppearanceBoard"/> and <see cref="SaveAppearancePreferences"/>.</summary>
public sealed partial class MobileAppearanceSettingsViewModel : MobileViewModelBase
{
    private readonly LoadAppearanceBoard _load;
    private readonly SaveAppearancePreferences _save;

    /// <summary>
    /// IsAbbreviatedSelected is the inverse of this flag, so it is notified whenever this flag
    /// changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAbbreviatedSelected))]
    private bool isFullSelected = true;
    [ObservableProperty] private string fullExample = "";
    [ObservableProperty] private string abbreviatedExample = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? flashMessage;

    public bool IsAbbreviatedSelected => !IsFullSelected;

    public MobileAppearanceSettingsViewModel(LoadAppearanceBoard load, SaveAppearancePreferences save)
    {
        _load = load;
        _save = save;
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        FlashMessage = null;
        var board = await _load.ExecuteAsync(ct: ct);
        if (board.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        // Any stored value other than "abbreviated" selects full display.
        IsFullSelected = board.MoneyDisplay != "abbreviated";
        FullExample = board.FullExample;
        AbbreviatedExample = board.AbbreviatedExample;
    });

    [RelayCommand]
    private void SelectFull() => IsFullSelected = true;

    [RelayCommand]
    private void SelectAbbreviated() => IsFullSelected = false;

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        FlashMessage = null;
        var mode = IsFullSelected ? "full" : "abbreviated";
        // The mode is saved for user id 1.
        await _save.ExecuteAsync(1, mode, ct);
        // The mode is applied only after the save returns; if the save throws, this step and the
        // confirmation are both skipped.
        AppearanceDisplayMode.Apply(mode);
        FlashMessage = GalnovexLocale.T("mobile.appearance.saved", "Preferencias guardadas.");
    }, b => IsSaving = b);
}
