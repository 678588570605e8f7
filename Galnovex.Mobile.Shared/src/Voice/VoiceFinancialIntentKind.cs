namespace Galnovex.Mobile.Shared.Voice;

/// <summary>What a spoken phrase asks to record; Unknown until a kind is recognised.</summary>
public enum VoiceFinancialIntentKind
{
    Unknown,
    Income,
    Expense,
    DebtNew,
    DebtPayment,
}
