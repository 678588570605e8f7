/*
 * Declares the account operations behind the account pages: loading the account board for a tab,
 * saving profile and preferences, changing the password and deleting the account (each takes the
 * current password), ending other sessions, exporting the user's data as a JSON string, and
 * reading the shell header user and the preferred locale.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>The user's account: profile, preferences, sessions.</summary>
public interface IAccountStore
{
    /// <summary>
    /// Defaults load user 1 on the "profile" tab, with no current session id.
    /// </summary>
    Task<AccountBoardReadModel> LoadAsync(long userId = 1, string tab = "profile", string? currentSessionId = null, CancellationToken ct = default);
    Task SaveProfileAsync(long userId, AccountProfileWriteData data, CancellationToken ct = default);
    Task SavePreferencesAsync(long userId, AccountPreferencesWriteData data, CancellationToken ct = default);
    Task ChangePasswordAsync(long userId, string currentPassword, string newPassword, CancellationToken ct = default);
    Task LogoutOtherSessionsAsync(long userId, string? currentSessionId, CancellationToken ct = default);
    Task<string> ExportDataJsonAsync(long userId, CancellationToken ct = default);
    Task DeleteAccountAsync(long userId, string password, CancellationToken ct = default);
    Task<(string Name, string Role, string Initials, string Email)> GetShellUserAsync(long userId = 1, CancellationToken ct = default);
    Task<string> GetPreferredLocaleAsync(long userId = 1, CancellationToken ct = default);
}
