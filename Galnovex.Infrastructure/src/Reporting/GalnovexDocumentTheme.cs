using QuestPDF.Infrastructure;

namespace Galnovex.Infrastructure.Reporting;

/// <summary>
/// Shared QuestPDF colours for Galnovex PDFs. Call
/// <see cref="EnsureLicense"/> (idempotent) before generating any document.
/// </summary>
public static class GalnovexDocumentTheme
{
    /// <summary>
    /// Colours are hex strings in "#RRGGBB" form, as QuestPDF colour arguments accept.
    /// </summary>
    public static readonly string Brand = "#6D5DF6";
    public static readonly string Ink = "#0F172A";
    public static readonly string Muted = "#64748B";
    public static readonly string Line = "#E2E8F0";
    public static readonly string Surface = "#F8FAFC";
    public static readonly string Good = "#059669";
    public static readonly string Warn = "#B45309";
    public static readonly string Info = "#1D4ED8";
    public static readonly string Danger = "#DC2626";

    /// <summary>
    /// Safe to call repeatedly, since it only reassigns the same licence value.
    /// </summary>
    public static void EnsureLicense()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }
}
