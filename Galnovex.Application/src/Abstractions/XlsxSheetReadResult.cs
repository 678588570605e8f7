namespace Galnovex.Application.Abstractions;

/// <summary>Rows of the first worksheet, with the workbook's sheet count and the first sheet's name.</summary>
public sealed record XlsxSheetReadResult(IReadOnlyList<IReadOnlyList<string>> Rows, int SheetCount, string FirstSheetName);
