/*
 * Turns one ExecutiveReportReadModel into three export shapes: a suggested file name, a list of
 * workbook sheets and a semicolon CSV. BuildWorkbookSheets maps each report collection to one
 * sheet with fixed Spanish headers. BuildCsv drives a single GalnovexCorporateCsv.Builder through
 * the INFORME, DETALLE and RESUMEN sections in that order, and that builder is the only state the
 * helpers share. Only the INFORME fallback strip computes figures here: an average and a maximum.
 * Every other value is copied or formatted from the read model.
 */
using System.Globalization;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Exports;

/// <summary>
/// Exportadores del reporte ejecutivo (hojas de cálculo + CSV formal).
/// </summary>
public static class ExecutiveReportExport
{
    /// <summary>
    /// Builds the name from the report's From and To dates in yyyy-MM-dd form, followed by the
    /// given extension, which may be passed with or without its leading dot.
    /// </summary>
    public static string SuggestedFileName(ExecutiveReportReadModel report, string extension)
    {
        // "csv" and ".csv" both become ".csv". An empty string becomes a bare "." and a null
        // extension throws when StartsWith is called.
        var ext = extension.StartsWith('.') ? extension : "." + extension;
        return $"galnovex365-ejecutivo-{report.From:yyyy-MM-dd}-{report.To:yyyy-MM-dd}{ext}";
    }

