/*
 * Maps a scope string plus year and month to an ExpenseListPeriodRequest and supplies the option
 * lists for the period controls.
 */
namespace Galnovex.Application.Finance;

/// <summary>
/// Parses period controls into an <see cref="ExpenseListPeriodRequest"/>.
/// </summary>
public static class ExpenseListPeriodFilter
{
    public static readonly IReadOnlyList<(string Value, string Label)> ScopeOptions =
    [
        ("current", "Mes actual"),
        ("month", "Mes específico"),
        ("all", "Todo el historial"),
    ];

    public static ExpenseListPeriodRequest BuildRequest(string? scope, int year, int month)
    {
        // Scope is trimmed and lowercased, so " ALL " selects all history. Null, an unknown scope,
        // or "month" with a non-positive year or month all fall back to the current month.
        return (scope ?? "current").Trim().ToLowerInvariant() switch
        {
            "all" => ExpenseListPeriodRequest.AllHistory(),
            "month" when month > 0 && year > 0 =>
                ExpenseListPeriodRequest.ForMonth(year, month),
            _ => ExpenseListPeriodRequest.CurrentMonth(),
        };
    }

    public static IReadOnlyList<int> YearOptions(int anchorYear)
    {
        anchorYear = anchorYear <= 0 ? DateTime.Today.Year : anchorYear;
        // Seven years, from five before the anchor to one after it; a non-positive anchor uses the
        // current year.
        return Enumerable.Range(anchorYear - 5, 7).ToList();
    }

    public static bool RequiresMonthYear(string? scope) =>
        string.Equals(scope, "month", StringComparison.OrdinalIgnoreCase);
}
