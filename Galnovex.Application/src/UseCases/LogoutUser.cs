using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Cierra la sesión local. No toca datos de BD.
/// </summary>
public sealed class LogoutUser
{
    private readonly IAuthSession _session;

    public LogoutUser(IAuthSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Only the session is cleared; stored data is left untouched.
    /// </summary>
    public Task ExecuteAsync(CancellationToken ct = default) => _session.ClearAsync(ct);
}
