/*
 * CurrentMonth fills the selection from today's local date, using key "month" and the month number
 * as SubPeriod.
 */
namespace Galnovex.Application.Finance;

public sealed record FinancePeriodSelection(
    string PeriodKey,
    int Year,
    int SubPeriod)
{
    public static FinancePeriodSelection CurrentMonth()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        return new FinancePeriodSelection("month", today.Year, today.Month);
    }
}
