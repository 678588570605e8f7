namespace Galnovex.Domain.Finance;

/// <summary>
/// Resultado do identity check que o <c>ComputeUseCase</c> popula em
/// <c>balance_snapshots_v2</c>.
/// Toda a fórmula vive em <see cref="SnapshotIdentity"/>; esta classe é só
/// empacotamento de output.
/// </summary>
public sealed record SnapshotIdentityResult(
    decimal Gross,
    decimal FreeCapitalSigned,
    decimal FreeBeforeCommitments,
    decimal AvailableCapital,
    decimal AssignedCapital,
    decimal ReservedInVaults,
    decimal CommittedObligations,
    decimal PartsSum,
    decimal PartsSumIfClamped,
    decimal PhantomSurplusIfClamped,
    decimal Difference,
    bool Balanced,
    bool OverAllocated,
    string? DuplicatingComponent,
    string Formula);
