using Galnovex.Application.Exports;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

// Ports registered in DI; those whose callers are not written yet declare no members.

/// <summary>Reads the executive report.</summary>
public interface IExecutiveReportStore
{
    Task<ExecutiveReportReadModel> LoadAsync(string period, DateOnly? from, DateOnly? to, bool compare, CancellationToken ct = default);
}

/// <summary>Renders the executive report as a document.</summary>
public interface IExecutiveReportDocumentRenderer
{
    byte[] RenderPdf(ExecutiveReportReadModel report);
}

/// <summary>Writes the executive report as a workbook.</summary>
public interface IExecutiveReportWorkbookWriter
{
    void Write(string path, ExecutiveReportReadModel report);
}

/// <summary>Reads the diagnosis board.</summary>
public interface IDiagnosisBoardStore
{
    Task<DiagnosisBoardReadModel> LoadAsync(long userId, IReadOnlyList<CeoOpportunityRow> ceoOpportunities, CancellationToken ct = default);
}

/// <summary>Reads how far the initial setup is.</summary>
public interface IInitialSetupReadinessStore
{
    Task<SettingsReadinessPanel> LoadAsync(long userId = 1, CancellationToken ct = default);
}

/// <summary>Links between expenses and suppliers.</summary>
public interface IExpenseSupplierLinkStore
{
    Task<IReadOnlyList<long>> GetLinkedSupplierIdsAsync(long expenseId, CancellationToken cancellationToken = default);
    Task SyncLinksAsync(long expenseId, IReadOnlyList<long> supplierIds, CancellationToken cancellationToken = default);
}

/// <summary>Catalog of people responsible for projects.</summary>
public interface IProjectResponsibleCatalog;

/// <summary>Renders a module table as PDF.</summary>
public interface IModuleTablePdfRenderer
{
    byte[] Render(ModulePdfDocument document);
}

/// <summary>Writes module sheets as a workbook.</summary>
public interface IModuleWorkbookWriter
{
    void Write(string path, IReadOnlyList<ModuleWorkbookSheet> sheets);
}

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
