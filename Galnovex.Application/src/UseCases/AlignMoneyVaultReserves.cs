using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Alinea bolsillos finance con reservas operativas.</summary>
public sealed class AlignMoneyVaultReserves
{
    /// <summary>
    /// Defaults to userId 1 when none is given, unlike the vault board, which resolves the ledger
    /// user for zero.
    /// </summary>
    private readonly IFinancialEngine _engine;

    /// <summary>Construye el caso de uso.</summary>
    public AlignMoneyVaultReserves(IFinancialEngine engine) => _engine = engine;

    /// <summary>Ejecuta la operación.</summary>
    public Task ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _engine.RebuildVaultReservesAsync(userId, ct);
}
