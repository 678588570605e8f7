using System.Globalization;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Mirror de <c>GoalVaultShareEngine</c> de 1.x. Análogo a
/// <see cref="GoalFundShareRules"/> pero sobre el saldo de una bóveda.
/// Cada bóveda admite como máximo un 100% repartido entre sus objetivos.
///
/// La regla de tolerancia mínima viene de
/// <see cref="DistributionPercentageRules"/>: como ambos flujos pueden
/// abrirse en sesiones distintas, el redondeo y el mensaje de error se
/// definen UNA SOLA vez en la fuente única de verdad.
/// </summary>
public static class GoalVaultShareRules
{
    public const string OverAllocatedMessage =
        "El porcentaje asignado a los objetivos de esta bóveda no puede superar el 100%.";

    public const string MutualExclusivityMessage =
        "Un objetivo no puede asociarse a un fondo y una bóveda con porcentaje al mismo tiempo.";

    public static decimal RoundShare(decimal percentage)
    {
        return SnapshotIdentity.Round2(Math.Clamp(percentage, 0m, 100m));
    }

    public static decimal RoundTotal(IEnumerable<decimal> percentages)
    {
        return DistributionPercentageRules.RoundTotal(percentages);
    }

    public static decimal ComputeAllocatedAmount(decimal vaultBalance, decimal sharePercent)
    {
        var normalizedBalance = Math.Max(0m, vaultBalance);
        return SnapshotIdentity.Round2(normalizedBalance * (RoundShare(sharePercent) / 100m));
    }

    public static string? ValidateVaultShareTotal(decimal totalAllocatedPercent)
    {
        totalAllocatedPercent = RoundTotal(new[] { totalAllocatedPercent });
        if (totalAllocatedPercent - 100m > DistributionPercentageRules.SumTolerance)
        {
            return OverAllocatedMessage;
        }

        return null;
    }

    public static string FormatShare(decimal pct)
    {
        return pct.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',') + "%";
    }
}
