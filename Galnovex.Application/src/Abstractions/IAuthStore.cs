/*
 * Declares the local account operations behind sign-in and registration: checking whether any user
 * or a given email exists, finding a user by email or id (nullable), registering a user and
 * getting its id, verifying or resetting a password, recording the setup country and base
 * currency, and stamping the last login.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>Local user accounts: lookup, registration, passwords and initial setup.</summary>
public interface IAuthStore
{
    Task<bool> HasRegisteredUsersAsync(CancellationToken ct = default);
    Task<bool> EmailExistsAsync(string email, CancellationToken ct = default);
    Task<AuthUserRecord?> FindByEmailAsync(string email, CancellationToken ct = default);
    Task<AuthUserRecord?> FindByIdAsync(long userId, CancellationToken ct = default);
    Task<long> RegisterAsync(string name, string email, string password, CancellationToken ct = default);
    Task<bool> VerifyPasswordAsync(long userId, string password, CancellationToken ct = default);
    Task ResetPasswordAsync(long userId, string newPassword, CancellationToken ct = default);
    Task CompleteInitialSetupAsync(long userId, string countryCode, string baseCurrency, CancellationToken ct = default);
    Task TouchLastLoginAsync(long userId, CancellationToken ct = default);
}
