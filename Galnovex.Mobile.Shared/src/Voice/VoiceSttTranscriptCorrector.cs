using System.Globalization;
using System.Text.RegularExpressions;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>Fixes speech-to-text slips in finance words before a transcript is parsed (fixed rules, offline).</summary>
public static class VoiceSttTranscriptCorrector
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled;

    /// <summary>
    /// Whole-word slips on the words of VoiceSpeechPhrases and the intent signal lists: split words
    /// ("in greso"), seseo spellings ("resibí", "sien") and b/v swaps ("devo", "beinte").
    /// </summary>
    private static readonly (Regex Pattern, string Replacement)[] Typos =
    [
        (new(@"\b(?:in|en)\s+greso(s?)\b", Options), "ingreso$1"),
        (new(@"\bgas\s+to(s?)\b", Options), "gasto$1"),
        (new(@"\bde\s+uda(s?)\b", Options), "deuda$1"),
        (new(@"\bresib([ií])\b", Options), "recib$1"),
        (new(@"\bdevo\b", Options), "debo"),
        (new(@"\bsien\b", Options), "cien"),
        (new(@"\bsinco\b", Options), "cinco"),
        (new(@"\bsincuenta\b", Options), "cincuenta"),
        (new(@"\bbeinte\b", Options), "veinte"),
        (new(@"\btrenta\b", Options), "treinta"),
        (new(@"\b(?:mi\s+llones|miyones)\b", Options), "millones"),
        (new(@"\bmiy[oó]n\b", Options), "millón"),
    ];

    /// <summary>
    /// "2,5 millones" or "1.5 mil": the whole figure is written out ("2.500.000").
    /// </summary>
    private static readonly Regex DecimalBeforeMultiplier = new(@"\b(\d+)[.,](\d{1,2})\s*(millones|mill[oó]n|mil)\b", Options);

    /// <summary>Fillers and prepositions a reply to "¿Cuál es el concepto?" starts with ("en mercado", "a Juan").</summary>
    private static readonly Regex LeadingDetailFiller = new(@"^(?:(?:eh|em|pues|bueno|en|a|al|con|de|del|para|por)\s+)+", Options);

    public static string ApplySpanishFinancialTyposPublic(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "";

        foreach (var (pattern, replacement) in Typos)
            text = pattern.Replace(text, replacement);
        return DecimalBeforeMultiplier.Replace(text, ExpandDecimal);
    }

    /// <summary>Typo fixes plus collapsed spaces; null gives "".</summary>
    public static string Apply(string? text) =>
        Regex.Replace(ApplySpanishFinancialTyposPublic(text ?? ""), @"\s+", " ").Trim();

    /// <summary>As <see cref="Apply(string?)"/>; a reply to the detail question also loses its leading fillers.</summary>
    public static string Apply(string text, VoiceConversationState state)
    {
        var corrected = Apply(text);
        return state.Step == VoiceConversationStep.AwaitDetail ? LeadingDetailFiller.Replace(corrected, "") : corrected;
    }

    /// <summary>
    /// The recogniser alternative that reads most like a finance entry: a kind and an amount weigh 2
    /// each, every vocabulary phrase 1; ties keep the recogniser's order. Blank ones are skipped.
    /// </summary>
    public static string PickBestCandidate(IReadOnlyList<string> candidates)
    {
        var best = "";
        var bestScore = -1;
        foreach (var candidate in candidates)
        {
            if (string.IsNullOrWhiteSpace(candidate))
                continue;
            var score = Score(candidate);
            if (score > bestScore)
                (best, bestScore) = (candidate, score);
        }

        return best;
    }

    private static int Score(string candidate)
    {
        var text = VoiceTextMatcher.NormalizeEnglishSynonyms(VoiceAmountNormalizer.Normalize(Apply(candidate), out _));
        var padded = $" {text} ";
        var score = VoiceFinancialIntentParser.DetectKind(candidate) == VoiceFinancialIntentKind.Unknown ? 0 : 2;
        if (VoiceSpanishAmountParser.TryParse(text) is > 0m)
            score += 2;
        return score + VoiceSpeechPhrases.FinancialVocabulary.Count(phrase =>
            padded.Contains($" {VoiceTextMatcher.Normalize(phrase)} ", StringComparison.Ordinal));
    }

    private static string ExpandDecimal(Match match)
    {
        var value = decimal.Parse($"{match.Groups[1].Value}.{match.Groups[2].Value}", CultureInfo.InvariantCulture);
        value *= match.Groups[3].Value.Equals("mil", StringComparison.OrdinalIgnoreCase) ? 1_000m : 1_000_000m;
        return decimal.Round(value).ToString("#,0", CultureInfo.InvariantCulture).Replace(',', '.');
    }
}
