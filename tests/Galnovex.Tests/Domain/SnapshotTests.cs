/*
 * Tests for the financial snapshot. SnapshotIdentity checks that the capital parts still add up
 * when free capital goes negative, and reports the surplus that clamping it at zero would invent.
 * SnapshotAssembler derives the displayed figures from raw aggregates. PendingUtilityAllocator
 * hands out pending utility in item order, limited by each project's cap and by the capital that
 * is left.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Tests.Domain;

public sealed class SnapshotTests
{
    [Fact]
    public void Identity_reports_the_phantom_surplus_of_an_over_allocation()
    {
        // 100 − 80 − 30 − 10 = −20 of free capital. Clamping it to 0 makes the parts sum to 80 +
        // 30 + 10 = 120, which is 20 more than the 100 that exists.
        var id = SnapshotIdentity.Compute(100m, 80m, 30m, 10m);

        Assert.Equal(-20m, id.FreeCapitalSigned);
        Assert.Equal(0m, id.AvailableCapital);
        Assert.Equal(120m, id.PartsSumIfClamped);
        Assert.Equal(20m, id.PhantomSurplusIfClamped);
        Assert.True(id.Balanced);
        Assert.True(id.OverAllocated);
        Assert.Equal("clamp_available→exceso_fantasma via reservas_y_fondos+compromisos", id.DuplicatingComponent);
        // With 20 instead of 80, free capital is 40 and non-negative, so no component is named.
        Assert.Null(SnapshotIdentity.Compute(100m, 20m, 30m, 10m).DuplicatingComponent);
    }

    [Fact]
    public void Assembler_derives_the_snapshot_from_aggregates()
    {
        // The fourteen positional aggregates feed the assembler, and IsConsistent confirms that
        // the derived figures agree.
        var aggregates = new SnapshotAggregates(Guid.Empty, 1000m, 200m, 300m, 150m, 100m, 700m, 400m, 5000m, 6000m, 1000m, 2, 1, 400m);
        var s = SnapshotAssembler.Assemble(aggregates);

        Assert.Equal(800m, s.GrossLiquidity);
        Assert.Equal(500m, s.OperationalCash);
        Assert.Equal(350m, s.FreeMoney);
        Assert.Equal(250m, s.AvailableCapital);
        Assert.Equal(250m, s.PendingUtility);
        Assert.Equal(700m, s.RegisteredUtility);
        Assert.Equal(37.5m, s.VaultCompletion);
        Assert.True(s.IsConsistent);
    }

    [Fact]
    public void Pending_utility_is_capped_by_project_and_by_capital_in_order()
    {
        var items = new[]
        {
            new PendingUtilityAllocator.Item(1, 60m, 7),
            new PendingUtilityAllocator.Item(2, 50m, 7),
            new PendingUtilityAllocator.Item(3, 70m, null),
        };
        // Capital is 100 and project 7 may take at most 80.
        var result = PendingUtilityAllocator.Allocate(items, 100m, new Dictionary<long, decimal> { [7] = 80m });

        // Item 1 takes 60, leaving 40 of capital and 20 in project 7. Item 2 is held to that
        // project's 20, leaving 20 of capital. Item 3 has no project and is held to those last 20.
        Assert.Equal(60m, result[1]);
        Assert.Equal(20m, result[2]);
        Assert.Equal(20m, result[3]);
    }
}
