/*
 * Assembles the content for a trial conversion screen: the cached trial session, the user's
 * recorded progress and an optional product offer are loaded and packed into a
 * TrialConversionContent. The progress text comes from
 * BuildTrialJourneyInsight.FormatProgressSummary.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

public sealed class BuildTrialConversionContent
{
    private readonly ITrialSessionStore _trialStore;
    private readonly ITrialProgressStore _progress;
    private readonly ILandingProductOfferClient _offers;

    public BuildTrialConversionContent(
        ITrialSessionStore trialStore,
        ITrialProgressStore progress,
        ILandingProductOfferClient offers)
    {
        _trialStore = trialStore;
        _progress = progress;
        _offers = offers;
    }

    public async Task<TrialConversionContent> ExecuteAsync(long userId, CancellationToken ct = default)
    {
        // A missing session is allowed: FullName then stays null and Email becomes an empty
        // string.
        var trial = _trialStore.TryLoad();
        var progress = await _progress.LoadAsync(userId, ct).ConfigureAwait(false);
        ProductOfferInfo? offer = null;
        // Any exception from the offer client leaves Offer null, so the rest of the content still
        // builds.
        try { offer = await _offers.GetOfferAsync(ct).ConfigureAwait(false); }
        catch { /* oferta opcional */ }

        const string fallback =
            "Tu información permanece en este equipo. Puedes continuar donde lo dejaste.";
        // FormatProgressSummary returns null when nothing was recorded, so the fixed text keeps
        // ProgressSummary non-null.
        var summary = BuildTrialJourneyInsight.FormatProgressSummary(progress) ?? fallback;

        return new TrialConversionContent
        {
            FullName = trial?.FullName,
            Email = trial?.Email ?? "",
            ProgressSummary = summary,
            Offer = offer,
        };
    }
}

public sealed class TrialConversionContent
{
    public string? FullName { get; init; }
    public string Email { get; init; } = "";
    public string ProgressSummary { get; init; } = "";
    public ProductOfferInfo? Offer { get; init; }
}
