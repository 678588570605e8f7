using System.Globalization;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Mirror de <c>GoalFundShareEngine</c> de 1.x. Centraliza:
/// <list type="bullet">
///   <item><description>redondeo a 2 decimales para los porcentajes,</description></item>
///   <item><description>cálculo del monto asignado a un objetivo según el
///   saldo del fondo y su porcentaje,</description></item>
///   <item><description>validación de la suma total por fondo (≤ 100%).</description></item>
/// </list>
/// No depende de SQLite ni de EF Core. Cualquier status del objetivo
/// (incluso <c>paused</c> y <c>completed</c>) cuenta para la regla del 100%
/// y para el cálculo de allocated (paridad con 2.0).
///
/// La regla de tolerancia mínima y la paleta de UI viven en
/// <see cref="DistributionPercentageRules"/>: este método delega su
/// redondeo a la fuente única de verdad para alinear la máquina de
/// estados de los cuatro sitios que usan distribución.
/// </summary>
public static class GoalFundShareRules
{
    public const string OverAllocatedMessage =
        "El porcentaje asignado a los objetivos de este fondo no puede superar el 100%.";

    public static decimal RoundShare(decimal percentage)
    {
        // The value is clamped to 0..100 before rounding, so 120 gives 100 and -5 gives 0.
        return SnapshotIdentity.Round2(Math.Clamp(percentage, 0m, 100m));
    }

    public static decimal RoundTotal(IEnumerable<decimal> percentages)
    {
        return DistributionPercentageRules.RoundTotal(percentages);
    }

    public static decimal ComputeAllocatedAmount(decimal fundBalance, decimal sharePercent)
    {
        // A negative balance counts as 0, so the allocated amount is never negative; 250 at 40%
        // gives 100.
        var normalizedBalance = Math.Max(0m, fundBalance);
        return SnapshotIdentity.Round2(normalizedBalance * (RoundShare(sharePercent) / 100m));
    }

    public static string? ValidateFundShareTotal(decimal totalAllocatedPercent)
    {
        // This rounds to 2 decimals through the shared rule; 100.004 becomes 100 and passes.
        totalAllocatedPercent = RoundTotal(new[] { totalAllocatedPercent });
        // Up to 100.01 is allowed; 100.02 returns the message.
        if (totalAllocatedPercent - 100m > DistributionPercentageRules.SumTolerance)
        {
            return OverAllocatedMessage;
        }

        return null;
    }

    /// <summary>
    /// Mirror de <c>DistributionPercentages.formatPercent</c>: muestra el
    /// porcentaje en formato "X XX%" con coma como separador decimal
    /// (consistente con el resto de la UI en español).
    /// </summary>
    public static string FormatShare(decimal pct)
    {
        // Unlike DistributionPercentageRules.FormatPercent, this adds no space before "%"; 12.5
        // gives "12,5%".
        return pct.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',') + "%";
    }
}
