namespace Galnovex.Application.Abstractions;

/// <summary>The signed-in user of this app instance, restorable across launches.</summary>
public interface IAuthSession
{
    long? UserId { get; }
    string? Email { get; }
    void Bind(long userId, string email, string name, bool remember);
    Task<bool> TryRestoreAsync(CancellationToken ct = default);
    Task ClearAsync(CancellationToken ct = default);
}
