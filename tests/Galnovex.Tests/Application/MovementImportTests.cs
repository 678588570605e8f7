/*
 * Turns movement statements from CSV, XLSX and PDF files into previewed rows, and checks the table
 * normalizer that strips bank-statement clutter. The Parse helper builds the import use case with
 * PDF and XLSX readers whose output each test supplies, wraps the content in a UTF-8 stream and
 * returns the preview. The preview tests then check per-row dates, amounts, kinds, currencies,
 * duplicates and warnings. The normalizer tests call the static Normalize directly on row lists
 * and check headers, kept rows, skip counters, warnings and tips.
 */
using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Import;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;

namespace Galnovex.Tests.Application;

public sealed class MovementImportTests
{
    /// <summary>
    /// Ignores the stream and returns whatever the supplied function yields, so a test can feed
    /// extracted text directly or make extraction throw.
    /// </summary>
    private sealed class Pdf(Func<string> text) : IPdfTextExtractor
    {
        public string ExtractText(Stream pdfStream) => text();
    }

    /// <summary>
    /// Returns the given rows for any stream. ReadFirstSheet throws, so the headerless XLSX case
    /// passing shows that import path reads through ReadSheetRows.
    /// </summary>
    private sealed class Xlsx(IReadOnlyList<IReadOnlyList<string>> rows) : IXlsxTableReader
    {
        public IReadOnlyList<IReadOnlyList<string>> ReadSheetRows(Stream xlsxStream) => rows;
        public XlsxSheetReadResult ReadFirstSheet(Stream xlsxStream) => throw new NotSupportedException();
    }

    /// <summary>
    /// The file extension picks the parser and the hint is passed through unchanged. For PDF and
    /// .xlsx names, the readers ignore the stream and answer from the test's text or rows instead.
    /// </summary>
    private static Task<MovementImportPreview> Parse(string file, string content = "", string? hint = null,
        Func<string>? pdfText = null, IReadOnlyList<IReadOnlyList<string>>? xlsx = null)
    {
        // The financial engine is not used by parsing.
        var useCase = new ParseMovementImport(new Pdf(pdfText ?? (() => "")), new Xlsx(xlsx ?? []), null!);
        return useCase.ExecuteAsync(file, new MemoryStream(Encoding.UTF8.GetBytes(content)), hint);
    }

    [Fact]
    public async Task Csv_statement_becomes_classified_rows_with_duplicates_and_warnings()
    {
        // A semicolon-separated statement with a blank line, a quoted field containing the
        // separator, two date formats, a case-different repeat of the first row, an impossible
        // date and a row without an amount cell. The blank line gets no index, so the seven data
        // rows are numbered 1 to 7.
        const string csv = """
            Fecha;Descripción;Monto;Moneda;Tipo

            05/03/2024;Mercado;"1.234,50";;gasto
            2024-03-06;Nómina marzo;2500000;;
            07/03/2024;"Hotel; Lima";-300,5;usd;
            05/03/2024;MERCADO;1.234,50;;gasto
            08/03/2024;Transferencia Juan;100;;
            32/13/2024;Sin fecha;50;;gasto
            09/03/2024;Compra ref 300;;;
            """;

        var p = await Parse("extracto.csv", csv, hint: "income");

        Assert.True(p.Ok);
        Assert.Equal("extracto.csv", p.SourceFileName);
        Assert.Equal([1, 2, 3, 4, 5, 6, 7], p.Rows.Select(r => r.Index));
        var (mercado, nomina, hotel, dup, transfer, bad) = (p.Rows[0], p.Rows[1], p.Rows[2], p.Rows[3], p.Rows[4], p.Rows[5]);
        // A dot for thousands with a decimal comma gives 1234.50, and an empty currency cell
        // defaults to COP.
        Assert.Equal((new DateOnly(2024, 3, 5), 1234.50m, MovementImportKind.Expense, "COP"), (mercado.Date, mercado.Amount, mercado.Kind, mercado.Currency));
        Assert.Equal((new DateOnly(2024, 3, 6), 2500000m, MovementImportKind.Income), (nomina.Date, nomina.Amount, nomina.Kind));
        // The quoted description keeps its semicolon. The leading minus becomes Expense with a
        // positive 300.5, and lowercase usd comes back upper-cased.
        Assert.Equal(("Hotel; Lima", 300.5m, MovementImportKind.Expense, "USD"), (hotel.Description, hotel.Amount, hotel.Kind, hotel.Currency));
        // Row 4 repeats row 1 except for letter case, so the later row is flagged and left out of
        // the import while the first stays unflagged.
        Assert.Equal((true, false, "Duplicado dentro del archivo."), (dup.IsDuplicate, dup.Include, dup.DuplicateReason));
        Assert.False(mercado.IsDuplicate);
        Assert.Equal(MovementImportKind.Income, transfer.Kind); // unknown kind filled by the hint
        // 32/13 fits neither day-first nor month-first reading, so the date stays null and the row
        // fails with the combined warning.
        Assert.Null(bad.Date);
        Assert.False(bad.IsValid);
        Assert.Equal("Faltan fecha, descripción, monto o tipo (ingreso/gasto).", bad.ParseWarning);
        Assert.Equal(300m, p.Rows[6].Amount); // blank amount cell: found elsewhere in the row, not in the date
        Assert.Equal((5, 1), (p.ValidCount, p.DuplicateCount));
    }

