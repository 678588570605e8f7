/*
 * Restores a user's Projects period from three string preferences (filter, year and sub-period),
 * read one after another from IUiPreferencesStore and combined into a ProjectsPeriodSelection.
 * Today's date fills in any year or sub-period that is missing or unusable.
 */
using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Projects;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Carga del almacén unificado el período de proyectos del último arranque
/// (filtro, año y subperíodo) para reabrir Proyectos donde se quedó.
/// </summary>
public sealed class LoadProjectsPeriodPreferences
{
    private const string KeyFilter = "projects.period.filter";
    private const string KeyYear = "projects.period.year";
    private const string KeySubPeriod = "projects.period.sub_period";

    private readonly IUiPreferencesStore _prefs;

    public LoadProjectsPeriodPreferences(IUiPreferencesStore prefs) => _prefs = prefs;

    public async Task<ProjectsPeriodSelection> ExecuteAsync(
        long userId = 1,
        CancellationToken cancellationToken = default)
    {
        // A missing filter becomes an empty string, and surrounding whitespace is trimmed.
        string filter = (await _prefs.GetAsync(userId, KeyFilter, cancellationToken).ConfigureAwait(false) ?? "").Trim();
        string? yearRaw = await _prefs.GetAsync(userId, KeyYear, cancellationToken).ConfigureAwait(false);
        string? subPeriodRaw = await _prefs.GetAsync(userId, KeySubPeriod, cancellationToken).ConfigureAwait(false);

        // The date is read once, so both fallbacks come from the same day.
        DateTime today = DateTime.Today;
        // Only a positive invariant integer is kept; null, "0", "-3" or "abc" all fall back to the
        // current year.
        int year = int.TryParse(yearRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedYear) && parsedYear > 0
            ? parsedYear
            : today.Year;
        // Any positive number is kept, with no upper bound here: "13" stays 13, while null, "0" or
        // "x" give the current month.
        int subPeriod = int.TryParse(subPeriodRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedSp) && parsedSp > 0
            ? parsedSp
            : today.Month;

        return new ProjectsPeriodSelection(filter, year, subPeriod);
    }
}
