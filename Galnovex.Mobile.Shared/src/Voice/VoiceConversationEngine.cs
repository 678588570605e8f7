/*
 * Drives a spoken record-entry dialog over a mutable VoiceConversationState. GetPrompt says what
 * to ask at the current step. TryAdvance feeds each transcript through
 * VoiceFinancialPhraseInterpreter, merges results into the state and moves Step, returning false
 * with a user message when input is unusable. The usual path is kind, amount, detail, then
 * Confirm; ambiguous phrases detour through AwaitClarification, and doubtful amounts through
 * AwaitAmountConfirm, where the amount waits in PendingAmount. Once Step is Confirm, TryAdvance
 * refuses input and callers must use TryProcessConfirmation. Outside the detours, the next step is
 * whatever ResolveStep derives from the state.
 */
using Galnovex.Application.Localization;
using Galnovex.Mobile.Shared.Formatting;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>Máquina de estados conversacional (sin IA; reglas determinísticas).</summary>
public static class VoiceConversationEngine
{
    public static string GetPrompt(VoiceConversationState state)
    {
        // A stored clarification question takes priority in both detour steps. The «is ... or ...»
        // pattern binds tighter than &&, so the blank check applies to both steps.
        if (state.Step is VoiceConversationStep.AwaitClarification or VoiceConversationStep.AwaitAmountConfirm
            && !string.IsNullOrWhiteSpace(state.ClarificationQuestion))
        {
            return state.ClarificationQuestion;
        }

        // In amount confirmation without a stored question, the question is rebuilt from the
        // pending amount with no transcript.
        if (state.Step == VoiceConversationStep.AwaitAmountConfirm && state.PendingAmount is { } pending && pending > 0)
            return VoiceAmountNormalizer.BuildAmountConfirmationQuestion(pending);

        if (state.Step == VoiceConversationStep.Confirm)
            return BuildConfirmQuestion(state);

        // Remaining steps use localized text with Spanish fallbacks, and detail prompts start with
        // the formatted amount. Any step and kind pair not listed, including an Unknown kind,
        // yields an empty prompt.
        return state.Step switch
        {
            VoiceConversationStep.AwaitKind =>
                GalnovexLocale.T(
                    "voice.prompt.kind",
                    "¿Qué deseas registrar? Di, por ejemplo: nuevo ingreso, nuevo gasto o nueva deuda."),
            VoiceConversationStep.AwaitAmount when state.Kind == VoiceFinancialIntentKind.Income =>
                GalnovexLocale.T("voice.prompt.amount.income", "Perfecto. ¿Cuál es el monto?"),
            VoiceConversationStep.AwaitAmount when state.Kind == VoiceFinancialIntentKind.Expense =>
                GalnovexLocale.T("voice.prompt.amount.expense", "Perfecto. ¿Cuál es el monto del gasto?"),
            VoiceConversationStep.AwaitAmount when state.Kind == VoiceFinancialIntentKind.DebtNew =>
                GalnovexLocale.T("voice.prompt.amount.debt", "Perfecto. ¿Cuál es el monto de la deuda?"),
            VoiceConversationStep.AwaitDetail when state.Kind == VoiceFinancialIntentKind.Income =>
                string.Format(
                    GalnovexLocale.T("voice.prompt.detail.income", "{0}. ¿Cuál es la fuente de ingreso?"),
                    FormatAmount(state)),
            VoiceConversationStep.AwaitDetail when state.Kind == VoiceFinancialIntentKind.Expense =>
                string.Format(
                    GalnovexLocale.T("voice.prompt.detail.expense", "{0}. ¿Cuál es el concepto o categoría del gasto?"),
                    FormatAmount(state)),
            VoiceConversationStep.AwaitDetail when state.Kind == VoiceFinancialIntentKind.DebtNew =>
                string.Format(
                    GalnovexLocale.T("voice.prompt.detail.debt", "{0}. ¿Cuál es el concepto o acreedor de la deuda?"),
                    FormatAmount(state)),
            _ => ""
        };
    }

