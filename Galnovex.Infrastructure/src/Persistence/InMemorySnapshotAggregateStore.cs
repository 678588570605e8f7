/*
 * Serves snapshot aggregates straight from the in-memory financial mutation store, wrapping its
 * synchronous result in an already completed task.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Entrega los agregados a partir del estado financiero en memoria.</summary>
public sealed class InMemorySnapshotAggregateStore : ISnapshotAggregateStore
{
    private readonly InMemoryFinancialMutationStore _memory;

    public InMemorySnapshotAggregateStore(InMemoryFinancialMutationStore memory)
    {
        _memory = memory;
    }

    /// <summary>
    /// The cancellation token is not used, because the aggregates are built before the task is
    /// returned.
    /// </summary>
    public Task<SnapshotAggregates> LoadAsync(long userId, CancellationToken cancellationToken = default) =>
        Task.FromResult(_memory.ToAggregates(userId));
}
