namespace Galnovex.Domain.Finance;

/// <summary>
/// Resuelve el saldo reservado para fondos, preservando la invariante de bóvedas del usuario.
/// </summary>
public static class VaultReservedBalanceRules
{
    /// <summary>
    /// Si hay asignaciones por fondo (% de bóveda), reservado = suma de cuotas proyectadas.
    /// Si no hay ninguna cuota, reservado = saldo ledger de fondos.
    /// </summary>
    public static decimal ResolveVaultReserved(decimal ledger, decimal projected, bool hasFundAllocations)
        => hasFundAllocations
            ? SnapshotIdentity.Round2(Math.Max(0m, projected))
            : SnapshotIdentity.Round2(Math.Max(0m, ledger));

    /// <summary>
    /// Only the total is rounded, so per-vault values add at full precision.
    /// </summary>
    public static decimal SumUserReserved(IEnumerable<decimal> perVault)
        => SnapshotIdentity.Round2(perVault.Sum());
}
