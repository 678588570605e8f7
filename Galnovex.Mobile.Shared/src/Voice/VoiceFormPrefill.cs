namespace Galnovex.Mobile.Shared.Voice;

/// <summary>Datos pre-cargados desde voz antes de ir al formulario manual.</summary>
public sealed class VoiceFormPrefill
{
    public VoiceFinancialIntentKind Kind { get; init; }

    public decimal? Amount { get; init; }

    public string? Description { get; init; }

    public string? Creditor { get; init; }

    /// <summary>
    /// COP is the default currency when voice did not set one.
    /// </summary>
    public string Currency { get; init; } = "COP";
}