    /// <summary>
    /// Returns eight sheets in a fixed order, plus a ninth, Tendencia, when the report has trend
    /// points. Sheets are added even when their source collection is empty, so they then hold only
    /// the header row. Row sequences are deferred LINQ projections over the report's collections.
    /// </summary>
    public static IReadOnlyList<ModuleWorkbookSheet> BuildWorkbookSheets(ExecutiveReportReadModel report)
    {
        // Resumen has a two-column header but embeds a four-column KPI sub-header row. Concat then
        // appends one four-cell row per KPI after it, and the blank row and the "KPIs" row only
        // separate the two blocks.
        var sheets = new List<ModuleWorkbookSheet>
        {
            new(
                "Resumen",
                new[] { "Campo", "Valor" },
                new object[][]
                {
                    new object[] { "Galnovex365 — Centro de Inteligencia Financiera", "" },
                    new object[] { "Usuario", report.UserDisplayName },
                    new object[] { "Período", report.RangeLabel },
                    new object[] { "Desde", report.From.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                    new object[] { "Hasta", report.To.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                    new object[] { "Comparar período", report.Compare ? "Sí" : "No" },
                    new object[] { "Generado", report.GeneratedAt },
                    new object[] { "Ahorro %", report.SavingsRateLabel },
                    new object[] { "Salud financiera", report.FinancialHealthLabel },
                    new object[] { "", "" },
                    new object[] { "KPIs", "" },
                    new object[] { "Indicador", "Valor", "Variación", "Tendencia" },
                }.Concat(report.Kpis.Select(k => new object[]
                {
                    k.Title,
                    k.Display,
                    k.VariationLabel,
                    k.Trend,
                })))
        };

        // Gastos and Ingresos pass Amount and Percentage as raw values rather than text, next to
        // the preformatted AmountLabel.
        sheets.Add(new ModuleWorkbookSheet(
            "Gastos",
            new[] { "Categoría", "Monto", "%", "Etiqueta" },
            report.ExpenseCategories.Select(c => new object[]
            {
                c.Label,
                c.Amount,
                c.Percentage,
                c.AmountLabel,
            })));

        sheets.Add(new ModuleWorkbookSheet(
            "Ingresos",
            new[] { "Fuente", "Monto", "%", "Etiqueta" },
            report.IncomeSources.Select(s => new object[]
            {
                s.Label,
                s.Amount,
                s.Percentage,
                s.AmountLabel,
            })));

        sheets.Add(new ModuleWorkbookSheet(
            "Flujo de caja",
            new[] { "Concepto", "Valor", "Etiqueta" },
            new[]
            {
                new object[] { "Ingresos", report.CashFlow.Income, report.CashFlow.IncomeLabel },
                new object[] { "Gastos", report.CashFlow.Expenses, report.CashFlow.ExpensesLabel },
                new object[] { "Flujo neto", report.CashFlow.Net, report.CashFlow.NetLabel },
            }));

        // Objetivos and Fondos copy label properties, so their money columns are text as formatted
        // upstream. ProgressPercent is the one cell that is not a label.
        sheets.Add(new ModuleWorkbookSheet(
            "Objetivos",
            new[] { "Título", "Meta", "Acumulado", "Avance %", "Estado" },
            report.Goals.Select(g => new object[]
            {
                g.Title,
                g.TargetLabel,
                g.AccumulatedLabel,
                g.ProgressPercent,
                g.StatusLabel,
            })));

        sheets.Add(new ModuleWorkbookSheet(
            "Fondos",
            new[] { "Fondo", "Saldo", "Asignado", "Disponible", "Rentabilidad" },
            report.Funds.Select(f => new object[]
            {
                f.Name,
                f.BalanceLabel,
                f.AssignedLabel,
                f.AvailableLabel,
                f.RentabilityLabel,
            })));

        sheets.Add(new ModuleWorkbookSheet(
            "Insights",
            new[] { "Tono", "Título", "Detalle" },
            report.Insights.Select(i => new object[] { i.Tone, i.Title, i.Body })));

        sheets.Add(new ModuleWorkbookSheet(
            "Movimientos",
            new[] { "Fecha", "Tipo", "Descripción", "Monto" },
            report.Movements.Select(m => new object[]
            {
                m.DateLabel,
                m.TypeLabel,
                m.Description,
                m.AmountLabel,
            })));

        // A single trend point is enough for this sheet, whereas the CSV's Evolución temporal
        // block needs at least two.
        if (report.Trend.Count > 0)
        {
            sheets.Add(new ModuleWorkbookSheet(
                "Tendencia",
                new[] { "Período", "Ingresos", "Gastos", "Flujo" },
                report.Trend.Select(t => new object[]
                {
                    t.Label,
                    t.Income,
                    t.Expenses,
                    t.Flow,
                })));
        }

        return sheets;
    }

    /// <summary>
    /// Sections are written in a fixed order into one builder. Each Section call starts with a
    /// blank line, so the returned text begins with an empty line. Movements appear twice: once
    /// formatted for reading in INFORME and once with every field in DETALLE.
    /// </summary>
    public static string BuildCsv(ExecutiveReportReadModel report)
    {
        var csv = new GalnovexCorporateCsv.Builder();
        AppendInformeSection(csv, report);
        AppendDetalleSection(csv, report);
        AppendResumenSection(csv, report);
        return csv.ToString();
    }

    /// <summary>
    /// Writes the header block, a KPI strip, the movement list and three totals rows. Currency in
    /// the header and totals is fixed to COP, while each movement row uses its own Currency.
    /// </summary>
    private static void AppendInformeSection(GalnovexCorporateCsv.Builder csv, ExecutiveReportReadModel report)
    {
        csv.Section("INFORME");
        csv.Title("GALNOVEX365");
        csv.Title(report.ReportTypeLabel.ToUpperInvariant());
        csv.Title("Análisis detallado del comportamiento financiero del periodo");
        csv.Blank();
        csv.Pair("Usuario", report.UserDisplayName);
        csv.Pair("Período consultado", report.RangeLabel);
        csv.Pair("Filtros aplicados", BuildFiltersLabel(report));
        csv.Pair("Movimientos", $"{report.Movements.Count} movimiento(s)");
        csv.Pair("Moneda", "COP");
        csv.Pair("Generado", report.GeneratedAt);
        csv.Blank();

        // At most the first four KPIs are shown, laid out as a row of titles followed by a row of
        // values rather than one row per KPI.
        var kpis = report.Kpis.Take(4).ToList();
        if (kpis.Count > 0)
        {
            csv.Row(kpis.Select(k => k.Title).ToArray());
            csv.Row(kpis.Select(k => k.Display).ToArray());
        }
        else
        {
            // Without KPIs the strip is derived from the movements. The average divides
            // CashFlow.Income by the number of income movements, so 300000 over 3 income movements
            // gives 100000. With no income movements, both the average and the largest income fall
            // back to 0, which avoids a division by zero and a Max call on an empty list, which
            // would throw.
            var incomes = report.Movements.Where(m => m.IsIncome).ToList();
            var avg = incomes.Count > 0 ? report.CashFlow.Income / incomes.Count : 0m;
            var largest = incomes.Count > 0 ? incomes.Max(m => m.Amount) : 0m;
            csv.Row("Total ingresos", "Nº movimientos", "Promedio / mov.", "Mayor ingreso");
            csv.Row(
                GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Income, "COP"),
                report.Movements.Count.ToString(CultureInfo.InvariantCulture),
                GalnovexCorporateCsv.FormatCurrency(avg, "COP"),
                GalnovexCorporateCsv.FormatCurrency(largest, "COP"));
        }

        csv.Blank();
        csv.Title("DETALLE DE MOVIMIENTOS");
        csv.Blank();
        csv.Row("Fecha", "Descripción", "Categoría", "Monto", "Moneda", "Extra");
        // Extra falls back to TypeLabel when it is null or whitespace.
        foreach (var m in report.Movements)
        {
            csv.Row(
                m.DateLabel,
                m.Description,
                m.Category,
                GalnovexCorporateCsv.FormatCurrency(m.Amount, m.Currency),
                m.Currency,
                string.IsNullOrWhiteSpace(m.Extra) ? m.TypeLabel : m.Extra);
        }

        // The two leading empty cells push each total under the Categoría and Monto columns of the
        // movement header. The movement count goes in the Extra column of the income row only.
        csv.Row("", "", "Total ingresos", GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Income, "COP"), "COP", $"{report.Movements.Count} movimiento(s)");
        csv.Row("", "", "Total gastos", GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Expenses, "COP"), "COP", "");
        csv.Row("", "", "Flujo neto", GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Net, "COP"), "COP", "");
    }

    /// <summary>
    /// Lists the same movements as INFORME in eight columns with no title lines. Extra is written
    /// as it is, without the TypeLabel fallback, and IsIncome becomes Sí or No.
    /// </summary>
    private static void AppendDetalleSection(GalnovexCorporateCsv.Builder csv, ExecutiveReportReadModel report)
    {
        csv.Section("DETALLE");
        csv.Row("Fecha", "Tipo", "Descripción", "Categoría", "Monto", "Moneda", "Extra", "Es ingreso");
        foreach (var m in report.Movements)
        {
            csv.Row(
                m.DateLabel,
                m.TypeLabel,
                m.Description,
                m.Category,
                GalnovexCorporateCsv.FormatCurrency(m.Amount, m.Currency),
                m.Currency,
                m.Extra,
                m.IsIncome ? "Sí" : "No");
        }
    }

    /// <summary>
    /// Unlike the INFORME strip, every KPI is listed here with its variation. The expense block is
    /// always written, even as a bare header, while the income and trend blocks are skipped when
    /// they lack data.
    /// </summary>
    private static void AppendResumenSection(GalnovexCorporateCsv.Builder csv, ExecutiveReportReadModel report)
    {
        csv.Section("RESUMEN");
        csv.Title("Resumen ejecutivo");
        csv.Title(report.RangeLabel);
        csv.Blank();

        csv.Row("Indicador", "Valor", "Variación");
        foreach (var k in report.Kpis)
            csv.Row(k.Title, k.Display, k.VariationLabel);

        csv.Blank();
        csv.Title("Flujo de caja del período");
        csv.Row("Ingresos", GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Income, "COP"), report.CashFlow.IncomeLabel);
        csv.Row("Gastos", GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Expenses, "COP"), report.CashFlow.ExpensesLabel);
        csv.Row("Flujo neto", GalnovexCorporateCsv.FormatCurrency(report.CashFlow.Net, "COP"), report.CashFlow.NetLabel);

        csv.Blank();
        csv.Title("Total por categoría (gastos)");
        csv.Row("Categoría", "Monto", "%", "Distribución");
        foreach (var c in report.ExpenseCategories)
        {
            csv.Row(
                c.Label,
                GalnovexCorporateCsv.FormatCurrency(c.Amount, "COP"),
                GalnovexCorporateCsv.FormatPercent(c.Percentage),
                GalnovexCorporateCsv.DistributionBar(c.Percentage));
        }

        if (report.IncomeSources.Count > 0)
        {
            csv.Blank();
            csv.Title("Total por fuente (ingresos)");
            csv.Row("Fuente", "Monto", "%", "Distribución");
            foreach (var s in report.IncomeSources)
            {
                csv.Row(
                    s.Label,
                    GalnovexCorporateCsv.FormatCurrency(s.Amount, "COP"),
                    GalnovexCorporateCsv.FormatPercent(s.Percentage),
                    GalnovexCorporateCsv.DistributionBar(s.Percentage));
            }
        }

        if (report.Trend.Count >= 2)
        {
            csv.Blank();
            csv.Title("Evolución temporal");
            csv.Row("Período", "Ingresos", "Gastos", "Flujo");
            foreach (var t in report.Trend)
            {
                csv.Row(
                    t.Label,
                    GalnovexCorporateCsv.FormatCurrency(t.Income, "COP"),
                    GalnovexCorporateCsv.FormatCurrency(t.Expenses, "COP"),
                    GalnovexCorporateCsv.FormatCurrency(t.Flow, "COP"));
            }
        }
    }

    /// <summary>
    /// Joins the period label, an optional compare flag and the savings rate with " · ", giving
    /// something like "Mensual · Comparar período: Sí · Ahorro 12,5%". The whitespace filter can
    /// only drop PeriodLabel, because the savings part always carries the "Ahorro " prefix, even
    /// when SavingsRateLabel is empty.
    /// </summary>
    private static string BuildFiltersLabel(ExecutiveReportReadModel report)
    {
        var parts = new List<string> { report.PeriodLabel };
        if (report.Compare) parts.Add("Comparar período: Sí");
        parts.Add("Ahorro " + report.SavingsRateLabel);
        return string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }

}