    /// <summary>
    /// 05/03 reads as 5 March. 03/25 cannot be day-first because 25 is not a month, so it is read
    /// month-first as 25 March.
    /// </summary>
    [Theory]
    [InlineData("05/03/2024", 2024, 3, 5)]
    [InlineData("03/25/2024", 2024, 3, 25)]
    public async Task Csv_dates_read_day_first_then_fall_back(string date, int y, int m, int d)
    {
        var p = await Parse("a.csv", $"Fecha,Descripción,Monto\n{date},Compra pan,100");
        Assert.Equal(new DateOnly(y, m, d), p.Rows.Single().Date);
    }

    /// <summary>
    /// Each amount is quoted inside a comma-separated file so its commas stay in one cell. Several
    /// dots are thousands separators; 1,500 is read as 1500 while 12,5 is 12.5; a currency prefix
    /// sets Currency; a leading minus yields Expense with the absolute value. Without a sign or
    /// kind cue the kind stays Unknown.
    /// </summary>
    [Theory]
    [InlineData("1.234.567,89", 1234567.89, "COP", MovementImportKind.Unknown)]
    [InlineData("1,234.56", 1234.56, "COP", MovementImportKind.Unknown)]
    [InlineData("12,5", 12.5, "COP", MovementImportKind.Unknown)]
    [InlineData("1.500.000", 1500000, "COP", MovementImportKind.Unknown)]
    [InlineData("1,500", 1500, "COP", MovementImportKind.Unknown)]
    [InlineData("USD 20.75", 20.75, "USD", MovementImportKind.Unknown)]
    [InlineData("-45000", 45000, "COP", MovementImportKind.Expense)]
    public async Task Csv_amounts_handle_separators_currency_and_sign(string amount, double expected, string currency, MovementImportKind kind)
    {
        var row = (await Parse("a.csv", $"Fecha,Descripción,Monto\n2024-03-05,Varios,\"{amount}\"")).Rows.Single();
        Assert.Equal(((decimal)expected, currency, kind), (row.Amount, row.Currency, row.Kind));
    }

    /// <summary>
    /// The description is neutral and the amount unsigned. A Fuente column alone leads to Income,
    /// and a Categoría column alone leads to Expense.
    /// </summary>
    [Theory]
    [InlineData("Fecha,Descripción,Monto,Fuente\n2024-03-05,Honorarios,100,Cliente A", MovementImportKind.Income)]
    [InlineData("Fecha,Descripción,Monto,Categoría\n2024-03-05,Almuerzo,100,Comida", MovementImportKind.Expense)]
    public async Task Source_or_category_column_decides_kind_when_text_does_not(string csv, MovementImportKind kind)
    {
        Assert.Equal(kind, (await Parse("a.csv", csv)).Rows.Single().Kind);
    }

    [Fact]
    public async Task Headerless_xlsx_infers_columns_from_first_row()
    {
        // A single data row with no header, so columns must be recognised from the values. Expense
        // is expected even though no kind column exists.
        var p = await Parse("libro.xlsx", xlsx: [["05/03/2024", "Gasto arriendo", "1500000"]]);

        var row = Assert.Single(p.Rows);
        Assert.Equal((new DateOnly(2024, 3, 5), "Gasto arriendo", 1500000m, MovementImportKind.Expense),
            (row.Date, row.Description, row.Amount, row.Kind));
    }

    [Fact]
    public async Task Pdf_lines_with_date_and_amount_become_rows_and_other_lines_are_dropped()
    {
        // Only the two lines holding both a date and an amount become rows. The title line, the
        // blank line and the balance line (an amount but no date) are dropped. The minus sign
        // makes the first row Expense, and the unsigned second row is expected as Income.
        const string text = "Extracto Bancolombia\n2024-03-05 Compra Éxito -85.000,50\n\n06/03/2024 Abono nómina 2.500.000,00\nSaldo 1.000,00";

        var p = await Parse("extracto.pdf", pdfText: () => text);

        Assert.Equal(2, p.Rows.Count);
        Assert.Equal((new DateOnly(2024, 3, 5), "Compra Éxito", 85000.50m, MovementImportKind.Expense),
            (p.Rows[0].Date, p.Rows[0].Description, p.Rows[0].Amount, p.Rows[0].Kind));
        Assert.Equal((new DateOnly(2024, 3, 6), 2500000m, MovementImportKind.Income), (p.Rows[1].Date, p.Rows[1].Amount, p.Rows[1].Kind));
    }

