/*
 * Builds the income dashboard read model from the SQLite incomes table. It sums amounts for the
 * current and previous calendar month, the year, today and the current week, splits recurring from
 * non-recurring, and turns each pair of sums into a nullable percent change through Pct. It then
 * loads detail rows, a per-source donut for this month, a 365-day daily trend and 14-day
 * sparklines through helpers shared by the partial class. All comparisons and insights are
 * computed on raw stored sums before ToDisplayAsync converts totals, rows and slices, so that
 * order of steps must be kept.
 */
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// <b>SqliteModuleListStore ingresos</b>
/// Métrica principal: ingresos del mes calendario actual.
/// Compara vs mes anterior (abs + %).
/// Mantiene contrato compatible con <see cref="Galnovex.Application.Abstractions.IModuleListStore"/>.
/// </summary>
public sealed partial class SqliteModuleListStore : Galnovex.Application.Abstractions.IModuleListStore
{
    /// <summary>
    /// Carga modelo de ingresos.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadIngresosReadModelAsync(SqliteConnection connection, CancellationToken ct = default)
    {
        // Matching on the '%Y-%m' string selects whole calendar months, and COALESCE turns the
        // NULL that SUM returns for no rows into 0, so later arithmetic never sees NULL.
        var incomeMonth = await ScalarAsync(connection,
            """
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE strftime('%Y-%m', received_at) = strftime('%Y-%m', 'now');
            """, ct);

        // Going through 'start of month' before '-1 month' always lands on the first day of the
        // previous month; subtracting a month straight from the 31st could spill back into the
        // same month.
        var incomePrevMonth = await ScalarAsync(connection,
            """
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE strftime('%Y-%m', received_at) = strftime('%Y-%m', date('now','start of month','-1 month'));
            """, ct);

        // Year-to-date total, reused as the KPI 5 value and as the numerator of the monthly
        // average.
        var incomeYear = await ScalarAsync(connection,
            """
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE strftime('%Y', received_at) = strftime('%Y', 'now');
            """, ct);

        // COALESCE on is_recurring counts rows with a NULL flag as non-recurring.
        var recurringMonth = await ScalarAsync(connection,
            """
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE strftime('%Y-%m', received_at) = strftime('%Y-%m', 'now')
              AND COALESCE(is_recurring,0) = 1;
            """, ct);

        var recurringPrevMonth = await ScalarAsync(connection,
            """
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE strftime('%Y-%m', received_at) = strftime('%Y-%m', date('now','start of month','-1 month'))
              AND COALESCE(is_recurring,0) = 1;
            """, ct);

        // Non-recurring is derived by subtraction rather than queried. For example, 1,000 total
        // and 300 recurring give 700, which includes NULL-flag rows.
        var nonRecurringMonth = incomeMonth - recurringMonth;
        var nonRecurringPrevMonth = incomePrevMonth - recurringPrevMonth;

        // The current month counts as elapsed, so in March the year total is divided by 3, even
        // though March is only partly over.
        var monthsElapsedOrdinary = Math.Max(1, DateTime.Today.Month);
        var avgMonthlyThisYear = incomeYear / monthsElapsedOrdinary;

        // Mismo corte en el año anterior (misma cantidad de meses)
        var prevYearSameCutoff = await ScalarAsync(connection,
            $"""
            SELECT COALESCE(SUM(amount),0) FROM incomes
            WHERE strftime('%Y', received_at) = '{DateTime.Today.Year - 1}'
              AND CAST(strftime('%m', received_at) AS INTEGER) <= {DateTime.Today.Month};
            """, ct);
        // The previous-year sum covers months 1 through the current month in full and is divided
        // by the same count. In March it sums last January to March and divides by 3, so the two
        // averages cover the same span of months.
        var avgPrevYear = prevYearSameCutoff / monthsElapsedOrdinary;

        // Today's total compares the stored date against the local calendar date.
        var incomeToday = await ScalarAsync(connection,
            "SELECT COALESCE(SUM(amount),0) FROM incomes WHERE date(received_at) = date('now', 'localtime');", ct);
        // 'weekday 0' moves to the coming Sunday, or stays on today if it is Sunday, and '-6 days'
        // steps back to that week's Monday. Only a lower bound is applied.
        var incomeWeek = await ScalarAsync(connection,
            "SELECT COALESCE(SUM(amount),0) FROM incomes\n" +
            "WHERE date(received_at) >= date('now', 'weekday 0', '-6 days');", ct);

        // Each delta is nullable. Later code checks for null before building hints and insights,
        // so a missing comparison yields no text rather than a number.
        var deltaMonth = Pct(incomeMonth, incomePrevMonth);
        var deltaRec = Pct(recurringMonth, recurringPrevMonth);
        // A negative previous non-recurring value, possible when recurring exceeds the total, is
        // clamped to 0 before the comparison.
        var deltaNonRec = Pct(nonRecurringMonth, Math.Max(0, nonRecurringPrevMonth));
        var deltaAvgYoY = Pct(avgMonthlyThisYear, avgPrevYear);
        var deltaYearVsSeries = Pct(incomeYear, prevYearSameCutoff);

        // Filter options keep one entry per non-blank source id, named after the first row seen
        // for that id and sorted by that name. Rows without a source id do not produce an option.
        var incomeRowsOrdered = await QueryIncomeRowsAsync(connection, ct);
        var filterSources = incomeRowsOrdered
            .Where(r => !string.IsNullOrWhiteSpace(r.FuenteId))
            .GroupBy(r => r.FuenteId!)
            .Select(g => (g.Key, g.First().Fuente))
            .OrderBy(x => x.Item2)
            .ToList();

        // <br> Donut: distribución por fuente del mes calendario actual.</br>
        var donut = await QueryDonutAsync(connection, """
            SELECT COALESCE(s.name, 'Sin fuente') AS label, SUM(i.amount) AS total
            FROM incomes i
            LEFT JOIN income_sources s ON s.id = i.income_source_id
            WHERE strftime('%Y-%m', i.received_at) = strftime('%Y-%m', 'now')
            GROUP BY label ORDER BY total DESC LIMIT 8;
            """, ct);

        // Insights are appended in a fixed order: monthly change, top source, recurring growth,
        // best month, then a fallback.
        var insights = new List<string>();
        if (deltaMonth is not null)
        {
            // A change of exactly 0 is reported as growth.
            insights.Add(deltaMonth >= 0
                ? $"Tus ingresos crecieron un {Math.Abs(deltaMonth.Value):0.0}% respecto al mes anterior."
                : $"Tus ingresos bajaron un {Math.Abs(deltaMonth.Value):0.0}% respecto al mes anterior.");
        }
        // The donut query orders by total DESC, so donut[0] is the largest source of the month.
        if (donut.Count > 0)
        {
            insights.Add(
                $"La fuente {donut[0].Label} representa el {donut[0].Percent:0.0}% del total del mes.");
        }

        // Only a non-negative recurring change produces an insight; a drop adds nothing.
        if (recurringMonth > 0 && deltaRec is not null && deltaRec >= 0)
        {
            insights.Add($"Tus ingresos recurrentes aumentaron este mes (+{Math.Abs(deltaRec.Value):0.0}%).");
        }

        // The check is skipped for an empty month, so a zero total is never called the best.
        if (incomeMonth > 0)
        {
            // The maximum spans every month of every year, including the current one. The >=
            // comparison therefore holds exactly when no other month's total exceeds this month's.
            var monthMaxAllTime = await ScalarAsync(connection,
                """
                SELECT COALESCE(MAX(month_total), 0) FROM (
                  SELECT SUM(amount) AS month_total
                  FROM incomes
                  WHERE received_at IS NOT NULL
                  GROUP BY strftime('%Y-%m', received_at)
                );
                """, ct);
            if (incomeMonth >= monthMaxAllTime)
            {
                insights.Add("Este ha sido tu mejor mes del año hasta ahora.");
            }
        }

        // Guarantees at least one insight line.
        if (insights.Count == 0)
        {
            insights.Add("Registra ingresos para activar insights inteligentes sobre tus fuentes.");
        }

        // The 30, 90 and 180-day series are cut from this single 365-day load. Only the 30-day
        // slice's min, max, best and average feed the stats.
        var trendPack = await LoadDailyTrendAsync(connection, "incomes", "received_at", 365, ct);
        var (tl30, tv30, tmn30, tmx30, tbest30, tavg30) = SliceTrend(trendPack, 30);
        var (tl90, tv90, _, _, _, _) = SliceTrend(trendPack, 90);
        var (tl180, tv180, _, _, _, _) = SliceTrend(trendPack, 180);
        var spark = SliceSpark(trendPack.Item2, 14);
        // The extra SQL fragment is appended to the helper's WHERE clause so the same query shape
        // can split recurring from non-recurring days.
        var sparkRecurring = await LoadSparkFilteredAsync(
            connection, "incomes", "received_at",
            "AND COALESCE(is_recurring,0)=1", 14, ct);
        var sparkNon = await LoadSparkFilteredAsync(
            connection, "incomes", "received_at",
            "AND COALESCE(is_recurring,0)=0", 14, ct);
        // Conversion runs only after every delta and the best-month check, so all comparisons use
        // stored amounts. Reassigning incomeMonth and incomeYear means the KPI and quick totals
        // below show converted values.
        incomeMonth = await ToDisplayAsync(incomeMonth, "COP", ct);
        recurringMonth = await ToDisplayAsync(recurringMonth, "COP", ct);
        nonRecurringMonth = await ToDisplayAsync(nonRecurringMonth, "COP", ct);
        avgMonthlyThisYear = await ToDisplayAsync(avgMonthlyThisYear, "COP", ct);
        incomeYear = await ToDisplayAsync(incomeYear, "COP", ct);
        incomeToday = await ToDisplayAsync(incomeToday, "COP", ct);
        incomeWeek = await ToDisplayAsync(incomeWeek, "COP", ct);
        // Falls back to "COP" when no display currency is set.
        var displayCurrency = DisplayCurrency.Value ?? "COP";

        // Each row is converted from its own stored currency, and Moneda is then overwritten with
        // the display currency to match the converted amount.
        var displayRows = new List<IncomeDetailRow>(incomeRowsOrdered.Count);
        foreach (var row in incomeRowsOrdered)
        {
            displayRows.Add(new IncomeDetailRow
            {
                Id = row.Id,
                Fuente = row.Fuente,
                FuenteId = row.FuenteId,
                FuenteColor = row.FuenteColor,
                FuenteIcon = row.FuenteIcon,
                Descripcion = row.Descripcion,
                Amount = await ToDisplayAsync(row.Amount, row.Moneda, ct),
                Moneda = displayCurrency,
                Fecha = row.Fecha,
                Hora = row.Hora,
                IsRecurring = row.IsRecurring,
                Categoria = row.Categoria,
                Metodo = row.Metodo,
                Estado = row.Estado
            });
        }
        // filterSources was built from the unconverted rows earlier. It uses only ids and names,
        // so replacing the list here does not affect it.
        incomeRowsOrdered = displayRows;

        var displayDonut = new List<DonutSlice>(donut.Count);
        foreach (var slice in donut)
        {
            // Only Amount is converted; Percent is carried over as computed from the stored
            // totals.
            displayDonut.Add(new DonutSlice
            {
                Label = slice.Label,
                Amount = await ToDisplayAsync(slice.Amount, "COP", ct),
                Percent = slice.Percent,
                Color = slice.Color
            });
        }
        donut = displayDonut;

        // KPIs 1, 4 and 5 share the overall 14-day spark. The KPI 4 and KPI 5 hints always name
        // the previous year, prefixed by the delta label when there is one.
        return new ModuleListReadModel
        {
            Title = "Ingresos",
            Subtitle = "Administra todas tus fuentes de ingresos y analiza cómo crecen tus finanzas.",
            Eyebrow = "Módulo",
            Kpi1Label = "Ingresos del mes",
            Kpi1 = FormatKpiMoney(incomeMonth),
            Kpi1Hint = DeltaLabel(deltaMonth) ?? "",
            Kpi1DeltaSign = Sign(deltaMonth),
            Kpi1Delta = deltaMonth,
            Kpi1Spark = spark,

            Kpi2Label = "Ingresos recurrentes",
            Kpi2 = FormatKpiMoney(recurringMonth),
            Kpi2Hint = DeltaLabel(deltaRec) ?? "",
            Kpi2DeltaSign = Sign(deltaRec),
            Kpi2Delta = deltaRec,
            Kpi2Spark = sparkRecurring,

            Kpi3Label = "Ingresos no recurrentes",
            Kpi3 = FormatKpiMoney(nonRecurringMonth),
            Kpi3Hint = DeltaLabel(deltaNonRec) ?? "",
            Kpi3DeltaSign = Sign(deltaNonRec),
            Kpi3Delta = deltaNonRec,
            Kpi3Spark = sparkNon,

            Kpi4Label = "Promedio mensual",
            Kpi4 = FormatKpiMoney(avgMonthlyThisYear),
            Kpi4Hint = DeltaLabel(deltaAvgYoY) is { } avgLabel
                ? avgLabel + $" vs promedio {DateTime.Today.Year - 1}"
                : $"vs promedio {DateTime.Today.Year - 1}",
            Kpi4DeltaSign = Sign(deltaAvgYoY),
            Kpi4Delta = deltaAvgYoY,
            Kpi4Spark = spark,

            Kpi5Label = "Ingresos del año",
            Kpi5 = FormatKpiMoney(incomeYear),
            Kpi5Hint = DeltaLabel(deltaYearVsSeries) is { } yearLabel
                ? yearLabel + $" vs mismo periodo {DateTime.Today.Year - 1}"
                : $"vs mismo periodo {DateTime.Today.Year - 1}",
            Kpi5DeltaSign = Sign(deltaYearVsSeries),
            Kpi5Delta = deltaYearVsSeries,
            Kpi5Spark = spark,

            DonutTitle = "Ingresos por fuente (este mes)",
            Insights = insights,
            Donut = donut,
            IncomeRows = incomeRowsOrdered,
            FilterSources = filterSources,
            QuickToday = FormatKpiMoney(incomeToday),
            QuickWeek = FormatKpiMoney(incomeWeek),
            QuickMonth = FormatKpiMoney(incomeMonth),
            QuickYear = FormatKpiMoney(incomeYear),

            TrendLabels = tl30,
            TrendValues = tv30,
            TrendLabels90 = tl90,
            TrendValues90 = tv90,
            TrendLabels180 = tl180,
            TrendValues180 = tv180,
            TrendLabels365 = trendPack.Item1,
            TrendValues365 = trendPack.Item2,
            TrendStatMin = tmn30,
            TrendStatMax = tmx30,
            TrendStatBest = tbest30,
            TrendStatAvg = tavg30,

            Actions =
            [
                new ModuleAction { Id = "sources", Label = "Fuentes de ingreso", Icon = "settings" },
                new ModuleAction { Id = "origins", Label = "Orígenes de ingresos", Icon = "landmark" },
                new ModuleAction { Id = "import", Label = "Importar", Icon = "upload" },
                new ModuleAction { Id = "reports", Label = "Reportes", Icon = "bar-chart-2" },
                new ModuleAction { Id = "filters", Label = "Filtros", Icon = "sliders" },
                new ModuleAction { Id = "export", Label = "Exportar", Icon = "download" },
                new ModuleAction { Id = "create", Label = "Nuevo ingreso", Icon = "plus", IsPrimary = true }
            ],

            DisplayCurrency = displayCurrency
        };
    }
}
