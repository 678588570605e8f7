/*
 * Renders the executive report PDF by passing the whole read model to
 * ExecutiveReportPdfBuilder.Generate and returning its bytes.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Infrastructure.Reporting;

public sealed class QuestPdfExecutiveReportRenderer : IExecutiveReportDocumentRenderer
{
    public byte[] RenderPdf(ExecutiveReportReadModel report)
        => ExecutiveReportPdfBuilder.Generate(report);
}
