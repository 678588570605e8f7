/*
 * Provides the settings readiness panel from the SQLite database. A missing database file, or any
 * exception while opening, resolving the current user or reading, yields the empty panel, and a
 * failure is logged as a warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteInitialSetupReadinessStore : IInitialSetupReadinessStore
{
    private readonly SqliteConnectionFactory _factory;
    private readonly ILogger<SqliteInitialSetupReadinessStore> _logger;

    public SqliteInitialSetupReadinessStore(
        SqliteConnectionFactory factory,
        ILogger<SqliteInitialSetupReadinessStore> logger)
    {
        _factory = factory;
        _logger = logger;
    }

    public async Task<SettingsReadinessPanel> LoadAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        if (!_factory.DatabaseExists)
            return InitialSetupReadinessReader.EmptyPanel();

        try
        {
            // Opened read-only and disposed when the try block exits, including on exceptions.
            await using var c = _factory.OpenReadOnly();
            // The readiness reader receives the user id resolved from the database.
            var resolvedUserId = await SqliteCurrentUser.ResolveReadOnlyAsync(c, cancellationToken)
                .ConfigureAwait(false);
            return await InitialSetupReadinessReader.LoadAsync(c, resolvedUserId, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every exception type is caught, so callers get the same empty panel as for a missing
            // database and can tell the two apart only through this log entry.
            _logger.LogWarning(ex, "Initial setup readiness load failed");
            return InitialSetupReadinessReader.EmptyPanel();
        }
    }
}
