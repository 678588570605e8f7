namespace Galnovex.Application;

/// <summary>
/// Aplica el modo de display de montos seleccionado en Apariencia.
/// </summary>
public static class AppearanceDisplayMode
{
    /// <summary>
    /// True only after Apply received "abbreviated" in any letter case; false for "exact", null or
    /// any other value.
    /// </summary>
    public static bool AbbreviatedEnabled { get; private set; }

    /// <summary>Recibe <c>"abbreviated"</c> o <c>"exact"</c> según la configuración del usuario.</summary>
    public static void Apply(string moneyDisplay)
    {
        // A null argument compares unequal, so a missing setting falls back to exact amounts.
        AbbreviatedEnabled = string.Equals(moneyDisplay, "abbreviated", StringComparison.OrdinalIgnoreCase);
    }
}
