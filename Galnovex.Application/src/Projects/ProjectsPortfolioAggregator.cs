/*
 * Turns a list of project card rows into one dashboard snapshot: KPI totals, status and financial
 * distributions, a monthly chart, the largest project, upcoming deadlines and alerts. Build
 * computes the totals and buckets itself, then calls BuildChart. BuildChart walks the months that
 * ChartMonths picks and sums the quotes and expenses of the projects started by the end of each
 * month. Money text comes from the caller's formatMoney delegate, while month names and the margin
 * percentage use es-CO formatting. Nothing is stored between calls.
 */
using Galnovex.Application.ReadModels;
using System.Globalization;

namespace Galnovex.Application.Projects;

public static class ProjectsPortfolioAggregator
{
    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");

    public static ProjectsPortfolioSnapshot Build(
        IReadOnlyList<ProjectCardRow> cards,
        string periodHint,
        bool allTime,
        DateOnly rangeFrom,
        DateOnly rangeTo,
        DateOnly today,
        Func<decimal, string> formatMoney)
    {
        // Only "in_progress" rows count as active, and these rows drive KPI 1, the pipeline and
        // the upcoming list.
        var active = cards.Where(p => p.StatusKey == "in_progress").ToList();
        var totalQuote = cards.Sum(p => p.ContractedAmount);
        var totalExpense = cards.Sum(p => p.ExpensesAmount);
        var totalUtility = cards.Sum(p => p.UtilityAmount);
        // Margin is utility over contracted amount as a percent, rounded to two decimals: 1,500
        // utility on 10,000 contracted gives 15. A contracted total of zero or less yields 0
        // instead of dividing.
        var marginPercent = totalQuote > 0m ? Math.Round((double)(totalUtility / totalQuote) * 100d, 2) : 0d;
        // The pipeline sums QuoteAmount, not ContractedAmount, and only over active rows.
        var pipeline = active.Sum(p => p.QuoteAmount);

        var kpi1Hint = allTime ? "En ejecución" : periodHint;
        var kpi3Hint = allTime ? "Gastos vinculados" : periodHint;
        var kpi4Hint = allTime ? "Acumulada" : periodHint;

        // Buckets come in this fixed order, and percents are rounded to whole numbers. Rows with a
        // status outside these four keys fall in no bucket, so the percents can add up to less
        // than 100.
        var statusBuckets = new[] { "in_progress", "delivered", "finished", "cancelled" }
            .Select(s =>
            {
                var count = cards.Count(p => p.StatusKey == s);
                var status = ProjectOperationalStatus.Resolve(s);
                return new ProjectStatusBucket
                {
                    Value = s,
                    Label = StatusLabel(s),
                    Count = count,
                    Percent = cards.Count > 0 ? Math.Round((double)count / cards.Count * 100d) : 0d,
                    Color = status.Item3
                };
            })
            .ToList();

        var financialBuckets = new[] { "none", "advance_received", "partial_received", "paid" }
            .Select(s =>
            {
                var count = cards.Count(p => p.FinancialStatusKey == s);
                // Label and colour come from resolving fixed sample amounts for each key, such as
                // 60 of 100 with the last flag set for "partial_received". Any other key uses the
                // fully paid sample.
                var financial = s switch
                {
                    "none" => ProjectFinancialStatus.Resolve(100m, 0m, false, false),
                    "advance_received" => ProjectFinancialStatus.Resolve(100m, 20m, true, false),
                    "partial_received" => ProjectFinancialStatus.Resolve(100m, 60m, false, true),
                    _ => ProjectFinancialStatus.Resolve(100m, 100m, false, false),
                };
                return new ProjectStatusBucket
                {
                    Value = s,
                    Label = financial.Item2,
                    Count = count,
                    Percent = cards.Count > 0 ? Math.Round((double)count / cards.Count * 100d) : 0d,
                    Color = financial.Item4
                };
            })
            .ToList();

        var activePercent = cards.Count > 0 ? Math.Round((double)active.Count / cards.Count * 100d) : 0d;

        var (labels, income, costs, utility) = BuildChart(cards, allTime, rangeFrom, rangeTo, today);

        var alerts = new List<string>();
        foreach (var p in cards)
        {
            if (p.IsOverdue)
                alerts.Add($"{p.Name} venció el {p.EndDateLabel}");
            // Flags an active project whose utility is under 15% of its quote: 1,400 on 10,000 is
            // 0.14, so the project is flagged.
            if (p.QuoteAmount > 0m && p.StatusKey == "in_progress" && (double)(p.UtilityAmount / p.QuoteAmount) < 0.15)
                alerts.Add($"Margen bajo en {p.Name}");
        }

        // An empty alert list gets a single all-clear message, worded by period.
        if (alerts.Count == 0)
            alerts.Add(allTime ? "Portafolio sin alertas críticas." : $"Sin alertas en {periodHint}.");

        // Featured is the row with the highest quote, or null when there are no rows. Upcoming
        // takes at most four active rows with the earliest end dates, compared as ordinal ISO
        // strings. Only the first four alerts are kept, in card order.
        return new ProjectsPortfolioSnapshot
        {
            Kpi1 = active.Count.ToString("0", CultureInfo.InvariantCulture),
            Kpi1Hint = kpi1Hint,
            Kpi2 = formatMoney(totalQuote),
            Kpi2Hint = $"Pipeline {formatMoney(pipeline)}",
            Kpi3 = formatMoney(totalExpense),
            Kpi3Hint = kpi3Hint,
            Kpi4 = formatMoney(totalUtility),
            Kpi4Hint = kpi4Hint,
            Kpi5 = FormatPercent1(marginPercent),
            Kpi5Hint = "Sobre contratado",
            ProjectActivePercent = activePercent,
            StatusDistribution = statusBuckets,
            FinancialStatusDistribution = financialBuckets,
            ChartLabels = labels,
            ChartIncome = income,
            ChartCosts = costs,
            ChartUtility = utility,
            Featured = cards.OrderByDescending(p => p.QuoteAmount).FirstOrDefault(),
            Upcoming = cards
                .Where(p => p.StatusKey == "in_progress" && !string.IsNullOrWhiteSpace(p.EndDateIso))
                .OrderBy(p => p.EndDateIso, StringComparer.Ordinal)
                .Take(4)
                .ToList(),
            Alerts = alerts.Take(4).ToList()
        };
    }

