/*
 * Opens the form that matches a voice intent, after storing its prefill in
 * VoiceFormPrefillSession. New debts and debt payments share the debt form.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.Voice;

namespace Galnovex.Mobile.Infrastructure.Voice;

public sealed class MobileVoiceFormNavigator : IVoiceFormNavigator
{
    public async Task OpenFormAsync(VoiceFormPrefill prefill)
    {
        VoiceFormPrefillSession.Set(prefill);

        // The prefill is stored before any navigation starts. A kind with no case here navigates
        // nowhere, yet its prefill stays stored.
        switch (prefill.Kind)
        {
            case VoiceFinancialIntentKind.Expense:
                await MobileNavigator.GoToExpenseFormAsync().ConfigureAwait(false);
                break;
            case VoiceFinancialIntentKind.Income:
                await MobileNavigator.GoToIncomeFormAsync().ConfigureAwait(false);
                break;
            case VoiceFinancialIntentKind.DebtNew:
            case VoiceFinancialIntentKind.DebtPayment:
                await MobileNavigator.GoToDebtFormAsync().ConfigureAwait(false);
                break;
        }
    }
}
