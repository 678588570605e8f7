/*
 * Drives the Spanish voice dialog the way a spoken session would. Each reply goes through
 * VoiceConversationEngine.TryAdvance on one shared VoiceConversationState, which moves between
 * steps and fills Kind, Amount and Detail until it reaches Confirm. Spoken and typed amounts are
 * checked on their own through the two parsers, and confirmation replies through
 * TryProcessConfirmation. Transcript clean-up is checked through VoiceSttTranscriptCorrector. One
 * test carries a confirmed state through VoiceFormPrefillSession into the matching form view
 * model.
 */
using System.Globalization;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;

namespace Galnovex.Tests.MobileShared;

public sealed class VoiceDialogTests
{
    /// <summary>
    /// Builds a fresh state and feeds the replies in order. Every reply must be accepted, and a
    /// refusal fails the test with the engine's error as its message, so callers of this helper
    /// only ever reach success paths.
    /// </summary>
    private static VoiceConversationState Say(params string[] replies)
    {
        var state = new VoiceConversationState();
        foreach (var reply in replies)
            Assert.True(VoiceConversationEngine.TryAdvance(state, reply, out var error), error);
        return state;
    }

    [Theory]
    [InlineData("gasté cincuenta mil en mercado", VoiceFinancialIntentKind.Expense, 50_000, "Mercado")]
    [InlineData("recibí 2,5 millones de salario", VoiceFinancialIntentKind.Income, 2_500_000, "Salario")]
    [InlineData("debo 300 mil a Juan", VoiceFinancialIntentKind.DebtNew, 300_000, "Juan")]
    public void One_phrase_reaches_the_confirmation_and_prefills_its_form(string phrase, VoiceFinancialIntentKind kind, decimal amount, string detail)
    {
        var state = Say(phrase);
        // A phrase that carries kind, amount and detail together skips the AwaitAmount and
        // AwaitDetail steps and lands straight on Confirm.
        Assert.Equal((kind, amount, VoiceConversationStep.Confirm), (state.Kind, state.Amount, state.Step));
        // The detail comes back capitalised, so "mercado" is stored as "Mercado".
        Assert.Equal(detail, state.Detail);
        Assert.EndsWith("¿Deseas guardarlo?", VoiceConversationEngine.GetPrompt(state));
        Assert.True(VoiceConversationEngine.TryProcessConfirmation(state, "sí", out var answer));
        Assert.Equal(VoiceConfirmationResult.Affirmative, answer);

        // The prefill is held by the static session until a form takes it, so this step has to
        // come before TryApplyTo.
        VoiceFormPrefillSession.Set(new VoiceFormPrefill { Kind = state.Kind, Amount = state.Amount, Description = state.Detail });
        // Services are passed as null because the test only reads the fields that the prefill
        // fills.
        object form = kind switch
        {
            VoiceFinancialIntentKind.Income => new MobileIncomeFormViewModel(null!, null!, null!, null!),
            VoiceFinancialIntentKind.Expense => new MobileExpenseFormViewModel(null!, null!, null!, null!),
            _ => new MobileDebtFormViewModel(null!, null!, null!),
        };
        Assert.True(VoiceFormPrefillSession.TryApplyTo(form));
        // The debt form takes the amount into PrincipalText and the detail into Creditor, while
        // the income and expense forms use AmountText and Description.
        var (amountText, text) = form switch
        {
            MobileIncomeFormViewModel f => (f.AmountText, f.Description),
            MobileExpenseFormViewModel f => (f.AmountText, f.Description),
            MobileDebtFormViewModel f => (f.PrincipalText, f.Creditor),
            _ => ("", ""),
        };
        // The amount text uses invariant culture: 2,500,000 becomes "2500000" with no grouping,
        // and 50,000 becomes "50000".
        Assert.Equal(amount.ToString(CultureInfo.InvariantCulture), amountText);
        Assert.Equal(detail, text);
        // Applying the prefill used it up, so nothing is left for a later form to consume.
        Assert.False(VoiceFormPrefillSession.TryConsume(out _));
    }

