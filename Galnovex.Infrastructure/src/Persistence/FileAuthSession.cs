using System.Text.Json;
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Signed-in user of this process; a remembered sign-in is kept as <c>auth\session.json</c> under
/// the app data root and also steers <see cref="SqliteCurrentUser"/> to that user.
/// </summary>
public sealed class FileAuthSession : IAuthSession
{
    private readonly IAppDataPaths _paths;
    private readonly object _gate = new();

    public FileAuthSession(IAppDataPaths paths) => _paths = paths;

    private string SessionPath => Path.Combine(_paths.RootDirectory, "auth", "session.json");

    /// <summary>Id of the signed-in user; null while nobody is signed in.</summary>
    public long? UserId { get; private set; }

    /// <summary>E-mail of the signed-in user; null while nobody is signed in.</summary>
    public string? Email { get; private set; }

    /// <summary>Signs the user in; with <paramref name="remember"/> the sign-in survives a restart.</summary>
    public void Bind(long userId, string email, string name, bool remember)
    {
        lock (_gate)
        {
            UserId = userId;
            Email = email;
            SqliteCurrentUser.SessionUserId = userId;
            if (remember)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SessionPath)!);
                File.WriteAllText(SessionPath, JsonSerializer.Serialize(new SessionDto
                {
                    UserId = userId,
                    Email = email,
                    Name = name,
                    BoundAtUtc = DateTimeOffset.UtcNow.ToString("O"),
                }));
            }
            else
            {
                DeleteFile();
            }
        }
    }

    /// <summary>Reads a remembered sign-in; true when one with a positive user id was found.</summary>
    public Task<bool> TryRestoreAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        lock (_gate)
        {
            if (UserId is > 0)
                return Task.FromResult(true);
            SessionDto? dto = null;
            try
            {
                if (File.Exists(SessionPath))
                    dto = JsonSerializer.Deserialize<SessionDto>(File.ReadAllText(SessionPath));
            }
            catch
            {
                // An unreadable session file counts as no session.
            }

            if (dto is not { UserId: > 0 })
                return Task.FromResult(false);
            UserId = dto.UserId;
            Email = dto.Email;
            SqliteCurrentUser.SessionUserId = dto.UserId;
            return Task.FromResult(true);
        }
    }

    /// <summary>Signs out: forgets the user in memory and deletes the session file.</summary>
    public Task ClearAsync(CancellationToken ct = default)
    {
        lock (_gate)
        {
            UserId = null;
            Email = null;
            SqliteCurrentUser.SessionUserId = null;
            DeleteFile();
        }

        return Task.CompletedTask;
    }

    private void DeleteFile()
    {
        try
        {
            if (File.Exists(SessionPath)) File.Delete(SessionPath);
        }
        catch
        {
            // best effort
        }
    }

    private sealed class SessionDto
    {
        public long UserId { get; set; }
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? BoundAtUtc { get; set; }
    }
}
