/*
 * Renders an executive financial report read model into an in-memory A4 PDF using QuestPDF.
 * Generate sets up the page and gives the header, footer and body to separate composers;
 * ComposeBody then calls one composer per section in a fixed order. The composers only read the
 * report and share no mutable state. Tables are built cell by cell through HeaderCell, BodyCell
 * and DataRow, so each row must add exactly as many cells as its table has columns. Optional
 * sections are skipped when their list is empty, while cash flow, expenses and observations always
 * appear and show placeholder text when empty.
 */
using Galnovex.Application.ReadModels;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Galnovex.Infrastructure.Reporting;

public static class ExecutiveReportPdfBuilder
{
    /// <summary>
    /// Builds the whole document in one pass and returns the PDF bytes. Nothing is written to disk.
    /// The header and footer are page-level slots, so QuestPDF repeats them on every page while the
    /// content flows across pages.
    /// </summary>
    public static byte[] Generate(ExecutiveReportReadModel report)
    {
        // Called before Document.Create so the theme's license setup runs before any rendering
        // starts.
        GalnovexDocumentTheme.EnsureLicense();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.MarginTop(18, Unit.Millimetre);
                page.MarginBottom(18, Unit.Millimetre);
                page.MarginHorizontal(14, Unit.Millimetre);
                page.DefaultTextStyle(x => x.FontSize(9.5f).FontColor(GalnovexDocumentTheme.Ink).FontFamily("Segoe UI"));

                page.Header().Element(c => ComposeHeader(c, report));
                page.Footer().Element(c => ComposeFooter(c, report));
                page.Content().Element(c => ComposeBody(c, report));
            });
        }).GeneratePdf();
    }

    /// <summary>
    /// Draws a two-column band with the brand name and report type on the left and the user and
    /// generation time on the right. A brand-coloured rule sits under the band.
    /// </summary>
    private static void ComposeHeader(IContainer container, ExecutiveReportReadModel report)
    {
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.RelativeItem().Column(c =>
                {
                    c.Item().Text("GALNOVEX365").FontSize(9).Bold().FontColor(GalnovexDocumentTheme.Brand).LetterSpacing(0.08f);
                    c.Item().Text(report.ReportTypeLabel).FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                });
                // A fixed 220-point column keeps the user block the same width on every page, and
                // the left column takes whatever width remains.
                row.ConstantItem(220).AlignRight().Column(c =>
                {
                    c.Item().Text(report.UserDisplayName).FontSize(8).SemiBold();
                    c.Item().Text(report.GeneratedAt).FontSize(7.5f).FontColor(GalnovexDocumentTheme.Muted);
                });
            });
            col.Item().PaddingTop(6).LineHorizontal(1.5f).LineColor(GalnovexDocumentTheme.Brand);
        });
    }

    /// <summary>
    /// The footer text is identical on every page except the page counter.
    /// </summary>
    private static void ComposeFooter(IContainer container, ExecutiveReportReadModel report)
    {
        container.Column(col =>
        {
            col.Item().LineHorizontal(0.5f).LineColor(GalnovexDocumentTheme.Line);
            col.Item().PaddingTop(4).Row(row =>
            {
                row.RelativeItem().Text(t =>
                {
                    t.Span("Galnovex365 · Confidencial · ").FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                    t.Span("v" + report.AppVersion).FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                });
                row.ConstantItem(90).AlignRight().Text(t =>
                {
                    t.Span("Página ").FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                    // CurrentPageNumber and TotalPages are placeholders that QuestPDF fills in at
                    // render time. "Página 3 / 7" can be printed even though the page count is not
                    // known while the content is being composed.
                    t.CurrentPageNumber().FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                    t.Span(" / ").FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                    t.TotalPages().FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                });
            });
        });
    }

    /// <summary>
    /// Stacks the sections with 12 points between them. Each optional section adds its title only
    /// inside its own count check, so an empty list leaves neither a heading nor an empty table
    /// behind.
    /// </summary>
    private static void ComposeBody(IContainer container, ExecutiveReportReadModel report)
    {
        container.PaddingTop(10).Column(col =>
        {
            col.Spacing(12);

            col.Item().Element(c => ComposeCover(c, report));
            col.Item().Element(c => SectionTitle(c, "Resumen ejecutivo"));
            col.Item().Text(BuildSummaryProse(report)).FontSize(9.5f).LineHeight(1.45f);

            col.Item().Element(c => SectionTitle(c, "Indicadores clave (KPI)"));
            col.Item().Element(c => ComposeKpiGrid(c, report));

            // The cash-flow heading changes with report.Compare, and the same flag decides whether
            // ComposeCashFlowTable adds a third column.
            col.Item().Element(c => SectionTitle(c, report.Compare ? "Flujo de caja · Comparativa" : "Flujo de caja"));
            col.Item().Element(c => ComposeCashFlowTable(c, report));

            if (report.Trend.Count > 0)
            {
                col.Item().Element(c => SectionTitle(c, "Evolución del periodo"));
                col.Item().Element(c => ComposeTrendChart(c, report));
            }

            col.Item().Element(c => SectionTitle(c, "Distribución de gastos"));
            col.Item().Element(c => ComposeExpenseTable(c, report));

            // The bar chart reuses the expense categories and has no heading of its own, so it
            // appears directly under the expense table. It is added only when there is at least
            // one category.
            if (report.ExpenseCategories.Count > 0)
            {
                // Only the label, percentage and colour are projected into a tuple, so
                // ComposeBarChart does not depend on the category row type.
                col.Item().Element(c => ComposeBarChart(c, 
                    report.ExpenseCategories.Select(x => (x.Label, x.Percentage, x.Color)).ToList()));
            }

            if (report.IncomeSources.Count > 0)
            {
                col.Item().Element(c => SectionTitle(c, "Top fuentes de ingreso"));
                col.Item().Element(c => ComposeNamedAmountTable(c, report.IncomeSources));
            }

            if (report.Goals.Count > 0)
            {
                col.Item().Element(c => SectionTitle(c, "Objetivos financieros"));
                col.Item().Element(c => ComposeGoalsTable(c, report));
            }

            if (report.Funds.Count > 0)
            {
                col.Item().Element(c => SectionTitle(c, "Fondos de capital"));
                col.Item().Element(c => ComposeFundsTable(c, report));
            }

            col.Item().Element(c => SectionTitle(c, "Observaciones del CEO Financiero"));
            col.Item().Element(c => ComposeInsights(c, report));

            if (report.Movements.Count > 0)
            {
                col.Item().Element(c => SectionTitle(c, "Movimientos recientes"));
                col.Item().Element(c => ComposeMovementsTable(c, report));
            }

            col.Item().PaddingTop(8).Text($"Documento generado por Galnovex365 Financial Engine · {report.UserDisplayName} · {report.RangeLabel}")
                .FontSize(7.5f).FontColor(GalnovexDocumentTheme.Muted);
        });
    }

    /// <summary>
    /// Draws the first-page title block on a surface background with a thick brand top border. It
    /// repeats the range, type, generation time, version, health label and savings rate in a
    /// summary form.
    /// </summary>
    private static void ComposeCover(IContainer container, ExecutiveReportReadModel report)
    {
        container.BorderTop(4).BorderColor(GalnovexDocumentTheme.Brand).Background(GalnovexDocumentTheme.Surface)
            .Padding(16).Column(c =>
            {
                c.Item().Text("GALNOVEX365").FontSize(11).Bold().FontColor(GalnovexDocumentTheme.Brand).LetterSpacing(0.12f);
                c.Item().PaddingTop(6).Text($"Reporte Ejecutivo · {report.ReportTypeLabel}").FontSize(18).Bold().FontColor(GalnovexDocumentTheme.Ink);
                c.Item().PaddingTop(8).Text(report.UserDisplayName).FontSize(11).SemiBold();
                c.Item().PaddingTop(4).Text($"Periodo analizado: {report.RangeLabel}").FontSize(9).FontColor(GalnovexDocumentTheme.Muted);
                c.Item().Text($"Tipo: {report.ReportTypeLabel} · Generado: {report.GeneratedAt} · Versión {report.AppVersion}")
                    .FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                c.Item().PaddingTop(6).Text($"Estado financiero: {report.FinancialHealthLabel} · Ahorro {report.SavingsRateLabel}")
                    .FontSize(9).SemiBold().FontColor(GalnovexDocumentTheme.Brand);
            });
    }

    /// <summary>
    /// Draws a section heading: a brand-coloured bar 3 points wide and 14 points high, with the
    /// title vertically centred beside it.
    /// </summary>
    private static void SectionTitle(IContainer container, string title)
    {
        container.PaddingTop(4).Row(row =>
        {
            row.ConstantItem(3).Height(14).Background(GalnovexDocumentTheme.Brand);
            row.RelativeItem().PaddingLeft(8).AlignMiddle().Text(title).FontSize(11).Bold().FontColor(GalnovexDocumentTheme.Ink);
        });
    }

    /// <summary>
    /// Turns the KPI list into one paragraph by looking up each KPI by key. FirstOrDefault means
    /// the first KPI with a duplicate key wins. A missing income, expenses or cash_flow KPI falls
    /// back to the matching cash-flow label, and the other missing KPIs print "—". For example, if
    /// there is no "score" KPI the sentence reads "Score —.".
    /// </summary>
    private static string BuildSummaryProse(ExecutiveReportReadModel r)
    {
        var income = r.Kpis.FirstOrDefault(k => k.Key == "income")?.Display ?? r.CashFlow.IncomeLabel;
        var expenses = r.Kpis.FirstOrDefault(k => k.Key == "expenses")?.Display ?? r.CashFlow.ExpensesLabel;
        var flow = r.Kpis.FirstOrDefault(k => k.Key == "cash_flow")?.Display ?? r.CashFlow.NetLabel;
        var capital = r.Kpis.FirstOrDefault(k => k.Key == "available_capital")?.Display ?? "—";
        var networth = r.Kpis.FirstOrDefault(k => k.Key == "net_worth")?.Display ?? "—";
        var score = r.Kpis.FirstOrDefault(k => k.Key == "score")?.Display ?? "—";
        var rent = r.Kpis.FirstOrDefault(k => k.Key == "rentability")?.Display ?? "—";

        return $"Ingresos {income}, gastos {expenses}, flujo neto {flow}. " +
               $"Capital disponible {capital}. Patrimonio neto {networth}. " +
               $"Score {score}. Rentabilidad del periodo {rent}. Tasa de ahorro {r.SavingsRateLabel}.";
    }

    /// <summary>
    /// Lays the KPIs out in four equal columns. Cells fill left to right and wrap, so six KPIs give
    /// one full row and a second row of two cells.
    /// </summary>
    private static void ComposeKpiGrid(IContainer container, ExecutiveReportReadModel report)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn();
                columns.RelativeColumn();
                columns.RelativeColumn();
                columns.RelativeColumn();
            });

            var kpis = report.Kpis.ToList();
            for (var i = 0; i < kpis.Count; i++)
            {
                var kpi = kpis[i];
                table.Cell().Element(cell =>
                {
                    cell.Border(0.5f).BorderColor(GalnovexDocumentTheme.Line).Background(GalnovexDocumentTheme.Surface)
                        .Padding(8).Column(c =>
                        {
                            c.Item().Text(kpi.Title).FontSize(7.5f).FontColor(GalnovexDocumentTheme.Muted);
                            c.Item().PaddingTop(2).Text(kpi.Display).FontSize(11).Bold();
                            // The score line is added only when it has visible text, so a KPI
                            // without a score stays two lines tall.
                            if (!string.IsNullOrWhiteSpace(kpi.ScoreLabel))
                            {
                                c.Item().Text(kpi.ScoreLabel).FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                            }

                            // A variation is shown only in comparison mode, in the Good colour
                            // when Positive is true and in Warn otherwise. A variation label
                            // present outside comparison mode is ignored.
                            if (report.Compare && !string.IsNullOrWhiteSpace(kpi.VariationLabel))
                            {
                                c.Item().Text(kpi.VariationLabel).FontSize(7)
                                    .FontColor(kpi.Positive ? GalnovexDocumentTheme.Good : GalnovexDocumentTheme.Warn);
                            }
                        });
                });
            }
        });
    }

    /// <summary>
    /// The column definitions and the header cells both branch on report.Compare, giving two
    /// columns normally and three in comparison mode. DataRow has to branch on the same flag, or
    /// the cells would shift into the wrong columns.
    /// </summary>
    private static void ComposeCashFlowTable(IContainer container, ExecutiveReportReadModel report)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);
                c.RelativeColumn();
                if (report.Compare)
                {
                    c.RelativeColumn();
                }
            });

            HeaderCell(table, "Concepto");
            HeaderCell(table, "Periodo actual");
            if (report.Compare)
            {
                HeaderCell(table, "Periodo anterior");
            }

            // PreviousCashFlow may be null. The null-conditional access passes null on to DataRow,
            // which prints "—" in that case.
            DataRow(table, "Ingresos", report.CashFlow.IncomeLabel, report.PreviousCashFlow?.IncomeLabel, report.Compare);
            DataRow(table, "Gastos", report.CashFlow.ExpensesLabel, report.PreviousCashFlow?.ExpensesLabel, report.Compare);
            DataRow(table, "Flujo neto", report.CashFlow.NetLabel, report.PreviousCashFlow?.NetLabel, report.Compare);
        });
    }

    /// <summary>
    /// Lists each expense category with its amount and percentage, followed by a highlighted Total
    /// row.
    /// </summary>
    private static void ComposeExpenseTable(IContainer container, ExecutiveReportReadModel report)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);
                c.RelativeColumn();
                c.ConstantColumn(50);
            });

            HeaderCell(table, "Categoría");
            HeaderCell(table, "Monto");
            HeaderCell(table, "%");

            // With no categories, a single cell spanning all three columns holds the message. The
            // early return also skips the Total row.
            if (report.ExpenseCategories.Count == 0)
            {
                table.Cell().ColumnSpan(3).Padding(6).Text("Sin gastos en el periodo.").FontColor(GalnovexDocumentTheme.Muted);
                return;
            }

            foreach (var row in report.ExpenseCategories)
            {
                BodyCell(table, row.Label);
                BodyCell(table, row.AmountLabel);
                // The "0.#" format keeps at most one decimal: 12.34 prints "12.3%" and 40 prints
                // "40%". The decimal separator follows the current culture.
                BodyCell(table, $"{row.Percentage:0.#}%");
            }

            table.Cell().Background(GalnovexDocumentTheme.Surface).Padding(6).Text("Total").SemiBold();
            table.Cell().Background(GalnovexDocumentTheme.Surface).Padding(6).Text(report.ExpenseTotalLabel).SemiBold();
            // The total's percentage is the fixed text "100%" and is not computed from the rows.
            table.Cell().Background(GalnovexDocumentTheme.Surface).Padding(6).Text("100%").SemiBold();
        });
    }

    /// <summary>
    /// Shared three-column layout of label, amount and percentage. No empty-state row is added, so
    /// the caller only calls it when the list is non-empty.
    /// </summary>
    private static void ComposeNamedAmountTable(IContainer container, IReadOnlyList<ExecutiveNamedAmountRow> rows)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);
                c.RelativeColumn();
                c.ConstantColumn(50);
            });

            HeaderCell(table, "Fuente");
            HeaderCell(table, "Monto");
            HeaderCell(table, "%");

            foreach (var row in rows)
            {
                BodyCell(table, row.Label);
                BodyCell(table, row.AmountLabel);
                BodyCell(table, $"{row.Percentage:0.#}%");
            }
        });
    }

    /// <summary>
    /// One row per goal with five cells to match the five columns. The last two columns are fixed
    /// widths of 55 and 70 points.
    /// </summary>
    private static void ComposeGoalsTable(IContainer container, ExecutiveReportReadModel report)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);
                c.RelativeColumn();
                c.RelativeColumn();
                c.ConstantColumn(55);
                c.ConstantColumn(70);
            });

            HeaderCell(table, "Objetivo");
            HeaderCell(table, "Meta");
            HeaderCell(table, "Acumulado");
            HeaderCell(table, "Avance");
            HeaderCell(table, "Estado");

            foreach (var goal in report.Goals)
            {
                BodyCell(table, goal.Title);
                BodyCell(table, goal.TargetLabel);
                BodyCell(table, goal.AccumulatedLabel);
                // The "0" format rounds to a whole number, so 66.6 prints "67%".
                BodyCell(table, $"{goal.ProgressPercent:0}%");
                BodyCell(table, goal.StatusLabel);
            }
        });
    }

    /// <summary>
    /// One row per fund, covering balance, assigned, available and rentability, all taken as
    /// preformatted labels.
    /// </summary>
    private static void ComposeFundsTable(IContainer container, ExecutiveReportReadModel report)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);
                c.RelativeColumn();
                c.RelativeColumn();
                c.RelativeColumn();
                c.ConstantColumn(55);
            });

            HeaderCell(table, "Fondo");
            HeaderCell(table, "Saldo");
            HeaderCell(table, "Asignado");
            HeaderCell(table, "Disponible");
            HeaderCell(table, "Rent.");

            foreach (var fund in report.Funds)
            {
                BodyCell(table, fund.Name);
                BodyCell(table, fund.BalanceLabel);
                BodyCell(table, fund.AssignedLabel);
                BodyCell(table, fund.AvailableLabel);
                BodyCell(table, fund.RentabilityLabel);
            }
        });
    }

    /// <summary>
    /// With no insights the container gets a single muted line and returns, so the column below is
    /// never built.
    /// </summary>
    private static void ComposeInsights(IContainer container, ExecutiveReportReadModel report)
    {
        if (report.Insights.Count == 0)
        {
            container.Text("Sin hallazgos relevantes en este periodo.").FontColor(GalnovexDocumentTheme.Muted);
            return;
        }

        container.Column(col =>
        {
            col.Spacing(6);
            foreach (var insight in report.Insights)
            {
                // Picks the accent colour from the insight's tone. Any tone other than "good",
                // "warn" or "danger", including null, falls through to Info.
                var accent = insight.Tone switch
                {
                    "good" => GalnovexDocumentTheme.Good,
                    "warn" => GalnovexDocumentTheme.Warn,
                    "danger" => GalnovexDocumentTheme.Danger,
                    _ => GalnovexDocumentTheme.Info
                };

                // The accent colours both the left border and the title, while the card background
                // is the same fixed tint for every tone.
                col.Item().BorderLeft(3).BorderColor(accent).Background("#F5F3FF")
                    .PaddingVertical(6).PaddingHorizontal(10).Column(inner =>
                    {
                        inner.Item().Text(insight.Title).SemiBold().FontSize(9).FontColor(accent);
                        inner.Item().PaddingTop(2).Text(insight.Body).FontSize(8.5f).FontColor(GalnovexDocumentTheme.Ink);
                    });
            }
        });
    }

    /// <summary>
    /// Two fixed-width columns hold the date and type, and the description gets twice the relative
    /// width of the amount.
    /// </summary>
    private static void ComposeMovementsTable(IContainer container, ExecutiveReportReadModel report)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(70);
                c.ConstantColumn(55);
                c.RelativeColumn(2);
                c.RelativeColumn();
            });

            HeaderCell(table, "Fecha");
            HeaderCell(table, "Tipo");
            HeaderCell(table, "Descripción");
            HeaderCell(table, "Monto");

            // At most the first 25 movements are printed in their given order, and any further
            // movements are left out of the PDF.
            foreach (var row in report.Movements.Take(25))
            {
                BodyCell(table, row.DateLabel);
                BodyCell(table, row.TypeLabel);
                BodyCell(table, row.Description);
                BodyCell(table, row.AmountLabel);
            }
        });
    }

    /// <summary>
    /// Draws up to eight horizontal bars. Each bar is a grey track split into a coloured part and
    /// an empty part whose relative weights add up to 100.
    /// </summary>
    private static void ComposeBarChart(IContainer container, IReadOnlyList<(string Label, double Percentage, string Color)> items)
    {
        container.PaddingTop(4).Column(col =>
        {
            col.Spacing(4);
            foreach (var item in items.Take(8))
            {
                // The drawn share is clamped to 1–100 so tiny values still show a sliver and
                // larger values cannot overflow the track. A 0.4% category is drawn as 1 but still
                // labelled "0.4%".
                var width = Math.Clamp(item.Percentage, 1, 100);
                col.Item().Row(row =>
                {
                    // Labels are cut to 16 characters so they fit the 90-point label column.
                    row.ConstantItem(90).AlignMiddle().Text(Truncate(item.Label, 16)).FontSize(7.5f).FontColor(GalnovexDocumentTheme.Muted);
                    row.RelativeItem().Height(8).Background(GalnovexDocumentTheme.Line).Element(track =>
                    {
                        track.Row(r =>
                        {
                            r.RelativeItem((float)width).Background(ParseColor(item.Color));
                            // The remainder is floored at 0.01, so a 100% bar still gives the
                            // second item a non-zero weight instead of 0.
                            r.RelativeItem((float)Math.Max(0.01, 100 - width));
                        });
                    });
                    row.ConstantItem(36).AlignMiddle().AlignRight().Text($"{item.Percentage:0.#}%").FontSize(7.5f);
                });
            }
        });
    }

    /// <summary>
    /// Draws paired income and expense bars per trend point, scaled against one shared maximum so
    /// all points can be compared.
    /// </summary>
    private static void ComposeTrendChart(IContainer container, ExecutiveReportReadModel report)
    {
        var points = report.Trend;
        // The scale maximum includes the absolute net flow even though flow is not drawn, so a
        // large negative flow makes the other bars shorter. DefaultIfEmpty(1) keeps Max from
        // throwing on an empty list.
        var max = points.SelectMany(p => new[] { p.Income, p.Expenses, Math.Abs(p.Flow) }).DefaultIfEmpty(1).Max();
        // Raising the maximum to at least 1 avoids dividing by zero when every value is zero.
        if (max < 1)
        {
            max = 1;
        }

        container.Border(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(10).Column(col =>
        {
            col.Item().Row(legend =>
            {
                legend.AutoItem().Height(8).Width(12).Background(GalnovexDocumentTheme.Brand);
                legend.AutoItem().PaddingLeft(4).PaddingRight(12).AlignMiddle().Text("Ingresos").FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
                legend.AutoItem().Height(8).Width(12).Background("#94A3B8");
                legend.AutoItem().PaddingLeft(4).AlignMiddle().Text("Gastos").FontSize(7).FontColor(GalnovexDocumentTheme.Muted);
            });

            col.Item().PaddingTop(8).Row(row =>
            {
                foreach (var p in points)
                {
                    // Bar height is the value's share of the maximum times 70 points, clamped to
                    // 2–70. With a maximum of 5000, income of 2500 gives 35 points, and zero or
                    // negative income still shows a 2-point stub.
                    var ih = (float)Math.Clamp((double)(p.Income / max) * 70, 2, 70);
                    var eh = (float)Math.Clamp((double)(p.Expenses / max) * 70, 2, 70);
                    row.RelativeItem().Column(c =>
                    {
                        // The 72-point slot is slightly taller than the largest 70-point bar, and
                        // AlignBottom keeps the bars sharing a common baseline.
                        c.Item().Height(72).AlignBottom().Row(bars =>
                        {
                            bars.RelativeItem().PaddingHorizontal(1).AlignBottom().Height(ih).Background(GalnovexDocumentTheme.Brand);
                            bars.RelativeItem().PaddingHorizontal(1).AlignBottom().Height(eh).Background("#94A3B8");
                        });
                        c.Item().AlignCenter().Text(p.Label).FontSize(6.5f).FontColor(GalnovexDocumentTheme.Muted);
                    });
                }
            });
        });
    }

    /// <summary>
    /// Adds one brand-coloured header cell. The table places cells in order and wraps by column
    /// count, so every row must make one call per column.
    /// </summary>
    private static void HeaderCell(TableDescriptor table, string text)
    {
        table.Cell().Background(GalnovexDocumentTheme.Brand).Padding(6).Text(text).FontSize(8).SemiBold().FontColor(Colors.White);
    }

    /// <summary>
    /// Adds one body cell with a thin bottom border, which acts as the row separator.
    /// </summary>
    private static void BodyCell(TableDescriptor table, string text)
    {
        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(5).Text(text).FontSize(8);
    }

    /// <summary>
    /// Emits two cells, or three when comparing, matching the column count ComposeCashFlowTable
    /// defines. A null previous value prints "—".
    /// </summary>
    private static void DataRow(TableDescriptor table, string concept, string current, string? previous, bool compare)
    {
        BodyCell(table, concept);
        BodyCell(table, current);
        if (compare)
        {
            BodyCell(table, previous ?? "—");
        }
    }

    /// <summary>
    /// Keeps max−1 characters and adds an ellipsis, so a result is never longer than max. With max
    /// 16, a 22-character label becomes its first 15 characters followed by "…".
    /// </summary>
    private static string Truncate(string s, int max)
    {
        return s.Length <= max ? s : s[..(max - 1)] + "…";
    }

    /// <summary>
    /// Adds a leading '#' when it is missing, so "6D28D9" becomes "#6D28D9" and "#6D28D9" is
    /// returned unchanged. A null input throws inside the try and the brand colour is returned
    /// instead.
    /// </summary>
    private static string ParseColor(string hex)
    {
        try
        {
            return hex.StartsWith('#') ? hex : "#" + hex;
        }
        catch
        {
            return GalnovexDocumentTheme.Brand;
        }
    }
}
