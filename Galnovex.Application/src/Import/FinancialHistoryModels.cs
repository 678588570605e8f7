using Galnovex.Application.Localization;

namespace Galnovex.Application.Import;

/// <summary>Spreadsheet rows under their header, as read from the imported file.</summary>
public sealed class FinancialHistoryRawTable
{
    public string SourceFileName { get; init; } = "";
    public IReadOnlyList<string> Headers { get; init; } = [];
    public IReadOnlyList<IReadOnlyList<string>> Rows { get; init; } = [];
}

/// <summary>What preparing the file did: rows skipped, header position, warnings and tips.</summary>
public sealed class FinancialHistoryImportPrepReport
{
    public int RawRowCount { get; init; }
    public int HeaderRowIndex { get; init; }
    public int SkippedTitleRows { get; init; }
    public int SkippedEmptyRows { get; init; }
    public int SkippedTotalRows { get; init; }
    public int? ExcelSheetCount { get; init; }
    public string? ExcelFirstSheetName { get; init; }
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public IReadOnlyList<string> Tips { get; init; } = [];
}

/// <summary>Prepared table plus the preparation report.</summary>
public sealed class FinancialHistoryParseResult
{
    public FinancialHistoryRawTable Table { get; init; } = new();
    public FinancialHistoryImportPrepReport Prep { get; init; } = new();
}

/// <summary>Advice shown with every financial history import.</summary>
public static class FinancialHistoryImportAdvisor
{
    /// <summary>General tips, in the active locale.</summary>
    public static IReadOnlyList<string> StaticTips =>
    [
        GalnovexLocale.T("import.tip.oneTable", "Usa una sola tabla por hoja, con los encabezados en la primera fila."),
        GalnovexLocale.T("import.tip.columns", "Incluye al menos fecha, descripción y monto; el tipo (ingreso o gasto) mejora la clasificación."),
        GalnovexLocale.T("import.tip.amounts", "Escribe los montos como números, sin símbolos de moneda ni textos."),
    ];
}
