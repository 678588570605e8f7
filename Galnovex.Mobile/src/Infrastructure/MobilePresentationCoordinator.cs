/*
 * Turns five application-wide settings and data-import events into one RefreshRequested event,
 * raised on the main thread. The constructor subscribes to the static events. PrimeAsync loads the
 * appearance board once, passing 1, and swallows any exception so that priming never fails the
 * caller.
 */
using Galnovex.Application.Events;
using Galnovex.Application.UseCases;
using Microsoft.Maui.ApplicationModel;

namespace Galnovex.Mobile.Infrastructure;

public sealed class MobilePresentationCoordinator
{
    private readonly LoadAppearanceBoard _loadAppearance;

    public MobilePresentationCoordinator(LoadAppearanceBoard loadAppearance)
    {
        _loadAppearance = loadAppearance;
        AppearanceSettingsChanged.Raised += OnPresentationChanged;
        CurrencySettingsChanged.Raised += OnPresentationChanged;
        UiLocaleChanged.Raised += OnPresentationChanged;
        InitialSetupChanged.Raised += OnPresentationChanged;
        CloudDataImported.Raised += OnPresentationChanged;
    }

    public event Action? RefreshRequested;

    public async Task PrimeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await _loadAppearance.ExecuteAsync(1, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// BeginInvokeOnMainThread runs subscribers on the main thread, and the code that raised the
    /// event does not wait for them.
    /// </summary>
    private void OnPresentationChanged(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() => RefreshRequested?.Invoke());
    }
}