    [Theory]
    [InlineData("1.500.000", 1_500_000, false)]
    [InlineData("treinta y cinco mil", 35_000, false)]
    [InlineData("un millon", 1_000_000, false)]
    [InlineData("doscientos", 200, true)]
    [InlineData("500", 500, true)]
    [InlineData("12 meal", 12_000, true)]
    [InlineData("dos mil quinientos", 2_500, false)]
    [InlineData("un millon doscientos mil", 1_200_000, false)]
    [InlineData("2.5 millones", 2_500_000, false)]
    [InlineData("sesenta y cinco millones", 65_000_000, false)]
    public void Spoken_amounts_parse_and_doubtful_ones_are_flagged(string text, decimal amount, bool doubtful)
    {
        // TryParse returns the amount itself and reports doubt through its out flag. Bare figures
        // like "500" or "doscientos" are flagged, and so is "12 meal", which is still read as
        // 12,000. In "1.500.000" the dots group thousands, while in "2.5 millones" the dot is a
        // decimal point.
        Assert.Equal(amount, VoiceSpanishAmountParser.TryParse(text, out var low));
        Assert.Equal(doubtful, low);
    }

    [Theory]
    [InlineData("250,50", 250.50)]
    [InlineData("-5", -5)]
    [InlineData("50 mil", 50_000)]
    [InlineData("2,5 millones", 2_500_000)]
    public void Typed_amounts_keep_decimals_and_sign_and_word_amounts_still_parse(string text, decimal amount)
    {
        // The typed-amount parser keeps comma decimals, so "250,50" gives 250.50. It also keeps a
        // leading minus and still accepts word multipliers such as "mil" and "millones".
        Assert.True(Galnovex.Mobile.Shared.Formatting.MobileMoneyFormatter.TryParseAmount(text, out var got));
        Assert.Equal(amount, got);
    }

    [Fact]
    public void Kind_amount_and_detail_can_come_one_reply_at_a_time_and_fillers_are_dropped()
    {
        var state = Say("nuevo gasto");
        // Only the kind was given, so the dialog waits for the amount.
        Assert.Equal(VoiceConversationStep.AwaitAmount, state.Step);
        Assert.Equal("Perfecto. ¿Cuál es el monto del gasto?", VoiceConversationEngine.GetPrompt(state));
        Assert.True(VoiceConversationEngine.TryAdvance(state, "veinte mil", out _));
        Assert.Equal(VoiceConversationStep.AwaitDetail, state.Step);
        // While waiting for the detail, a reply that reads as an amount is refused rather than
        // stored as the detail.
        Assert.False(VoiceConversationEngine.TryAdvance(state, "50 mil pesos", out _));
        Assert.True(VoiceConversationEngine.TryAdvance(state, "en arriendo", out _));
        // The filler "en" is dropped and the rest capitalised, while the amount from the earlier
        // reply is kept.
        Assert.Equal(("Arriendo", 20_000m, VoiceConversationStep.Confirm), (state.Detail, state.Amount, state.Step));
    }

    [Fact]
    public void A_doubtful_amount_waits_for_a_yes_or_a_new_figure()
    {
        var state = Say("nuevo ingreso", "quince");
        // A lone "quince" is doubtful, so the dialog asks whether 15 or 15,000 was meant. Amount
        // stays null until the user answers.
        Assert.Equal(VoiceConversationStep.AwaitAmountConfirm, state.Step);
        Assert.EndsWith("o quince mil pesos?", VoiceConversationEngine.GetPrompt(state));
        Assert.Null(state.Amount);
        // Giving a new figure replaces the doubtful one and moves straight on to the detail.
        Assert.True(VoiceConversationEngine.TryAdvance(state, "quince mil", out _));
        Assert.Equal((15_000m, VoiceConversationStep.AwaitDetail), (state.Amount, state.Step));

        state = Say("nuevo ingreso", "quince", "sí");
        // Answering "sí" keeps the literal value, 15 rather than 15,000.
        Assert.Equal(15m, state.Amount);
    }

