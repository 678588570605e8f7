/*
 * Runs the movement import from file to database. ParseMovementImport turns a file into preview
 * rows, and ConfirmMovementImport writes those rows for a user and an income source. Statements
 * are built on the fly: an xlsx with MovementXlsxWriter and a PDF with QuestPDF. The written
 * incomes and expenses are read back with InfraHost.Movements.
 */
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Infrastructure.Reporting;
using QuestPDF.Fluent;

namespace Galnovex.Tests.Infrastructure;

[Collection(ProcessEnvironment.Name)]
public sealed class MovementImportEndToEndTests
{
    private static async Task<MovementImportCommitResult> ImportAsync(InfraHost host, long user, long source, string file)
    {
        await using var stream = File.OpenRead(file);
        // The parse step gets the file's path along with its stream. A preview that is not Ok
        // fails with its message.
        var preview = await host.Get<ParseMovementImport>().ExecuteAsync(file, stream);
        Assert.True(preview.Ok, preview.Message);
        return await host.Get<ConfirmMovementImport>().ExecuteAsync(user, preview.Rows, source);
    }

    [Fact]
    public async Task Xlsx_statement_is_parsed_and_its_movements_written()
    {
        using var host = new InfraHost();
        var (user, source) = await host.SignUpAsync();
        var file = Path.Combine(host.Root, "extracto.xlsx");
        // Dates are day/month/year and are stored as 2024-03-05. A blank currency becomes COP and
        // "usd" is stored as USD. The row with a blank type and -300.5 is written as an expense of
        // 300.5.
        MovementXlsxWriter.Write(file, "Extracto", ["Fecha", "Descripción", "Monto", "Moneda", "Tipo"],
        [
            ["05/03/2024", "Mercado semanal", 1234.5m, "", "gasto"],
            ["06/03/2024", "Nómina marzo", 2500000m, "", "ingreso"],
            ["07/03/2024", "Hotel Lima", -300.5m, "usd", ""],
            ["05/03/2024", "Mercado semanal", 1234.5m, "", "gasto"], // duplicate in the file: not written
        ]);

        var result = await ImportAsync(host, user, source, file);

        // One income, two expenses, and the repeated "Mercado semanal" row skipped.
        Assert.Equal((1, 2, 1), (result.InsertedIncomes, result.InsertedExpenses, result.Skipped));
        Assert.Empty(result.Errors);
        Assert.Equal(
        [
            "expense|2024-03-05|Mercado semanal|1234.5|COP",
            "expense|2024-03-07|Hotel Lima|300.5|USD",
            "income|2024-03-06|Nómina marzo|2500000|COP",
        ], host.Movements(user));
    }

    [Fact]
    public async Task Pdf_statement_is_parsed_line_by_line_and_its_movements_written()
    {
        using var host = new InfraHost();
        var (user, source) = await host.SignUpAsync();
        var file = Path.Combine(host.Root, "extracto.pdf");
        // Amounts use dots for thousands and a comma for decimals. The header line has no date and
        // yields no movement.
        File.WriteAllBytes(file, Document.Create(d => d.Page(p => p.Content().Column(col =>
        {
            col.Item().Text("Banco Norte - Extracto de marzo 2024");
            col.Item().Text("05/03/2024 Compra supermercado 1.234,50");
            col.Item().Text("06/03/2024 Abono nomina 2.500.000,00");
            col.Item().Text("07/03/2024 Pago tarjeta -300,50");
        }))).GeneratePdf());

        var result = await ImportAsync(host, user, source, file);

        // No line names a currency, so all three are COP. The purchase is written as an expense
        // although its amount has no minus sign.
        Assert.Equal((1, 2), (result.InsertedIncomes, result.InsertedExpenses));
        Assert.Equal(
        [
            "expense|2024-03-05|Compra supermercado|1234.5|COP",
            "expense|2024-03-07|Pago tarjeta|300.5|COP",
            "income|2024-03-06|Abono nomina|2500000|COP",
        ], host.Movements(user));
    }
}
