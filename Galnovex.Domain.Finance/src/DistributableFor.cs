/*
 * Clamps the pending amount and the available capital at zero and distributes the smaller of the
 * two. The rest of the pending amount is reported as unmatched and flagged when it exceeds 0.009.
 * For example, 120 pending with 80 of capital gives 80 distributed and 40 unmatched.
 */
namespace Galnovex.Domain.Finance;

public static class DistributableFor
{
    public static DistributableAmount Compute(decimal rawPending, decimal availableCapital)
    {
        var rawPendingRounded = SnapshotIdentity.Round2(Math.Max(0, rawPending));
        var availableCapitalRounded = SnapshotIdentity.Round2(Math.Max(0, availableCapital));
        var distributable = SnapshotIdentity.Round2(Math.Max(0, Math.Min(rawPendingRounded, availableCapitalRounded)));
        var unmatched = SnapshotIdentity.Round2(Math.Max(0, rawPendingRounded - distributable));
        var hasDifference = unmatched > 0.009m;

        return new DistributableAmount(
            rawPendingRounded,
            distributable,
            unmatched,
            availableCapitalRounded,
            hasDifference
        );
    }
}
