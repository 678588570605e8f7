namespace Galnovex.Application.Abstractions;

/// <summary>Per-user UI preferences stored by key.</summary>
public interface IUiPreferencesStore
{
    Task<string?> GetAsync(long userId, string key, CancellationToken ct = default);
    Task SetAsync(long userId, string key, string value, CancellationToken ct = default);
}
