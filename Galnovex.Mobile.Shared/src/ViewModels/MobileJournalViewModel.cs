/*
 * Lists journal entries for the chosen section, mood and tag, read through ExecuteJournalAsync,
 * and rebuilds the tag picker from the same result. LoadAsync merges module entries with plain
 * journal rows into one list. It then derives the empty state and the summary labels from that
 * list. The selected pickers' Subtitle values are the filter keys sent to the load, so a filter
 * change takes effect on the next LoadAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The journal: entries of the current month filtered by section, mood and tag, from <see cref="LoadModuleList.ExecuteJournalAsync"/>.</summary>
public sealed partial class MobileJournalViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;

    [ObservableProperty] private IReadOnlyList<MobileJournalListItem> entries = [];
    [ObservableProperty] private MobilePickerItem? selectedSectionItem;
    [ObservableProperty] private MobilePickerItem? selectedMoodFilter;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> tagFilters = [];
    [ObservableProperty] private MobilePickerItem? selectedTagFilter;
    [ObservableProperty] private string summaryTotal = "0";
    [ObservableProperty] private string summaryMonth = "0";
    [ObservableProperty] private string summaryLast = "";
    [ObservableProperty] private bool showSummary;
    [ObservableProperty] private bool showSummaryLast;
    [ObservableProperty] private bool isEmpty;

    public string Eyebrow => MobileViewModelUiStrings.HabitsGrowthEyebrow;
    public string Title => MobileViewModelUiStrings.JournalTitle;
    public string Subtitle => MobileViewModelUiStrings.JournalDefaultSubtitle;

    /// <summary>Section key of the current filter ("all", "ideas"…).</summary>
    public string SectionKey => SelectedSectionItem?.Subtitle ?? "all";

    /// <summary>
    /// Each item's Subtitle holds the section key that the load sends; the Ids are just positions.
    /// </summary>
    public IReadOnlyList<MobilePickerItem> Sections { get; } =
    [
        Item(0, MobileViewModelUiStrings.SectionAll, "all"),
        Item(1, MobileViewModelUiStrings.SectionFavorites, "favorites"),
        Item(2, MobileViewModelUiStrings.SectionIdeas, "ideas"),
        Item(3, MobileViewModelUiStrings.SectionLearnings, "learnings"),
        Item(4, MobileViewModelUiStrings.SectionDecisions, "decisions"),
        Item(5, MobileViewModelUiStrings.SectionGratitude, "gratitude"),
        Item(6, MobileViewModelUiStrings.SectionReflections, "reflections"),
    ];

    /// <summary>
    /// The empty key means no mood filter.
    /// </summary>
    public IReadOnlyList<MobilePickerItem> MoodFilters { get; } =
    [
        Item(0, MobileViewModelUiStrings.MoodAll, ""),
        Item(1, MobileViewModelUiStrings.MoodExcellent, "great"),
        Item(2, MobileViewModelUiStrings.MoodGood, "good"),
        Item(3, MobileViewModelUiStrings.MoodNeutral, "ok"),
        Item(4, MobileViewModelUiStrings.MoodBad, "bad"),
        Item(5, MobileViewModelUiStrings.MoodVeryBad, "awful"),
    ];

    public MobileJournalViewModel(LoadModuleList loadModuleList)
    {
        _loadModuleList = loadModuleList;
        SelectedSectionItem = Sections[0];
        SelectedMoodFilter = MoodFilters[0];
    }

    /// <summary>Selects a section by key; unknown keys select "all".</summary>
    public void SelectSection(string? key) =>
        SelectedSectionItem = Sections.FirstOrDefault(s => s.Subtitle == key?.Trim().ToLowerInvariant()) ?? Sections[0];

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        // The section, mood and tag keys come from the current selections; a null selection sends
        // null.
        var model = await _loadModuleList.ExecuteJournalAsync(
            null, SectionKey, null, SelectedMoodFilter?.Subtitle, SelectedTagFilter?.Subtitle, ct);
        // Read before TagFilters is replaced, so the same tag can be reselected in the new list.
        // If that tag is gone, the all entry is chosen.
        var tagKey = SelectedTagFilter?.Subtitle ?? "";
        // Module tags are used when there are any, otherwise the tag cloud.
        var tags = model.JournalModuleTags.Count > 0 ? model.JournalModuleTags : model.JournalTagCloud;
        // A tag filter's key is the tag name, not its id.
        TagFilters = [Item(0, MobileViewModelUiStrings.TagAll, ""), .. tags.Select(t => Item(t.Id, t.Name, t.Name))];
        SelectedTagFilter = TagFilters.FirstOrDefault(t => t.Subtitle == tagKey) ?? TagFilters[0];
        // Module entries come first, then journal rows mapped field by field. A module entry with
        // a blank title gets a localized placeholder title.
        Entries = model.JournalModuleEntries.Select(e => new MobileJournalListItem
        {
            Id = e.Id,
            Title = string.IsNullOrWhiteSpace(e.Title) ? GalnovexLocale.T("mobile.journal.untitled", "Sin título") : e.Title,
            Preview = e.Preview,
            DateLabel = e.DateLabel,
            EntryDateIso = e.EntryDateIso,
            Mood = e.Mood,
        }).Concat(model.JournalEntries.Select(r => new MobileJournalListItem
        {
            Id = r.Id, Title = r.Primary, Preview = r.Tertiary, DateLabel = r.Secondary, EntryDateIso = r.Meta, Mood = r.Status,
        })).ToList();
        IsEmpty = Entries.Count == 0;
        // The total prefers the model's section count and falls back to the number of listed
        // entries.
        SummaryTotal = (model.JournalSectionCounts?.All ?? Entries.Count).ToString();
        SummaryMonth = (model.JournalMonthlyStats?.Entries ?? 0).ToString();
        // Uses the first listed entry's date label. With no entries it is empty, and the label is
        // hidden.
        SummaryLast = Entries.FirstOrDefault()?.DateLabel ?? "";
        ShowSummary = !IsEmpty;
        ShowSummaryLast = SummaryLast.Length > 0;
    });

    private static MobilePickerItem Item(long id, string name, string key) => new() { Id = id, Name = name, Subtitle = key };
}