    [Fact]
    public void Unstorable_or_empty_replies_are_refused_or_clarified()
    {
        var state = Say("pagué la deuda del banco");
        // Paying off a debt is not a kind this dialog stores, so the kind stays Unknown and the
        // user is asked to clarify.
        Assert.Equal((VoiceConversationStep.AwaitClarification, VoiceFinancialIntentKind.Unknown), (state.Step, state.Kind));
        Assert.StartsWith("No identificamos", VoiceConversationEngine.GetPrompt(state));

        // A whitespace-only reply gives EmptyTranscript, and "hola" carries no kind, so it gives
        // MissingKind.
        Assert.False(VoiceConversationEngine.TryAdvance(new VoiceConversationState(), "  ", out var error));
        Assert.Equal(VoiceUserMessages.EmptyTranscript, error);
        Assert.False(VoiceConversationEngine.TryAdvance(new VoiceConversationState(), "hola", out error));
        Assert.Equal(VoiceUserMessages.MissingKind, error);
        // At the Confirm step TryAdvance refuses replies; they must go through
        // TryProcessConfirmation instead.
        Assert.False(VoiceConversationEngine.TryAdvance(new VoiceConversationState { Step = VoiceConversationStep.Confirm }, "sí", out _));
    }

    [Theory]
    [InlineData("no, corregir", VoiceConfirmationResult.Correction, VoiceConversationStep.AwaitDetail)]
    [InlineData("no", VoiceConfirmationResult.Negative, VoiceConversationStep.AwaitDetail)]
    [InlineData("no quiero guardarlo", VoiceConfirmationResult.Negative, VoiceConversationStep.AwaitDetail)]
    [InlineData("listo", VoiceConfirmationResult.Affirmative, VoiceConversationStep.Confirm)]
    [InlineData("quizás", VoiceConfirmationResult.Unrecognized, VoiceConversationStep.Confirm)]
    public void Confirmation_replies_save_correct_or_go_back(string reply, VoiceConfirmationResult result, VoiceConversationStep step)
    {
        var state = Say("gasté 20 mil en comida");
        // TryProcessConfirmation returns true for every result except Unrecognized. Both "no"
        // forms send the state back to AwaitDetail, while "listo" and unrecognized replies leave
        // it at Confirm.
        Assert.Equal(result != VoiceConfirmationResult.Unrecognized, VoiceConversationEngine.TryProcessConfirmation(state, reply, out var got));
        Assert.Equal((result, step), (got, state.Step));
    }

    [Fact]
    public void Transcript_corrector_fixes_finance_slips_and_picks_the_likeliest_alternative()
    {
        // The parser accepts split or misspelt words, so "in greso" and "sien" still give Income
        // and 100,000. English phrases such as "twelve thousand" also parse.
        var intent = VoiceFinancialIntentParser.Parse("in greso de sien mil por ventas");
        Assert.Equal((VoiceFinancialIntentKind.Income, 100_000m), (intent.Kind, intent.Amount));
        Assert.Equal(12_000m, VoiceFinancialIntentParser.Parse("new expense twelve thousand").Amount);
        // The corrector trims and collapses spaces, fixes "devo" to "debo", and rewrites "1.5 mil"
        // as "1.500".
        Assert.Equal("debo 1.500 a Ana", VoiceSttTranscriptCorrector.Apply(" devo  1.5 mil a Ana "));
        // The leading "a" is dropped only while the dialog waits for a detail; in a fresh state
        // the text is left as it is.
        Assert.Equal("Ana", VoiceSttTranscriptCorrector.Apply("a Ana", new VoiceConversationState { Step = VoiceConversationStep.AwaitDetail }));
        Assert.Equal("a Ana", VoiceSttTranscriptCorrector.Apply("a Ana", new VoiceConversationState()));
        // Among the candidates, the empty one and the nonsense one lose to the finance phrase. An
        // empty list yields an empty string.
        Assert.Equal("gasté 20 mil", VoiceSttTranscriptCorrector.PickBestCandidate(["", "case tea", "gasté 20 mil", "gasto 20 mil"]));
        Assert.Equal("", VoiceSttTranscriptCorrector.PickBestCandidate([]));
    }
}
