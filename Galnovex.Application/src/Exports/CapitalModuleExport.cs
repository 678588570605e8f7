/*
 * Turns the capital module's read-model rows into four export forms: two semicolon-delimited CSV
 * texts, a set of workbook sheets and a PDF document description. Every form reuses the same two
 * header strings, and the sheet and PDF builders split them on ';' to get column titles. Because
 * of that, the header order must match the order in which each builder emits row values. The
 * workbook and PDF builders read fund cards, movement rows, four KPI values and the subtitle from
 * one ModuleListReadModel. They put the KPIs in a summary ahead of the fund and movement tables.
 */
using System.Globalization;
using System.Text;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Exports;

public static class CapitalModuleExport
{
    /// <summary>
    /// The sheet and PDF builders split these names on ';', so a column name containing a semicolon
    /// would become two columns.
    /// </summary>
    public const string FundsHeader = "Id;Fondo;Saldo;Asignado;Capital total;Finalidad;Prioridad;Estado;Objetivos;Activos;Movimientos";
    public const string MovementsHeader = "Id;Fecha;Tipo;Fondo;Origen;Fuente;Descripcion;Monto;Moneda";

    /// <summary>
    /// With no value supplied, local time is used; yyyyMMdd gives eight digits without separators,
    /// and the name carries no extension.
    /// </summary>
    public static string SuggestedFileName(DateTime? now = null) =>
        $"galnovex365-capital-{(now ?? DateTime.Now):yyyyMMdd}";

    public static string BuildFundsCsv(IEnumerable<CapitalFundCardRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine(FundsHeader);
        // Text fields go through CsvQuote while Id and counts are written bare with default
        // formatting; an empty rows sequence yields only the header line.
        foreach (var r in rows)
        {
            // AppendLine ends each record with Environment.NewLine, so line endings follow the
            // host platform.
            sb.AppendLine(string.Join(';',
                r.Id,
                CsvQuote(r.Name),
                CsvQuote(r.BalanceLabel),
                CsvQuote(r.AssignedLabel),
                CsvQuote(r.CapitalTotalLabel),
                CsvQuote(r.Purpose),
                CsvQuote(r.PriorityLabel),
                CsvQuote(r.StatusLabel),
                r.GoalsCount,
                r.AssetsCount,
                r.MovementsCount));
        }

        return sb.ToString();
    }

    public static string BuildMovementsCsv(IEnumerable<CapitalMovementRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine(MovementsHeader);
        foreach (var r in rows)
        {
            // Amount is formatted with the invariant culture, so its decimal separator is '.'
            // whatever the current culture and never clashes with the ';' delimiter.
            sb.AppendLine(string.Join(';',
                r.Id,
                CsvQuote(r.DateLabel),
                CsvQuote(r.TypeLabel),
                CsvQuote(r.FundName),
                CsvQuote(r.Origin),
                CsvQuote(r.Source),
                CsvQuote(r.Description),
                r.Amount.ToString(CultureInfo.InvariantCulture),
                CsvQuote(r.Currency)));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Sheet rows stay lazy Select sequences over the model's collections, so they are evaluated
    /// only when the consumer enumerates them. Values keep their raw types, for example Amount
    /// stays numeric, instead of being quoted strings.
    /// </summary>
    public static IReadOnlyList<ModuleWorkbookSheet> BuildWorkbookSheets(ModuleListReadModel model)
    {
        var funds = model.CapitalFundCards;
        var movements = model.CapitalMovementRows;
        var sheets = new List<ModuleWorkbookSheet>();

        sheets.Add(new ModuleWorkbookSheet("Resumen",
            new[] { "Indicador", "Valor" },
            new[]
            {
                new object[] { "Capital disponible", model.Kpi1! },
                new object[] { "Generado este mes", model.Kpi2! },
                new object[] { "Asignado histórico", model.Kpi3! },
                new object[] { "Asignaciones del período", model.Kpi4! },
            }));

        sheets.Add(new ModuleWorkbookSheet("Fondos",
            FundsHeader.Split(';'),
            funds.Select(r =>
            {
                object[] o = { r.Id, r.Name, r.BalanceLabel, r.AssignedLabel, r.CapitalTotalLabel, r.Purpose, r.PriorityLabel, r.StatusLabel, r.GoalsCount, r.AssetsCount, r.MovementsCount };
                return o;
            })));

        sheets.Add(new ModuleWorkbookSheet("Movimientos",
            MovementsHeader.Split(';'),
            movements.Select(r =>
            {
                object[] o = { r.Id, r.DateLabel, r.TypeLabel, r.FundName, r.Origin, r.Source, r.Description, r.Amount, r.Currency };
                return o;
            })));

        return sheets;
    }

    public static ModulePdfDocument BuildPdfDocument(ModuleListReadModel model)
    {
        ModulePdfSummaryLine[] summary =
        [
            new ModulePdfSummaryLine("Capital disponible", model.Kpi1!),
            new ModulePdfSummaryLine("Generado este mes", model.Kpi2!),
            new ModulePdfSummaryLine("Asignado histórico", model.Kpi3!),
            new ModulePdfSummaryLine("Asignaciones del período", model.Kpi4!),
        ];

        var fundHeaders = FundsHeader.Split(';');
        // PDF cells must be strings, so rows are built eagerly with ToList. Id and counts use the
        // current culture's ToString, while Amount uses invariant "N2", which adds grouping and
        // two decimals: 1234.5 becomes "1,234.50".
        var fundRows = model.CapitalFundCards.Select(r =>
                (IReadOnlyList<string>)new[]
                {
                    r.Id.ToString(), r.Name, r.BalanceLabel, r.AssignedLabel, r.CapitalTotalLabel,
                    r.Purpose, r.PriorityLabel, r.StatusLabel, r.GoalsCount.ToString(), r.AssetsCount.ToString(), r.MovementsCount.ToString(),
                })
            .ToList();

        var movHeaders = MovementsHeader.Split(';');
        var movRows = model.CapitalMovementRows.Select(r =>
                (IReadOnlyList<string>)new[]
                {
                    r.Id.ToString(), r.DateLabel, r.TypeLabel, r.FundName, r.Origin, r.Source, r.Description,
                    r.Amount.ToString("N2", CultureInfo.InvariantCulture), r.Currency,
                })
            .ToList();

        return new ModulePdfDocument(
            "Capital",
            model.Subtitle!,
            summary,
            new[]
            {
                new ModulePdfSection("Fondos de capital", fundHeaders, fundRows),
                new ModulePdfSection("Movimientos recientes", movHeaders, movRows),
            });
    }

    /// <summary>
    /// Wraps the value in double quotes and doubles any embedded quote, so a ';' or line break
    /// stays inside one field; null becomes "". Example: He said "hi" becomes "He said ""hi""".
    /// </summary>
    private static string CsvQuote(string? value) =>
        "\"" + (value ?? "").Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
}
