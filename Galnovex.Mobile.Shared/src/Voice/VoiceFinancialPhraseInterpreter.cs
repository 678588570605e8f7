/*
 * Drives a turn-by-turn voice dialog that fills a VoiceConversationState. Interpret reads one
 * reply according to state.Step. MergeIntoState writes its kind, detail and amount into the state,
 * and ResolveStep picks the next step from whatever is still missing, so each turn runs the three
 * in that order. Doubtful amounts are parked in PendingAmount until the user confirms them at
 * AwaitAmountConfirm.
 */
namespace Galnovex.Mobile.Shared.Voice;

public sealed class VoicePhraseInterpretation
{
    public VoiceFinancialIntentKind? Kind { get; init; }
    public decimal? Amount { get; init; }
    public string? Detail { get; init; }

    public string RawText { get; init; } = "";

    public string? ClarificationQuestion { get; init; }
    public bool IsAmbiguous { get; init; }
    public bool NeedsAmountConfirmation { get; init; }
}

/// <summary>Interpreta respuesta libre del usuario según el paso actual del diálogo (offline).</summary>
public static class VoiceFinancialPhraseInterpreter
{
    /// <summary>
    /// The amount-confirmation step reads the raw reply before any parsing. Other steps get both
    /// the full Parse result and a separately normalized text built with the state-aware transcript
    /// corrector. Steps not listed return only RawText.
    /// </summary>
    public static VoicePhraseInterpretation Interpret(string rawText, VoiceConversationState state)
    {
        var text = rawText?.Trim() ?? "";
        if (text.Length == 0)
            return new VoicePhraseInterpretation { RawText = text };

        if (state.Step == VoiceConversationStep.AwaitAmountConfirm)
            return InterpretAmountConfirm(text, state);

        var full = VoiceFinancialIntentParser.Parse(text);
        // Si el STT confundió "mil" y ya hay monto base, forzar confirmación.
        if (HasMilSttTypo(text) && full.Amount is > 0m)
        {
            // Properties are init-only, so the intent is rebuilt to force confirmation when the
            // raw reply holds one of the listed words and an amount was found.
            full = new VoiceFinancialIntent
            {
                Kind = full.Kind,
                Amount = full.Amount,
                Description = full.Description,
                CounterpartyHint = full.CounterpartyHint,
                RawText = full.RawText,
                NeedsAmountConfirmation = true
            };
        }

        var normalized = VoiceTextMatcher.NormalizeEnglishSynonyms(
            VoiceAmountNormalizer.Normalize(
                VoiceSttTranscriptCorrector.Apply(text, state),
                out _));

        return state.Step switch
        {
            VoiceConversationStep.AwaitKind => InterpretFullOrKind(normalized, full),
            VoiceConversationStep.AwaitAmount => InterpretAmountStep(normalized, full),
            VoiceConversationStep.AwaitDetail => InterpretDetailStep(text, normalized),
            VoiceConversationStep.AwaitClarification => InterpretFullOrKind(normalized, full),
            _ => new VoicePhraseInterpretation { RawText = text }
        };
    }

    /// <summary>
    /// Only Expense, Income and DebtNew overwrite the kind; DebtPayment or null leaves it
    /// unchanged. A doubtful positive amount goes to PendingAmount and the method returns before
    /// Amount is touched. A sure amount sets Amount and clears PendingAmount. Null or zero amounts
    /// change nothing, and a non-empty detail replaces the old one, trimmed.
    /// </summary>
    public static void MergeIntoState(
        VoiceConversationState state,
        VoicePhraseInterpretation interpretation)
    {
        if (interpretation.Kind is VoiceFinancialIntentKind.Expense
            or VoiceFinancialIntentKind.Income
            or VoiceFinancialIntentKind.DebtNew)
        {
            state.Kind = interpretation.Kind.Value;
        }

        if (!string.IsNullOrWhiteSpace(interpretation.Detail))
            state.Detail = interpretation.Detail.Trim();

        if (interpretation.NeedsAmountConfirmation && interpretation.Amount is > 0m)
        {
            state.PendingAmount = interpretation.Amount;
            return;
        }

        if (interpretation.Amount is > 0m)
        {
            state.Amount = interpretation.Amount;
            state.PendingAmount = null;
        }
    }

