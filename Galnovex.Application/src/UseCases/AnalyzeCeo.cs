/*
 * Builds the CEO brief from the advisor board of user 1. It returns an onboarding result when the
 * board asks for one. Otherwise it returns up to eight opportunity rows, falling back to up to
 * four recommendations. The result also carries a one-line lede and the board's total monthly
 * saving.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Análisis del CEO IA.
/// </summary>
public sealed class AnalyzeCeo
{
    private readonly ICeoAdvisorStore _store;

    public AnalyzeCeo(ICeoAdvisorStore store)
        => _store = store;

    public async Task<CeoBriefResult> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        CeoAdvisorBoardReadModel board = await _store.AnalyzeAsync(1L, cancellationToken).ConfigureAwait(false);

        // Onboarding short-circuits everything else. Each missing onboarding field is replaced by
        // a fixed Spanish text or an empty action list, and opportunities stay empty.
        if (board.NeedsOnboarding)
        {
            return new CeoBriefResult
            {
                NeedsOnboarding    = true,
                OnboardingTitle    = board.Onboarding?.Title ?? "Aún no hay suficiente información para analizar tus finanzas.",
                Lede               = board.Onboarding?.Description
                    ?? "Registra tus primeros movimientos para que el CEO pueda generar recomendaciones personalizadas.",
                OnboardingActions  = board.Onboarding?.Actions ?? Array.Empty<CeoOnboardingAction>(),
                Opportunities      = Array.Empty<CeoOpportunityRow>(),
            };
        }

        // Only the first eight opportunities are kept. Trim on Priority drops the stray space when
        // the emoji or label is empty, e.g. emoji "" and label "Alta" gives "Alta".
        List<CeoOpportunityRow> rows = board.Opportunities.Take(8)
            .Select(o => new CeoOpportunityRow
            {
                Title                  = o.Title,
                Detection              = o.Detection,
                Priority               = (o.PriorityEmoji + " " + o.PriorityLabel).Trim(),
                MonthlySavingDisplay   = o.MonthlySavingDisplay,
                Route                  = o.Route,
            })
            .ToList();

        // Si no hay oportunidades detectadas pero sí recomendaciones del board, usarlas como fallback
        if (rows.Count == 0 && board.Recommendations.Count > 0)
        {
            // Impact 5 or more maps to "Alta", exactly 4 to "Media", and anything lower to "Info".
            // These fallback rows carry no monthly saving display.
            rows = board.Recommendations.Take(4)
                .Select(r => new CeoOpportunityRow
                {
                    Title                 = r.Title,
                    Detection             = r.Description,
                    Priority              = r.Impact >= 5 ? "Alta" : r.Impact >= 4 ? "Media" : "Info",
                    Route                 = r.Route,
                })
                .ToList();
        }

        // The totals come from the opportunity board even when the rows were filled from
        // recommendations.
        decimal totalSaving  = board.OpportunityBoard.TotalMonthlySaving;
        string totalDisplay  = board.OpportunityBoard.TotalMonthlySavingDisplay;

        string lede;
        if (rows.Count == 0)
        {
            lede = board.Health?.Explanation
                ?? "Sin acciones urgentes en este momento.";
        }
        else
        {
            // Spanish pluralisation: 1 row gives "1 oportunidad detectada." and 3 rows give "3
            // oportunidades detectadas.".
            lede = $"{rows.Count} oportunidad{(rows.Count == 1 ? "" : "es")} detectada{(rows.Count == 1 ? "" : "s")}.";
            // Savings under one cent count as none, so the health explanation, when present, is
            // appended instead of the monthly potential.
            if (totalSaving > 0.009m)
                lede += $" Potencial {totalDisplay}/mes.";
            else if (!string.IsNullOrWhiteSpace(board.Health?.Explanation))
                lede += $" {board.Health.Explanation}";
        }

        return new CeoBriefResult
        {
            NeedsOnboarding             = false,
            Lede                        = lede,
            Opportunities               = rows,
            TotalMonthlySaving          = totalSaving,
            TotalMonthlySavingDisplay   = totalDisplay,
        };
    }
}
