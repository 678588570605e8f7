/*
 * Checks the portfolio aggregator, which turns project cards into KPI texts, status and payment
 * distributions, a cumulative monthly chart, featured and upcoming projects, and alerts. The Build
 * helper fixes the period label, the reference date of 20 March 2024 and a formatter that prints
 * whole amounts after a dollar sign, so tests vary only the cards and the date range.
 */
using Galnovex.Application.Projects;
using Galnovex.Application.ReadModels;

namespace Galnovex.Tests.Application;

public sealed class ProjectsPortfolioTests
{
    private static string Money(decimal v) => $"${v:0}";

    private static ProjectsPortfolioSnapshot Build(IReadOnlyList<ProjectCardRow> cards, bool allTime, DateOnly from, DateOnly to)
        => ProjectsPortfolioAggregator.Build(cards, "Periodo X", allTime, from, to, new DateOnly(2024, 3, 20), Money);

    [Fact]
    public void Portfolio_totals_distributions_cumulative_chart_and_alerts()
    {
        ProjectCardRow[] cards =
        [
            new() { Name = "Alfa", StatusKey = "in_progress", FinancialStatusKey = "advance_received", QuoteAmount = 1000, ContractedAmount = 1000,
                ExpensesAmount = 700, UtilityAmount = 100, StartDateIso = "2024-01-15", EndDateIso = "2024-04-30" },
            new() { Name = "Beta", StatusKey = "in_progress", FinancialStatusKey = "partial_received", QuoteAmount = 2000, ContractedAmount = 2500,
                ExpensesAmount = 500, UtilityAmount = 1300, StartDateIso = "2024-03-10T08:00:00", EndDateIso = "2024-03-31", IsOverdue = true, EndDateLabel = "31 mar" },
            new() { Name = "Gama", StatusKey = "finished", FinancialStatusKey = "paid", QuoteAmount = 500, ContractedAmount = 500,
                ExpensesAmount = 100, UtilityAmount = 400, StartDateIso = null, EndDateIso = "2024-02-01" },
            new() { Name = "Delta", StatusKey = "cancelled", FinancialStatusKey = "none", StartDateIso = "2024-05-01" },
        ];

        // The range covers January to March 2024. Delta starts in May and carries no amounts.
        var s = Build(cards, allTime: false, new DateOnly(2024, 1, 1), new DateOnly(2024, 3, 31));

        // Two projects are in progress, and contracted amounts add up to 1000 + 2500 + 500 = 4000.
        Assert.Equal(("2", "Periodo X", "$4000", "Pipeline $3000"), (s.Kpi1, s.Kpi1Hint, s.Kpi2, s.Kpi2Hint));
        // Expenses add up to 700 + 500 + 100 = 1300 and utilities to 100 + 1300 + 400 = 1800. Then
        // 1800 of 4000 gives 45,0%, written with a decimal comma.
        Assert.Equal(("$1300", "$1800", "45,0%", "Periodo X"), (s.Kpi3, s.Kpi4, s.Kpi5, s.Kpi4Hint));
        Assert.Equal(50d, s.ProjectActivePercent);
        // All four status buckets appear in a fixed order even when empty. Each percent is the
        // bucket's count over the four cards, as in 2 of 4 giving 50.
        Assert.Equal(
            [("in_progress", "En Producción", 2, 50d, "#6D28D9"), ("delivered", "Entregado", 0, 0d, "#047857"),
             ("finished", "Finalizado", 1, 25d, "#065F46"), ("cancelled", "Cancelado", 1, 25d, "#DC2626")],
            s.StatusDistribution.Select(b => (b.Value, b.Label, b.Count, b.Percent, b.Color)));
        Assert.Equal(
            [("none", "Sin pago", 1), ("advance_received", "Anticipo recibido", 1), ("partial_received", "Abono recibido", 1), ("paid", "Pagado", 1)],
            s.FinancialStatusDistribution.Select(b => (b.Value, b.Label, b.Count)));
        // There is one point per month of the range. Costs rise from Alfa's 700 in January to 1200
        // when Beta's 500 lands in March, while Gama, with no start date, adds nothing. Chart
        // utility is income minus costs per month (1000 − 700 = 300, 3000 − 1200 = 1800), not the
        // cards' utility amounts.
        Assert.Equal(3, s.ChartLabels.Count);
        Assert.Equal([1000d, 1000d, 3000d], s.ChartIncome);
        Assert.Equal([700d, 700d, 1200d], s.ChartCosts);
        Assert.Equal([300d, 300d, 1800d], s.ChartUtility);
        Assert.Equal("Beta", s.Featured?.Name);
        // Beta, ending 31 March, comes before Alfa, ending 30 April.
        Assert.Equal(["Beta", "Alfa"], s.Upcoming.Select(p => p.Name));
        // Alfa's utility is 100 of 1000 contracted. The overdue alert uses Beta's EndDateLabel
        // text.
        Assert.Equal(["Margen bajo en Alfa", "Beta venció el 31 mar"], s.Alerts);
    }

    [Fact]
    public void Empty_all_time_portfolio_has_zeroes_last_four_months_and_calm_alert()
    {
        // With no cards and default dates in all-time mode, the hints switch to all-time wording
        // and the chart falls back to four zero points.
        var s = Build([], allTime: true, default, default);

        Assert.Equal(("0", "En ejecución", "Gastos vinculados", "Acumulada", "0,0%"), (s.Kpi1, s.Kpi1Hint, s.Kpi3Hint, s.Kpi4Hint, s.Kpi5));
        Assert.All(s.StatusDistribution, b => Assert.Equal(0d, b.Percent));
        Assert.Equal([0d, 0d, 0d, 0d], s.ChartIncome);
        Assert.Null(s.Featured);
        Assert.Equal(["Portafolio sin alertas críticas."], s.Alerts);
    }

    [Theory]
    [InlineData("2023-01-15", "2024-12-01", 12)]
    [InlineData("2024-05-01", "2024-03-01", 0)]
    public void Custom_range_chart_is_capped_at_twelve_months(string from, string to, int months)
    {
        // January 2023 to December 2024 spans more than twelve months, so only twelve points are
        // kept. A start after the end yields no points. With no cards, the calm alert names the
        // period label.
        var s = Build([], allTime: false, DateOnly.Parse(from), DateOnly.Parse(to));

        Assert.Equal(months, s.ChartLabels.Count);
        Assert.Equal(months, s.ChartUtility.Count);
        Assert.Equal(["Sin alertas en Periodo X."], s.Alerts);
    }
}
