using System.Globalization;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Mirror de <c>DistributionPercentages</c> + <c>distributionTotalStatus</c> en
/// <c>App.razor</c> (2.0:419-509 y 4023-4043). Fuente única de:
/// <list type="bullet">
///   <item><description>cálculo del total redondeado a 2 decimales</description></item>
///   <item><description>clasificación zero / partial / complete / over</description></item>
///   <item><description>validaciones de guardado (partial NO bloquea; over bloquea; zero on save bloquea)</description></item>
///   <item><description>paleta por estado y mensajes al usuario</description></item>
///   <item><description>reparto restante en partes iguales (split)</description></item>
/// </list>
/// No contiene estado ni acceso a datos.
/// </summary>
public static class DistributionPercentageRules
{
    /// <summary>
    /// Upper bound for a full distribution; every status check measures the rounded total against
    /// this value.
    /// </summary>
    public const decimal MaxTotal = 100m;

    /// <summary>Tolerancia mínima sobre el 100% (0,01).</summary>
    public const decimal SumTolerance = 0.01m;

    /// <summary>Umbral para considerar "total cero" (&lt;= 0,009).</summary>
    public const decimal ZeroTolerance = 0.009m;

    /// <summary>Suma redondeada a 2 decimales.</summary>
    public static decimal RoundTotal(IEnumerable<decimal> percentages)
    {
        // The sum is rounded once at the end, not per item, so 33.333 + 33.333 + 33.334 gives
        // exactly 100.
        return SnapshotIdentity.Round2(percentages.Sum());
    }

    /// <summary>
    /// Evaluación completa del total. Replica
    /// <c>DistributionPercentages.distributionTotalStatus</c> de 2.0.
    /// </summary>
    public static DistributionTotalEvaluation Evaluate(decimal total)
    {
        // Rounding first makes callers that pass an unrounded sum land in the same bucket as
        // RoundTotal would give.
        total = SnapshotIdentity.Round2(total);

        // Checked first, so a zero or negative total is Zero, never Partial; Remaining is then the
        // full 100.
        if (total <= ZeroTolerance)
        {
            return new DistributionTotalEvaluation(
                total,
                DistributionTotalStatus.Zero,
                Remaining: MaxTotal,
                Excess: 0m);
        }

        // Anything up to 100.01 is not Over; 100.02 is Over with Excess 0.02.
        if (total - MaxTotal > SumTolerance)
        {
            return new DistributionTotalEvaluation(
                total,
                DistributionTotalStatus.Over,
                Remaining: 0m,
                Excess: SnapshotIdentity.Round2(total - MaxTotal));
        }

        // Reached only at 100 ± 0.01, so 99.99 and 100.01 both count as Complete.
        if (Math.Abs(total - MaxTotal) <= SumTolerance)
        {
            return new DistributionTotalEvaluation(
                total,
                DistributionTotalStatus.Complete,
                Remaining: 0m,
                Excess: 0m);
        }

        // What is left lies between 0.01 and 99.98; for example 60 gives Remaining 40.
        return new DistributionTotalEvaluation(
            total,
            DistributionTotalStatus.Partial,
            Remaining: SnapshotIdentity.Round2(MaxTotal - total),
            Excess: 0m);
    }

    /// <summary>
    /// Mirror de <c>DistributionPercentages.validatePercentage</c>
    /// (2.0:436-445). Lanza cuando el porcentaje está fuera de [0, 100].
    /// </summary>
    public static void ValidatePercentage(decimal percentage)
    {
        // Both bounds are inclusive: 0 and 100 pass, while -0.01 and 100.01 throw.
        if (percentage < 0m || percentage > MaxTotal)
        {
            throw new InvalidOperationException("El porcentaje debe estar entre 0 y 100.");
        }
    }

    /// <summary>
    /// Mirror de <c>DistributionPercentages.ensureAssignmentTotal</c>
    /// (2.0:447-465). Bloquea cualquier total "no válido + último paso" —
    /// i.e. cero o sobre 100%.
    /// </summary>
    public static void EnsureAssignmentTotal(decimal total)
    {
        // Unlike Evaluate, this compares the raw total without rounding, so 0.009 blocks but
        // 0.0091 passes.
        if (total <= ZeroTolerance)
        {
            throw new InvalidOperationException(
                "Debes asignar al menos un fondo con porcentaje mayor a cero.");
        }

        // A partial total such as 60 passes here; only zero and over 100.01 throw.
        if (total - MaxTotal > SumTolerance)
        {
            throw new InvalidOperationException(
                "La suma de porcentajes no puede superar el 100%.");
        }
    }

