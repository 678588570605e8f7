/*
 * Turns a spoken Spanish or English phrase into a financial intent: a kind, an optional amount, a
 * description and, for debts, a counterparty hint. Parse and DetectKind both pass the trimmed text
 * through Prepare, then classify it with ordered phrase and whole-word checks. Parse also takes
 * the value and its span from the amount parser, and uses the words after that span as the
 * description. ExtractFreeTextDetail handles replies that should hold only a description, and
 * strips keyword words when no amount is found.
 */
using System.Linq;

namespace Galnovex.Mobile.Shared.Voice;

public sealed class VoiceFinancialIntent
{
    public VoiceFinancialIntentKind Kind { get; init; }

    public decimal? Amount { get; init; }

    public string? Description { get; init; }

    public string? CounterpartyHint { get; init; }

    public string RawText { get; init; } = "";

    /// <summary>True cuando el monto es ambiguo o el audio confundió "mil".</summary>
    public bool NeedsAmountConfirmation { get; init; }

    /// <summary>
    /// Spanish display label; any kind not listed, Unknown included, shows as "Sin clasificar".
    /// </summary>
    public string KindLabel => Kind switch
    {
        VoiceFinancialIntentKind.Expense => "Gasto",
        VoiceFinancialIntentKind.Income => "Ingreso",
        VoiceFinancialIntentKind.DebtNew => "Nueva deuda",
        VoiceFinancialIntentKind.DebtPayment => "Pago de deuda",
        _ => "Sin clasificar"
    };
}

/// <summary>Interpreta frases naturales (ES/EN, dialecto, audio incompleto) → intención + monto + detalle.</summary>
public static class VoiceFinancialIntentParser
{
    /// <summary>
    /// Signal lists are matched as ordinal substrings of the prepared text, not as whole words, so
    /// a short phrase such as "gane" also hits inside a longer word. Which list wins depends on the
    /// check order in ClassifyKind, not on the order of entries.
    /// </summary>
    private static readonly string[] IncomeSignals =
    [
        "nuevo ingreso", "ingreso nuevo",
        "ingreso de", "ingreso por", "ingreso del", "ingreso en",
        "registrar ingreso", "registrar un ingreso", "registra ingreso", "registra un ingreso",
        "registro ingreso", "registro de ingreso", "registro un ingreso",
        "ingresé", "ingrese", "recibí", "recibi", "recibi dinero",
        "me pagaron", "me pago", "me pagó", "cobré", "cobre", "gané", "gane",
        "entrada de", "entrada por", "entro dinero", "entró dinero",
    ];

    private static readonly string[] ExpenseSignals =
    [
        "nuevo gasto", "gasto nuevo",
        "gasto de", "gasto en", "gasto por",
        "registrar gasto", "registrar un gasto", "registra gasto",
        "gasté", "gaste", "compré", "compre", "compra de", "compra en",
        "egreso de", "egreso por",
        "pagué una factura", "pague una factura", "pagué factura", "pague factura",
    ];

    /// <summary>
    /// Bare payment phrases are kept apart from ExpenseSignals so ClassifyKind tests them only
    /// after the income, new-debt and regular expense checks have all failed.
    /// </summary>
    private static readonly string[] ExpensePaySignals =
    [
        "pagué", "pague", "pago de", "pago en", "pago por",
    ];

    private static readonly string[] DebtSignals =
    [
        "nueva deuda", "deuda nueva", "deuda con", "deuda de", "deuda del", "deuda por",
        "registrar deuda", "registrar una deuda", "registra deuda",
        "prestamo", "préstamo", "credito", "crédito", "me prestaron",
        "debo", "debo a", "debo con",
    ];

    private static readonly string[] DebtPaymentSignals =
    [
        "pague la deuda", "pagué la deuda", "pago de la deuda",
        "aboné", "abone", "abono a", "abono de", "cuota de la deuda", "cuota de", "pago a la deuda",
    ];

    private static readonly string[] IncomeSignalsEn =
    [
        "new income", "income of", "record income", "register income", "received", "got paid",
        "earned", "money in", "deposit"
    ];

    private static readonly string[] ExpenseSignalsEn =
    [
        "new expense", "new spending", "record expense", "register expense", "spent", "bought",
        "purchase", "paid bill", "payment for"
    ];

    private static readonly string[] DebtSignalsEn =
    [
        "new debt", "record debt", "loan", "credit", "i owe", "borrowed"
    ];

    private static readonly string[] DebtPaymentSignalsEn =
    [
        "paid the debt", "debt payment", "paid debt", "installment"
    ];