    /// <summary>
    /// Checks run in this order: kind, parked amount, amount, detail. A known kind with
    /// PendingAmount 50000 and no Amount yields AwaitAmountConfirm. Once Amount is set, a leftover
    /// PendingAmount no longer matters, and a missing detail yields AwaitDetail.
    /// </summary>
    public static VoiceConversationStep ResolveStep(VoiceConversationState state)
    {
        if (state.Kind == VoiceFinancialIntentKind.Unknown)
            return VoiceConversationStep.AwaitKind;

        if (state.PendingAmount is > 0m && state.Amount is not > 0m)
            return VoiceConversationStep.AwaitAmountConfirm;

        if (state.Amount is not > 0m)
            return VoiceConversationStep.AwaitAmount;

        if (string.IsNullOrWhiteSpace(state.Detail))
            return VoiceConversationStep.AwaitDetail;

        return VoiceConversationStep.Confirm;
    }

    /// <summary>
    /// An affirmative reply returns the parked amount without the confirmation flag, so
    /// MergeIntoState commits it. A negative reply returns no amount and leaves PendingAmount in
    /// the state. ResolveStep then stays at this step, and the next reply, such as a new figure,
    /// reaches the parse below.
    /// </summary>
    private static VoicePhraseInterpretation InterpretAmountConfirm(string text, VoiceConversationState state)
    {
        var norm = VoiceTextMatcher.Normalize(text);
        if (IsAffirmative(norm) && state.PendingAmount is > 0m)
        {
            return new VoicePhraseInterpretation
            {
                Amount = state.PendingAmount,
                RawText = text
            };
        }

        if (IsNegative(norm))
        {
            return new VoicePhraseInterpretation
            {
                RawText = text,
                ClarificationQuestion = "De acuerdo. ¿Cuál es el monto?",
                IsAmbiguous = true,
            };
        }

        var parsed = VoiceFinancialIntentParser.Parse(text);
        if (parsed.Amount is > 0m)
        {
            return new VoicePhraseInterpretation
            {
                Amount = parsed.Amount,
                NeedsAmountConfirmation = parsed.NeedsAmountConfirmation,
                ClarificationQuestion = parsed.NeedsAmountConfirmation
                    ? VoiceAmountNormalizer.BuildAmountConfirmationQuestion(parsed.Amount.Value, text)
                    : null,
                IsAmbiguous = parsed.NeedsAmountConfirmation,
                RawText = text
            };
        }

        // The reply is neither yes, no nor a figure, so the state's last question or a default one
        // is asked again.
        return new VoicePhraseInterpretation
        {
            RawText = text,
            ClarificationQuestion = state.ClarificationQuestion ?? "¿Puedes confirmar el monto? Di sí o el valor correcto.",
            IsAmbiguous = true,
        };
    }

    /// <summary>
    /// Detail prefers the description and falls back to the counterparty hint. A DebtPayment intent
    /// is not accepted here and triggers a question. Unknown passes through with a null kind, so
    /// any amount and detail are still kept.
    /// </summary>
    private static VoicePhraseInterpretation InterpretFullOrKind(
        string normalized,
        VoiceFinancialIntent intent)
    {
        var detail = intent.Description ?? intent.CounterpartyHint;
        var kind = intent.Kind is VoiceFinancialIntentKind.Expense
            or VoiceFinancialIntentKind.Income
            or VoiceFinancialIntentKind.DebtNew
            ? (VoiceFinancialIntentKind?)intent.Kind
            : null;

        if (kind is null && intent.Kind != VoiceFinancialIntentKind.Unknown)
            return new VoicePhraseInterpretation { RawText = normalized, ClarificationQuestion = "No identificamos si es ingreso, gasto o deuda. ¿Cuál es?", IsAmbiguous = true };

        return new VoicePhraseInterpretation
        {
            Kind = kind,
            Amount = intent.Amount,
            Detail = detail,
            RawText = normalized,
            NeedsAmountConfirmation = intent.NeedsAmountConfirmation
        };
    }

