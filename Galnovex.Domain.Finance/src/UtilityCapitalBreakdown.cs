/*
 * Splits a utility into registered capital, pending, fund-assigned, available and consumed
 * amounts, flooring each input at zero and rounding every figure to two decimals.
 */
namespace Galnovex.Domain.Finance;

/// <summary>
/// Separa servicio pendiente (registro bruto) de capital destinado a fondos y líquido.
/// </summary>
public static class UtilityCapitalBreakdown
{
    public static UtilityBreakdown Compute(
        decimal rawPending,
        decimal availableToAssign,
        decimal assignedToFunds)
    {
        var pending = SnapshotIdentity.Round2(Math.Max(0m, rawPending));
        var available = SnapshotIdentity.Round2(Math.Max(0m, availableToAssign));
        var assigned = SnapshotIdentity.Round2(Math.Max(0m, assignedToFunds));
        var capital = SnapshotIdentity.Round2(pending + assigned);
        // Amounts to pending minus available, floored at zero; e.g. pending 100, assigned 50,
        // available 30 gives capital 150 and 70 consumed by expenses.
        var unassigned = SnapshotIdentity.Round2(Math.Max(0m, capital - assigned - available));

        return new UtilityBreakdown(
            Registered: capital,
            RawPending: pending,
            AssignedToFunds: assigned,
            AvailableToAssign: available,
            ConsumedByExpenses: unassigned,
            Warning: false);
    }
}
