using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Retirar o devolver reserva de un bolsillo.</summary>
public sealed class RecordMoneyVaultMovement
{
    /// <summary>
    /// The release flag maps true to Release and false to Withdrawal; there is no third kind
    /// reachable from here.
    /// </summary>
    private readonly IFinancialEngine _engine;

    /// <summary>Construye el caso de uso.</summary>
    public RecordMoneyVaultMovement(IFinancialEngine engine) => _engine = engine;

    /// <summary>Registra movimiento respaldado.</summary>
    public Task ExecuteAsync(
        long vaultId,
        bool release,
        decimal amount,
        string description,
        CancellationToken ct = default)
        => _engine.RecordVaultMovementAsync(
            vaultId,
            release ? VaultMovementKind.Release : VaultMovementKind.Withdrawal,
            amount,
            description,
            ct);
}
