using Galnovex.Application.Localization;

namespace Galnovex.Application.Localization.UiStrings;

/// <summary>
/// Each property calls GalnovexLocale.T on every read, so text follows the current locale; the
/// second argument is the Spanish default.
/// </summary>
public static class HelpUiStrings
{
    public static string PageCategory => GalnovexLocale.T("help.pageCategory", "Aprendizaje integrado");
    public static string PageTitle => GalnovexLocale.T("help.pageTitle", "Centro de Ayuda");
    public static string PageDescription => GalnovexLocale.T("help.pageDescription", "Aprende a usar Galnedor365 sin salir de la aplicación. Busca un tema o elige una categoría.");
    public static string Search => GalnovexLocale.T("help.search", "Buscar");
    public static string SearchPlaceholder => GalnovexLocale.T("help.searchPlaceholder", "Ej. fondos, deudas, backup…");
    /// <summary>
    /// {0} is the search text; translations must keep the placeholder for string.Format.
    /// </summary>
    public static string NoResults => GalnovexLocale.T("help.noResults", "No hay resultados para “{0}”.");
}
