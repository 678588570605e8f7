/*
 * Turns a period choice (key, year, sub-period) into an inclusive date range with a Spanish label,
 * and tests project cards against that range. ResolveRange fills a missing year or sub-period from
 * today and hands off to the month, quarter or semester helper; a blank or unknown key gives the
 * whole DateOnly span. MatchesPeriod reads a card's start and end dates, falls back to its
 * creation date, and checks for overlap; callers pass IsAllTime's result to skip the check.
 * YearsFromCards gathers the years found on cards for a year picker.
 */
using System.Globalization;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Projects;

public static class ProjectsPeriodFilter
{
    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");

    public static readonly IReadOnlyList<(string Key, string Label)> PeriodOptions =
    [
        ("", "Todo el tiempo"),
        ("month", "Mes"),
        ("quarter", "Trimestre"),
        ("semester", "Semestre"),
        ("year", "Año"),
    ];

    public static readonly IReadOnlyList<(string Key, string Label)> DashboardPeriodOptions =
    [
        ("month", "Mes"),
        ("quarter", "Trimestre"),
        ("semester", "Semestre"),
        ("year", "Año"),
    ];

    /// <summary>
    /// Month names come from es-CO formatting of a fixed year, with the first letter uppercased;
    /// the year only has to make each month a valid date.
    /// </summary>
    public static readonly IReadOnlyList<(int Value, string Label)> MonthOptions =
        Enumerable.Range(1, 12)
            .Select(m => (m, char.ToUpper(new DateOnly(2000, m, 1).ToString("MMMM", EsCo)[0]) +
                           new DateOnly(2000, m, 1).ToString("MMMM", EsCo)[1..]))
            .ToList();

    public static readonly IReadOnlyList<(int Value, string Label)> QuarterOptions =
    [
        (1, "Q1 (Ene–Mar)"),
        (2, "Q2 (Abr–Jun)"),
        (3, "Q3 (Jul–Sep)"),
        (4, "Q4 (Oct–Dic)"),
    ];

    public static readonly IReadOnlyList<(int Value, string Label)> SemesterOptions =
    [
        (1, "1.er semestre"),
        (2, "2.º semestre"),
    ];

    public static (DateOnly From, DateOnly To, string Label) ResolveRange(
        string? periodKey,
        int year,
        int subPeriod,
        DateOnly today)
    {
        // A zero or negative year means the current year.
        if (year <= 0)
            year = today.Year;

        // The key is trimmed and lowercased first, so " Quarter " on 2024-05-10 with subPeriod 0
        // resolves to quarter 2, 2024-04-01 to 2024-06-30.
        return (periodKey ?? "").Trim().ToLowerInvariant() switch
        {
            "month" => ResolveMonth(year, subPeriod > 0 ? subPeriod : today.Month),
            "quarter" => ResolveQuarter(year, subPeriod > 0 ? subPeriod : QuarterOf(today)),
            "semester" => ResolveSemester(year, subPeriod > 0 ? subPeriod : (today.Month <= 6 ? 1 : 2)),
            "year" => (new DateOnly(year, 1, 1), new DateOnly(year, 12, 31), $"Año {year}"),
            _ => (DateOnly.MinValue, DateOnly.MaxValue, "Todo el tiempo"),
        };
    }

    public static bool IsAllTime(string? periodKey) => string.IsNullOrWhiteSpace(periodKey);

    public static bool MatchesPeriod(
        ProjectCardRow card,
        DateOnly from,
        DateOnly to,
        bool allTime)
    {
        if (allTime)
            return true;

        var start = ParseIso(card.StartDateIso);
        var end = ParseIso(card.EndDateIso);
        // Creation date is used only when both start and end are missing or unparseable.
        if (start is null && end is null)
        {
            start = ParseIso(card.CreatedAtIso);
            end = start;
        }

        if (start is null && end is null)
            return false;

        // A card with only one date is treated as a single-day span on that date.
        var effectiveStart = start ?? end!.Value;
        var effectiveEnd = end ?? start!.Value;

        // Inclusive overlap test: a project from 2024-03-15 to 2024-05-01 matches April 2024
        // because it starts before 04-30 and ends after 04-01.
        return effectiveStart <= to && effectiveEnd >= from;
    }

    public static IReadOnlyList<int> YearsFromCards(IEnumerable<ProjectCardRow> cards, int fallbackYear)
    {
        var years = cards
            .SelectMany(c => new int?[]
            {
                ParseIso(c.StartDateIso)?.Year,
                ParseIso(c.EndDateIso)?.Year,
                ParseIso(c.CreatedAtIso)?.Year,
            })
            .Where(y => y is > 0)
            .Select(y => y!.Value)
            .ToHashSet();

        // Adding the fallback year keeps the list from being empty, and the set drops duplicates.
        years.Add(fallbackYear);
        return years.OrderBy(y => y).ToList();
    }

    public static int QuarterOf(DateOnly date) => date.Month switch
    {
        <= 3 => 1,
        <= 6 => 2,
        <= 9 => 3,
        _ => 4,
    };

    private static (DateOnly From, DateOnly To, string Label) ResolveMonth(int year, int month)
    {
        month = Math.Clamp(month, 1, 12);
        var from = new DateOnly(year, month, 1);
        // One day before the first of the next month gives the true last day, including 29
        // February in leap years.
        var to = from.AddMonths(1).AddDays(-1);
        var name = from.ToString("MMMM yyyy", EsCo);
        return (from, to, char.ToUpper(name[0]) + name[1..]);
    }

    private static (DateOnly From, DateOnly To, string Label) ResolveQuarter(int year, int quarter)
    {
        quarter = Math.Clamp(quarter, 1, 4);
        // Quarter 3 gives (2 * 3) + 1 = month 7.
        var startMonth = ((quarter - 1) * 3) + 1;
        var from = new DateOnly(year, startMonth, 1);
        var to = from.AddMonths(3).AddDays(-1);
        return (from, to, $"Trimestre {quarter} · {year}");
    }

    private static (DateOnly From, DateOnly To, string Label) ResolveSemester(int year, int semester)
    {
        // Any value of 1 or less becomes 1, and any larger value becomes 2.
        semester = semester <= 1 ? 1 : 2;
        var from = semester == 1 ? new DateOnly(year, 1, 1) : new DateOnly(year, 7, 1);
        var to = semester == 1 ? new DateOnly(year, 6, 30) : new DateOnly(year, 12, 31);
        return (from, to, semester == 1 ? $"1.er semestre {year}" : $"2.º semestre {year}");
    }

    private static DateOnly? ParseIso(string? iso)
    {
        // Only the first 10 characters are parsed, so "2024-03-15T10:00:00Z" is read as
        // 2024-03-15; shorter or blank text yields null.
        if (string.IsNullOrWhiteSpace(iso) || iso.Length < 10)
            return null;

        return DateOnly.TryParse(iso.AsSpan(0, 10), out var d) ? d : null;
    }
}
