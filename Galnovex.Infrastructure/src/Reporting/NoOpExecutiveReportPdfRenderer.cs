using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Infrastructure.Reporting;

/// <summary>
/// Mobile targets do not run QuestPDF reliably — HTML/CSV/Excel remain available.
/// </summary>
public sealed class NoOpExecutiveReportPdfRenderer : IExecutiveReportDocumentRenderer
{
    /// <summary>
    /// Always throws, so callers on mobile must catch this and offer HTML, CSV or Excel instead.
    /// </summary>
    public byte[] RenderPdf(ExecutiveReportReadModel report)
        => throw new PlatformNotSupportedException(
            "La exportación PDF no está disponible en dispositivos móviles. Use HTML, CSV o Excel.");
}
