/*
 * Renders the executive report as one self-contained HTML page with inline CSS. The page has a
 * header with user, period and generation time, a KPI card grid, tables for expense categories,
 * income sources and movements, an insights list and a footer. Every text value from the read
 * model passes through Esc before it is appended. Every section except the KPI grid is left out
 * entirely when its collection is empty.
 */
using System.Net;
using System.Text;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Exports;

public static class ExecutiveReportHtmlBuilder
{
    /// <summary>
    /// Appends markup to one StringBuilder from top to bottom, so the order of the blocks below is
    /// the order of the page.
    /// </summary>
    public static string Build(ExecutiveReportReadModel report)
    {
        var sb = new StringBuilder();
        sb.AppendLine(
            """
            <!DOCTYPE html><html lang="es"><head><meta charset="utf-8"/>
            <meta name="viewport" content="width=device-width, initial-scale=1"/>
            <title>Galnovex365 — Vista Ejecutiva</title>
            <style>
            body{font-family:Segoe UI,Roboto,Arial,sans-serif;color:#0F172A;margin:24px;line-height:1.45;background:#F8FAFC}
            h1{font-size:22px;margin:0 0 6px} h2{font-size:15px;margin:22px 0 8px;color:#334155}
            .brand{color:#6D5DF6;font-weight:700;font-size:12px;text-transform:uppercase;letter-spacing:.06em}
            .meta{color:#64748B;font-size:13px;margin-bottom:18px}
            .kpis{display:grid;grid-template-columns:repeat(auto-fit,minmax(140px,1fr));gap:10px;margin:16px 0}
            .kpi{background:#fff;border:1px solid #E7ECF2;border-radius:12px;padding:12px}
            .kpi small{display:block;color:#94A3B8;font-size:11px;margin-bottom:4px}
            .kpi strong{font-size:16px}
            table{border-collapse:collapse;width:100%;margin-top:8px;background:#fff}
            th,td{border-bottom:1px solid #E7ECF2;padding:8px;text-align:left;font-size:12.5px;vertical-align:top}
            th{color:#64748B;font-size:11px;text-transform:uppercase;background:#FAFBFC}
            .note{margin-top:28px;color:#94A3B8;font-size:12px}
            </style></head><body>
            """);
        sb.AppendLine(@"<p class=""brand"">Galnovex365 · Centro de Inteligencia Financiera</p>");
        sb.AppendLine(@"<h1>Vista Ejecutiva</h1>");
        sb.AppendLine($@"<div class=""meta""><strong>{Esc(report.UserDisplayName)}</strong><br/>");
        sb.AppendLine($"Período: {Esc(report.PeriodLabel)} ({Esc(report.RangeLabel)})<br/>");
        sb.AppendLine($"Generado: {Esc(report.GeneratedAt)}</div>");

        // The KPI container is always written, so a report without KPIs still shows the
        // Indicadores heading over an empty grid.
        sb.AppendLine("<h2>Indicadores</h2><div class=\"kpis\">");
        foreach (var kpi in report.Kpis)
        {
            sb.Append("<div class=\"kpi\"><small>").Append(Esc(kpi.Title)).Append("</small><strong>")
                .Append(Esc(kpi.Display)).Append("</strong>");
            // The variation line is added only when VariationLabel has visible text, so cards
            // without a comparison stay one line shorter.
            if (!string.IsNullOrWhiteSpace(kpi.VariationLabel))
                sb.Append("<br/><span style=\"font-size:11px;color:#64748B\">").Append(Esc(kpi.VariationLabel)).Append("</span>");
            sb.AppendLine("</div>");
        }

        sb.AppendLine("</div>");

        if (report.ExpenseCategories.Count > 0)
        {
            sb.AppendLine("<h2>Gastos por categoría</h2><table><thead><tr><th>Categoría</th><th>Monto</th><th>%</th></tr></thead><tbody>");
            foreach (var c in report.ExpenseCategories)
            {
                // Percentages are numbers, so they skip Esc. They are formatted with one decimal
                // in the thread's current culture, not with the fixed es-CO culture used by the
                // corporate CSV.
                sb.Append("<tr><td>").Append(Esc(c.Label)).Append("</td><td>").Append(Esc(c.AmountLabel))
                    .Append("</td><td>").Append(c.Percentage.ToString("0.0")).Append("%</td></tr>");
            }

            sb.AppendLine("</tbody></table>");
        }

        if (report.IncomeSources.Count > 0)
        {
            sb.AppendLine("<h2>Ingresos por fuente</h2><table><thead><tr><th>Fuente</th><th>Monto</th><th>%</th></tr></thead><tbody>");
            foreach (var s in report.IncomeSources)
            {
                sb.Append("<tr><td>").Append(Esc(s.Label)).Append("</td><td>").Append(Esc(s.AmountLabel))
                    .Append("</td><td>").Append(s.Percentage.ToString("0.0")).Append("%</td></tr>");
            }

            sb.AppendLine("</tbody></table>");
        }

        if (report.Movements.Count > 0)
        {
            sb.AppendLine("<h2>Movimientos del período</h2><table><thead><tr><th>Fecha</th><th>Tipo</th><th>Descripción</th><th>Monto</th></tr></thead><tbody>");
            foreach (var m in report.Movements)
            {
                sb.Append("<tr><td>").Append(Esc(m.DateLabel)).Append("</td><td>").Append(Esc(m.TypeLabel))
                    .Append("</td><td>").Append(Esc(m.Description)).Append("</td><td>")
                    .Append(Esc(m.AmountLabel)).Append("</td></tr>");
            }

            sb.AppendLine("</tbody></table>");
        }

        if (report.Insights.Count > 0)
        {
            sb.AppendLine("<h2>Insights</h2><ul>");
            foreach (var ins in report.Insights)
                sb.Append("<li><strong>").Append(Esc(ins.Title)).Append("</strong> — ").Append(Esc(ins.Body)).AppendLine("</li>");
            sb.AppendLine("</ul>");
        }

        // AppendLine ends the first fragment with a newline, so the footer paragraph spans two
        // source lines. Browsers render that break as a space.
        sb.AppendLine(@"<p class=""note"">Galnovex365 · Vista Ejecutiva · ")
            .Append(Esc(report.UserDisplayName)).Append(" · ").Append(Esc(report.GeneratedAt)).AppendLine("</p></body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Null becomes an empty string. HtmlEncode escapes characters such as &lt;, &gt;, &amp; and
    /// quotes, so names, descriptions and labels are shown as text rather than parsed as tags.
    /// </summary>
    private static string Esc(string? s) => WebUtility.HtmlEncode(s ?? "");
}
