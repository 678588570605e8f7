/*
 * Supplies the user-facing texts for voice entry and for creating a movement. Each text is fetched
 * from GalnovexLocale.T by a key, with Spanish text passed alongside. The properties are
 * expression-bodied, so the lookup runs again on every read instead of once. MapSpeechError turns
 * a raw error string from a speech recognizer into one of these messages, using case-insensitive
 * keyword checks.
 */
using System;
using Galnovex.Application.Localization;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>Textos localizados de voz / crear movimiento.</summary>
public static class VoiceUserMessages
{
    public static string Listening => GalnovexLocale.T("voice.listening", "Escuchando...");
    public static string Processing => GalnovexLocale.T("voice.processing", "Procesando…");
    public static string MicPermissionDenied => GalnovexLocale.T("voice.micDenied", "Se necesita permiso de micrófono para registrar por voz.");
    public static string SpeechPermissionDenied => GalnovexLocale.T("voice.micDenied", "Se necesita permiso de reconocimiento de voz.");
    public static string NotUnderstood => GalnovexLocale.T("voice.notUnderstood", "No entendí lo que dijiste.");
    public static string NoSpeechUnderstood => GalnovexLocale.T("voice.noSpeech", "No se captó voz. Mantén presionado el micrófono, habla claro y suéltalo al terminar. También puedes escribir abajo.");
    public static string NoMatch => GalnovexLocale.T("voice.noMatch", "No pudimos entender la voz. Intenta nuevamente.");
    public static string SpeechTimeout => GalnovexLocale.T("voice.timeout", "No detectamos voz. Habla de nuevo con claridad.");
    public static string SpeechNetwork => GalnovexLocale.T("voice.network", "El reconocimiento de voz necesita conexión. Revisa tu red e intenta de nuevo.");
    public static string SpeechClient => GalnovexLocale.T("voice.client", "El reconocimiento de voz no respondió. Intenta nuevamente.");
    public static string SpeechUnavailable => GalnovexLocale.T("voice.unavailable", "El reconocimiento de voz no está disponible en este dispositivo.");
    public static string SpeechEngineUnavailable => GalnovexLocale.T("voice.engineUnavailable", "El reconocimiento de voz no está disponible. Escribe la frase abajo e interpreta el texto.");
    public static string EmptyTranscript => GalnovexLocale.T("voice.emptyTranscript", "No se detectó texto. Habla de nuevo o escríbelo abajo.");
    public static string MissingKind => GalnovexLocale.T("voice.missingKind", "No identificamos si es ingreso, gasto o deuda. Repite indicando el tipo.");
    public static string MissingAmount => GalnovexLocale.T("voice.missingAmount", "No detectamos el monto. Dilo en números (por ejemplo: diez mil) o escríbelo abajo.");
    public static string InvalidAmount => GalnovexLocale.T("voice.invalidAmount", "Ingresa un monto válido mayor que cero.");
    public static string ConfirmUnrecognized => GalnovexLocale.T("voice.confirmUnrecognized", "Di «sí» para guardar, «no» para corregir o «repetir» para volver a escuchar.");
    public static string ConfirmDeclined => GalnovexLocale.T("voice.confirmDeclined", "De acuerdo. Corrige el dato que necesites o di «sí» cuando estés listo.");
    public static string HoldWhileSpeaking => GalnovexLocale.T("voice.holdWhileSpeaking", "Mantén el micrófono mientras hablas y suéltalo al terminar.");
    /// <summary>
    /// Contains a {0} slot, which the caller must fill with the failure detail, for example through
    /// string.Format, before showing the text.
    /// </summary>
    public static string SaveFailed => GalnovexLocale.T("voice.saveFailed", "No pude guardar: {0}");

    /// <summary>
    /// Checks run in a fixed order and the first match wins, so the engine-unavailable group takes
    /// precedence over the no-speech and permission keywords. Text containing "network" therefore
    /// maps to SpeechEngineUnavailable rather than SpeechNetwork. Likewise, "permission denied, no
    /// speech" maps to NoSpeechUnderstood. Blank input, and any text that matches no group, also
    /// give NoSpeechUnderstood.
    /// </summary>
    public static string MapSpeechError(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return NoSpeechUnderstood;
        }

        // Invariant lowercasing lets the lowercase keywords below match whatever casing the
        // recognizer reports.
        var e = raw.ToLowerInvariant();
        if (e.Contains("language", StringComparison.Ordinal) ||
            e.Contains("not supported", StringComparison.Ordinal) ||
            e.Contains("unavailable", StringComparison.Ordinal) ||
            e.Contains("network", StringComparison.Ordinal))
        {
            return SpeechEngineUnavailable;
        }

        // The last test needs both words, so "Recognition failed" matches but a bare "recognition"
        // does not; "fail" also covers "failed" and "failure".
        if (e.Contains("nomatch", StringComparison.Ordinal) ||
            e.Contains("no match", StringComparison.Ordinal) ||
            e.Contains("no speech", StringComparison.Ordinal) ||
            e.Contains("failure in speech", StringComparison.Ordinal) ||
            (e.Contains("recognition", StringComparison.Ordinal) && e.Contains("fail", StringComparison.Ordinal)))
        {
            return NoSpeechUnderstood;
        }

        // Reached only when no earlier group matched, so "Microphone permission denied" returns
        // MicPermissionDenied.
        if (e.Contains("permission", StringComparison.Ordinal) || e.Contains("denied", StringComparison.Ordinal))
        {
            return MicPermissionDenied;
        }

        return NoSpeechUnderstood;
    }
}