    /// <summary>
    /// Tries the parsed intent's amount first, then the amount parser on this step's normalized
    /// text, then the money formatter. On the formatter path the earlier flags are replaced: 500
    /// asks for confirmation, while 1500 does not. With no amount at all, the result carries only
    /// RawText and the state gains nothing.
    /// </summary>
    private static VoicePhraseInterpretation InterpretAmountStep(
        string normalized,
        VoiceFinancialIntent full)
    {
        var amount = full.Amount;
        var ambiguousFromParser = false;

        if (amount is not > 0m)
            amount = VoiceSpanishAmountParser.TryParse(normalized, out ambiguousFromParser);

        var needsConfirm = full.NeedsAmountConfirmation || ambiguousFromParser;

        if (amount is not > 0m)
        {
            if (Galnovex.Mobile.Shared.Formatting.MobileMoneyFormatter.TryParseAmount(normalized, out var direct) && direct > 0)
            {
                amount = direct;
                needsConfirm = direct < 1000;
            }
            else
            {
                return new VoicePhraseInterpretation { RawText = normalized };
            }
        }

        if (needsConfirm)
        {
            return new VoicePhraseInterpretation
            {
                Amount = amount,
                NeedsAmountConfirmation = true,
                IsAmbiguous = true,
                ClarificationQuestion = VoiceAmountNormalizer.BuildAmountConfirmationQuestion(amount!.Value, normalized),
                RawText = normalized
            };
        }

        return new VoicePhraseInterpretation { Amount = amount, RawText = normalized };
    }

    private static VoicePhraseInterpretation InterpretDetailStep(string original, string normalized)
    {
        // A reply that is just a short figure is not taken as a description.
        if (IsOnlyNumericNoise(normalized))
            return new VoicePhraseInterpretation { RawText = original };

        var detail = VoiceFinancialIntentParser.ExtractFreeTextDetail(original, normalized);
        if (string.IsNullOrWhiteSpace(detail))
            return new VoicePhraseInterpretation { RawText = original };

        return new VoicePhraseInterpretation { Detail = detail, RawText = original };
    }

    /// <summary>
    /// True for empty text, or for a positive amount in at most four space-separated words; longer
    /// phrases containing a number can still yield a detail.
    /// </summary>
    private static bool IsOnlyNumericNoise(string normalized)
    {
        if (string.IsNullOrWhiteSpace(normalized))
            return true;
        var n = VoiceSpanishAmountParser.TryParse(normalized);
        return n is > 0m && normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length <= 4;
    }

    /// <summary>
    /// Exact match against the list, or a reply starting with "si ".
    /// </summary>
    private static bool IsAffirmative(string normalized) =>
        normalized is "si" or "sí" or "ok" or "claro" or "dale" or "vale" or "correcto" ||
        normalized.StartsWith("si ", StringComparison.Ordinal);

    private static bool IsNegative(string normalized) =>
        normalized is "no" or "cancelar" || normalized.StartsWith("no ", StringComparison.Ordinal);

    /// <summary>
    /// Whole-word, case-insensitive match of the raw reply against the listed words; null counts as
    /// empty.
    /// </summary>
    private static bool HasMilSttTypo(string text) =>
        System.Text.RegularExpressions.Regex.IsMatch(
            text ?? "",
            @"\b(meal|meel|mill|mail|mean|men|mils|mile)\b",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

}
