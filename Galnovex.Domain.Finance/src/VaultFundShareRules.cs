/*
 * Computes a fund's cash share of a vault balance from a percentage clamped to 0–100 and rounded
 * to two decimals, rejects combined shares above 100%, and formats shares with a comma decimal
 * separator.
 */
using System.Globalization;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Cuota en efectivo de cada fondo sobre el saldo de la bóveda (ledger).
/// Es independiente del % de distribución de utilidades.
/// </summary>
public static class VaultFundShareRules
{
    public const string OverAllocatedMessage =
        "El porcentaje reservado en bóvedas para este fondo no puede superar el 100%.";

    public static decimal RoundShare(decimal percentage)
    {
        return SnapshotIdentity.Round2(Math.Clamp(percentage, 0m, 100m));
    }

    public static decimal RoundTotal(IEnumerable<decimal> percentages)
    {
        return DistributionPercentageRules.RoundTotal(percentages);
    }

    public static decimal ComputeReservedAmount(decimal fundBalance, decimal sharePercent)
    {
        var balance = Math.Max(0m, fundBalance);
        var share = RoundShare(sharePercent);
        // Example: balance 250 at 12.5% reserves 31.25; a negative balance counts as zero.
        return SnapshotIdentity.Round2(balance * (share / 100m));
    }

    public static string? ValidateFundShareTotal(decimal totalAllocatedPercent)
    {
        var total = RoundTotal([totalAllocatedPercent]);
        // Tolerates 0.01 over 100 after RoundTotal, so 100.01 passes and 100.02 returns the
        // message.
        if (total - 100m > 0.01m)
            return OverAllocatedMessage;
        return null;
    }

    public static string FormatShare(decimal pct)
        => $"{pct.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',')}%";
}