    /// <summary>
    /// Classification only, with no amount or detail; null or whitespace input gives Unknown before
    /// any preparation runs.
    /// </summary>
    public static VoiceFinancialIntentKind DetectKind(string rawText)
    {
        var trimmed = rawText?.Trim() ?? "";
        if (trimmed.Length == 0)
            return VoiceFinancialIntentKind.Unknown;

        var normalized = Prepare(trimmed, out _);
        return ClassifyKind(normalized);
    }

    /// <summary>
    /// NeedsAmountConfirmation is set only when a positive amount exists and either the normalizer
    /// flagged a typo or the parser called the value ambiguous. A null or zero amount never asks
    /// for confirmation.
    /// </summary>
    public static VoiceFinancialIntent Parse(string rawText)
    {
        var trimmed = rawText?.Trim() ?? "";
        if (trimmed.Length == 0)
            return new VoiceFinancialIntent { Kind = VoiceFinancialIntentKind.Unknown, RawText = trimmed };

        var normalized = Prepare(trimmed, out var milTypo);
        var kind = ClassifyKind(normalized);
        var amount = VoiceSpanishAmountParser.TryParse(normalized, out var ambiguous);
        var detail = ExtractDetailAfterAmountSpan(normalized);

        // CounterpartyHint repeats the detail only for DebtNew and DebtPayment; every other kind
        // carries null there.
        return new VoiceFinancialIntent
        {
            Kind = kind,
            Amount = amount,
            Description = detail,
            CounterpartyHint = kind is VoiceFinancialIntentKind.DebtNew or VoiceFinancialIntentKind.DebtPayment
                ? detail
                : null,
            RawText = trimmed,
            NeedsAmountConfirmation = amount is > 0m && (milTypo || ambiguous)
        };
    }

