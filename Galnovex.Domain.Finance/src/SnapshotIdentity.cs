namespace Galnovex.Domain.Finance;

/// <summary>
/// Identidad central de liquidez (Liquidez = Libre + Fondos + Comprometido + Reservado).
/// Se expone el Libre firmado junto a su versión acotada a 0, para detectar la
/// sobreasignación de origen que se colapsa al floorear el componente negativo.
/// </summary>
public static class SnapshotIdentity
{
    /// <summary>Tolerancia máxima al verificar Liquidez = Libre + Fondos + Comprometido + Reservado.</summary>
    public const decimal IdentityTolerance = 0.005m;

    public const string Formula = "Liquidez = Libre(signo) + Fondos + Comprometido + Reservado";

    /// <summary>
    /// Computa la identidad con entradas redondeadas a 2 decimales y Libre firmado.
    /// <see cref="SnapshotIdentityResult.Difference"/> (= PartsSum - Gross) es 0 por
    /// construcción; <see cref="SnapshotIdentityResult.PhantomSurplusIfClamped"/> es >0 solo cuando
    /// el floor del Libre oculta una sobreasignación.
    /// </summary>
    public static SnapshotIdentityResult Compute(
        decimal grossLiquidity,
        decimal assignedCapital,
        decimal reservedInVaults,
        decimal committedObligations)
    {
        // Inputs are rounded first so every later sum and difference stays at two decimals.
        var gross = Round2(grossLiquidity);
        var assigned = Round2(assignedCapital);
        var reserved = Round2(reservedInVaults);
        var committed = Round2(committedObligations);

        // This free money leaves out committed obligations and is floored at 0, so it can differ
        // from AvailableSigned even when that value is positive.
        var available = Round2(Math.Max(0m, gross - assigned - reserved));
        var availableSigned = Round2(gross - assigned - reserved - committed);
        var availableNoFloor = Round2(Math.Max(0m, availableSigned));

        // Because the inputs are already at two decimals, this sum gives back gross exactly, so
        // IdentityDelta is 0 by construction.
        var identityRhs = Round2(availableSigned + assigned + reserved + committed);
        var identityDelta = Round2(identityRhs - gross);
        var identityHolds = Math.Abs(identityDelta) <= IdentityTolerance;

        var reconstructed = Round2(availableNoFloor + assigned + reserved + committed);
        // Flooring hides exactly the negative part of the signed free money, so this equals max(0,
        // -AvailableSigned). For example, gross 100, assigned 80, reserved 30 and committed 10
        // give signed -20, no-floor 0, reconstructed 120 and phantom 20.
        var phantomOwnComponent = Round2(Math.Max(0m, reconstructed - gross));

        // Values within the tolerance of zero do not count as over-allocation.
        var overAllocated = availableSigned < -IdentityTolerance;
        var overAllocationSource = DetectOverAllocationSource(gross, assigned, reserved, committed, availableSigned, phantomOwnComponent);

        return new SnapshotIdentityResult(
            Gross: gross,
            FreeCapitalSigned: availableSigned,
            FreeBeforeCommitments: available,
            AvailableCapital: availableNoFloor,
            AssignedCapital: assigned,
            ReservedInVaults: reserved,
            CommittedObligations: committed,
            PartsSum: identityRhs,
            PartsSumIfClamped: reconstructed,
            PhantomSurplusIfClamped: phantomOwnComponent,
            Difference: identityDelta,
            Balanced: identityHolds,
            OverAllocated: overAllocated,
            DuplicatingComponent: overAllocationSource,
            Formula: Formula
        );
    }

    private static string? DetectOverAllocationSource(
        decimal gross,
        decimal assigned,
        decimal reserved,
        decimal committed,
        decimal availableSigned,
        decimal phantomOwnComponent)
    {
        // Si no hay phantom y no hay over-alloc, no hay nada que marcar.
        if (phantomOwnComponent <= IdentityTolerance && availableSigned >= -IdentityTolerance)
            return null;

        // Caso primario: el floor a 0 del Libre ocultó un exceso negativo que SÍ se reflejó
        // en los componentes posteriores (gasto por encima del bruto).
        if (phantomOwnComponent > IdentityTolerance)
        {
            // Several labels can apply at once; they are joined with "+" in the order they are
            // checked.
            var sources = new List<string>();
            if (assigned + reserved > gross + IdentityTolerance) sources.Add("reservas_y_fondos");
            if (committed > Math.Max(0m, gross - assigned - reserved) + IdentityTolerance) sources.Add("compromisos");
            if (reserved > gross + IdentityTolerance) sources.Add("bóvedas");
            if (assigned > gross + IdentityTolerance) sources.Add("fondos");

            // If no single bucket exceeds its limit, the label names the clamped free money
            // itself.
            var detail = sources.Count == 0 ? "capital_libre_floored" : string.Join("+", sources);
            return $"clamp_available→exceso_fantasma via {detail}";
        }

        // Over-alloc simple sin exceso fantasma.
        if (reserved > gross + IdentityTolerance) return "bóvedas";
        if (assigned + reserved > gross + IdentityTolerance) return "fondos+bóvedas";
        if (committed > Math.Max(0m, gross - assigned - reserved) + IdentityTolerance) return "compromisos";
        return "sobreasignación";
    }

    /// <summary>
    /// Midpoints round away from zero: 0.125 becomes 0.13 and -0.125 becomes -0.13.
    /// </summary>
    public static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