    /// <summary>
    /// Returns true whenever the state was updated, including moves into a detour step, and false
    /// with a user-facing error otherwise.
    /// </summary>
    public static bool TryAdvance(
        VoiceConversationState state,
        string? input,
        out string? error)
    {
        error = null;
        var text = input?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(text))
        {
            error = VoiceUserMessages.EmptyTranscript;
            return false;
        }

        // Confirm answers (sí/no) are not interpreted here; they go through
        // TryProcessConfirmation.
        if (state.Step == VoiceConversationStep.Confirm)
        {
            error = VoiceUserMessages.ConfirmUnrecognized;
            return false;
        }

        // The step is captured before interpretation, which receives the state and may depend on
        // it.
        var step = state.Step;
        var interpretation = VoiceFinancialPhraseInterpreter.Interpret(text, state);

        if (step == VoiceConversationStep.AwaitAmountConfirm)
            return TryAdvanceAmountConfirm(state, interpretation, out error);

        // A doubtful amount is parked in PendingAmount instead of Amount, and the rest of the
        // phrase is merged. The dialog then waits in AwaitAmountConfirm for the user to settle it.
        if (interpretation.NeedsAmountConfirmation
            && interpretation.Amount is > 0
            && step is VoiceConversationStep.AwaitAmount or VoiceConversationStep.AwaitAmountConfirm
            && interpretation.Kind is VoiceFinancialIntentKind.Expense or VoiceFinancialIntentKind.Income
                or VoiceFinancialIntentKind.DebtNew)
        {
            VoiceFinancialPhraseInterpreter.MergeIntoState(state, interpretation);
            state.PendingAmount = interpretation.Amount;
            state.ClarificationQuestion = interpretation.ClarificationQuestion
                                          ?? VoiceAmountNormalizer.BuildAmountConfirmationQuestion(
                                              interpretation.Amount!.Value,
                                              text);
            state.Step = VoiceConversationStep.AwaitAmountConfirm;
            return true;
        }

        // An ambiguous phrase that comes with a question keeps whatever it did extract and
        // switches to AwaitClarification. Doubtful amounts were already handled just above.
        if (interpretation.IsAmbiguous &&
            !string.IsNullOrWhiteSpace(interpretation.ClarificationQuestion) &&
            !interpretation.NeedsAmountConfirmation)
        {
            VoiceFinancialPhraseInterpreter.MergeIntoState(state, interpretation);
            state.ClarificationQuestion = interpretation.ClarificationQuestion;
            state.Step = VoiceConversationStep.AwaitClarification;
            return true;
        }

        switch (step)
        {
            case VoiceConversationStep.AwaitKind or VoiceConversationStep.AwaitClarification:
                // Fails only if neither this phrase nor the state has a kind, so a clarification
                // answer without a kind is accepted when a kind was set earlier.
                if (interpretation.Kind is not (VoiceFinancialIntentKind.Expense or VoiceFinancialIntentKind.Income
                        or VoiceFinancialIntentKind.DebtNew)
                    && state.Kind == VoiceFinancialIntentKind.Unknown)
                {
                    error = VoiceUserMessages.MissingKind;
                    return false;
                }

                // Merging can still leave Kind Unknown; in that case the merged fields stay in the
                // state while an error is returned.
                VoiceFinancialPhraseInterpreter.MergeIntoState(state, interpretation);
                if (state.Kind == VoiceFinancialIntentKind.Unknown)
                {
                    error = VoiceUserMessages.MissingKind;
                    return false;
                }

                state.ClarificationQuestion = null;
                break;
            case VoiceConversationStep.AwaitAmount:
                // A null, zero or negative amount is rejected.
                if (interpretation.Amount is not > 0)
                {
                    error = VoiceUserMessages.MissingAmount;
                    return false;
                }

                if (interpretation.NeedsAmountConfirmation)
                {
                    state.PendingAmount = interpretation.Amount;
                    state.ClarificationQuestion = interpretation.ClarificationQuestion
                                                  ?? VoiceAmountNormalizer.BuildAmountConfirmationQuestion(
                                                      interpretation.Amount!.Value,
                                                      text);
                    state.Step = VoiceConversationStep.AwaitAmountConfirm;
                    return true;
                }

                // At this step only the amount is copied; other parts of the phrase are not
                // merged.
                state.Amount = interpretation.Amount;
                break;
            case VoiceConversationStep.AwaitDetail:
                var detail = interpretation.Detail?.Trim();
                // A reply that is just a short spoken number is refused as detail even if the
                // interpreter returned one, so an amount isn't saved as the concept.
                if (string.IsNullOrWhiteSpace(detail) || IsOnlyNumericNoise(text))
                {
                    error = "Indica el concepto o la fuente. No inventamos datos: di el nombre exacto.";
                    return false;
                }

                state.Detail = detail;
                break;
        }

