/*
 * Opens the entry form that matches a voice-recognised intent and hands it the prefilled values
 * through a shared session slot. The prefill is stored before routing, so the form finds it when
 * it loads.
 */
using Galnovex.Mobile.Shared.Voice;

namespace Galnovex.Mobile.Navigation;

public static class MobileVoiceFormNavigator
{
    public static async Task OpenPrefilledFormAsync(VoiceFormPrefill prefill)
    {
        // Stored even for kinds that have no form; in that case no navigation happens.
        VoiceFormPrefillSession.Set(prefill);
        var route = prefill.Kind switch
        {
            VoiceFinancialIntentKind.Expense => "mobile-expense-form",
            VoiceFinancialIntentKind.Income => "mobile-income-form",
            VoiceFinancialIntentKind.DebtNew or VoiceFinancialIntentKind.DebtPayment => "mobile-debt-form",
            _ => null,
        };

        if (route is null)
            return;

        await Shell.Current.GoToAsync(route).ConfigureAwait(true);
    }
}