    /// <summary>
    /// Mirror de <c>DistributionPercentages.ensureTemplateSave</c>
    /// (2.0:467-480). Bloquea si el total &gt; 100% — preserva el contrato
    /// de 2.0 que permitía guardar plantillas de distribución parcial.
    /// </summary>
    public static void EnsureTemplateSave(decimal total)
    {
        // Only an over-100 total blocks saving, so a zero or partial template can still be saved.
        if (total - MaxTotal > SumTolerance)
        {
            throw new InvalidOperationException(
                "La suma de porcentajes de la plantilla no puede superar el 100%. " +
                "Total asignado: " + FormatPercent(total) + ".");
        }
    }

    /// <summary>
    /// Mirror de <c>DistributionPercentages.validateOnboardingTemplateExact</c>
    /// (2.0:484-492). En el onboarding no se permite parcial ni zero.
    /// </summary>
    public static string? ValidateOnboardingTemplateExact(decimal total)
    {
        // The only one of these checks that rejects a partial total: it needs 99.99 to 100.01, so
        // zero and 60 both return the message.
        if (Math.Abs(total - MaxTotal) > SumTolerance)
        {
            return "La distribución debe sumar exactamente 100%. Ahora: " +
                   FormatPercentPlain(total) + ".";
        }

        return null;
    }

    /// <summary>
    /// Mirror de <c>distributionCanSave</c> (2.0:499-501). En modo aviso
    /// el guardado parcial está permitido; sólo se bloquea cuando total &gt; 100%.
    /// </summary>
    public static bool CanSaveTemplate(decimal total)
    {
        // Zero, Partial and Complete can all be saved.
        return Evaluate(total).Status != DistributionTotalStatus.Over;
    }

    /// <summary>Mirror de <c>distributionCanContinueOnboarding</c>.</summary>
    public static bool CanConfirmAssignment(decimal total)
    {
        var status = Evaluate(total).Status;
        // Zero is rejected here as well as Over, matching EnsureAssignmentTotal.
        return status is DistributionTotalStatus.Partial or DistributionTotalStatus.Complete;
    }

