/*
 * Selects expenses either across all dates or for one month, with zeros meaning the current month.
 */
namespace Galnovex.Application.Finance;

public sealed record ExpenseListPeriodRequest(
    bool AllDates = false,
    int Month = 0,
    int Year = 0)
{
    public static ExpenseListPeriodRequest CurrentMonth() => new(false, 0, 0);

    /// <summary>
    /// Takes year first, but the constructor takes month first.
    /// </summary>
    public static ExpenseListPeriodRequest ForMonth(int year, int month) => new(false, month, year);

    public static ExpenseListPeriodRequest AllHistory() => new(true, 0, 0);
}
