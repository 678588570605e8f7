/*
 * Turns a raw grid of spreadsheet cells into a header list, data rows and a prep report for a
 * financial-history import. Normalize drops blank rows and picks as header the row, among the
 * first 30 non-empty ones, with the most cells matching known column words after accent stripping.
 * It then drops rows that open with a totals word and records what it skipped as Spanish warnings
 * and tips. The header and totals checks are public and can be called on their own.
 */
using System.Text.RegularExpressions;

namespace Galnovex.Application.Import;

public static class FinancialHistoryTableNormalizer
{
    /// <summary>
    /// Anchored, so it matches only a whole normalized cell: "Descripción" becomes "descripcion"
    /// and matches, but "fecha_pago" does not.
    /// </summary>
    private static readonly Regex HeaderTokenRx = new(
        @"^(fecha|date|descripcion|description|concepto|detalle|monto|amount|valor|importe|tipo|type|naturaleza|categoria|category|rubro|fuente|origen|fondo|metodo|moneda)$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The word boundaries keep "Totalizado" from matching, since no boundary follows "total"
    /// there.
    /// </summary>
    private static readonly Regex TotalTokenRx = new(
        @"\b(total|subtotal|suma|resumen|gran\s*total|totales)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static FinancialHistoryParseResult Normalize(
        string sourceFileName,
        IReadOnlyList<IReadOnlyList<string>> rawRows,
        int? excelSheetCount = null,
        string? excelFirstSheetName = null)
    {
        // The original index is kept so HeaderRowIndex can point into rawRows; a row with no cells
        // counts as empty, because All is true on an empty list.
        var nonEmpty = rawRows.Select((cells, index) => (index, cells))
            .Where(x => !x.cells.All(string.IsNullOrWhiteSpace))
            .ToList();

        var skippedEmpty = rawRows.Count - nonEmpty.Count;

        if (nonEmpty.Count == 0)
        {
            // Headers and Rows keep their defaults here.
            return new FinancialHistoryParseResult
            {
                Table = new FinancialHistoryRawTable { SourceFileName = sourceFileName },
                Prep = new FinancialHistoryImportPrepReport
                {
                    RawRowCount = rawRows.Count,
                    SkippedEmptyRows = skippedEmpty,
                    ExcelSheetCount = excelSheetCount,
                    ExcelFirstSheetName = excelFirstSheetName,
                    Warnings = new List<string> { "El archivo no contiene filas con datos." },
                    Tips = FinancialHistoryImportAdvisor.StaticTips
                }
            };
        }

        var headerIndex = FindHeaderRowIndex(nonEmpty.Select(x => x.cells).ToList());
        var headerRow = nonEmpty[headerIndex].cells;
        // True whenever at least one cell of the chosen row matches a known column word.
        var headerLooksReal = HeaderScore(headerRow) >= 2 || headerRow.Any(IsLikelyHeaderCell);

        // Without a real header, columns get names like "Columna 1", and the row stays as data
        // because dataStart then equals headerIndex.
        var headers = headerLooksReal
            ? headerRow.Select(NormalizeHeader).ToList()
            : headerRow.Select((_, i) => $"Columna {i + 1}").ToList();

        var dataStart = headerIndex + (headerLooksReal ? 1 : 0);
        // Counts only non-empty rows above the header; blank ones go to skippedEmpty. Example:
        // title, blank, header gives 1 title row, 1 empty row and HeaderRowIndex 2.
        var skippedBeforeHeader = headerLooksReal ? headerIndex : 0;

        var dataRows = new List<IReadOnlyList<string>>();
        var skippedTotals = 0;

        for (var i = dataStart; i < nonEmpty.Count; i++)
        {
            var cells = nonEmpty[i].cells;
            // Applies to every row after the header, not just the last ones.
            if (IsLikelyTotalRow(cells))
            {
                skippedTotals++;
                continue;
            }

            dataRows.Add(cells);
        }

        var warnings = new List<string>();
        var tips = new List<string>(FinancialHistoryImportAdvisor.StaticTips);

        // The pattern is false when the count is null.
        if (excelSheetCount is > 1)
        {
            warnings.Add($"El archivo tiene {excelSheetCount} hojas. Solo se importa la primera"
                + (string.IsNullOrWhiteSpace(excelFirstSheetName) ? "." : $" («{excelFirstSheetName}»)."));
            tips.Add("Si tus ingresos y gastos están en hojas distintas, exporta cada hoja a un archivo o unifícalas en una sola.");
        }

        if (skippedBeforeHeader > 0)
        {
            tips.Add($"Se omitieron {skippedBeforeHeader} fila(s) de título antes del encabezado de columnas.");
        }

        if (skippedTotals > 0)
        {
            tips.Add($"Se omitieron {skippedTotals} fila(s) de totales o resumen al final de la tabla.");
        }

        if (!headerLooksReal)
        {
            warnings.Add("No se detectó una fila de encabezados clara. Asigna las columnas manualmente en el siguiente paso.");
        }

        if (dataRows.Count == 0)
        {
            warnings.Add("No quedaron filas de movimientos después de preparar el archivo. Revisa que haya datos bajo los encabezados.");
        }

        return new FinancialHistoryParseResult
        {
            Table = new FinancialHistoryRawTable
            {
                SourceFileName = sourceFileName,
                Headers = headers,
                Rows = dataRows
            },
            Prep = new FinancialHistoryImportPrepReport
            {
                RawRowCount = rawRows.Count,
                HeaderRowIndex = nonEmpty[headerIndex].index,
                SkippedTitleRows = skippedBeforeHeader,
                SkippedEmptyRows = skippedEmpty,
                SkippedTotalRows = skippedTotals,
                ExcelSheetCount = excelSheetCount,
                ExcelFirstSheetName = excelFirstSheetName,
                Warnings = warnings,
                Tips = tips
            }
        };
    }

    public static bool IsLikelyHeaderCell(string cell)
    {
        var h = NormalizeHeader(cell);
        return HeaderTokenRx.IsMatch(h);
    }

    public static bool IsLikelyTotalRow(IReadOnlyList<string> cells)
    {
        // Normalize never passes such a row, since blank rows are removed first.
        if (cells.All(string.IsNullOrWhiteSpace))
        {
            return false;
        }

        // A row is a totals row when its first non-empty cell begins with "total", "suma",
        // "resumen" and the like; those words later in a description leave the row as data.
        var first = cells.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "";
        var lead = TotalTokenRx.Match(first.TrimStart());
        // "Total gastos" is a totals row; "Pago total" stays data because the match starts after
        // index 0.
        return lead.Success && lead.Index == 0;
    }

    private static int FindHeaderRowIndex(IReadOnlyList<IReadOnlyList<string>> rows)
    {
        var bestIndex = 0;
        var bestScore = -1;
        // Only the first 30 non-empty rows are scanned, and the strict comparison keeps the
        // earliest row on ties.
        var max = Math.Min(rows.Count, 30);

        for (var i = 0; i < max; i++)
        {
            var score = HeaderScore(rows[i]);
            if (score > bestScore)
            {
                bestScore = score;
                bestIndex = i;
            }
        }

        // Falls back to row 0 when no row has any matching cell; Normalize then treats that row as
        // data.
        return bestScore >= 1 ? bestIndex : 0;
    }

    private static int HeaderScore(IReadOnlyList<string> cells)
        => cells.Count(IsLikelyHeaderCell);

    /// <summary>
    /// Lowercases, replaces accented vowels, turns each run of other characters into one underscore
    /// and trims underscores at both ends: "Monto ($)" becomes "monto". Null becomes an empty
    /// string.
    /// </summary>
    private static string NormalizeHeader(string h) =>
        Regex.Replace(
                (h ?? "").Trim().ToLowerInvariant()
                    .Replace("ción", "cion", StringComparison.Ordinal)
                    .Replace("á", "a")
                    .Replace("é", "e")
                    .Replace("í", "i")
                    .Replace("ó", "o")
                    .Replace("ú", "u"),
                "[^a-z0-9]+", "_")
            .Trim('_');
}