    /// <summary>
    /// Mirror de <c>distributionFormatPercent</c> (2.0:503-506).
    /// Devuelve "X XX %" con coma como separador decimal (formato
    /// español, consistente con el resto de la UI).
    /// </summary>
    public static string FormatPercent(decimal pct)
    {
        // Formatting uses the invariant culture and then swaps the point for a comma, so the
        // output does not depend on the thread culture; 12.5 gives "12,5 %".
        return pct.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',') + " %";
    }

    /// <summary>Mirror de <c>distributionFormatPercentPlain</c>.</summary>
    public static string FormatPercentPlain(decimal pct)
    {
        return pct.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',');
    }

    /// <summary>
    /// Mirror de <c>distributionTotalAssignedMessage</c> (2.0:4004-4009).
    /// Variante neutra "Total asignado X %" — se mantiene por compat.
    /// </summary>
    public static string GetTotalAssignedLabel(decimal total)
    {
        return "Total asignado " + FormatPercent(total);
    }

    /// <summary>
    /// Mirror de <c>distributionTotalProgressLead</c> (2e mitad de
    /// <c>distributionTotalHeadline</c>; 2.0:4014-4021).
    /// </summary>
    public static string GetHeadline(DistributionTotalEvaluation eval)
    {
        // Over and Zero share the neutral label; only Complete gets its own text.
        return eval.Status switch
        {
            DistributionTotalStatus.Complete => "🟢 Distribución completa.",
            DistributionTotalStatus.Partial => FormatPercent(eval.Total),
            DistributionTotalStatus.Over => GetTotalAssignedLabel(eval.Total),
            _ => GetTotalAssignedLabel(eval.Total),
        };
    }

    /// <summary>Mirror de <c>distributionTotalDetailMessage</c> (2.0:4011-4036).</summary>
    public static string GetDetailMessage(DistributionTotalEvaluation eval)
    {
        return eval.Status switch
        {
            DistributionTotalStatus.Over =>
                "Supera el máximo permitido. Reduce un " + FormatPercentPlain(eval.Excess) +
                "% para continuar.",
            DistributionTotalStatus.Partial =>
                "Faltan " + FormatPercentPlain(eval.Remaining) + "% por asignar.",
            DistributionTotalStatus.Complete =>
                "Distribución correcta.",
            DistributionTotalStatus.Zero =>
                "Asigna un porcentaje mayor a cero.",
            _ => "",
        };
    }

    /// <summary>
    /// Mirror de <c>distributionPartialSaveWarning</c> (2.0:4038-4043).
    /// </summary>
    public static string GetPartialSaveWarning(decimal total)
    {
        // The input is evaluated again so that unrounded totals classify the same way as in
        // Evaluate.
        var eval = Evaluate(total);
        if (eval.Status != DistributionTotalStatus.Partial)
        {
            return "";
        }

        return $"Has asignado solamente el {FormatPercentPlain(eval.Total)}%. " +
               $"El {FormatPercentPlain(eval.Remaining)}% restante permanecerá sin distribuir " +
               "hasta que completes la configuración.";
    }

    /// <summary>Tooltip restrictivo del botón "Guardar plantilla" (2.0:499-501).</summary>
    public static string GetSaveBlockedTooltip()
    {
        return "La distribución supera el 100%. No es posible guardar.";
    }

    /// <summary>Tooltip restrictivo del botón "Confirmar distribución" (onboarding).</summary>
    public static string GetAssignmentBlockedTooltip()
    {
        return "La distribución supera el 100%. No es posible continuar.";
    }

    /// <summary>
    /// Cap del ratio visual. Mirror de la barra de progreso de 2.0,
    /// que también se cap a 100% para evitar overflow visual.
    /// </summary>
    public static double ProgressRatio(decimal total)
    {
        // Clamped to 0..1, so 130 gives 1 and -5 gives 0.
        return Math.Min(1d, Math.Max(0d, (double)total / 100.0));
    }

    /// <summary>
    /// Mirror de <c>distributionStatusPalette</c> (2.0:4023-4033). Las
    /// claves replican los tokens semánticos de <c>App</c>.
    /// </summary>
    public static (string Accent, string Bg, string TextStrong, string Stroke) GetPalette(
        DistributionTotalStatus status)
    {
        // Zero and any unknown status fall through to the neutral grey set.
        return status switch
        {
            DistributionTotalStatus.Complete => ("#059669", "#D1FAE5", "#065F46", "#059669"),
            DistributionTotalStatus.Partial => ("#D97706", "#FEF3C7", "#92400E", "#B45309"),
            DistributionTotalStatus.Over => ("#DC2626", "#FEE2E2", "#991B1B", "#DC2626"),
            _ => ("#94A3B8", "#F1F5F9", "#64748B", "#64748B"),
        };
    }

    /// <summary>
    /// Mirror de <c>distributionApplySplitRemaining</c> (2.0:4176-4196).
    /// Reparte el <c>Remaining</c> actual entre los fondos seleccionados
    /// en partes iguales; el último se queda con el residuo de
    /// redondeo. Si el total está completo o excede, devuelve el
    /// diccionario sin cambios.
    /// </summary>
    /// <param name="current">percentages por fondo actuales (fondoId → %).</param>
    /// <param name="selectedFundIds">ids de fondos seleccionados por el usuario.</param>
    public static IReadOnlyDictionary<long, decimal> SplitRemainingEqually(
        IReadOnlyDictionary<long, decimal> current,
        IEnumerable<long> selectedFundIds)
    {
        // Duplicate ids are removed so that no fund gets two shares.
        var ids = selectedFundIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return current;
        }

        // The total counts only the selected funds; percentages on unselected funds in current are
        // ignored.
        var total = RoundTotal(ids.Select(id => current.TryGetValue(id, out var p) ? p : 0m));
        var status = Evaluate(total);
        // A Zero total still splits: Remaining is then 100.
        if (status.Status is DistributionTotalStatus.Complete or DistributionTotalStatus.Over)
        {
            return current;
        }

        var remaining = status.Remaining;
        var count = ids.Count;
        // The share is floored to cents so that the first count-1 shares never add up to more than
        // Remaining.
        var per = Math.Floor(remaining * 100 / count) / 100;
        // Working on a copy leaves the caller's dictionary unchanged; ids missing from it are
        // added.
        var updated = new Dictionary<long, decimal>(current);

        for (var idx = 0; idx < count; idx++)
        {
            // The last fund absorbs the remainder: Remaining 100 over 3 funds gives 33.33, 33.33
            // and 33.34.
            var share = idx == count - 1
                ? SnapshotIdentity.Round2(remaining - per * (count - 1))
                : per;
            var existing = updated.TryGetValue(ids[idx], out var p) ? p : 0m;
            updated[ids[idx]] = SnapshotIdentity.Round2(existing + share);
        }

        return updated;
    }
}
