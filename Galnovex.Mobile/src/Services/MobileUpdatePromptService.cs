/*
 * Shows update results to the user. CheckAndPromptAsync asks IUpdateService for a result and
 * passes it to PresentAsync. PresentAsync shows a failed check, or the "no update" case, only when
 * the user started the check, and otherwise may show an install-or-later dialog. Installing goes
 * through IUpdateStoreNavigator, and declining calls DismissOptionalUpdateAsync. A static version
 * field behind a static lock is shared by all instances, so automatic checks prompt once per
 * version in each process.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Services;

/// <summary>Muestra aviso de actualización disponible.</summary>
public sealed class MobileUpdatePromptService
{
    /// <summary>
    /// Static, so every instance shares one gate and one remembered version.
    /// </summary>
    private static readonly Lock Gate = new();
    /// <summary>
    /// Last version a dialog was opened for, null until the first prompt; it is kept in memory
    /// only, so a new process starts empty.
    /// </summary>
    private static string? _promptedVersion;

    private readonly IUpdateService _updates;
    private readonly IUpdateStoreNavigator _navigator;

    public MobileUpdatePromptService(IUpdateService updates, IUpdateStoreNavigator navigator)
    {
        _updates = updates;
        _navigator = navigator;
    }

    public async Task CheckAndPromptAsync(bool userInitiated = false)
    {
        var result = await _updates.CheckForUpdatesAsync(userInitiated).ConfigureAwait(false);
        await PresentAsync(result, userInitiated).ConfigureAwait(false);
    }

    public async Task PresentAsync(AppUpdateCheckResult result, bool userInitiated = false)
    {
        // A failed check stays silent unless the user started it.
        if (!result.CheckSucceeded)
        {
            if (userInitiated)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                    Shell.Current.DisplayAlert("Actualizaciones", result.Message, "OK")).ConfigureAwait(false);
            }

            return;
        }

        if (!result.UpdateAvailable || result.Release is null)
        {
            if (userInitiated)
            {
                // Falls back to text showing the installed version when the service gives no
                // message, for example "Ya tienes la última versión (1.2.0).".
                var msg = string.IsNullOrWhiteSpace(result.Message)
                    ? $"Ya tienes la última versión ({result.CurrentVersion})."
                    : result.Message;

                await MainThread.InvokeOnMainThreadAsync(() =>
                    Shell.Current.DisplayAlert("Actualizaciones", msg, "OK")).ConfigureAwait(false);
            }

            return;
        }

        // A check started by the user skips ShouldPrompt and always reaches the dialog.
        if (!_updates.ShouldPrompt(result) && !userInitiated)
            return;

        lock (Gate)
        {
            // The version comparison ignores case, so "1.2.0-RC" and "1.2.0-rc" count as the same
            // version for automatic checks.
            if (!userInitiated && string.Equals(_promptedVersion, result.Release.Version, StringComparison.OrdinalIgnoreCase))
                return;

            // The version is recorded before the dialog opens, so an automatic check that runs at
            // the same time finds it and returns.
            _promptedVersion = result.Release.Version;
        }

        // The dialog and the steps after it run on the main thread, and ConfigureAwait(true)
        // inside keeps them there.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var release = result.Release!;
            // Each release note becomes a bulleted line, and an empty list uses generic text.
            var notes = release.ReleaseNotes.Count > 0
                ? string.Join("\n", release.ReleaseNotes.Select(n => "• " + n))
                : "Mejoras y correcciones generales.";

            var storeHint = OperatingSystem.IsAndroid() || OperatingSystem.IsIOS()
                ? "\n\nSe abrirá la tienda de aplicaciones para actualizar."
                : "";

            var message =
                $"Versión instalada: {result.CurrentVersion}\n" +
                $"Nueva versión: {release.Version}\n\n" +
                $"{notes}{storeHint}\n\nPuedes instalar ahora o más tarde.";

            var install = await Shell.Current.DisplayAlert(
                "Nueva actualización disponible",
                message,
                "Instalar ahora",
                "Más tarde").ConfigureAwait(true);

            // Only declining is reported to the update service; installing hands the release to
            // the navigator instead.
            if (install)
            {
                await OpenUpdateSafeAsync(release).ConfigureAwait(true);
            }
            else
            {
                await _updates.DismissOptionalUpdateAsync().ConfigureAwait(true);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Catches anything the navigator throws, including its invalid-URL errors, and shows the
    /// exception message in an alert instead of letting it leave the dialog callback.
    /// </summary>
    private async Task OpenUpdateSafeAsync(AppUpdateRelease release)
    {
        try
        {
            await _navigator.OpenUpdateAsync(release).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
                Shell.Current.DisplayAlert("No se pudo actualizar", ex.Message, "OK")).ConfigureAwait(false);
        }
    }
}