        // ResolveStep decides the next step from what the state now holds. If that step is amount
        // confirmation with a pending amount but no question, one is built from this transcript.
        state.Step = VoiceFinancialPhraseInterpreter.ResolveStep(state);
        if (state.Step == VoiceConversationStep.AwaitAmountConfirm && state.PendingAmount is > 0 &&
            state.ClarificationQuestion is null)
        {
            state.ClarificationQuestion =
                VoiceAmountNormalizer.BuildAmountConfirmationQuestion(state.PendingAmount.Value, text);
        }

        return true;
    }

    /// <summary>
    /// Checks run in the order correction, affirmative, negative, so «corregir» inside a «sí» reply
    /// counts as a correction. Affirmative leaves Step at Confirm for the caller to save.
    /// Correction and negative both return to AwaitDetail, keeping kind and amount. Blank or
    /// unmatched input returns false with Unrecognized.
    /// </summary>
    public static bool TryProcessConfirmation(
        VoiceConversationState state,
        string? input,
        out VoiceConfirmationResult result)
    {
        result = VoiceConfirmationResult.Unrecognized;
        var normalized = VoiceTextMatcher.Normalize(input);
        if (string.IsNullOrWhiteSpace(normalized))
            return false;

        if (IsCorrectionRequest(normalized))
        {
            result = VoiceConfirmationResult.Correction;
            state.Step = VoiceConversationStep.AwaitDetail;
            return true;
        }

        if (IsAffirmative(normalized))
        {
            result = VoiceConfirmationResult.Affirmative;
            return true;
        }

        if (IsNegative(normalized))
        {
            result = VoiceConfirmationResult.Negative;
            state.Step = VoiceConversationStep.AwaitDetail;
            return true;
        }

        return false;
    }

    public static string BuildConfirmationSummary(VoiceConversationState state)
    {
        // Returns empty unless the dialog has reached Confirm.
        if (state.Step != VoiceConversationStep.Confirm)
            return "";

        return BuildConfirmQuestion(state);
    }

    private static bool TryAdvanceAmountConfirm(
        VoiceConversationState state,
        VoicePhraseInterpretation interpretation,
        out string? error)
    {
        error = null;

        // An ambiguous reply with no amount, whose question asks for the amount, restarts amount
        // entry. This depends on the interpreter's question containing «¿Cuál es el monto».
        if (interpretation.IsAmbiguous && !interpretation.Amount.HasValue)
        {
            if (interpretation.ClarificationQuestion?.Contains("¿Cuál es el monto", StringComparison.Ordinal) == true)
            {
                state.PendingAmount = null;
                state.ClarificationQuestion = null;
                state.Step = VoiceConversationStep.AwaitAmount;
                return true;
            }
        }

        // A new doubtful amount replaces the pending one and its question, and the dialog stays in
        // AwaitAmountConfirm.
        if (interpretation.NeedsAmountConfirmation && interpretation.Amount is > 0)
        {
            state.PendingAmount = interpretation.Amount;
            state.ClarificationQuestion = interpretation.ClarificationQuestion
                                          ?? VoiceAmountNormalizer.BuildAmountConfirmationQuestion(
                                              interpretation.Amount!.Value,
                                              interpretation.RawText);
            return true;
        }

        // A definite positive amount becomes Amount, the pending value and question are cleared,
        // and ResolveStep picks the next step.
        if (interpretation.Amount is > 0)
        {
            state.Amount = interpretation.Amount;
            state.PendingAmount = null;
            state.ClarificationQuestion = null;
            state.Step = VoiceFinancialPhraseInterpreter.ResolveStep(state);
            return true;
        }

        // With nothing usable, the stored question is returned as the error so the user hears it
        // again; the step doesn't change.
        error = state.ClarificationQuestion ?? "Confirma el monto: di sí, no, o el valor correcto.";
        return false;
    }

    private static string BuildConfirmQuestion(VoiceConversationState state)
    {
        // Needs a positive amount and a non-blank detail; otherwise the result is empty.
        if (state.Amount is not > 0 || string.IsNullOrWhiteSpace(state.Detail))
            return "";

        var amount = FormatAmount(state);
        var detail = state.Detail.Trim();
        // An Unknown kind gives an empty summary.
        return state.Kind switch
        {
            VoiceFinancialIntentKind.Income => $"Ingreso de {amount} de {detail}. ¿Deseas guardarlo?",
            VoiceFinancialIntentKind.Expense => $"Gasto de {amount} en {detail}. ¿Deseas guardarlo?",
            VoiceFinancialIntentKind.DebtNew => $"Deuda de {amount} con {detail}. ¿Deseas guardarlo?",
            _ => ""
        };
    }

    /// <summary>
    /// Always formatted as COP; empty when no positive amount is set.
    /// </summary>
    private static string FormatAmount(VoiceConversationState state) =>
        state.Amount is > 0
            ? MobileMoneyFormatter.Format(state.Amount!.Value, "COP")
            : "";

    /// <summary>
    /// Negative is tested first so mixed replies don't count as yes: «si no quiero» contains « no
    /// quiero» and is therefore negative. «sí» is listed next to «si» in case normalization keeps
    /// the accent.
    /// </summary>
    private static bool IsAffirmative(string normalized) =>
        !IsNegative(normalized) && (normalized is "si" or "sí" or "ok" or "claro" or "listo" or "dale" or "vale"
            or "guardar" or "guardalo" or "correcto" or "confirmo" or "de acuerdo" or "confirmar"
        || normalized.StartsWith("si ", StringComparison.Ordinal)
        || normalized.Contains(" guardar", StringComparison.Ordinal)
        || normalized.Contains(" confirm", StringComparison.Ordinal));

    /// <summary>
    /// «no» must be the whole reply or its first word, while « no quiero» may appear anywhere after
    /// the start.
    /// </summary>
    private static bool IsNegative(string normalized) =>
        normalized is "no" or "cancelar" or "cancela"
        || normalized.StartsWith("no ", StringComparison.Ordinal)
        || normalized.Contains(" no quiero", StringComparison.Ordinal);

    /// <summary>
    /// These are substring tests, so «quiero cambiar el monto» counts as a correction.
    /// </summary>
    private static bool IsCorrectionRequest(string normalized) =>
        normalized.Contains("repetir", StringComparison.Ordinal)
        || normalized.Contains("corregir", StringComparison.Ordinal)
        || normalized.Contains("corrige", StringComparison.Ordinal)
        || normalized.Contains("otra vez", StringComparison.Ordinal)
        || normalized.Contains("cambiar", StringComparison.Ordinal);

    /// <summary>
    /// True when the reply, after English-synonym normalization, is blank or is at most four words
    /// that parse to a positive amount. Example: «quince mil pesos», if the parser reads it as an
    /// amount.
    /// </summary>
    private static bool IsOnlyNumericNoise(string text)
    {
        var normalized = VoiceTextMatcher.NormalizeEnglishSynonyms(text);
        if (string.IsNullOrWhiteSpace(normalized))
            return true;
        var parsed = VoiceSpanishAmountParser.TryParse(normalized);
        return parsed is > 0 && normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length <= 4;
    }
}
