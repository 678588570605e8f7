/*
 * Hands voice-collected values to a form through one static pending slot. The assistant calls Set,
 * and the first consumer takes and clears the slot, so a later Set replaces any value not yet
 * consumed. TryApplyTo fills whichever form view model it is given, while the bridge methods fill
 * only the form whose kind matches. Amounts are written as invariant text with up to two decimals;
 * for example, 1234.5 becomes "1234.5", with no group separator.
 */
using System.Globalization;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>Pendiente único entre VoiceAssistant y el formulario destino.</summary>
public static class VoiceFormPrefillSession
{
    private static VoiceFormPrefill? _pending;

    public static void Set(VoiceFormPrefill prefill) => _pending = prefill;

    /// <summary>
    /// Returns the pending value once and clears it; a second call without a new Set returns false.
    /// </summary>
    public static bool TryConsume(out VoiceFormPrefill? prefill)
    {
        if (_pending is null)
        {
            prefill = null;
            return false;
        }

        prefill = _pending;
        _pending = null;
        return true;
    }

    /// <summary>
    /// The slot is consumed before the null check, so a null view model still clears it. Fields are
    /// written whatever the kind, and the result only tells whether the prefill's kind fits the
    /// form. A missing amount writes an empty AmountText or PrincipalText.
    /// </summary>
    public static bool TryApplyTo(object viewModel)
    {
        if (!TryConsume(out var prefill) || viewModel is null)
            return false;

        var amountText = prefill.Amount is > 0m
            ? ((decimal)prefill.Amount.Value).ToString("0.##", CultureInfo.InvariantCulture)
            : "";

        switch (viewModel)
        {
            case MobileIncomeFormViewModel income:
                income.AmountText = amountText;
                if (!string.IsNullOrWhiteSpace(prefill.Description))
                    income.Description = prefill.Description.Trim();
                return prefill.Kind == VoiceFinancialIntentKind.Income;

            case MobileExpenseFormViewModel expense:
                expense.AmountText = amountText;
                if (!string.IsNullOrWhiteSpace(prefill.Description))
                    expense.Description = prefill.Description.Trim();
                return prefill.Kind == VoiceFinancialIntentKind.Expense;

            // Creditor comes from Creditor, or else from Description. RemainingText is set to the
            // principal only when an amount exists. Both DebtNew and DebtPayment count as a match.
            case MobileDebtFormViewModel debt:
                debt.PrincipalText = amountText;
                if (!string.IsNullOrWhiteSpace(prefill.Creditor))
                    debt.Creditor = prefill.Creditor.Trim();
                else if (!string.IsNullOrWhiteSpace(prefill.Description))
                    debt.Creditor = prefill.Description.Trim();
                if (prefill.Amount is > 0m)
                    debt.RemainingText = amountText;
                return prefill.Kind is VoiceFinancialIntentKind.DebtNew or VoiceFinancialIntentKind.DebtPayment;

            default:
                return false;
        }
    }
}

/// <summary>Aplica prefill en formularios antes de cargar el catálogo.</summary>
public static class VoiceFormPrefillBridge
{
    /// <summary>
    /// Each bridge method consumes the slot even when the kind does not match, which discards that
    /// prefill.
    /// </summary>
    public static void TryApplyIncome(MobileIncomeFormViewModel viewModel)
    {
        if (!VoiceFormPrefillSession.TryConsume(out var prefill) ||
            prefill?.Kind != VoiceFinancialIntentKind.Income)
            return;

        ApplyAmount(viewModel, prefill);
    }

    public static void TryApplyExpense(MobileExpenseFormViewModel viewModel)
    {
        if (!VoiceFormPrefillSession.TryConsume(out var prefill) ||
            prefill?.Kind != VoiceFinancialIntentKind.Expense)
            return;

        ApplyAmount(viewModel, prefill);
    }

    /// <summary>
    /// Accepts only DebtNew. A principal also sets RemainingText, and when there is no creditor the
    /// description goes to Notes rather than Creditor.
    /// </summary>
    public static void TryApplyDebt(MobileDebtFormViewModel viewModel)
    {
        if (!VoiceFormPrefillSession.TryConsume(out var prefill) ||
            prefill?.Kind != VoiceFinancialIntentKind.DebtNew)
            return;

        if (prefill.Amount is > 0m)
        {
            var text = ((decimal)prefill.Amount.Value).ToString("0.##", CultureInfo.InvariantCulture);
            viewModel.PrincipalText = text;
            viewModel.RemainingText = text;
        }

        if (!string.IsNullOrWhiteSpace(prefill.Creditor))
            viewModel.Creditor = prefill.Creditor;
        else if (!string.IsNullOrWhiteSpace(prefill.Description))
            viewModel.Notes = prefill.Description;
    }

    /// <summary>
    /// Unlike TryApplyTo, this leaves AmountText and Description untouched when no positive amount
    /// or no description is given.
    /// </summary>
    private static void ApplyAmount(MobileIncomeFormViewModel viewModel, VoiceFormPrefill prefill)
    {
        if (prefill.Amount is > 0m)
            viewModel.AmountText = prefill.Amount.Value.ToString("0.##", CultureInfo.InvariantCulture);
        if (!string.IsNullOrWhiteSpace(prefill.Description))
            viewModel.Description = prefill.Description;
    }

    private static void ApplyAmount(MobileExpenseFormViewModel viewModel, VoiceFormPrefill prefill)
    {
        if (prefill.Amount is > 0m)
            viewModel.AmountText = prefill.Amount.Value.ToString("0.##", CultureInfo.InvariantCulture);
        if (!string.IsNullOrWhiteSpace(prefill.Description))
            viewModel.Description = prefill.Description;
    }
}
