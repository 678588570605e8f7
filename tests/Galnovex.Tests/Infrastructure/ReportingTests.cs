/*
 * Checks the PDF and Excel report writers by reading their output back. The PDFs go through
 * PdfPigTextExtractor and must contain the expected strings. The workbooks go through
 * OpenXmlXlsxTableReader and must yield the expected sheet names and cell text. Both tests use one
 * static executive report read model. Workbooks are written to a temp folder made for each test
 * instance and deleted in Dispose.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;
using Galnovex.Application.ReadModels;
using Galnovex.Infrastructure.Reporting;

namespace Galnovex.Tests.Infrastructure;

public sealed class ReportingTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("galnovex-t6-reports-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private static void AssertText(byte[] pdf, params string[] parts)
    {
        var text = new PdfPigTextExtractor().ExtractText(new MemoryStream(pdf));
        // Asserting that the list of missing strings is empty shows exactly which ones were not
        // found.
        Assert.Empty(parts.Where(p => !text.Contains(p)));
    }

    /// <summary>
    /// A minimal report: one KPI, one expense category and one movement.
    /// </summary>
    private static readonly ExecutiveReportReadModel Report = new()
    {
        UserDisplayName = "Laura Gomez",
        RangeLabel = "Marzo 2024",
        Kpis = [new ExecutiveKpiRow { Title = "Ingresos del periodo", Display = "$ 2.500.000" }],
        ExpenseCategories = [new ExecutiveExpenseCategoryRow { Label = "Mercado", Amount = 1234.5m, AmountLabel = "$ 1.234,50", Percentage = 100 }],
        Movements = [new ExecutiveMovementRow { DateLabel = "05/03/2024", TypeLabel = "Gasto", Category = "Mercado", Description = "Compra semanal", AmountLabel = "$ 1.234,50" }],
    };

    [Fact]
    public void Pdf_renderers_write_the_report_text_that_pdfpig_reads_back()
    {
        AssertText(new QuestPdfExecutiveReportRenderer().RenderPdf(Report),
            "Laura Gomez", "Marzo 2024", "Ingresos del periodo", "$ 2.500.000", "Compra semanal", "Mercado");

        // A table longer than a page continues on the next pages: no row is lost at the break.
        var rows = Enumerable.Range(1, 60).Select(i => (IReadOnlyList<string>)[$"Deudor-{i:000}", $"{i * 10}.00"]).ToList();
        // Sixty rows in the first section make the table run over several pages, and a second
        // section follows it.
        var module = new ModuleTablePdfRenderer().Render(new ModulePdfDocument("Deudas y pasivos", "Corte marzo",
            [new ModulePdfSummaryLine("Saldo total", "$ 72.600")],
            [new ModulePdfSection("Obligaciones registradas", ["Acreedor", "Saldo"], rows), new ModulePdfSection("Otra seccion", ["Nota"], [["Sin pagos"]])]));
        // Both the first and the last row must survive the page breaks. 600.00 is row 60's amount
        // of 60 × 10.
        AssertText(module, "Deudas y pasivos", "Corte marzo", "Saldo total", "$ 72.600", "Obligaciones registradas",
            "Deudor-001", "Deudor-060", "600.00", "Otra seccion", "Sin pagos");
        // Sixty rows plus the summary fill at least three pages.
        using (var doc = UglyToad.PdfPig.PdfDocument.Open(module))
            Assert.True(doc.NumberOfPages >= 3, $"pages: {doc.NumberOfPages}");

        // The footer counts the lines passed in, as "Gastos · 2 movimiento(s)".
        AssertText(new MovementListPdfRenderer().RenderExpensesPdf("Gastos de marzo", "Todas las cuentas",
        [
            new MovementExportLine { Fecha = "05/03/2024", Descripcion = "Compra semanal", Categoria = "Mercado", Monto = "1.234,50", Moneda = "COP" },
            new MovementExportLine { Fecha = "07/03/2024", Descripcion = "Taxi", Categoria = "Transporte", Monto = "300,50", Moneda = "USD" },
        ]), "Gastos de marzo", "Todas las cuentas", "05/03/2024", "Compra semanal", "1.234,50", "Taxi", "USD", "Gastos · 2 movimiento(s)");
    }

    [Fact]
    public void Xlsx_writers_write_workbooks_that_the_table_reader_reads_back()
    {
        // The statement importer reads MovementXlsxWriter's workbooks (MovementImportEndToEndTests).
        XlsxSheetReadResult Read(string path)
        {
            using var s = File.OpenRead(path);
            return new OpenXmlXlsxTableReader().ReadFirstSheet(s);
        }

        var module = Path.Combine(_dir, "module.xlsx");
        // A long sheet name, a null cell, decimal and integer values, and an empty second sheet.
        new ModuleWorkbookWriter().Write(module,
        [
            new ModuleWorkbookSheet("Obligaciones registradas por acreedor", ["Id", "Acreedor", "Saldo"], [[1, "Banco Norte", 1234.5m], [2, null!, 10]]),
            new ModuleWorkbookSheet("Resumen", ["Indicador"], []),
        ]);
        var m = Read(module);
        // The empty sheet still counts, which makes two sheets.
        Assert.Equal((2, "Obligaciones registradas por ac"), (m.SheetCount, m.FirstSheetName)); // names cut to 31 characters
        // The null cell reads back as "". 1234.5 and 10 read back as plain text.
        Assert.Equal([["Id", "Acreedor", "Saldo"], ["1", "Banco Norte", "1234.5"], ["2", "", "10"]], m.Rows);

        var executive = Path.Combine(_dir, "executive.xlsx");
        // The executive workbook starts with a "Resumen" sheet of field/value rows. The KPI row
        // also carries an empty cell and "flat".
        new ExecutiveReportWorkbookWriter().Write(executive, Report);
        var e = Read(executive);
        Assert.Equal("Resumen", e.FirstSheetName);
        Assert.Equal(["Campo", "Valor"], e.Rows[0]);
        Assert.Contains(e.Rows, r => r.SequenceEqual(["Usuario", "Laura Gomez"]));
        Assert.Contains(e.Rows, r => r.SequenceEqual(["Ingresos del periodo", "$ 2.500.000", "", "flat"]));
    }
}