    private static (IReadOnlyList<string> Labels, IReadOnlyList<double> Income, IReadOnlyList<double> Costs, IReadOnlyList<double> Utility)
        BuildChart(
            IReadOnlyList<ProjectCardRow> cards,
            bool allTime,
            DateOnly rangeFrom,
            DateOnly rangeTo,
            DateOnly today)
    {
        var months = ChartMonths(allTime, rangeFrom, rangeTo, today);
        var labels = new List<string>();
        var income = new List<double>();
        var costs = new List<double>();
        var utility = new List<double>();

        foreach (var month in months)
        {
            labels.Add(month.ToString("MMM", EsCo));
            // Uses the month's last day, so a start on any day of that month counts.
            var mEnd = new DateOnly(month.Year, month.Month, DateTime.DaysInMonth(month.Year, month.Month));
            // The chart is cumulative: each month includes every project started on or before its
            // end, so later bars repeat earlier projects.
            var inMonth = cards.Where(p =>
            {
                // Only the first ten characters are parsed as a date, and blank, short or
                // unparseable start dates leave the row out of the chart.
                if (string.IsNullOrWhiteSpace(p.StartDateIso) || p.StartDateIso.Length < 10)
                    return false;
                return DateOnly.TryParse(p.StartDateIso.AsSpan(0, 10), out var start) && start <= mEnd;
            }).ToList();

            var quote = (double)inMonth.Sum(p => p.QuoteAmount);
            var expense = (double)inMonth.Sum(p => p.ExpensesAmount);
            income.Add(Math.Round(quote, 2));
            costs.Add(Math.Round(expense, 2));
            utility.Add(Math.Round(quote - expense, 2));
        }

        // Labels are empty only when rangeFrom's month is later than rangeTo's.
        return labels.Count == 0
            ? (Array.Empty<string>(), Array.Empty<double>(), Array.Empty<double>(), Array.Empty<double>())
            : (labels, income, costs, utility);
    }

    private static List<DateTime> ChartMonths(bool allTime, DateOnly rangeFrom, DateOnly rangeTo, DateOnly today)
    {
        if (allTime)
        {
            // All-time shows the current month and the three before it, so a June date gives March
            // to June.
            var start = new DateTime(today.Year, today.Month, 1).AddMonths(-3);
            return [.. Enumerable.Range(0, 4).Select(i => start.AddMonths(i))];
        }

        var list = new List<DateTime>();
        var cursor = new DateTime(rangeFrom.Year, rangeFrom.Month, 1);
        var end = new DateTime(rangeTo.Year, rangeTo.Month, 1);
        // Steps from rangeFrom's month to rangeTo's month, capped at twelve months, and a reversed
        // range yields none.
        while (cursor <= end && list.Count < 12)
        {
            list.Add(cursor);
            cursor = cursor.AddMonths(1);
        }
        return list;
    }

    /// <summary>
    /// Unknown keys, "in_progress" among them, fall to the production label.
    /// </summary>
    private static string StatusLabel(string status) =>
        status.ToLowerInvariant() switch
        {
            "delivered" => "Entregado",
            "finished" or "completed" => "Finalizado",
            "cancelled" => "Cancelado",
            "paused" => "En pausa",
            _ => "En Producción",
        };

    /// <summary>
    /// One decimal with es-CO formatting, so 15.0 shows as "15,0%".
    /// </summary>
    private static string FormatPercent1(double value) =>
        value.ToString("0.0", EsCo) + "%";
}
