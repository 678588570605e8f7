/*
 * Init-only view model for a project portfolio dashboard: five preformatted KPI strings, each with
 * a hint, a featured project, status distributions, chart series, upcoming projects and alerts.
 * Every list defaults to an empty array and every KPI to a placeholder, so an unfilled snapshot
 * still renders.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Projects;

public sealed class ProjectsPortfolioSnapshot
{
    /// <summary>
    /// KPI values are display strings, already formatted for the es-CO culture, as the
    /// comma-decimal "0,0%" default shows.
    /// </summary>
    public string Kpi1 { get; init; } = "0";
    public string Kpi1Hint { get; init; } = "En ejecución";
    public string Kpi2 { get; init; } = "—";
    public string Kpi2Hint { get; init; } = "";
    public string Kpi3 { get; init; } = "—";
    public string Kpi3Hint { get; init; } = "Gastos vinculados";
    public string Kpi4 { get; init; } = "—";
    public string Kpi4Hint { get; init; } = "Acumulada";
    public string Kpi5 { get; init; } = "0,0%";
    public string Kpi5Hint { get; init; } = "Sobre contratado";
    public double ProjectActivePercent { get; init; }
    public ProjectCardRow? Featured { get; init; }
    public IReadOnlyList<ProjectStatusBucket> StatusDistribution { get; init; } = Array.Empty<ProjectStatusBucket>();
    public IReadOnlyList<ProjectStatusBucket> FinancialStatusDistribution { get; init; } = Array.Empty<ProjectStatusBucket>();
    public IReadOnlyList<string> ChartLabels { get; init; } = Array.Empty<string>();
    public IReadOnlyList<double> ChartIncome { get; init; } = Array.Empty<double>();
    public IReadOnlyList<double> ChartCosts { get; init; } = Array.Empty<double>();
    public IReadOnlyList<double> ChartUtility { get; init; } = Array.Empty<double>();
    public IReadOnlyList<ProjectCardRow> Upcoming { get; init; } = Array.Empty<ProjectCardRow>();
    public IReadOnlyList<string> Alerts { get; init; } = Array.Empty<string>();
}
