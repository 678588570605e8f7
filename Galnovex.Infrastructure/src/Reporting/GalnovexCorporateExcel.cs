using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Galnovex.Infrastructure.Reporting;

/// <summary>
/// Corporate theme primitives for the informative Excel exports, in OpenXML atoms:
/// a richer <c>Stylesheet</c> (title, brand, bordered header, banded rows, KPI cards, totals,
/// number / currency / date formats), page setup tuned for printing, repeating header row,
/// frozen pane and native Excel <c>Table</c> objects (filterable, banded).
/// </summary>
internal static class GalnovexCorporateExcel
{
    private const string BrandHex = "6D5DF6";
    private const string InkHex = "0F172A";
    private const string MutedHex = "64748B";
    private const string LineHex = "E2E8F0";
    private const string SurfaceHex = "F8FAFC";
    private const string HeaderHex = "1E3A8A";
    private const string StripeHex = "EEF2FF";

    public const uint StyleNormal = 0;     // value / general
    public const uint StyleBrand = 1;      // report title
    public const uint StyleTitle = 2;      // section title
    public const uint StyleLabel = 3;      // muted small label
    public const uint StyleHeader = 4;     // bordered table header
    public const uint StyleCurrency = 5;   // "$" #,##0.00" COP"
    public const uint StyleDate = 6;       // dd/mm/yyyy
    public const uint StyleTotal = 7;      // bold currency
    public const uint StyleKpiTitle = 8;   // muted small label inside a KPI card
    public const uint StyleKpiValue = 9;   // large brand-colored value inside a KPI card
    public const uint StyleBodyBorder = 10; // Generic text/number cell with borders only
    public const uint StylePercent = 11;   // Percentage
    public const uint StyleBodyStripe = 12; // Body cell with borders and light indigo fill

    /// <summary>
    /// Custom number format ids start at 164 because ids below that are reserved for Excel's
    /// built-in formats, so these must not collide with them.
    /// </summary>
    private const uint FmtCurrency = 164;
    private const uint FmtDate = 165;
    private const uint FmtPercent = 166;

    // ------------------------------------------------------------------ sheets

    public static void AddSheet(WorkbookPart wbPart, Sheets sheets, ref uint sheetId, string name, Action<WorksheetPart> build)
    {
        var part = wbPart.AddNewPart<WorksheetPart>();
        build(part);
        // build runs before the Sheet entry is appended, and sheetId is advanced so the caller's
        // next sheet gets a new id.
        sheets.Append(new Sheet { Id = wbPart.GetIdOfPart(part), SheetId = sheetId++, Name = name });
    }

    /// <summary>Freeze every row down to and including <paramref name="headerRow"/> (1-based).</summary>
    public static SheetViews FrozenPane(uint headerRow) => new(
        new SheetView
        {
            WorkbookViewId = 0,
            Pane = new Pane
            {
                VerticalSplit = headerRow,
                TopLeftCell = $"A{headerRow + 1}",
                ActivePane = PaneValues.BottomLeft,
                State = PaneStateValues.Frozen
            }
        });

    /// <summary>
    /// FitToHeight 0 means as many pages tall as needed while the width fits one page.
    /// </summary>
    public static PageSetup LandscapePageSetup() => new()
    {
        Orientation = OrientationValues.Landscape,
        FitToWidth = 1,
        FitToHeight = 0
    };

    public static Worksheet AssembleWorksheet(SheetData sheetData, Columns? columns = null, SheetViews? sheetViews = null, PageSetup? pageSetup = null)
    {
        // The worksheet schema fixes child order as sheetViews, cols, sheetData, then pageSetup.
        // Appending them out of order produces a file Excel reports as damaged.
        var ws = new Worksheet();
        if (sheetViews != null) ws.Append(sheetViews);
        if (columns != null) ws.Append(columns);
        ws.Append(sheetData);
        if (pageSetup != null) ws.Append(pageSetup);
        return ws;
    }