    /// <summary>
    /// The given normalized text is prepared again, and the words after an amount are preferred.
    /// Without them, the whole-word keywords in the pattern are blanked out case-sensitively and
    /// the spaces collapsed. A prepared "nuevo gasto mercado" with no amount span leaves "mercado"
    /// and returns "Mercado", unless the result is noise or still parses as a positive amount.
    /// </summary>
    public static string? ExtractFreeTextDetail(string original, string normalized)
    {
        var n = Prepare(normalized, out _);
        var afterAmount = ExtractDetailAfterAmountSpan(n);
        if (!string.IsNullOrWhiteSpace(afterAmount))
            return afterAmount;

        var stripped = System.Text.RegularExpressions.Regex.Replace(
            n,
            @"\b(nuevo|nueva|ingreso|gasto|deuda|pesos|cop|mil|millon|millones)\b",
            " ",
            System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        stripped = System.Text.RegularExpressions.Regex.Replace(stripped, @"\s+", " ").Trim();

        if (IsNoiseDescription(stripped) || VoiceSpanishAmountParser.TryParse(stripped) is > 0m)
            return null;

        return string.IsNullOrWhiteSpace(stripped) ? null : CapitalizeFirst(ToTitleCase(stripped));
    }

    /// <summary>
    /// Each stage gets the previous stage's output. Only the amount normalizer reports the typo
    /// flag, which DetectKind discards and Parse uses for confirmation.
    /// </summary>
    private static string Prepare(string text, out bool milTypo)
    {
        var corrected = VoiceSttTranscriptCorrector.ApplySpanishFinancialTyposPublic(text);
        var expanded = VoiceAmountNormalizer.Normalize(corrected, out milTypo);
        return VoiceTextMatcher.NormalizeEnglishSynonyms(expanded);
    }

    /// <summary>Detalle después del monto principal (evita tomar ticket como descripción).</summary>
    private static string? ExtractDetailAfterAmountSpan(string normalized)
    {
        // Without an amount span there is nothing to anchor on, so no detail is returned even if
        // the phrase has other words.
        if (!VoiceSpanishAmountParser.TryFindAmountSpan(normalized, out _, out var start, out var length))
            return null;

        // The slice starts right after the matched amount. "50 mil pesos de almuerzo" leaves
        // "pesos de almuerzo", which the regex reduces to "almuerzo".
        // "en mercado" or "a Juan" lose their linking word the same way.
        var afterAmount = normalized[(start + length)..].Trim();
        afterAmount = System.Text.RegularExpressions.Regex.Replace(
            afterAmount,
            @"^(pesos\s*)?((?:de|en|a|con|para|por)\s+)?",
            "",
            System.Text.RegularExpressions.RegexOptions.CultureInvariant).Trim();

        // A remainder that is only a keyword such as "pesos" or "gasto", or one that is itself a
        // further figure, is rejected. This keeps the kind or the amount out of the description.
        if (string.IsNullOrWhiteSpace(afterAmount) || IsNoiseDescription(afterAmount))
            return null;

        if (VoiceSpanishAmountParser.TryParse(afterAmount) is > 0m)
            return null;

        return CapitalizeFirst(ToTitleCase(afterAmount));
    }

    /// <summary>
    /// Check order decides ties. A debt-payment phrase counts only alongside a debt, loan or credit
    /// word; otherwise checking goes on. Income is tested before new debt and expense, so text
    /// holding both "ingreso" and "deuda" is Income. Text with "pagué" and no earlier signal
    /// reaches the payment-phrase check and becomes Expense.
    /// </summary>
    private static VoiceFinancialIntentKind ClassifyKind(string normalized)
    {
        if (ContainsPhrase(normalized, DebtPaymentSignals) || ContainsPhrase(normalized, DebtPaymentSignalsEn))
        {
            if (ContainsAnyWord(normalized, "deuda", "prestamo", "credito", "debt", "loan", "credit"))
                return VoiceFinancialIntentKind.DebtPayment;
        }

        if (ContainsPhrase(normalized, IncomeSignals)
            || ContainsPhrase(normalized, IncomeSignalsEn)
            || HasStandaloneWord(normalized, "ingreso", "income")
            || normalized.Contains("registrar ingreso", StringComparison.Ordinal)
            || normalized.Contains("registra ingreso", StringComparison.Ordinal))
        {
            return VoiceFinancialIntentKind.Income;
        }

        if (ContainsPhrase(normalized, DebtSignals)
            || ContainsPhrase(normalized, DebtSignalsEn)
            || HasStandaloneWord(normalized, "deuda", "debo", "debt", "loan"))
        {
            return VoiceFinancialIntentKind.DebtNew;
        }

        if (ContainsPhrase(normalized, ExpenseSignals)
            || ContainsPhrase(normalized, ExpenseSignalsEn)
            || HasStandaloneWord(normalized, "gasto", "expense", "spending"))
        {
            return VoiceFinancialIntentKind.Expense;
        }

        if (ContainsPhrase(normalized, ExpensePaySignals))
            return VoiceFinancialIntentKind.Expense;

        if (ContainsAnyWord(normalized, "cobre", "recibi", "gane", "earned", "received"))
            return VoiceFinancialIntentKind.Income;

        return VoiceFinancialIntentKind.Unknown;
    }

    private static bool ContainsPhrase(string text, IEnumerable<string> phrases) =>
        phrases.Any(phrase => text.Contains(phrase, StringComparison.Ordinal));

    private static bool ContainsAnyWord(string text, params string[] words) =>
        words.Any(word => HasStandaloneWord(text, word));

    /// <summary>
    /// Regex word boundaries surround each escaped word. Matching is case-sensitive and stops at
    /// the first hit.
    /// </summary>
    private static bool HasStandaloneWord(string text, params string[] words)
    {
        foreach (var word in words)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(
                    text,
                    $@"\b{System.Text.RegularExpressions.Regex.Escape(word)}\b",
                    System.Text.RegularExpressions.RegexOptions.CultureInvariant))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True for empty text, a single keyword, a phrase opening with "nuevo " or "nueva ", or one
    /// holding both "well" and "ingreso". Checks run on the matcher-normalized form, and the final
    /// split catches text that normalizes to spaces only.
    /// </summary>
    private static bool IsNoiseDescription(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return true;

        var noise = VoiceTextMatcher.Normalize(text);
        if (noise is "ingreso" or "expense" or "gasto" or "deuda" or "nuevo" or "nueva" or "pesos" or "cop"
            or "well" or "meal" or "mean" or "debt" or "income")
            return true;
        if (noise.StartsWith("nuevo ", StringComparison.Ordinal) || noise.StartsWith("nueva ", StringComparison.Ordinal))
            return true;
        if (noise.Contains("well", StringComparison.Ordinal) && noise.Contains("ingreso", StringComparison.Ordinal))
            return true;
        return noise.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length == 0;
    }

    /// <summary>
    /// Uppercases the first character of each space-separated word and leaves the rest as is, so
    /// "pago de arriendo" becomes "Pago De Arriendo".
    /// </summary>
    private static string ToTitleCase(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "";
        return string.Join(' ', text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
    }

    /// <summary>
    /// Trims, then uppercases the first character; whitespace-only input returns an empty string.
    /// </summary>
    private static string CapitalizeFirst(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "";
        var trimmed = text.Trim();
        return char.ToUpperInvariant(trimmed[0]) + trimmed[1..];
    }
}
