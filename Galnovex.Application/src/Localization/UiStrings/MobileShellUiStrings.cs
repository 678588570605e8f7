/*
 * Supplies the mobile shell's visible labels as static read-only properties, each looking up a
 * dotted key through GalnovexLocale.T with a Spanish default. The class holds no state of its own,
 * so properties can be read in any order and at any time. What each returns depends only on
 * GalnovexLocale at the moment of the read.
 */
using Galnovex.Domain;

namespace Galnovex.Application.Localization.UiStrings
{
    /// <summary>Texts for the mobile shell (tabs, home, section headers, theme snack).</summary>
    public static class MobileShellUiStrings
    {
        /// <summary>
        /// Each property calls GalnovexLocale.T on every read, so a label reflects the locale in
        /// effect at that moment rather than one cached at startup. The second argument is the
        /// Spanish default text.
        /// </summary>
        public static string TabHome => GalnovexLocale.T("mobile.tab.home", "Inicio");

        public static string TabMovements => GalnovexLocale.T("mobile.tab.movements", "Mov.");

        public static string TabFunds => GalnovexLocale.T("mobile.tab.funds", "Fondos");

        public static string TabMore => GalnovexLocale.T("mobile.tab.more", "Más");

        public static string Greeting => GalnovexLocale.T("mobile.greeting", "Hola");

        public static string HomeLead => GalnovexLocale.T("mobile.homeLead", "Este es tu resumen financiero");

        public static string IntegrityOk => GalnovexLocale.T("mobile.integrityOk", "Integridad OK");

        public static string QuickActions => GalnovexLocale.T("mobile.quickActions", "Acciones rápidas");

        /// <summary>
        /// The arrow glyph is part of the default text itself, not added by code here.
        /// </summary>
        public static string BackNav => GalnovexLocale.T("mobile.back", "← Volver");

        public static string NavNavigation => GalnovexLocale.T("mobile.nav.navigation", "Navegación");

        public static string NavNotifications => GalnovexLocale.T("mobile.nav.notifications", "Notificaciones");

        public static string NavAccount => GalnovexLocale.T("mobile.nav.account", "Cuenta");

        /// <summary>
        /// This key sits under form. rather than mobile., so the label is looked up under that
        /// entry.
        /// </summary>
        public static string VoiceQuickEntry => GalnovexLocale.T("form.voiceEntry", "Registro por voz");

        /// <summary>
        /// The upper case is written into the default text rather than applied by styling.
        /// </summary>
        public static string VoiceQuickSection => GalnovexLocale.T("mobile.voice.quickSection", "REGISTRO RÁPIDO");

        /// <summary>
        /// Looked up under a voice. key; the middle dot joins the hold and release instructions
        /// into one string.
        /// </summary>
        public static string VoiceHoldHint => GalnovexLocale.T("voice.holdMic", "Mantén presionado para hablar · suelta para interpretar");

        public static string VoiceTextPlaceholder => GalnovexLocale.T("mobile.voice.textPlaceholder", "Escribe aquí si prefieres texto...");

        public static string VoiceReset => GalnovexLocale.T("mobile.voice.reset", "Reiniciar");

        /// <summary>
        /// Light and dark each have their own key and full sentence rather than one text with the
        /// theme name filled in.
        /// </summary>
        public static string ThemeLightApplied => GalnovexLocale.T("mobile.theme.lightApplied", "Tema claro aplicado.");

        public static string ThemeDarkApplied => GalnovexLocale.T("mobile.theme.darkApplied", "Tema oscuro aplicado.");
    }
}