    /// <summary>Print titles: repeat the table header row at the top of every printed page.</summary>
    public static void AddPrintTitles(WorkbookPart wbPart, uint localSheetId, uint headerRow)
    {
        // DefinedNames must come right after Sheets in the workbook schema, which is why a new one
        // is inserted there rather than appended.
        var defined = wbPart.Workbook.GetFirstChild<DefinedNames>() ??
                      wbPart.Workbook.InsertAfter(new DefinedNames(), wbPart.Workbook.Sheets!);
        defined.Append(new DefinedName
        {
            Name = "_xlnm.Print_Titles",
            LocalSheetId = localSheetId,
            Text = $"Informe!${headerRow}:${headerRow}"
        });
    }

    public static Columns BuildColumns(params double[] widths)
    {
        var cols = new Columns();
        for (var i = 0; i < widths.Length; i++)
            cols.Append(new Column { Min = (uint)(i + 1), Max = (uint)(i + 1), Width = widths[i], CustomWidth = true });
        return cols;
    }

    /// <summary>
    /// Registers a native Excel <c>Table</c> over an existing range. Tables give filter
    /// dropdowns, banded rows and the familiar look users expect from a "real" Excel file
    /// (vs. hand-styled cells). Header strings must match the cell contents of the header row.
    /// </summary>
    public static void AddTable(WorksheetPart wsPart, string reference, string name, IReadOnlyList<string> headers)
    {
        var tablePart = wsPart.AddNewPart<TableDefinitionPart>();
        var table = new Table
        {
            Id = _nextTableId++,
            Name = name,
            DisplayName = name,
            Reference = reference,
            HeaderRowCount = 1,
            AutoFilter = new AutoFilter { Reference = reference },
            TableColumns = new TableColumns(headers.Select((h, i) => new TableColumn
            {
                Id = (uint)(i + 1),
                Name = h
            }))
            { Count = (uint)headers.Count }
        };
        // Header strings must equal the header cell texts exactly, or Excel repairs the table on
        // open.
        table.Append(new TableStyleInfo
        {
            Name = "TableStyleMedium9",
            ShowFirstColumn = false,
            ShowLastColumn = false,
            ShowRowStripes = true,
            ShowColumnStripes = false
        });
        tablePart.Table = table;

        // tableParts is the last worksheet child in the schema, so appending it is only valid once
        // everything else is in place. Count is kept equal to the number of TablePart entries.
        var tableParts = wsPart.Worksheet.GetFirstChild<TableParts>() ??
                         wsPart.Worksheet.AppendChild(new TableParts());
        tableParts.Count = (tableParts.Count?.Value ?? 0) + 1;
        tableParts.Append(new TablePart { Id = wsPart.GetIdOfPart(tablePart) });
    }

    // ------------------------------------------------------------------ cells

    public enum CellKind { Text, Number, Currency, Date, Percent }

