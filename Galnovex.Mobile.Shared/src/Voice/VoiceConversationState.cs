namespace Galnovex.Mobile.Shared.Voice;

/// <summary>The question the voice dialog is waiting on, in the order ResolveStep walks them.</summary>
public enum VoiceConversationStep
{
    AwaitKind,
    AwaitAmount,
    AwaitAmountConfirm,
    AwaitDetail,
    AwaitClarification,
    Confirm,
}

/// <summary>How a reply to the final "¿Deseas guardarlo?" was read.</summary>
public enum VoiceConfirmationResult
{
    Unrecognized,
    Affirmative,
    Negative,
    Correction,
}

/// <summary>What the voice dialog has gathered so far; the engine and interpreter fill it reply by reply.</summary>
public sealed class VoiceConversationState
{
    public VoiceConversationStep Step { get; set; } = VoiceConversationStep.AwaitKind;

    public VoiceFinancialIntentKind Kind { get; set; } = VoiceFinancialIntentKind.Unknown;

    /// <summary>The confirmed amount; a doubtful one waits in PendingAmount.</summary>
    public decimal? Amount { get; set; }

    public decimal? PendingAmount { get; set; }

    public string? Detail { get; set; }

    public string? ClarificationQuestion { get; set; }

    /// <summary>Voice amounts are spoken and shown as Colombian pesos.</summary>
    public string Currency { get; } = "COP";
}
