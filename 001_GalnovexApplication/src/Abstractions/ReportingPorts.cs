namespace Galnovex.Application.Abstractions;

// Ports registered in DI whose callers (use cases) are not written yet, so they declare no members.

/// <summary>Reads the executive report.</summary>
public interface IExecutiveReportStore;

/// <summary>Renders the executive report as a document.</summary>
public interface IExecutiveReportDocumentRenderer;

/// <summary>Writes the executive report as a workbook.</summary>
public interface IExecutiveReportWorkbookWriter;

/// <summary>Reads the diagnosis board.</summary>
public interface IDiagnosisBoardStore;

/// <summary>Reads how far the initial setup is.</summary>
public interface IInitialSetupReadinessStore;

/// <summary>Links between expenses and suppliers.</summary>
public interface IExpenseSupplierLinkStore;

/// <summary>Catalog of people responsible for projects.</summary>
public interface IProjectResponsibleCatalog;

/// <summary>Renders a module table as PDF.</summary>
public interface IModuleTablePdfRenderer;

/// <summary>Writes module sheets as a workbook.</summary>
public interface IModuleWorkbookWriter;

/// <summary>Renders income and expense lists as PDF.</summary>
public interface IMovementListPdfRenderer;

/// <summary>A person responsible for projects.</summary>
public sealed record ProjectResponsibleRow(long Id, string Name);

/// <summary>One movement line of an exported list.</summary>
public sealed class MovementExportLine
{
    public string Fecha { get; init; } = "";
    public string Descripcion { get; init; } = "";
    public string Categoria { get; init; } = "";
    public string Monto { get; init; } = "";
    public string Moneda { get; init; } = "";
    public string Extra { get; init; } = "";
}
