using Galnovex.Application.Finance;

namespace Galnovex.Tests.Application;

public sealed class ExpenseListPeriodFilterTests
{
    /// <summary>
    /// Scope is trimmed and compared case-insensitively. An unknown scope, or month scope with a
    /// zero year or month, yields month and year 0.
    /// </summary>
    [Theory]
    [InlineData(null, 2024, 3, false, 0, 0)]
    [InlineData(" ALL ", 2024, 3, true, 0, 0)]
    [InlineData("Month", 2024, 3, false, 3, 2024)]
    [InlineData("month", 2024, 0, false, 0, 0)]
    [InlineData("month", 0, 3, false, 0, 0)]
    [InlineData("week", 2024, 3, false, 0, 0)]
    public void BuildRequest_maps_scope_and_falls_back_to_current_month(string? scope, int year, int month, bool all, int expMonth, int expYear)
    {
        Assert.Equal(new ExpenseListPeriodRequest(all, expMonth, expYear), ExpenseListPeriodFilter.BuildRequest(scope, year, month));
    }

    [Fact]
    public void YearOptions_spans_five_years_back_and_one_ahead_defaulting_to_this_year()
    {
        Assert.Equal([2019, 2020, 2021, 2022, 2023, 2024, 2025], ExpenseListPeriodFilter.YearOptions(2024));
        // Year 0 means the current year. The range always has seven entries, from year − 5 to year
        // + 1.
        Assert.Equal(Enumerable.Range(DateTime.Today.Year - 5, 7), ExpenseListPeriodFilter.YearOptions(0));
    }

    [Theory]
    [InlineData("MONTH", true)]
    [InlineData("all", false)]
    [InlineData(null, false)]
    public void RequiresMonthYear_only_for_month_scope(string? scope, bool expected)
        => Assert.Equal(expected, ExpenseListPeriodFilter.RequiresMonthYear(scope));
}
