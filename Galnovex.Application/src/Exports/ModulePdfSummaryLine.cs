/*
 * Label and value pair rendered as one line of a PDF summary.
 */
namespace Galnovex.Application.Exports;

public sealed record ModulePdfSummaryLine(string Label, string Value);
