/*
 * File formats a module export can be produced in: CSV, XLSX or PDF.
 */
namespace Galnovex.Application.Exports;

public enum ModuleExportFormat
{
    Csv,
    Xlsx,
    Pdf,
}
