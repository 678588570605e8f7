/*
 * Carries a period key, year and sub-period as one value.
 */
namespace Galnovex.Application.Projects;

public sealed record ProjectsPeriodSelection(
    string PeriodKey,
    int Year,
    int SubPeriod);
