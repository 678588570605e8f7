/*
 * Asks the user for the recovery key during QR device linking, through a text prompt on the first
 * window's page. The prompt is shown on the main thread. With no window page it returns null
 * without asking.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Infrastructure;

/// <summary>Pide la clave RECOVERY_KEY de Desktop durante vinculación por QR.</summary>
public sealed class MobileCloudSyncRecoveryKeyPrompt : ICloudSyncRecoveryKeyPrompt
{
    public async Task<string?> RequestRecoveryKeyAsync(long userId, CancellationToken ct = default)
    {
        var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page is null)
            return null;

        string? entered = null;
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            entered = await page.DisplayPromptAsync(
                "Clave de recuperación",
                "Tu copia en Google Drive está cifrada con la Clave FNTY de Desktop. Pégala aquí una sola vez (ej. FNTY-QVVQ-…). Si regeneraste el QR desde Desktop actualizado, esto no debería volver a aparecer.",
                accept: "Continuar",
                cancel: "Cancelar",
                maxLength: 80,
                keyboard: Keyboard.Text,
                initialValue: "").ConfigureAwait(true);
        }).ConfigureAwait(true);

        // Cancel gives null from the prompt, and blank input is also treated as no key; anything
        // else is trimmed.
        return string.IsNullOrWhiteSpace(entered) ? null : entered.Trim();
    }
}
