/*
 * Turns an uploaded statement into preview rows of movements without saving anything. ExecuteAsync
 * picks a parser by file extension. Delimited text, SpreadsheetML, xlsx sheets and CSV embedded in
 * SVG all go through ParseTable, which maps columns by header or by sampling the first row. PDF
 * text and SVG text elements go line by line through ParseLooseLine, which needs both a date and
 * an amount on the same line. All these paths share TryParseDate, TryParseMoney and InferKind.
 * After parsing, the rows get the caller's kind hint, then in-file duplicate marking, then 1-based
 * numbering, in that order.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Lee un archivo (PDF, Excel, SVG o CSV) y genera borradores estructurados
/// para previsualización antes de guardar en la base de datos.
/// </summary>
public sealed class ParseMovementImport
{
    /// <summary>
    /// Reads the .pdf input, and _xlsx below reads the .xlsx input; every other format is read here
    /// as text.
    /// </summary>
    private readonly IPdfTextExtractor _pdf;
    private readonly IXlsxTableReader _xlsx;
    private readonly IFinancialEngine _engine;

    /// <summary>
    /// Amount pattern: optional sign and currency token, then either grouped thousands with an
    /// optional 1–2 digit decimal tail ("1.234.567,89", "1.500") or plain digits with optional
    /// decimals ("1500"). The lookbehind stops a match from starting right after a letter.
    /// </summary>
    private static readonly Regex MoneyRx = new(
        @"(?<![A-Za-z])(?<sign>[+-])?\s*(?:\$|USD|COP|EUR)?\s*(?<num>\d{1,3}(?:[.,]\d{3})+(?:[.,]\d{1,2})?|\d+(?:[.,]\d{1,2})?)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Matches a day-month-year date with /, - or . separators and a 2–4 digit year, or an ISO
    /// yyyy-MM-dd date in the y2/m2/d2 groups. TryParseDate relies on those group names, and the
    /// line and table parsers use this pattern to blank dates out before searching for an amount.
    /// </summary>
    private static readonly Regex DateRx = new(
        @"\b(?<d>\d{1,2})[/\-.](?<m>\d{1,2})[/\-.](?<y>\d{2,4})\b|\b(?<y2>\d{4})-(?<m2>\d{2})-(?<d2>\d{2})\b",
        RegexOptions.Compiled);

    public ParseMovementImport(IPdfTextExtractor pdf, IXlsxTableReader xlsx, IFinancialEngine engine)
    {
        _pdf = pdf;
        _xlsx = xlsx;
        _engine = engine;
    }

    /// <summary>
    /// Returns a failed preview instead of throwing for parse errors. The extension switch picks
    /// the parser. An InvalidOperationException, such as the unsupported-format one, keeps its own
    /// message. Any other exception, cancellation included, gets a generic prefix.
    /// </summary>
    public async Task<MovementImportPreview> ExecuteAsync(
        string filePath,
        Stream content,
        string? preferredKindHint = null,
        CancellationToken ct = default)
    {
        var name = Path.GetFileName(filePath);
        // Lowercased so "DATA.CSV" and "data.csv" pick the same parser; a path without an
        // extension gives an empty string and falls to the unsupported case.
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        List<MovementImportDraftRow> rows;

        try
        {
            rows = ext switch
            {
                ".csv" or ".txt" => ParseDelimited(await ReadAllTextAsync(content, ct).ConfigureAwait(false)),
                ".xls" or ".xml" => ParseSpreadsheetMl(await ReadAllTextAsync(content, ct).ConfigureAwait(false)),
                ".xlsx" => ParseTable(_xlsx.ReadSheetRows(content)),
                ".pdf" => ParsePdfLines(_pdf.ExtractText(content)),
                ".svg" => ParseSvg(await ReadAllTextAsync(content, ct).ConfigureAwait(false)),
                _ => throw new InvalidOperationException(
                    "Formato no soportado. Usa PDF, Excel (.xlsx / .xls), SVG o CSV.")
            };
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            return new MovementImportPreview
            {
                Ok = false,
                Message = "No se pudo interpretar el archivo: " + ex.Message,
                SourceFileName = name
            };
        }
        catch (InvalidOperationException ex)
        {
            return new MovementImportPreview { Ok = false, Message = ex.Message, SourceFileName = name };
        }

        // Zero rows is reported as a failure, so a preview with Ok set always carries at least one
        // row.
        if (rows.Count == 0)
        {
            return new MovementImportPreview
            {
                Ok = false,
                Message = "No se detectaron movimientos en el archivo. Revisa columnas Fecha, Descripción y Monto.",
                SourceFileName = name
            };
        }

        // The hint runs before duplicate marking because Kind is part of the duplicate key, so
        // rows that become equal only after the hint are still caught.
        ApplyKindHints(rows, preferredKindHint);
        await MarkDuplicatesAsync(rows, ct).ConfigureAwait(false);
        for (var i = 0; i < rows.Count; i++)
        {
            // Numbers are 1-based and given after duplicate marking, so duplicates keep their
            // place in parse order.
            rows[i].Index = i + 1;
            if (!rows[i].IsValid && string.IsNullOrWhiteSpace(rows[i].ParseWarning))
                rows[i].ParseWarning = "Faltan fecha, descripción, monto o tipo (ingreso/gasto).";
        }

        return new MovementImportPreview
        {
            Ok = true,
            Message = $"Se detectaron {rows.Count} fila(s). Revisa la previsualización antes de confirmar.",
            SourceFileName = name,
            Rows = rows
        };
    }

    private static async Task<string> ReadAllTextAsync(Stream content, CancellationToken ct)
    {
        // leaveOpen keeps the caller's stream usable after the reader is disposed. UTF-8 is
        // assumed unless a byte order mark says otherwise, and bufferSize -1 selects the default
        // buffer size.
        using var reader = new StreamReader(content, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
        return await reader.ReadToEndAsync(ct).ConfigureAwait(false);
    }

    private static List<MovementImportDraftRow> ParseDelimited(string text)
    {
        // Splitting on both \r and \n with empty entries removed treats CRLF, LF and blank lines
        // alike.
        var lines = text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length == 0)
            return [];

        // The first line decides the separator for the whole file. Semicolons win only if they are
        // strictly more numerous than commas, so a tie, including none of either, gives a comma.
        // Example: "Fecha;Monto;Desc" gives ';'.
        var sep = lines[0].Count(c => c == ';') > lines[0].Count(c => c == ',') ? ';' : ',';
        var table = lines.Select(l => SplitCsvLine(l, sep)).ToList();
        return ParseTable(table);
    }

    private static List<MovementImportDraftRow> ParseSvg(string svgXml)
    {
        // A CSV payload recovered from the SVG takes precedence over its visible text, and any
        // non-blank result goes through the delimited path with header mapping.
        var csv = MovementSheetExport.TryExtractCsvFromSvg(svgXml);
        if (!string.IsNullOrWhiteSpace(csv))
            return ParseDelimited(csv);

        try
        {
            // Elements named text in any namespace are collected. Value joins nested text such as
            // tspan children, and each value must hold a date and an amount to become a row.
            var doc = XDocument.Parse(svgXml);
            var texts = doc.Descendants()
                .Where(e => e.Name.LocalName.Equals("text", StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Value.Trim())
                .Where(t => t.Length > 0)
                .ToList();

            var rows = new List<MovementImportDraftRow>();
            foreach (var line in texts)
            {
                var row = ParseLooseLine(line);
                if (row is not null) rows.Add(row);
            }

            return rows;
        }
        catch
        {
            // Any failure in the XML branch, including malformed markup, falls back to scanning
            // the raw markup line by line as with PDF text.
            return ParsePdfLines(svgXml);
        }
    }

    /// <summary>
    /// A double quote toggles quoted mode and is dropped. Inside quotes, a doubled quote becomes
    /// one literal quote and separators are kept. Cells are trimmed, and the result always has at
    /// least one cell. Example with ';': a;"b;c";"d""e"; gives [a, b;c, d"e, empty].
    /// </summary>
    internal static List<string> SplitCsvLine(string line, char sep)
    {
        var cells = new List<string>();
        var sb = new StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var ch = line[i];
            if (ch == '"')
            {
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    sb.Append('"');
                    i++;
                }
                else inQuotes = !inQuotes;
                continue;
            }

            if (ch == sep && !inQuotes)
            {
                cells.Add(sb.ToString().Trim());
                sb.Clear();
            }
            else sb.Append(ch);
        }

        cells.Add(sb.ToString().Trim());
        return cells;
    }

    private static List<MovementImportDraftRow> ParseSpreadsheetMl(string xml)
    {
        var doc = XDocument.Parse(xml);
        // Only Row, Cell and Data elements in the SpreadsheetML namespace count. A Cell without
        // Data adds an empty string, so later columns keep their position, and rows with no Cell
        // elements are dropped before ParseTable sees them.
        XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
        var rows = new List<IReadOnlyList<string>>();
        foreach (var row in doc.Descendants(ss + "Row"))
        {
            var cells = row.Elements(ss + "Cell")
                .Select(c => c.Element(ss + "Data")?.Value?.Trim() ?? "")
                .ToList();
            if (cells.Count > 0)
                rows.Add(cells);
        }

        return ParseTable(rows);
    }

    /// <summary>
    /// Each trimmed, non-empty line is parsed on its own, and lines that ParseLooseLine rejects are
    /// dropped without a warning.
    /// </summary>
    private static List<MovementImportDraftRow> ParsePdfLines(string text)
    {
        var lines = text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Select(l => l.Trim())
            .Where(l => l.Length > 0)
            .ToList();

        var rows = new List<MovementImportDraftRow>();
        foreach (var line in lines)
        {
            var row = ParseLooseLine(line);
            if (row is not null) rows.Add(row);
        }

        return rows;
    }

    /// <summary>
    /// Returns null unless the line yields a date, an amount and a description of at least two
    /// characters once dates and amount-like tokens are removed. Example: "15/03/2024 Pago luz
    /// -120.000" gives date 2024-03-15, amount 120000 with signed value -120000, description "Pago
    /// luz", and kind Expense through "pago".
    /// </summary>
    private static MovementImportDraftRow? ParseLooseLine(string line)
    {
        var date = TryParseDate(line);
        // The date is removed first so its digits are not taken as the amount.
        var money = TryParseMoney(DateRx.Replace(line, " "));
        if (date is null || money is null)
            return null;

        var desc = DateRx.Replace(line, " ");
        desc = MoneyRx.Replace(desc, " ");
        // Runs of whitespace collapse to one space. Then leading and trailing spaces, tabs, pipes
        // and hyphen or dash characters left by the removed tokens are trimmed.
        desc = Regex.Replace(desc, @"\s{2,}", " ").Trim(" -–—|\t".ToCharArray());
        if (desc.Length < 2)
            return null;

        var kind = InferKind(desc, money.Value.SignedAmount);
        return new MovementImportDraftRow
        {
            Date = date,
            Description = desc,
            Amount = Math.Abs(money.Value.Amount),
            Currency = money.Value.Currency,
            Kind = kind,
            ParseWarning = kind == MovementImportKind.Unknown
                ? "No se pudo clasificar como ingreso o gasto; elígelo en la previsualización."
                : null
        };
    }

    /// <summary>
    /// One recognised name in the normalised first row is enough to treat it as a header, and data
    /// then starts at the second row. Without a header, the first row both supplies the column
    /// guess and is parsed as data.
    /// </summary>
    private static List<MovementImportDraftRow> ParseTable(IReadOnlyList<IReadOnlyList<string>> table)
    {
        if (table.Count == 0)
            return [];

        var first = table[0].Select(NormalizeHeader).ToList();
        var hasHeader = first.Any(h => h is "fecha" or "monto" or "valor" or "date"
            or "descripcion" or "description" or "amount");

        var startRow = hasHeader ? 1 : 0;
        var map = hasHeader ? MapColumns(first) : InferColumnMap(table.Skip(startRow).FirstOrDefault() ?? []);

        var rows = new List<MovementImportDraftRow>();
        for (var r = startRow; r < table.Count; r++)
        {
            var cells = table[r];
            if (cells.All(string.IsNullOrWhiteSpace))
                continue;

            // Gives an empty string for an unmapped key or for an index past the end of a short
            // row, so ragged rows never throw here.
            string Cell(string key) =>
                map.TryGetValue(key, out var idx) && idx >= 0 && idx < cells.Count ? cells[idx]?.Trim() ?? "" : "";

            var rawDate = Cell("fecha");
            var rawDesc = Cell("descripcion");
            var rawAmt = Cell("monto");
            var rawCur = Cell("moneda");
            var rawType = Cell("tipo");
            var rawCat = Cell("categoria");
            var rawSource = Cell("fuente");

            // A row with no date, description or amount in its mapped columns is skipped, even if
            // other cells hold text.
            if (string.IsNullOrWhiteSpace(rawDesc) && string.IsNullOrWhiteSpace(rawAmt)
                                                   && string.IsNullOrWhiteSpace(rawDate))
                continue;

            // When the mapped cell fails, the whole row joined by spaces is searched. For the
            // amount, dates are blanked first, so "05.06.2024" is not read as 5.06.
            var date = TryParseDate(rawDate) ?? TryParseDate(string.Join(" ", cells));
            var money = TryParseMoney(rawAmt) ?? TryParseMoney(DateRx.Replace(string.Join(" ", cells), " "));
            // Kind is inferred from the type column plus the description. If it is still unknown,
            // a filled source column means Income, and only then does a filled category column
            // mean Expense, so a row with both becomes Income.
            var kind = InferKind(rawType + " " + rawDesc, money?.SignedAmount ?? 0);
            if (kind == MovementImportKind.Unknown && !string.IsNullOrWhiteSpace(rawSource))
                kind = MovementImportKind.Income;
            if (kind == MovementImportKind.Unknown && !string.IsNullOrWhiteSpace(rawCat))
                kind = MovementImportKind.Expense;

            rows.Add(new MovementImportDraftRow
            {
                Date = date,
                Description = string.IsNullOrWhiteSpace(rawDesc)
                    ? string.Join(" · ", cells.Where(c => !string.IsNullOrWhiteSpace(c)).Take(3))
                    : rawDesc,
                Amount = money is null ? null : Math.Abs(money.Value.Amount),
                Currency = !string.IsNullOrWhiteSpace(rawCur) ? rawCur.ToUpperInvariant() : money?.Currency ?? "COP",
                CategoryHint = string.IsNullOrWhiteSpace(rawCat) ? null : rawCat,
                SourceHint = string.IsNullOrWhiteSpace(rawSource) ? null : rawSource,
                Kind = kind
            });
        }

        return rows;
    }

    /// <summary>
    /// Expects headers already passed through NormalizeHeader. Most keys take the last matching
    /// column, but the amount uses TryAdd so the first amount-like column wins. With both "cargo"
    /// and "abono" columns, only the earlier one is read.
    /// </summary>
    private static Dictionary<string, int> MapColumns(IReadOnlyList<string> header)
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < header.Count; i++)
        {
            var h = header[i];
            if (h is "fecha" or "date" or "f_operacion" or "valor_fecha") map["fecha"] = i;
            else if (h is "descripcion" or "description" or "concepto" or "detalle" or "narrativa") map["descripcion"] = i;
            else if (h is "monto" or "amount" or "valor" or "importe" or "cargo" or "abono") map.TryAdd("monto", i);
            else if (h is "moneda" or "currency") map["moneda"] = i;
            else if (h is "tipo" or "type" or "naturaleza" or "movimiento") map["tipo"] = i;
            else if (h is "categoria" or "category" or "rubro") map["categoria"] = i;
            else if (h is "fuente" or "source" or "origen") map["fuente"] = i;
        }

        return map;
    }

    /// <summary>
    /// Guesses the columns from one sample row. Each cell fills at most one key, checked as date,
    /// then amount, then description, and each key takes the first cell that qualifies. Example:
    /// ["15/03/2024", "Mercado", "45.000"] maps fecha to 0, descripcion to 1 and monto to 2.
    /// </summary>
    private static Dictionary<string, int> InferColumnMap(IReadOnlyList<string> sample)
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < sample.Count; i++)
        {
            if (!map.ContainsKey("fecha") && TryParseDate(sample[i]) is not null) map["fecha"] = i;
            else if (!map.ContainsKey("monto") && TryParseMoney(sample[i]) is not null) map["monto"] = i;
            else if (!map.ContainsKey("descripcion") && sample[i].Length > 2 && !decimal.TryParse(sample[i], out _)) map["descripcion"] = i;
        }

        return map;
    }

    /// <summary>
    /// Lowercases, strips the Spanish acute vowels and turns every run of other characters into one
    /// underscore, then trims underscores at the ends. "Descripción" becomes "descripcion" and "F.
    /// Operación" becomes "f_operacion", while letters outside a–z, such as ñ, also become
    /// underscores.
    /// </summary>
    private static string NormalizeHeader(string? h)
        => Regex.Replace((h ?? "").Trim().ToLowerInvariant()
            .Replace("ción", "cion", StringComparison.Ordinal)
            .Replace("á", "a").Replace("é", "e").Replace("í", "i").Replace("ó", "o").Replace("ú", "u"),
            @"[^a-z0-9]+", "_").Trim('_');

    /// <summary>
    /// Only rows still Unknown are changed, and only when the hint equals "income" or "expense"
    /// ignoring case; a null or any other hint leaves every row as parsed.
    /// </summary>
    private static void ApplyKindHints(List<MovementImportDraftRow> rows, string? preferredKindHint)
    {
        if (string.Equals(preferredKindHint, "income", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var r in rows.Where(r => r.Kind == MovementImportKind.Unknown))
                r.Kind = MovementImportKind.Income;
        }
        else if (string.Equals(preferredKindHint, "expense", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var r in rows.Where(r => r.Kind == MovementImportKind.Unknown))
                r.Kind = MovementImportKind.Expense;
        }
    }

    /// <summary>
    /// Compares rows only within this import. Rows that fail IsValid are ignored, and the first row
    /// with a given key is kept while later ones are marked and excluded. The key is
    /// case-insensitive and formats the amount with at most two decimals, so 1500.50 and 1500.5
    /// both give "1500.5".
    /// </summary>
    private async Task MarkDuplicatesAsync(List<MovementImportDraftRow> rows, CancellationToken ct)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            if (!row.IsValid) continue;
            var key = $"{row.Date:yyyy-MM-dd}|{row.Amount:0.##}|{row.Description.Trim()}|{row.Kind}";
            if (!seen.Add(key))
            {
                row.IsDuplicate = true;
                row.DuplicateReason = "Duplicado dentro del archivo.";
                row.Include = false;
            }
        }

        await Task.CompletedTask.ConfigureAwait(false);
        _ = _engine;
    }

    /// <summary>
    /// Keywords are matched as substrings of the lowercased text, income words before expense
    /// words, so "Pago de nómina" is Income. Without a keyword, a negative amount means Expense. A
    /// positive amount counts as Income only next to "fuente", "recurrente" or "único"; everything
    /// else stays Unknown.
    /// </summary>
    private static MovementImportKind InferKind(string text, decimal signedAmount)
    {
        var lower = (text ?? "").ToLowerInvariant();
        if (lower.Contains("ingreso") || lower.Contains("income") || lower.Contains("abono")
            || lower.Contains("crédito") || lower.Contains("credito")
            || lower.Contains("nómina") || lower.Contains("nomina")
            || lower.Contains("salario"))
            return MovementImportKind.Income;

        if (lower.Contains("gasto") || lower.Contains("expense") || lower.Contains("cargo")
            || lower.Contains("débito") || lower.Contains("debito")
            || lower.Contains("compra") || lower.Contains("pago"))
            return MovementImportKind.Expense;

        if (signedAmount < 0)
            return MovementImportKind.Expense;
        if (signedAmount > 0 && (lower.Contains("fuente") || lower.Contains("recurrente")
                                                         || lower.Contains("único") || lower.Contains("unico")))
            return MovementImportKind.Income;

        return MovementImportKind.Unknown;
    }

    /// <summary>
    /// The whole string is tried with the es-CO, invariant and en-US cultures in that order, and
    /// the first success is returned. Only if all three fail is the first DateRx match used. ISO
    /// groups are taken as they are; otherwise it reads day-month-year, moves two-digit years into
    /// 2000–2099 and swaps day and month when that date is invalid. Example: "Pago 12/25/24" gives
    /// 2024-12-25.
    /// </summary>
    private static DateOnly? TryParseDate(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        if (DateOnly.TryParse(raw, CultureInfo.GetCultureInfo("es-CO"), DateTimeStyles.None, out var spanish)
            || DateOnly.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out spanish)
            || DateOnly.TryParse(raw, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out spanish))
            return spanish;

        var m = DateRx.Match(raw);
        if (!m.Success) return null;
        if (m.Groups["y2"].Success)
            return new DateOnly(int.Parse(m.Groups["y2"].Value), int.Parse(m.Groups["m2"].Value), int.Parse(m.Groups["d2"].Value));

        var d = int.Parse(m.Groups["d"].Value);
        var mo = int.Parse(m.Groups["m"].Value);
        var y = int.Parse(m.Groups["y"].Value);
        if (y < 100) y += 2000;
        try { return new DateOnly(y, mo, d); }
        catch
        {
            try { return new DateOnly(y, d, mo); } catch { return null; }
        }
    }

    /// <summary>
    /// Currency is found anywhere in the raw text, USD before EUR, and defaults to COP. The number
    /// and sign come from the first MoneyRx match. With both separators present, the last one is
    /// the decimal mark: "1.234.567,89" gives 1234567.89 and "1,234.56" gives 1234.56. SignedAmount
    /// applies only a leading minus.
    /// </summary>
    private static (decimal Amount, decimal SignedAmount, string Currency)? TryParseMoney(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        var currency = raw.Contains("USD", StringComparison.OrdinalIgnoreCase) ? "USD"
            : raw.Contains("EUR", StringComparison.OrdinalIgnoreCase) ? "EUR" : "COP";
        var m = MoneyRx.Match(raw);
        if (!m.Success) return null;

        var num = m.Groups["num"].Value.Trim();
        var sign = m.Groups["sign"].Success && m.Groups["sign"].Value == "-" ? -1 : 1;

        if (num.Contains(',') && num.Contains('.'))
        {
            if (num.LastIndexOf(',') > num.LastIndexOf('.'))
                num = num.Replace(".", "", StringComparison.Ordinal).Replace(',', '.');
            else
                num = num.Replace(",", "", StringComparison.Ordinal);
        }
        else if (num.Contains(',') || num.Contains('.'))
        {
            var sep = num.Contains(',') ? "," : ".";
            var parts = num.Split(sep);
            // A lone separator kind with at most two digits after it is decimal ("12,5" → 12.5);
            // otherwise it groups thousands ("1,500" or "1.500.000" → 1500, 1500000).
            num = parts[^1].Length <= 2 ? num.Replace(sep, ".", StringComparison.Ordinal) : num.Replace(sep, "", StringComparison.Ordinal);
        }

        if (!decimal.TryParse(num, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
            return null;

        return (value, value * sign, currency);
    }
}
