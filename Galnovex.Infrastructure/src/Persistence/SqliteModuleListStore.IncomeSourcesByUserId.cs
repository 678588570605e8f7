/*
 * Builds the income-sources screen for one user from two SQLite reads: the user's income sources,
 * minus the one that project payments are booked under, and all of the user's incomes. Incomes are
 * held in memory and grouped by source id to give per-source totals, the current month, a
 * month-over-month trend, each source's share and its most recent income. The same list then feeds
 * an all-time KPI block, a donut of the five largest sources plus an "Otros" remainder, and a
 * six-month series for the four largest sources.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    public async Task<ModuleListReadModel> GetIncomeSourcesAsync(long userId, CancellationToken ct = default)
    {
        var rows = new List<IncomeSourceDetailRow>();
        await using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT id, name, COALESCE(description,''), COALESCE(color,'#6D5DF6'),\n       COALESCE(icon,'wallet'), COALESCE(is_active,1), COALESCE(sort_order,0)\nFROM income_sources\nWHERE user_id = $u\nORDER BY sort_order ASC, name ASC;";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
                // Los proyectos son cobrados bajo una fuente «sistema» (no propiedad del usuario):
                // nunca aparecen como origen de ingreso estructural.
                if (!ProjectOperationalStatus.IsProjectPaymentIncomeSourceName(r.GetString(1)))
                    rows.Add(new IncomeSourceDetailRow
                    {
                        Id = r.GetInt64(0),
                        Name = r.GetString(1),
                        Description = r.IsDBNull(2) ? "" : r.GetString(2),
                        Color = r.IsDBNull(3) ? "#6D5DF6" : r.GetString(3),
                        Icon = r.IsDBNull(4) ? "wallet" : r.GetString(4),
                        IsActive = !r.IsDBNull(5) && r.GetInt64(5) != 0,
                        SortOrder = r.IsDBNull(6) ? 0 : (int)r.GetInt64(6)
                    });
        }

        // Incomes with a null source id come back as 0. They count in the overall totals but only
        // reach a row whose id is 0. Incomes under the filtered-out project source also count only
        // in the overall totals.
        var incomes = new List<(long SourceId, decimal Amount, DateTime? Ts)>();
        await using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT COALESCE(income_source_id,0), amount, received_at\nFROM incomes\nWHERE user_id = $u;";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                DateTime? ts = null;
                // Unparseable or null dates leave Ts null. Lifted comparisons with null are false,
                // so those incomes count toward all-time totals but never toward a month window.
                if (!r.IsDBNull(2) && DateTime.TryParse(r.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed))
                    ts = parsed;
                incomes.Add((r.GetInt64(0), Convert.ToDecimal(r.GetValue(1)), ts));
            }
        }

        // AssumeUniversal without AdjustToUniversal gives parsed times in local time, so month
        // boundaries are built from local DateTime.Now to match them.
        var now = DateTime.Now;
        var monthStart = new DateTime(now.Year, now.Month, 1);
        var prevStart = monthStart.AddMonths(-1);

        var totalAllTime = incomes.Sum(x => x.Amount);
        var totalMonth = incomes.Where(x => x.Ts >= monthStart).Sum(x => x.Amount);
        var totalPrevMonth = incomes.Where(x => x.Ts >= prevStart && x.Ts < monthStart).Sum(x => x.Amount);

        // For example, 200 last month and 250 this month give (250-200)/200*100 = 25.0. If last
        // month is 0, any income this month reports 100 and none reports null.
        float? totalDelta = totalPrevMonth > 0 ? (float)Math.Round((double)((totalMonth - totalPrevMonth) / totalPrevMonth * 100m), 1)
            : totalMonth > 0 ? 100f : null;

        var result = new List<IncomeSourceDetailRow>();
        foreach (var row in rows)
        {
            var mine = incomes.Where(x => x.SourceId == row.Id).ToList();
            var total = mine.Sum(x => x.Amount);
            var month = mine.Where(x => x.Ts >= monthStart).Sum(x => x.Amount);
            var prev = mine.Where(x => x.Ts >= prevStart && x.Ts < monthStart).Sum(x => x.Amount);
            // With no incomes, FirstOrDefault returns the default tuple, whose Ts is null, so the
            // label becomes "—" and the timestamp 0. Null dates sort last via MinValue.
            var last = mine.OrderByDescending(x => x.Ts ?? DateTime.MinValue).FirstOrDefault();
            float? trend = prev > 0 ? (float)Math.Round((double)((month - prev) / prev * 100m), 1) : month > 0 ? 100f : null;
            // The with-expression copies the record, so the Share, TrendPercent and Last*
            // assignments below change only the copy added to result.
            var detail = row with { Total = Math.Round(total, 2), Month = Math.Round(month, 2), Count = mine.Count };
            // Share is measured against every income of the user, including unassigned and project
            // incomes, so the shares of the listed rows can total less than 100.
            detail.Share = totalAllTime > 0 ? Math.Round((double)(total / totalAllTime * 100m), 1) : 0;
            detail.TrendPercent = trend;
            detail.LastLabel = last.Ts is { } ts ? RelativeLabel(ts) : "—";
            detail.LastTimestamp = last.Ts?.ToUniversalTime().Ticks ?? 0L;
            result.Add(detail);
        }

        var donut = result.Where(x => x.Total > 0).OrderByDescending(x => x.Total).Take(5)
            .Select(x => new DonutSlice { Label = x.Name, Amount = x.Total, Percent = x.Share }).ToList();
        // The remainder is 100 minus the top-five shares. For example, 40+25+15+10+5 leaves 5.0.
        // The remainder also absorbs income not tied to any listed source, but "Otros" appears
        // only when there are more than five rows.
        var donutSum = Math.Round(100d - donut.Sum(x => x.Percent), 1);
        if (donutSum > 0.1 && result.Count > 5)
            donut.Add(new DonutSlice { Label = "Otros", Amount = Math.Max(0m, totalAllTime - donut.Sum(x => x.Amount)), Percent = donutSum });

        var topRow = result.Where(x => x.Total > 0).OrderByDescending(x => x.Total).FirstOrDefault();

        var activeSources = result.Count(x => x.IsActive);
        var archived = result.Count(x => !x.IsActive);

        // i = 0..5 maps to monthStart minus 5 months up to monthStart, giving six month starts
        // from oldest to current.
        var months = Enumerable.Range(0, 6).Select(i => monthStart.AddMonths(i - 5)).ToList();
        var top4 = result.Where(x => x.Total > 0).OrderByDescending(x => x.Total).Take(4).ToList();
        var trendLabels = months.Select(m => m.ToString("MMM", EsCo)).ToList();
        var trendValues = new List<double>();
        // With no source above zero, the labels still hold six months while the values stay empty.
        if (top4.Count > 0)
            foreach (var m in months)
            {
                var end = m.AddMonths(1);
                // Each value sums the incomes of the top-four sources inside the half-open window
                // [m, m+1 month).
                trendValues.Add((double)incomes.Where(x => top4.Any(s => s.Id == x.SourceId) && x.Ts >= m && x.Ts < end).Sum(x => x.Amount));
            }

        // A delta of zero or more is shown with ▲ and a negative one with ▼, as an absolute value
        // with one decimal place.
        return new ModuleListReadModel
        {
            Title = "Fuentes de ingreso",
            Subtitle = "El centro donde nacen todos los ingresos de tu patrimonio.",
            Eyebrow = "Finanzas",
            Kpi1Label = "Total generado",
            Kpi1 = FormatKpiMoney(totalAllTime),
            Kpi1Hint = "Ingresos históricos",
            Kpi2Label = "Este mes",
            Kpi2 = FormatKpiMoney(totalMonth),
            Kpi2Hint = totalDelta is not null ? $"{(totalDelta >= 0 ? "▲" : "▼")} {Math.Abs(totalDelta.Value):0.0}% vs mes anterior" : "Ingresado durante el mes",
            Kpi2Delta = totalDelta,
            Kpi2DeltaSign = Sign(totalDelta),
            Kpi3Label = "Fuentes activas",
            Kpi3 = activeSources.ToString(CultureInfo.InvariantCulture),
            Kpi3Hint = $"Actualmente generando ingresos · {archived} archivadas",
            // KPI 4 muestra la fuente con mayor importe.
            Kpi4Label = "Mayor fuente de ingreso",
            Kpi4 = topRow?.Name ?? "—",
            Kpi4Hint = topRow is not null ? $"▲ {topRow.Share:0.0}% del total · Principal origen de ingresos" : "Sin fuentes estructurales con ingresos (los proyectos no son fuentes)",
            MonthTrendPercent = totalDelta,
            DonutTitle = "Distribución de ingresos",
            Donut = donut,
            IncomeSourceRows = result,
            TrendLabels = trendLabels,
            TrendValues = trendValues,
            Actions =
            [
                new ModuleAction { Id = "back-incomes", Label = "Volver a ingresos" },
                new ModuleAction { Id = "origins", Label = "Orígenes de ingresos" },
                new ModuleAction { Id = "create", Label = "Crear fuente", IsPrimary = true }
            ]
        };
    }
}