    /// <summary>
    /// Builds a user-friendly formatted cell based on the provided style index and data value.
    /// </summary>
    public static Cell Cell(string value, uint style = StyleNormal, CellKind kind = CellKind.Text)
    {
        // Only whole numbers in the invariant culture become numeric cells. Decimals, thousands
        // separators or any other text fall through to an inline string.
        if (kind == CellKind.Number && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            return new Cell { StyleIndex = style, DataType = CellValues.Number, CellValue = new CellValue(n.ToString(CultureInfo.InvariantCulture)) };

        return new Cell
        {
            StyleIndex = style,
            DataType = CellValues.InlineString,
            InlineString = new InlineString(new Text(value ?? ""))
        };
    }

    /// <summary>
    /// kind is not read here; the number format comes only from the style index.
    /// </summary>
    public static Cell Cell(decimal value, uint style, CellKind kind) => new()
    {
        StyleIndex = style,
        DataType = CellValues.Number,
        CellValue = new CellValue(value.ToString(CultureInfo.InvariantCulture))
    };

    public static Cell Cell(double value, uint style, CellKind kind) => new()
    {
        StyleIndex = style,
        DataType = CellValues.Number,
        CellValue = new CellValue(value.ToString(CultureInfo.InvariantCulture))
    };

    public static Cell Cell(int value, uint style, CellKind kind) => new()
    {
        StyleIndex = style,
        DataType = CellValues.Number,
        CellValue = new CellValue(value.ToString(CultureInfo.InvariantCulture))
    };

    public static Cell Cell(DateOnly? value, uint style, CellKind kind)
    {
        // A missing date is written as a dash in text form but keeps the caller's style, so the
        // column stays visually aligned.
        if (value is null) return Cell("—", style, CellKind.Text);

        // The OLE Automation serial is the day count Excel stores for dates. Converting at
        // midnight makes it a whole number, so no time part appears.
        var serial = value.Value.ToDateTime(TimeOnly.MinValue).ToOADate();
        return new Cell
        {
            StyleIndex = style,
            DataType = CellValues.Number,
            CellValue = new CellValue(serial.ToString(CultureInfo.InvariantCulture))
        };
    }

    public static void AppendRow(SheetData sheetData, uint rowIndex, params Cell[] cells)
    {
        var row = new Row { RowIndex = rowIndex };
        for (var i = 0; i < cells.Length; i++)
        {
            // Any CellReference the caller set is overwritten; cells are placed left to right from
            // column A with no gaps.
            cells[i].CellReference = $"{ColumnName(i)}{rowIndex}";
            row.Append(cells[i]);
        }
        sheetData.Append(row);
    }

    // ------------------------------------------------------------------ stylesheet

    public static Stylesheet BuildStylesheet()
    {
        // NumberingFormats (custom formats)
        var numberingFormats = new NumberingFormats(
            CurrencyFormat(),
            DateFormat(),
            PercentFormat()
        );
        // Each Count is recomputed from the children so it always matches the entries actually
        // added.
        numberingFormats.Count = (uint)numberingFormats.ChildElements.Count;

        // Fonts: 0 normal, 1 brand11, 2 title14 brand, 3 muted small, 4 white bold, 5 ink, 6 bold ink, 7 bold 10,
        //        8 kpi title (small bold muted), 9 kpi value (large bold brand), 10 ink
        var fonts = new Fonts(
            Font("Segoe UI", 9, false, InkHex),
            Font("Segoe UI", 11, true, BrandHex),
            Font("Segoe UI", 14, true, BrandHex),
            Font("Segoe UI", 9, false, MutedHex),
            Font("Segoe UI", 9, true, "FFFFFF"),
            Font("Segoe UI", 9, false, InkHex),
            Font("Segoe UI", 9, true, InkHex),
            Font("Segoe UI", 10, true, InkHex),
            Font("Segoe UI", 8, true, MutedHex),
            Font("Segoe UI", 12, true, BrandHex),
            Font("Segoe UI", 9, false, InkHex));
        fonts.Count = (uint)fonts.ChildElements.Count;

        // Fills: none, brand, surface, white, header navy, banded stripe
        var fills = new Fills(Fill(), Fill(BrandHex), Fill(SurfaceHex), Fill("FFFFFF"), Fill(HeaderHex), Fill(StripeHex));
        fills.Count = (uint)fills.ChildElements.Count;

        // Borders: none, thin light line
        var borders = new Borders(Border(), Border(LineHex));
        borders.Count = (uint)borders.ChildElements.Count;

        // CellFormats — explicit ids so the constant = position = XF index.
        // 0 normal, 1 brand title, 2 section title, 3 muted label, 4 header, 5 currency,
        // 6 date, 7 total, 8 KPI title, 9 KPI value, 10 body border, 11 percent, 12 banded body.
        var cellFormats = new CellFormats(
            Format(0, 0, 0, 0),
            Format(1, 0, 0, 0),
            Format(2, 0, 0, 0),
            Format(3, 0, 0, 0),
            Format(4, 4, 1, 1),
            Format(5, 0, 0, 0, numberFormatId: FmtCurrency),
            Format(6, 0, 0, 0, numberFormatId: FmtDate),
            Format(7, 2, 0, 1, numberFormatId: FmtCurrency),
            Format(8, 2, 1, 1),
            Format(9, 0, 0, 0, numberFormatId: FmtCurrency),
            Format(5, 0, 1, 0),
            Format(0, 0, 0, 0, numberFormatId: FmtPercent),
            Format(5, 5, 1, 1)
        );
        cellFormats.Count = (uint)cellFormats.ChildElements.Count;

        return new Stylesheet(numberingFormats, fonts, fills, borders, cellFormats);
    }

    // ------------------------------------------------------------------ helpers

    private static string ColumnName(int index)
    {
        var name = "";
        var i = index;
        do
        {
            // Bijective base-26: index 0 gives "A", 25 gives "Z", and 27 gives "B" then "A" for
            // "AB". The "- 1" on the next line is what turns 26 into "AA" rather than "BA".
            name = (char)('A' + i % 26) + name;
            i = i / 26 - 1;
        } while (i >= 0);
        return name;
    }

    private static NumberingFormat CurrencyFormat() => new()
    {
        NumberFormatId = FmtCurrency,
        FormatCode = "\"$\" #,##0.00\" COP\""
    };

    private static NumberingFormat DateFormat() => new()
    {
        NumberFormatId = FmtDate,
        FormatCode = "dd/mm/yyyy"
    };

    private static NumberingFormat PercentFormat() => new()
    {
        NumberFormatId = FmtPercent,
        FormatCode = "0.0%"
    };

    /// <summary>
    /// Six-digit colours get an opaque "FF" alpha prefix; eight-digit values are taken as ARGB
    /// already.
    /// </summary>
    private static string Argb(string hex) => hex.Length == 8 ? hex.ToUpperInvariant() : "FF" + hex.TrimStart('#').ToUpperInvariant();

    private static Font Font(string name, double size, bool bold, string colorHex)
    {
        var font = new Font(new FontSize { Val = size }, new Color { Rgb = Argb(colorHex) }, new FontName { Val = name });
        if (bold) font.Append(new Bold());
        return font;
    }

    /// <summary>Pass <paramref name="colorHex"/> as null for the OOXML "none" fill.</summary>
    private static Fill Fill(string? colorHex = null) => colorHex == null
        ? new Fill(new PatternFill { PatternType = PatternValues.None })
        : new Fill(new PatternFill(new ForegroundColor { Rgb = Argb(colorHex) }) { PatternType = PatternValues.Solid });

    /// <summary>Pass <paramref name="colorHex"/> as null for the OOXML "no border" placeholder.</summary>
    private static Border Border(string? colorHex = null) => colorHex == null
        ? new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())
        : new Border(
            new LeftBorder(new Color { Rgb = Argb(colorHex) }) { Style = BorderStyleValues.Thin },
            new RightBorder(new Color { Rgb = Argb(colorHex) }) { Style = BorderStyleValues.Thin },
            new TopBorder(new Color { Rgb = Argb(colorHex) }) { Style = BorderStyleValues.Thin },
            new BottomBorder(new Color { Rgb = Argb(colorHex) }) { Style = BorderStyleValues.Thin },
            new DiagonalBorder());

    private static CellFormat Format(uint fontId, uint fillId, uint borderId, uint applyFill, uint? numberFormatId = null)
    {
        var format = new CellFormat
        {
            FontId = fontId,
            FillId = fillId,
            BorderId = borderId,
            ApplyFont = true,
            ApplyFill = applyFill != 0,
            ApplyBorder = borderId != 0
        };
        // Without a number format id the XF keeps General (id 0).
        if (numberFormatId is not null)
        {
            format.NumberFormatId = numberFormatId.Value;
            format.ApplyNumberFormat = true;
        }
        return format;
    }

    private static uint _nextTableId = 1;
}
