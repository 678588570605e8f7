/*
 * Gives texts shared across many screens (buttons, field names, confirmations and validation
 * messages) as read-only static properties, and keeps no state of its own. Each property passes a
 * key starting with "common." to GalnovexLocale.T along with a Spanish fallback. Several of them
 * have the same wording as properties in BackupsUiStrings but use their own keys, so the two sets
 * are translated separately.
 */
using Galnovex.Application.Localization;

namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Textos comunes de la interfaz (botones, validaciones y títulos reutilizados).
/// </summary>
public static class CommonUiStrings
{
    public static string Save => GalnovexLocale.T("common.save", "Guardar");
    public static string Cancel => GalnovexLocale.T("common.cancel", "Cancelar");
    public static string Close => GalnovexLocale.T("common.close", "Cerrar");
    public static string Delete => GalnovexLocale.T("common.delete", "Eliminar");
    public static string Edit => GalnovexLocale.T("common.edit", "Editar");
    public static string New => GalnovexLocale.T("common.new", "Nuevo");
    public static string Search => GalnovexLocale.T("common.search", "Buscar");
    /// <summary>
    /// The fallback ends in the single ellipsis character "…", as Browse does further down.
    /// </summary>
    public static string Loading => GalnovexLocale.T("common.loading", "Cargando…");
    public static string Yes => GalnovexLocale.T("common.yes", "Sí");
    public static string No => GalnovexLocale.T("common.no", "No");
    /// <summary>
    /// The key is common.ok, but the fallback shown is "Listo", not "OK".
    /// </summary>
    public static string Ok => GalnovexLocale.T("common.ok", "Listo");
    /// <summary>
    /// Back ("Volver") and BackStep ("Atrás") are different keys with different words, and
    /// BackupsUiStrings.Back has this same fallback under its own key.
    /// </summary>
    public static string Back => GalnovexLocale.T("common.back", "Volver");
    public static string Next => GalnovexLocale.T("common.next", "Siguiente");
    public static string Skip => GalnovexLocale.T("common.skip", "Omitir");
    public static string Confirm => GalnovexLocale.T("common.confirm", "Confirmar");
    public static string Logout => GalnovexLocale.T("common.logout", "Cerrar sesión");
    /// <summary>
    /// Email and EmailShort are separate keys, giving a full and a short label.
    /// </summary>
    public static string Email => GalnovexLocale.T("common.email", "Correo electrónico");
    public static string Password => GalnovexLocale.T("common.password", "Contraseña");
    public static string Name => GalnovexLocale.T("common.name", "Nombre");
    /// <summary>
    /// Optional and Required have lowercase fallbacks, so no casing is adjusted here if the text
    /// starts a sentence.
    /// </summary>
    public static string Optional => GalnovexLocale.T("common.optional", "opcional");
    public static string Required => GalnovexLocale.T("common.required", "obligatorio");
    public static string Export => GalnovexLocale.T("common.export", "Exportar");
    public static string Import => GalnovexLocale.T("common.import", "Importar");
    public static string Refresh => GalnovexLocale.T("common.refresh", "Actualizar");
    public static string Sync => GalnovexLocale.T("common.sync", "Sincronizar");
    public static string Connect => GalnovexLocale.T("common.connect", "Conectar");
    public static string Disconnect => GalnovexLocale.T("common.disconnect", "Desconectar");
    public static string Continue => GalnovexLocale.T("common.continue", "Continuar");
    public static string Finish => GalnovexLocale.T("common.finish", "Finalizar");
    public static string Add => GalnovexLocale.T("common.add", "Agregar");
    public static string Remove => GalnovexLocale.T("common.remove", "Quitar");
    public static string All => GalnovexLocale.T("common.all", "Todos");
    public static string None => GalnovexLocale.T("common.none", "Ninguno");
    public static string Total => GalnovexLocale.T("common.total", "Total");
    public static string Date => GalnovexLocale.T("common.date", "Fecha");
    public static string Amount => GalnovexLocale.T("common.amount", "Monto");
    public static string Description => GalnovexLocale.T("common.description", "Descripción");
    public static string Category => GalnovexLocale.T("common.category", "Categoría");
    public static string Status => GalnovexLocale.T("common.status", "Estado");
    public static string Actions => GalnovexLocale.T("common.actions", "Acciones");
    public static string Notes => GalnovexLocale.T("common.notes", "Notas");
    public static string Filter => GalnovexLocale.T("common.filter", "Filtrar");
    public static string NoResults => GalnovexLocale.T("common.noResults", "Sin resultados");
    public static string ErrorGeneric => GalnovexLocale.T("common.errorGeneric", "Ocurrió un error. Intenta de nuevo.");
    /// <summary>
    /// The " · " separator is part of the text, so a translation has to include its own separator.
    /// </summary>
    public static string LocalModeBadge => GalnovexLocale.T("common.localModeBadge", "Modo local · Datos en tu PC");
    public static string RememberMe => GalnovexLocale.T("common.rememberMe", "Recordarme");
    public static string GoHome => GalnovexLocale.T("common.goHome", "Ir al inicio");
    public static string Browse => GalnovexLocale.T("common.browse", "Examinar…");
    public static string BackStep => GalnovexLocale.T("common.backStep", "Atrás");
    public static string EmailShort => GalnovexLocale.T("common.emailShort", "Correo");
    public static string EmptyData => GalnovexLocale.T("common.emptyData", "Sin datos");
    public static string Clear => GalnovexLocale.T("common.clear", "Limpiar");
    public static string Previous => GalnovexLocale.T("common.previous", "Anterior");
    public static string Manage => GalnovexLocale.T("common.manage", "Gestionar");
    public static string ViewAll => GalnovexLocale.T("common.viewAll", "Ver todos");
    public static string Finance => GalnovexLocale.T("common.finance", "Finanzas");
    public static string Module => GalnovexLocale.T("common.module", "Módulo");
    public static string SettingsSystem => GalnovexLocale.T("common.settingsSystem", "Configuración · Sistema");
    public static string ProfileUpdated => GalnovexLocale.T("common.profileUpdated", "Perfil actualizado correctamente.");
    public static string ExportDone => GalnovexLocale.T("common.exportDone", "Exportación generada.");
    public static string PreferencesSaved => GalnovexLocale.T("common.preferencesSaved", "Preferencias guardadas.");
    public static string NameRequired => GalnovexLocale.T("common.nameRequired", "El nombre es obligatorio.");
    /// <summary>
    /// The limit inside "máx. 160" is only text and nothing here ties it to a check, so if the
    /// limit changes this message has to be edited by hand; the same goes for "máx. 150" in
    /// HabitNameRequiredMax150.
    /// </summary>
    public static string ProjectNameRequired => GalnovexLocale.T("common.projectNameRequired", "El nombre del proyecto es obligatorio (máx. 160).");
    public static string CurrentValueRequired => GalnovexLocale.T("common.currentValueRequired", "El valor actual es obligatorio.");
    /// <summary>
    /// HabitNameRequired and HabitNameRequiredMax150 are two messages, one with the limit stated
    /// and one without, so the caller chooses which one to show.
    /// </summary>
    public static string HabitNameRequired => GalnovexLocale.T("common.habitNameRequired", "El nombre del hábito es obligatorio.");
    public static string HabitNameRequiredMax150 => GalnovexLocale.T("common.habitNameRequiredMax150", "El nombre del hábito es obligatorio (máx. 150).");
    public static string Cloud => GalnovexLocale.T("common.cloud", "Nube");
    /// <summary>
    /// "Sin conexión" and "Nunca" are written as one fixed string with a middle dot, not built from
    /// Never or Disconnected, so changing those texts does not change this one.
    /// </summary>
    public static string NoConnection => GalnovexLocale.T("common.noConnection", "Sin conexión · Nunca");
}