    [Theory]
    [InlineData("datos.doc", "a,b", "Formato no soportado. Usa PDF, Excel (.xlsx / .xls), SVG o CSV.")]
    [InlineData("roto.pdf", "", "No se pudo interpretar el archivo: archivo dañado")]
    [InlineData("roto.xls", "<Workbook><Row>", "No se pudo interpretar el archivo: ")]
    [InlineData("vacio.csv", "\r\n\n", "No se detectaron movimientos en el archivo.")]
    public async Task Bad_files_return_a_failed_preview_instead_of_throwing(string file, string content, string messageStart)
    {
        // The throwing PDF function is passed to every case, but only the PDF file reaches it, and
        // its exception text follows the failure prefix. Each failure still reports the file name
        // and returns no rows.
        var p = await Parse(file, content, pdfText: () => throw new IOException("archivo dañado"));

        Assert.False(p.Ok);
        Assert.StartsWith(messageStart, p.Message);
        Assert.Equal(file, p.SourceFileName);
        Assert.Empty(p.Rows);
    }

    [Fact]
    public async Task Normalizer_skips_title_blank_and_total_rows_of_a_bank_statement()
    {
        // Two title lines, a blank line, the header, two movements around an empty ",," row, and a
        // Total line. That makes eight raw rows, with the header at zero-based index 3.
        var csv = "Banco Andino S.A.\nExtracto cuenta 123\n\nFecha,Descripción,Valor\n2024-03-05,Mercado,-50000\n,,\n2024-03-06,Nómina,2500000\nTotal,,2450000";
        var rows = csv.Split('\n').Select(l => (IReadOnlyList<string>)l.Split(',')).ToList();

        // The sheet count and name are passed even though the file is CSV, and the multi-sheet
        // warning is expected from them alone.
        var r = FinancialHistoryTableNormalizer.Normalize("extracto.csv", rows, excelSheetCount: 3, excelFirstSheetName: "Marzo");

        // Headers come back lowercased and without accents, so Descripción becomes descripcion.
        Assert.Equal(["fecha", "descripcion", "valor"], r.Table.Headers);
        Assert.Equal([["2024-03-05", "Mercado", "-50000"], ["2024-03-06", "Nómina", "2500000"]], r.Table.Rows);
        Assert.Equal((8, 3, 2, 2, 1), (r.Prep.RawRowCount, r.Prep.HeaderRowIndex, r.Prep.SkippedTitleRows, r.Prep.SkippedEmptyRows, r.Prep.SkippedTotalRows));
        Assert.Equal(["El archivo tiene 3 hojas. Solo se importa la primera («Marzo»)."], r.Prep.Warnings);
        Assert.Contains("Se omitieron 2 fila(s) de título antes del encabezado de columnas.", r.Prep.Tips);
        Assert.Contains("Se omitieron 1 fila(s) de totales o resumen al final de la tabla.", r.Prep.Tips);
    }

    [Fact]
    public void Normalizer_keeps_a_movement_whose_description_mentions_a_total()
    {
        // The movement's description contains the word total, yet only the row labelled Total is
        // counted as a totals row.
        IReadOnlyList<IReadOnlyList<string>> rows = [["Fecha", "Descripción", "Valor"], ["2024-03-07", "Pago total tarjeta", "-300000"], ["Total", "", "-300000"]];

        var r = FinancialHistoryTableNormalizer.Normalize("x.csv", rows);

        Assert.Equal([["2024-03-07", "Pago total tarjeta", "-300000"]], r.Table.Rows);
        Assert.Equal(1, r.Prep.SkippedTotalRows);
    }

    [Fact]
    public void Normalizer_without_recognised_header_keeps_all_rows_as_data()
    {
        // Day/month values without a year and plain words match no header. The columns get generic
        // names and both rows stay as data, with no title rows skipped.
        IReadOnlyList<IReadOnlyList<string>> rows = [["05/03", "Mercado", "100"], ["06/03", "Taxi", "20"]];

        var r = FinancialHistoryTableNormalizer.Normalize("x.csv", rows);

        Assert.Equal(["Columna 1", "Columna 2", "Columna 3"], r.Table.Headers);
        Assert.Equal(2, r.Table.Rows.Count);
        Assert.Equal(0, r.Prep.SkippedTitleRows);
        Assert.Equal(["No se detectó una fila de encabezados clara. Asigna las columnas manualmente en el siguiente paso."], r.Prep.Warnings);
    }

    [Fact]
    public void Normalizer_reports_files_without_data_or_without_movements()
    {
        // A row of blank and whitespace cells and a row with no cells both count as empty, leaving
        // nothing to import.
        var empty = FinancialHistoryTableNormalizer.Normalize("x.csv", [["", " "], []]);
        Assert.Equal((2, 2), (empty.Prep.RawRowCount, empty.Prep.SkippedEmptyRows));
        Assert.Equal(["El archivo no contiene filas con datos."], empty.Prep.Warnings);
        Assert.Empty(empty.Table.Rows);

        // The header is found, but its only following row (starting with Gran total) is skipped as
        // a total, so no movement rows remain.
        var onlyHeader = FinancialHistoryTableNormalizer.Normalize("x.csv", [["Fecha", "Monto"], ["Gran total", "0"]]);
        Assert.Equal(["No quedaron filas de movimientos después de preparar el archivo. Revisa que haya datos bajo los encabezados."], onlyHeader.Prep.Warnings);
        Assert.Equal(1, onlyHeader.Prep.SkippedTotalRows);
    }
}
