namespace Galnovex.Application.Abstractions;

/// <summary>The user's account: profile, preferences, sessions.</summary>
public interface IAccountStore
{
    Task<string> GetPreferredLocaleAsync(long userId = 1, CancellationToken ct = default);
}
