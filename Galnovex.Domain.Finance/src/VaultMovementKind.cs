namespace Galnovex.Domain.Finance;

/// <summary>
/// As operações de cofre que movem dinheiro. Todas exigem contexto de vault.
/// </summary>
public enum VaultMovementKind
{
    /// <summary>
    /// The numeric values are explicit, so reordering the members does not change stored or
    /// serialized values.
    /// </summary>
    Deposit = 0,
    Withdrawal = 1,
    /// <summary>Transferência entre cofres (ou entre cofres diferentes) em duas pontas emparelhadas.</summary>
    Transfer = 2,
    Adjustment = 3,
    /// <summary>Devuelve al saldo libre lo reservado en el cofre.</summary>
    Release = 4
}
