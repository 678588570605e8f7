using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Diagnóstico editorial para el insight del sidebar. Usa
/// <see cref="FinancialSnapshot"/> del dominio y mapea a tres estados:
/// "ok" (todo coherente), "warn" (alguna alarma) y "error" (snapshot inconsistente).
/// Si el snapshot falla, retorna "warn" con label genérico.
/// </summary>
public sealed class Diagnose
{
    private readonly IFinancialEngine _engine;

    public Diagnose(IFinancialEngine engine)
        => _engine = engine;

    public async Task<DiagnosisTeaserResult> ExecuteAsync(
        long userId = 1,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // An inconsistent snapshot takes priority over warnings.
            FinancialSnapshot snap = await _engine.SnapshotAsync(userId, cancellationToken).ConfigureAwait(false);
            if (!snap.IsConsistent)
                return new DiagnosisTeaserResult { Status = "error", Label = "Errores de integridad del sistema" };
            // Either a utility warning or over-allocation yields "warn".
            if (snap.UtilityWarning || snap.Identity.OverAllocated)
                return new DiagnosisTeaserResult { Status = "warn", Label = "Riesgos financieros detectados" };
            return new DiagnosisTeaserResult { Status = "ok", Label = "Sistema íntegro" };
        }
        catch
        {
            // Any exception, including cancellation, becomes "warn" instead of propagating.
            return new DiagnosisTeaserResult { Status = "warn", Label = "No se pudo verificar la integridad" };
        }
    }
}
