/*
 * Supplies fixed Spanish hints for the speech recognizer: a vocabulary of intent words, money
 * verbs, spoken amounts, field names, confirmation words and common concepts, plus a spoken
 * prompt.
 */
namespace Galnovex.Mobile.Shared.Voice;

/// <summary>
/// Domain vocabulary used as speech recognition hints.
/// </summary>
public static class VoiceSpeechPhrases
{
    /// <summary>
    /// Both "sí" and "si" are listed. The list is built once and shared by every reader.
    /// </summary>
    public static IReadOnlyList<string> FinancialVocabulary { get; } =
    [
        "nuevo ingreso",
        "nuevo gasto",
        "nueva deuda",
        "ingreso",
        "gasto",
        "deuda",
        "egreso",
        "recibí",
        "me pagaron",
        "cobré",
        "gané",
        "gasté",
        "compré",
        "pagué",
        "debo",
        "diez mil",
        "veinte mil",
        "cincuenta mil",
        "cien mil",
        "un millón",
        "pesos",
        "COP",
        "fuente",
        "concepto",
        "acreedor",
        "categoría",
        "sí",
        "si",
        "no",
        "confirmar",
        "guardar",
        "repetir",
        "clientes",
        "proveedor",
        "nómina",
        "arriendo",
        "mercado",
    ];

    /// <summary>
    /// The prompt names the same three intents that the quick-entry saver can store: income,
    /// expense and new debt.
    /// </summary>
    public static string PromptHint =>
        "Di en español: nuevo ingreso, nuevo gasto o nueva deuda, con monto y concepto.";
}
