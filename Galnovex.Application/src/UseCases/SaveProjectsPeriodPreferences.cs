/*
 * Writes the selection as three separate string preferences, one await at a time, so a failure
 * partway leaves the earlier keys written and the later ones not written.
 */
using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Projects;

namespace Galnovex.Application.UseCases;

/// <summary>Stores the Projects period (filter, year, sub-period) that <see cref="LoadProjectsPeriodPreferences"/> reads back.</summary>
public sealed class SaveProjectsPeriodPreferences
{
    private readonly IUiPreferencesStore _prefs;

    public SaveProjectsPeriodPreferences(IUiPreferencesStore prefs) => _prefs = prefs;

    public async Task ExecuteAsync(ProjectsPeriodSelection selection, long userId = 1, CancellationToken ct = default)
    {
        // A null period key is stored as an empty string.
        await _prefs.SetAsync(userId, "projects.period.filter", selection.PeriodKey ?? "", ct).ConfigureAwait(false);
        // Invariant culture keeps the stored digits the same whatever the current culture is.
        await _prefs.SetAsync(userId, "projects.period.year", selection.Year.ToString(CultureInfo.InvariantCulture), ct).ConfigureAwait(false);
        await _prefs.SetAsync(userId, "projects.period.sub_period", selection.SubPeriod.ToString(CultureInfo.InvariantCulture), ct).ConfigureAwait(false);
    }
}
