/*
 * Resolves the ledger's main user id by opening a read-only connection and handing it to
 * SqliteCurrentUser for the lookup.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Main-user id de la BD (SqliteCurrentUser).</summary>
public sealed class SqliteLedgerUserId(SqliteConnectionFactory factory) : ILedgerUserId
{
    private readonly SqliteConnectionFactory _factory = factory;

    public async Task<long> ResolveAsync(CancellationToken cancellationToken = default)
    {
        Microsoft.Data.Sqlite.SqliteConnection c = _factory.OpenReadOnly();
        try
        {
            return await SqliteCurrentUser.ResolveReadOnlyAsync(c, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            // Disposal sits in finally, so the connection is released even when the lookup throws
            // or is cancelled.
            if (c is not null)
                await c.DisposeAsync();
        }
    }
}
