/*
 * Shows the desktop-versus-mobile coverage audit. The constructor counts the entries once for four
 * fixed KPI tiles. Build regroups the entries into status sections each time the filter text
 * changes, matching the module name or desktop route and ignoring case.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Galnovex.Application.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Navigation;
using static Galnovex.Mobile.Shared.Navigation.MobileFunctionalMirrorAudit;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The desktop-vs-mobile coverage table (<see cref="MobileFunctionalMirrorAudit"/>), grouped by status and filtered by text.</summary>
public sealed partial class MobileMirrorMapViewModel : MobileViewModelBase
{
    [ObservableProperty] private string filterText = "";
    [ObservableProperty] private IReadOnlyList<MobileMirrorMapSection> sections = [];

    public IReadOnlyList<MobileMirrorMapKpi> Kpis { get; }

    public MobileMirrorMapViewModel()
    {
        // The counts are taken once, so the KPIs do not follow the text filter.
        var (total, parity, gap, error) = Counts();
        Kpis =
        [
            new() { Label = GalnovexLocale.T("mobile.mirror.total", "Módulos"), Value = total.ToString(), Tone = "neutral" },
            new() { Label = GalnovexLocale.T("mobile.mirror.parity", "Paridad"), Value = parity.ToString(), Tone = "success" },
            new() { Label = GalnovexLocale.T("mobile.mirror.gap", "Gap"), Value = gap.ToString(), Tone = "warning" },
            new() { Label = GalnovexLocale.T("mobile.mirror.error", "Error"), Value = error.ToString(), Tone = "danger" },
        ];
        Build();
    }

    /// <summary>
    /// Every change to the filter text rebuilds all sections.
    /// </summary>
    partial void OnFilterTextChanged(string value) => Build();

    private void Build()
    {
        // A blank filter keeps every entry.
        var q = FilterText.Trim();
        // Sections are ordered by the status enum's value. Each item's tone is the lowercased
        // status name, so Gap gives "gap". A "—" gap note becomes empty, and navigation is offered
        // only when MobileRoutes maps the desktop route.
        Sections = All
            .Where(e => q.Length == 0 || e.Module.Contains(q, StringComparison.OrdinalIgnoreCase) || e.DesktopRoute.Contains(q, StringComparison.OrdinalIgnoreCase))
            .GroupBy(e => e.Status)
            .OrderBy(g => g.Key)
            .Select(g => new MobileMirrorMapSection
            {
                Title = StatusLabel(g.Key),
                Items = g.Select(e => new MobileMirrorMapItem
                {
                    Module = e.Module,
                    DesktopRoute = e.DesktopRoute,
                    StatusLabel = StatusLabel(e.Status),
                    StatusTone = e.Status.ToString().ToLowerInvariant(),
                    DesktopSummary = e.DesktopSummary,
                    MobileSummary = e.MobileSummary,
                    GapNote = e.GapNote == "—" ? "" : e.GapNote,
                    CanNavigate = MobileRoutes.MapDesktopRoute(e.DesktopRoute) != null,
                }).ToList(),
            }).ToList();
    }

    /// <summary>The page's status triggers match these exact words.</summary>
    private static string StatusLabel(MirrorStatus status) => status switch
    {
        MirrorStatus.Parity => "PARIDAD",
        MirrorStatus.Gap => "GAP",
        _ => "ERROR",
    };
}
