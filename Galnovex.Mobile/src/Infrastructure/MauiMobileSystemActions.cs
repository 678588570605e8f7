/*
 * Implements the shared system-actions abstraction on the default .NET MAUI clipboard and
 * launcher, and returns the platform tasks directly.
 */
namespace Galnovex.Mobile.Infrastructure;

/// <summary>.NET MAUI system actions (clipboard, launcher).</summary>
public sealed class MauiMobileSystemActions : Shared.Abstractions.IMobileSystemActions
{
    public Task CopyTextAsync(string text, CancellationToken cancellationToken = default) =>
        Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(text);

    /// <summary>
    /// A relative or malformed string makes the Uri constructor throw before anything is launched.
    /// </summary>
    public Task OpenUrlAsync(string url, CancellationToken cancellationToken = default) =>
        Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(url));
}
