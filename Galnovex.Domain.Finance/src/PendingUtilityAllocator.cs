/*
 * Computes how much of each tick's pending amount gets funded, in two passes over shared
 * per-project residuals. The first pass clamps each tick's rounded pending value to what its
 * project still has left and deducts it. The second pass hands out capital in list order until it
 * runs out.
 */
using System;
using System.Collections.Generic;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Resolves the concrete utility-tagged Free component per chronological tick: each tick is
/// first capped by its project's assignable residual, then funded from the available
/// capital in chronological order.
/// </summary>
public static class PendingUtilityAllocator
{
    public static IReadOnlyDictionary<long, decimal> Allocate(
        IReadOnlyList<Item> chronological,
        decimal availableCapital,
        IReadOnlyDictionary<long, decimal> projectAssignable)
    {
        var residual = new Dictionary<long, decimal>();
        foreach (var (projectId, assignable) in projectAssignable)
        {
            residual[projectId] = SnapshotIdentity.Round2(Math.Max(0m, assignable));
        }

        var agents = new List<(long TickId, decimal Target)>(chronological.Count);
        foreach (var item in chronological)
        {
            var raw = SnapshotIdentity.Round2(Math.Max(0m, item.RawPending));
            var target = raw;
            // Ticks with no project, or with a project missing from the map, keep their full raw
            // target. For example, raw 50 against residual 30 gives target 30 and leaves residual
            // 0.
            if (item.ProjectId is { } pid && residual.TryGetValue(pid, out var r))
            {
                target = SnapshotIdentity.Round2(Math.Min(raw, r));
                residual[pid] = SnapshotIdentity.Round2(Math.Max(0m, r - target));
            }

            agents.Add((item.Id, target));
        }

        var remainingCapital = SnapshotIdentity.Round2(Math.Max(0m, availableCapital));
        var result = new Dictionary<long, decimal>(agents.Count);
        foreach (var (id, target) in agents)
        {
            // Later ticks receive zero once capital is spent, so input order decides which ticks
            // are funded.
            var allocated = SnapshotIdentity.Round2(Math.Min(target, remainingCapital));
            remainingCapital = SnapshotIdentity.Round2(Math.Max(0m, remainingCapital - allocated));
            result[id] = allocated;
        }

        return result;
    }

    public readonly record struct Item(long Id, decimal RawPending, long? ProjectId);
}
