namespace Galnovex.Application.Content;

/// <summary>
/// Textos legales de producto en castellano.
/// </summary>
public static class GalnovexLegalCopy
{
    /// <summary>
    /// Aviso de que las recomendaciones son automáticas sobre datos propios y no
    /// sustituyen asesoría profesional.
    /// </summary>
    public const string FinancialAdviceDisclaimer =
        "IMPORTANTE: Los análisis de Galnovex365 son automáticos y se basan únicamente en la información que " +
        "registraste. No constituyen asesoría financiera, tributaria, legal, contable ni de inversión. " +
        "Antes de decisiones importantes consulta a un profesional calificado. Galnovex365 es una herramienta de " +
        "apoyo para el análisis y control financiero.";
}
