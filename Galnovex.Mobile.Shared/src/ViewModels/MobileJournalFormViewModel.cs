/*
 * Edits one journal entry. LoadAsync reads the habits module for the tag catalog and recent
 * entries, and falls back to the month's journal rows when the entry is not among them. It then
 * fills title, content, mood, date and tags. SaveAsync sends the form, the ticked tag ids and at
 * most one pending attachment path through SaveJournalEntry, then keeps the returned id, which
 * DeleteAsync needs. The load, save, delete and tag commands run inside RunAsync, and failed
 * checks are thrown as InvalidOperationException carrying a UI message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// One journal entry: read from <see cref="LoadModuleList"/> (journal of the entry's month),
/// saved, deleted and tagged through <see cref="SaveJournalEntry"/>.
/// </summary>
public sealed partial class MobileJournalFormViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveJournalEntry _saveEntry;
    /// <summary>
    /// Holds one pending file only; a new pick replaces it. Save sends it as a one-item list, or
    /// null when empty.
    /// </summary>
    private string? _attachmentPath;

    [ObservableProperty] private bool showDelete;
    [ObservableProperty] private string title = "";
    [ObservableProperty] private string content = "";
    [ObservableProperty] private DateTime entryDate = DateTime.Today;
    [ObservableProperty] private MobileMoodOption? selectedMood;
    [ObservableProperty] private IReadOnlyList<MobileJournalTagItem> tags = [];
    [ObservableProperty] private string newTagName = "";
    [ObservableProperty] private string attachmentLabel = MobileViewModelUiStrings.NoJournalAttachment;
    [ObservableProperty] private string? successMessage;

    /// <summary>
    /// LoadAsync reads these three values, and SaveAsync overwrites EntryId with the id the save
    /// returns.
    /// </summary>
    public long? EntryId { get; set; }
    public string? EntryDateIso { get; set; }
    public string? SectionKey { get; set; }

    /// <summary>
    /// Value is the stored mood key. The constructor preselects "good", which is also the value
    /// saved when no mood is set.
    /// </summary>
    public IReadOnlyList<MobileMoodOption> Moods { get; } =
    [
        new() { Value = "great", Label = "🤩 " + MobileViewModelUiStrings.MoodExcellent, Emoji = "🤩" },
        new() { Value = "good", Label = "🙂 " + MobileViewModelUiStrings.MoodGood, Emoji = "🙂" },
        new() { Value = "ok", Label = "😐 " + MobileViewModelUiStrings.MoodNeutral, Emoji = "😐" },
        new() { Value = "bad", Label = "😕 " + MobileViewModelUiStrings.MoodBad, Emoji = "😕" },
        new() { Value = "awful", Label = "😞 " + MobileViewModelUiStrings.MoodVeryBad, Emoji = "😞" },
    ];

    public MobileJournalFormViewModel(LoadModuleList loadModuleList, SaveJournalEntry saveEntry)
    {
        _loadModuleList = loadModuleList;
        _saveEntry = saveEntry;
        SelectedMood = Moods[1];
    }

    /// <summary>The tag catalog and the entry (full text, tag ids) come from the habits-and-journal module; older entries from the month's journal rows.</summary>
    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // A missing or unparseable date leaves EntryDate as it is.
        if (DateTime.TryParse(EntryDateIso, out var date))
            EntryDate = date;
        var model = await _loadModuleList.ExecuteAsync("habits", ct);
        // Taken before Tags is rebuilt, so ticks survive a reload. For a new entry these ticks are
        // the only source of selection.
        var selected = Tags.Where(t => t.IsSelected).Select(t => t.Id).ToHashSet();
        if (EntryId is > 0)
        {
            // Recent entries carry full text and tag ids. The month's journal, keyed by EntryDate
            // as yyyy-MM, is queried only when the entry is not among them.
            var entry = model.JournalRecentEntries.FirstOrDefault(e => e.Id == EntryId);
            var row = entry is null
                ? (await _loadModuleList.ExecuteJournalAsync(EntryDate.ToString("yyyy-MM"), cancellationToken: ct)).JournalEntries.FirstOrDefault(r => r.Id == EntryId)
                : null;
            // When entry is null, passing this check means row is set, which the row! reads below
            // depend on.
            if (entry is null && row is null)
                throw new InvalidOperationException(MobileViewModelUiStrings.JournalEntryNotFound);
            Title = entry?.Title ?? row!.Primary;
            Content = entry?.Content ?? row!.Tertiary;
            // A stored mood that matches no option keeps the current one.
            SelectedMood = Moods.FirstOrDefault(m => m.Value == (entry?.Mood ?? row?.Status)) ?? SelectedMood;
            if (DateTime.TryParse(entry?.DateIso ?? row?.Meta, out var entryDate))
                EntryDate = entryDate;
            // Only recent entries provide tag ids. When the entry comes from a journal row, the
            // earlier ticks stay.
            selected = entry?.TagIds.ToHashSet() ?? selected;
        }

        // Rebuilt from the catalog, ticking the ids in selected. A selected id that is not in the
        // catalog drops out.
        Tags = model.JournalTags.Select(t => new MobileJournalTagItem { Id = t.TagId, Name = t.Label, Color = t.Color, IsSelected = selected.Contains(t.TagId) }).ToList();
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // Content is required. An empty title is allowed and is saved trimmed.
        if (string.IsNullOrWhiteSpace(Content))
            throw new InvalidOperationException(MobileViewModelUiStrings.JournalContentRequired);
        var data = new JournalWriteData(
            DateOnly.FromDateTime(EntryDate), Title.Trim(), Content.Trim(), SelectedMood?.Value ?? "good",
            Tags.Where(t => t.IsSelected).Select(t => t.Id).ToList(),
            PendingAttachmentPaths: _attachmentPath is null ? null : [_attachmentPath],
            SectionKey: SectionKey);
        // Keeping the returned id lets a later save or delete act on the same entry.
        EntryId = await _saveEntry.ExecuteAsync(data, ct: ct);
        SuccessMessage = MobileViewModelUiStrings.JournalEntrySaved;
    });

    [RelayCommand]
    private Task DeleteAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // Deleting needs a positive id, so an entry that was never saved cannot be deleted.
        if (EntryId is not > 0)
            throw new InvalidOperationException(MobileViewModelUiStrings.JournalEntryNotFound);
        await _saveEntry.DeleteAsync(EntryId.Value, ct);
        SuccessMessage = MobileViewModelUiStrings.JournalEntryDeleted;
    });

    [RelayCommand]
    private Task CreateTagAsync(CancellationToken ct) => RunAsync(async () =>
    {
        if (string.IsNullOrWhiteSpace(NewTagName))
            throw new InvalidOperationException(MobileViewModelUiStrings.JournalTagRequired);
        var id = await _saveEntry.CreateTagAsync(NewTagName, ct: ct);
        // Appended without reloading the catalog, and ticked so the next save includes it.
        Tags = [.. Tags, new MobileJournalTagItem { Id = id, Name = NewTagName.Trim(), IsSelected = true }];
        NewTagName = "";
    });

    [RelayCommand]
    private void ClearAttachment()
    {
        _attachmentPath = null;
        AttachmentLabel = MobileViewModelUiStrings.NoJournalAttachment;
    }

    /// <summary>Keeps the picked file; it is attached when the entry is saved.</summary>
    public void AddAttachmentPath(string path)
    {
        _attachmentPath = path;
        // The label shows only the file name; the full path is kept for the save.
        AttachmentLabel = Path.GetFileName(path);
    }
}
