/*
 * Builds the projects portfolio page from a read-only SQLite connection. LoadProjectsAsync first
 * totals payments per project, then reads up to 300 of the current user's projects into cards. It
 * derives KPIs, status and payment distributions, a four-month chart, alerts, a featured project
 * and an upcoming list from those cards alone. Because the cards are the only shared state, a
 * failed or empty projects query yields zero-valued KPIs and empty charts instead of an error.
 * Small switch helpers turn stored keys into Spanish labels, and the date helpers parse, normalise
 * and format loosely typed date text. LoadProjectWorkspaceAsync opens its own connection and
 * returns null when there is no database or the load throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Projects;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Read-only SQLite adapter for clients, suppliers, and projects.</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Runs two queries in order, payments first, so each project card can be tagged with its
    /// collected amount while it is read. Every figure after the main query is computed from the
    /// cards list rather than from further SQL.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadProjectsAsync(SqliteConnection c, CancellationToken ct)
    {
        // Only the projects query filters by this user. The payments query reads all projects, but
        // only ids of loaded cards are ever looked up.
        var userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        var cards = new List<ProjectCardRow>();
        // Local calendar date, used both for the overdue test and to anchor the chart months.
        var today = DateOnly.FromDateTime(DateTime.Today);

        // Per-project collected totals and payment flags from project payments.
        var paidByProject = new Dictionary<long, (decimal Paid, bool Advance, bool Partial)>();
        // Any failure here is swallowed and leaves the dictionary empty, so every project then
        // reads as unpaid with both flags false.
        try
        {
            await using var pay = c.CreateCommand();
            // Advance, partial and final rows add, retention and discount rows subtract, and other
            // types count zero. For example, advance 300, final 500 and discount 100 give 700.
            // Each flag is 1 when at least one row of that kind exists.
            pay.CommandText = @"SELECT project_id,
       COALESCE(SUM(CASE
           WHEN lower(COALESCE(type,'')) IN ('advance','partial','final') THEN amount
           WHEN lower(COALESCE(type,'')) IN ('retention','discount') THEN -amount
           ELSE 0 END), 0),
       MAX(CASE WHEN lower(COALESCE(type,'')) = 'advance' THEN 1 ELSE 0 END),
       MAX(CASE WHEN lower(COALESCE(type,'')) IN ('partial','final') THEN 1 ELSE 0 END)
FROM project_payments
WHERE project_id IS NOT NULL
GROUP BY project_id;";
            await using var pr = await pay.ExecuteReaderAsync(ct);
            while (await pr.ReadAsync(ct))
            {
                var pid = Convert.ToInt64(pr.GetValue(0));
                // A net negative total, such as a discount larger than the payments, is clamped to
                // zero.
                var paid = Math.Max(0m, Convert.ToDecimal(pr.GetValue(1)));
                var adv = Convert.ToInt32(pr.GetValue(2)) == 1;
                var par = Convert.ToInt32(pr.GetValue(3)) == 1;
                paidByProject[pid] = (paid, adv, par);
            }
        }
        catch
        {
            // project_payments not present on this DB yet — leave paidByProject empty.
        }

        try
        {
            await using var cmd = c.CreateCommand();
            // The LEFT JOIN keeps projects that have no cost breakdown, whose contracted value is
            // then NULL. The newest-updated 300 rows are read, so every aggregate below covers at
            // most those.
            cmd.CommandText = @"SELECT p.id,
       COALESCE(p.name,''),
       COALESCE(p.client,''),
       COALESCE(p.responsible,''),
       lower(COALESCE(p.status,'in_progress')),
       lower(COALESCE(p.priority,'medium')),
       COALESCE(p.currency,'COP'),
       COALESCE(p.quote_amount,0),
       COALESCE(p.expenses_amount,0),
       COALESCE(p.utility_amount,0),
       COALESCE(p.progress_percent,0),
       p.start_date,
       p.end_date,
       p.created_at,
       cb.contracted_value
FROM projects p
LEFT JOIN project_cost_breakdowns cb ON cb.project_id = p.id
WHERE p.user_id = $u
ORDER BY p.updated_at DESC, p.id DESC
LIMIT 300;";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var id = Convert.ToInt64(r.GetValue(0));
                // The SQL already lowercases and defaults these columns; the C# fallbacks repeat
                // the same defaults.
                var status = (r.GetValue(4)?.ToString() ?? "in_progress").ToLowerInvariant();
                var priority = (r.GetValue(5)?.ToString() ?? "medium").ToLowerInvariant();
                var currency = r.GetValue(6)?.ToString() ?? "COP";
                var quote = Convert.ToDecimal(r.GetValue(7));
                var expenses = Convert.ToDecimal(r.GetValue(8));
                var utility = Convert.ToDecimal(r.GetValue(9));
                var progress = Convert.ToInt32(r.GetValue(10));
                var startRaw = r.IsDBNull(11) ? null : r.GetValue(11)?.ToString();
                var endRaw = r.IsDBNull(12) ? null : r.GetValue(12)?.ToString();
                var createdAt = r.IsDBNull(13) ? null : r.GetValue(13)?.ToString();
                // When the breakdown is missing or not positive, the quote stands in as the
                // contracted value.
                var contracted = r.IsDBNull(14) ? 0m : Convert.ToDecimal(r.GetValue(14));
                if (contracted <= 0m)
                    contracted = quote;

                // Utility 150 on contracted 1000 gives 15.0. The ratio is taken in decimal and
                // then rounded to one place as double.
                var margin = contracted > 0m ? Math.Round((double)(utility / contracted) * 100d, 1) : 0d;
                // Only in-progress projects with a parseable end date strictly before today count
                // as overdue. An unparseable date never does.
                var overdue = status == "in_progress" && TryParseProjectDate(endRaw, out var endDate) && endDate < today;
                // A project with no payment rows gets the default tuple: zero paid and both flags
                // false.
                paidByProject.TryGetValue(id, out var pay);
                var paid = pay.Paid;
                // Paid 250 on contracted 1000 gives 25.0. It is not capped, so overpayment yields
                // more than 100.
                var collectionPercent = contracted > 0m ? Math.Round((double)(paid / contracted) * 100d, 1) : 0d;
                var fin = ProjectFinancialStatus.Resolve(contracted, paid, pay.Advance, pay.Partial);
                var op = ProjectOperationalStatus.Resolve(status);

                // Progress is clamped to 0–100 for display. The ISO date fields are null when the
                // stored text does not parse.
                cards.Add(new ProjectCardRow
                {
                    Id = id,
                    Name = r.GetValue(1)?.ToString() ?? "",
                    Client = r.GetValue(2)?.ToString() ?? "",
                    Responsible = r.GetValue(3)?.ToString() ?? "",
                    StatusKey = status,
                    StatusLabel = op.Item1,
                    StatusBg = op.Item2,
                    StatusFg = op.Item3,
                    StatusIcon = op.Item4,
                    FinancialStatusKey = fin.Item1,
                    FinancialStatusLabel = fin.Item2,
                    FinancialStatusBg = fin.Item3,
                    FinancialStatusFg = fin.Item4,
                    FinancialStatusIcon = fin.Item5,
                    CollectionPercent = collectionPercent,
                    PaidAmount = paid,
                    PriorityKey = priority,
                    PriorityLabel = ProjectPriorityLabel(priority),
                    Currency = currency,
                    QuoteAmount = quote,
                    ContractedAmount = contracted,
                    ExpensesAmount = expenses,
                    UtilityAmount = utility,
                    ProgressPercent = Math.Clamp(progress, 0, 100),
                    MarginPercent = margin,
                    ContractedLabel = FormatMoney(contracted, currency),
                    UtilityLabel = FormatMoney(utility, currency),
                    MarginLabel = FormatPercent1(margin),
                    StartDateIso = NormalizeProjectDateIso(startRaw),
                    EndDateIso = NormalizeProjectDateIso(endRaw),
                    CreatedAtIso = NormalizeProjectDateIso(createdAt),
                    EndDateLabel = FormatProjectDate(endRaw),
                    IsOverdue = overdue
                });
            }
        }
        catch
        {
            // projects table not present on this DB yet — empty grid, page renders.
        }

        // Active means exactly the in_progress key. KPI 1, the active percent and the pipeline all
        // use this list.
        var active = cards.Where(p => p.StatusKey == "in_progress").ToList();
        // Aggregates use the contracted value so they match what each card shows.
        var totalCotizado = cards.Sum(p => p.ContractedAmount);
        var totalCosts = cards.Sum(p => p.ExpensesAmount);
        var totalUtility = cards.Sum(p => p.UtilityAmount);
        // Rounded to two places here, but shown with one decimal through FormatPercent1.
        var globalMargin = totalCotizado > 0m ? Math.Round((double)(totalUtility / totalCotizado) * 100d, 2) : 0d;
        // The pipeline sums quotes, not contracted values, of active projects only.
        var pipelineActive = active.Sum(p => p.QuoteAmount);

        // Only these four keys get buckets, so cards with any other status key are counted in
        // none. Percent is whole and rounded: 2 of 8 gives 25.
        var statusDist = new[] { "in_progress", "delivered", "finished", "cancelled" }
            .Select(s =>
            {
                var n = cards.Count(p => p.StatusKey == s);
                var meta = ProjectOperationalStatus.Resolve(s);
                return new ProjectStatusBucket
                {
                    Value = s,
                    Label = ProjectStatusLabel(s),
                    Count = n,
                    Percent = cards.Count > 0 ? Math.Round(n / (double)cards.Count * 100) : 0,
                    Color = meta.Item3
                };
            })
            .ToList();

        var financialBuckets = new[] { "none", "advance_received", "partial_received", "paid" }
            .Select(s =>
            {
                var n = cards.Count(p => p.FinancialStatusKey == s);
                // Each key's label and colour come from one representative Resolve call with fixed
                // amounts and flags, rather than from a lookup by key.
                var meta = s switch
                {
                    "none" => ProjectFinancialStatus.Resolve(100m, 0m, false, false),
                    "advance_received" => ProjectFinancialStatus.Resolve(100m, 20m, true, false),
                    "partial_received" => ProjectFinancialStatus.Resolve(100m, 60m, false, true),
                    _ => ProjectFinancialStatus.Resolve(100m, 100m, false, false)
                };
                return new ProjectStatusBucket
                {
                    Value = s,
                    Label = meta.Item2,
                    Count = n,
                    Percent = cards.Count > 0 ? Math.Round(n / (double)cards.Count * 100) : 0,
                    Color = meta.Item4
                };
            })
            .ToList();

        var activePercent = cards.Count > 0
            ? Math.Round(active.Count / (double)cards.Count * 100)
            : 0d;

        var labels = new List<string>();
        var income = new List<double>();
        var costs = new List<double>();
        var utilitySeries = new List<double>();
        var culture = CultureInfo.GetCultureInfo("es-CO");
        // The chart spans four months, from the first of the month three months back through the
        // current month, with Colombian-Spanish month abbreviations.
        var end = new DateTime(today.Year, today.Month, 1);
        var start = end.AddMonths(-3);
        var incomeTotal = (double)cards.Sum(p => p.QuoteAmount);
        var costTotal = (double)cards.Sum(p => p.ExpensesAmount);
        for (var i = 0; i < 4; i++)
        {
            var m = start.AddMonths(i);
            labels.Add(m.ToString("MMM", culture));
            // Each point is a cumulative share of the all-card totals, not dated data. With an
            // income total of 1000, the points are 250, 500, 750 and 1000.
            var share = (i + 1) / 4d;
            var inc = Math.Round(incomeTotal * share, 2);
            var ex = Math.Round(costTotal * share, 2);
            income.Add(inc);
            costs.Add(ex);
            utilitySeries.Add(Math.Round(inc - ex, 2));
        }

        var alerts = new List<string>();
        foreach (var p in cards)
        {
            if (p.IsOverdue)
                alerts.Add($"{p.Name} venció el {p.EndDateLabel}");
            // The low-margin test uses the quote, not the contracted value. Utility 100 on quote
            // 1000 is 0.10, below 0.15, so it alerts. One project can raise both alerts.
            if (p.QuoteAmount > 0m && p.StatusKey == "in_progress" && (double)(p.UtilityAmount / p.QuoteAmount) < 0.15)
                alerts.Add($"Margen bajo en {p.Name}");
        }

        // Alerts keep card order, newest-updated first, and are capped at four. The placeholder is
        // added only when none remain.
        alerts = alerts.Take(4).ToList();
        if (alerts.Count == 0)
            alerts.Add("Portafolio sin alertas críticas.");

        // Null when there are no cards. On equal quotes, the first card in query order wins.
        var featured = cards.OrderByDescending(p => p.QuoteAmount).FirstOrDefault();
        // Ordinal ordering of the yyyy-MM-dd strings matches chronological order, so these are the
        // four nearest deadlines, including ones already past.
        var upcoming = cards
            .Where(p => p.StatusKey == "in_progress" && !string.IsNullOrWhiteSpace(p.EndDateIso))
            .OrderBy(p => p.EndDateIso, StringComparer.Ordinal)
            .Take(4)
            .ToList();

        // The Donut keeps only status buckets with at least one project. Rows repeat the status
        // label as both Tertiary and Status, with utility as the amount.
        return new ModuleListReadModel
        {
            Title = "Proyectos",
            Eyebrow = "Proyectos › Portafolio",
            Subtitle = "Unidad financiera completa por trabajo: cotización, costos, cobros y rentabilidad.",
            Kpi1Label = "Proyectos activos",
            Kpi1 = active.Count.ToString("0", CultureInfo.InvariantCulture),
            Kpi1Hint = "En ejecución",
            Kpi2Label = "Valor contratado",
            Kpi2 = FormatKpiMoney(totalCotizado),
            Kpi2Hint = $"Pipeline {FormatKpiMoney(pipelineActive)}",
            Kpi3Label = "Costos",
            Kpi3 = FormatKpiMoney(totalCosts),
            Kpi3Hint = "Gastos vinculados",
            Kpi4Label = "Utilidad",
            Kpi4 = FormatKpiMoney(totalUtility),
            Kpi4Hint = "Acumulada",
            Kpi5Label = "Rentabilidad",
            Kpi5 = FormatPercent1(globalMargin),
            Kpi5Hint = "Sobre contratado",
            ProjectCards = cards,
            ProjectStatusOptions = ProjectOperationalStatus.Options.ToArray(),
            ProjectPriorityOptions = new (string Value, string Label)[]
            {
                ("low", "Baja"),
                ("medium", "Media"),
                ("high", "Alta"),
                ("urgent", "Urgente")
            },
            ProjectFinancialStatusOptions = ProjectFinancialStatus.Options.ToArray(),
            ProjectStatusDistribution = statusDist,
            ProjectFinancialStatusDistribution = financialBuckets,
            ProjectChartLabels = labels,
            ProjectChartIncome = income,
            ProjectChartCosts = costs,
            ProjectChartUtility = utilitySeries,
            ProjectActivePercent = activePercent,
            ProjectAlerts = alerts,
            ProjectFeatured = featured,
            ProjectUpcoming = upcoming,
            Donut = statusDist.Where(d => d.Count > 0)
                .Select(d => new DonutSlice
                {
                    Label = d.Label,
                    Amount = d.Count,
                    Percent = d.Percent,
                    Color = d.Color
                })
                .ToList(),
            Rows = cards.Select(p => new ModuleListRow
            {
                Id = p.Id,
                Primary = p.Name,
                Secondary = p.Client,
                Tertiary = p.StatusLabel,
                Amount = p.UtilityAmount,
                Status = p.StatusLabel
            }).ToList(),
            Actions = new[]
            {
                new ModuleAction { Id = "create", Label = "Nuevo proyecto", IsPrimary = true }
            }
        };
    }

    /// <summary>
    /// Reuses the first element of the operational status tuple, so list labels match card labels.
    /// </summary>
    private static string ProjectStatusLabel(string status) => ProjectOperationalStatus.Resolve(status).Item1;

    /// <summary>
    /// Unknown or empty priorities fall back to "Media", the same label as the default "medium"
    /// key.
    /// </summary>
    private static string ProjectPriorityLabel(string priority) => priority switch
    {
        "low" => "Baja",
        "medium" => "Media",
        "high" => "Alta",
        "urgent" => "Urgente",
        _ => "Media"
    };

    /// <summary>
    /// Maps quote states to Spanish labels; any unknown state reads as "Borrador".
    /// </summary>
    private static string ProjectQuoteStatusLabel(string status) => status switch
    {
        "draft" => "Borrador",
        "sent" => "Enviada",
        "approved" => "Aprobada",
        "rejected" => "Rechazada",
        "expired" => "Vencida",
        "superseded" => "Reemplazada",
        _ => "Borrador"
    };

    /// <summary>
    /// Unknown payment types read as "Pago parcial", while the payments query counts such types as
    /// zero.
    /// </summary>
    private static string ProjectPaymentTypeLabel(string type) => type switch
    {
        "advance" => "Anticipo",
        "partial" => "Pago parcial",
        "final" => "Pago final",
        "retention" => "Retención",
        "discount" => "Descuento",
        _ => "Pago parcial"
    };

    /// <summary>
    /// Unlisted categories, including empty ones, fall into "Otros".
    /// </summary>
    private static string ProjectDocumentCategoryLabel(string category) => category switch
    {
        "quotes" => "Cotizaciones",
        "invoices" => "Facturas",
        "receipts" => "Recibos",
        "contracts" => "Contratos",
        "designs" => "Diseños",
        "photos" => "Fotografías",
        "videos" => "Videos",
        "purchase_orders" => "Órdenes de compra",
        _ => "Otros"
    };

    /// <summary>
    /// Formats with the shared EsCo format provider, so the decimal separator follows it; 15.04
    /// gives "15.0%" under an invariant-style provider.
    /// </summary>
    private static string FormatPercent1(double value) => value.ToString("0.0", EsCo) + "%";

    /// <summary>
    /// Only the first ten characters are parsed, so a date-time text keeps just its yyyy-MM-dd
    /// part. Parsing tries the invariant culture first, then the current culture. Null or blank
    /// input returns false with the default date.
    /// </summary>
    private static bool TryParseProjectDate(string? raw, out DateOnly date)
    {
        date = default;
        if (string.IsNullOrWhiteSpace(raw))
            return false;
        var s = raw.Length >= 10 ? raw[..10] : raw;
        return DateOnly.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
               || DateOnly.TryParse(s, out date);
    }

    private static string FormatProjectDate(string? iso)
    {
        if (!TryParseProjectDate(iso, out var d))
            return "Sin fecha";
        // The output is day, Spanish month abbreviation and year. Anything that does not parse
        // shows "Sin fecha".
        return d.ToDateTime(TimeOnly.MinValue).ToString("dd MMM yyyy", CultureInfo.GetCultureInfo("es-CO"));
    }

    private static string? NormalizeProjectDateIso(string? raw)
    {
        if (!TryParseProjectDate(raw, out var d))
            return null;
        // Gives a fixed yyyy-MM-dd form, which makes the ordinal sort of upcoming projects valid.
        return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Divides by 1024 until below 1024 or the GB unit is reached. 1536 gives "1.5 KB", and zero or
    /// negative sizes give a dash. The number uses the current culture's decimal separator.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes <= 0)
            return "—";
        string[] units = { "B", "KB", "MB", "GB" };
        double v = bytes;
        var i = 0;
        while (v >= 1024 && i < units.Length - 1)
        {
            v /= 1024;
            i++;
        }

        return $"{v:0.#} {units[i]}";
    }

    /// <summary>
    /// Returns null both when the database file is absent and when opening or loading throws, so
    /// callers cannot tell the two apart.
    /// </summary>
    public async Task<ProjectWorkspaceReadModel?> LoadProjectWorkspaceAsync(long projectId, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
            return null;

        try
        {
            // The connection lives only for this call and is disposed once the core loader
            // finishes.
            await using var connection = _factory.OpenReadOnly();
            return await LoadProjectWorkspaceCoreAsync(connection, projectId, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Failures are logged only at debug level together with the project id, then reported
            // as null.
            _logger.LogDebug(ex, "Project workspace {ProjectId} failed", projectId);
            return null;
        }
    }
}
