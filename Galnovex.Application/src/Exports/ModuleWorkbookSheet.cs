namespace Galnovex.Application.Exports;

/// <summary>Worksheet data for multi-tab Excel exports (summary, funds, movements, etc.).</summary>
public sealed record ModuleWorkbookSheet(
    string Name,
    IReadOnlyList<string> Headers,
    IEnumerable<object[]> Rows);
