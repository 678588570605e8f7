/*
 * Drives the habit and journal view models on a fresh ScreenHost. LocalNotificationCenter.Current
 * is process-wide, so reminder checks filter pending notifications by the habit's description.
 * Habit tests check scheduling on save, cancellation on archive, today's check with its streak,
 * and refusals. Journal tests create a tag and a mood, filter by them and reopen an entry by id
 * and date.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;
using Plugin.LocalNotification;

namespace Galnovex.Tests.Screens;

/// <summary>Habits and the journal as a user drives them: habit form and list, journal form and list.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class HabitJournalTests
{
    [Fact]
    public void A_new_habit_is_listed_checked_for_today_with_a_streak_of_one_and_its_reminders_scheduled()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileHabitFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        form.Name = "Leer 20 minutos";
        form.SelectedCategory = form.Categories.Single(c => c.Name == "Lectura");
        form.Time = "21:30";
        // Selecting all seven weekdays with reminders on leads to seven pending notifications.
        foreach (var day in form.Weekdays)
            day.IsSelected = true;
        form.ReminderEnabled = true;
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        Assert.True(form.ShowManage);
        // The count uses the description prefix so that reminders left by other tests are ignored.
        Assert.Equal(7, LocalNotificationCenter.Current.Pending.Count(n => n.Description.StartsWith("Leer 20 minutos")));

        var list = app.Get<MobileHabitsViewModel>();
        app.Run(list.RefreshAsync);
        var habit = Assert.Single(list.Habits);
        // Before today's check the habit is "pending", and its reminder label is the chosen time.
        Assert.Equal(("Leer 20 minutos", "Lectura", "pending", "21:30"), (habit.Name, habit.CategoryName, habit.StatusKey, habit.ReminderLabel));
        Assert.Equal("1", list.KpiActive);

        // Checking today gives a streak of 1, which is also the current and best streak figures.
        app.Run(() => list.ToggleTodayCommand.ExecuteAsync(habit));
        habit = Assert.Single(list.Habits);
        Assert.True(habit.TodayCompleted);
        Assert.Equal(1, habit.Streak);
        Assert.Equal(("1", "1"), (list.KpiRacha, list.KpiBest));

        var edit = app.Get<MobileHabitFormViewModel>();
        app.Run(() => edit.LoadAsync(habit.Id));
        Assert.Equal(("Leer 20 minutos", "21:30", true), (edit.Name, edit.Time, edit.ReminderEnabled));
        // Archiving from the edit form removes every pending reminder for this habit.
        app.Run(() => edit.ToggleArchiveCommand.ExecuteAsync(null));
        Assert.DoesNotContain(LocalNotificationCenter.Current.Pending, n => n.Description.StartsWith("Leer 20 minutos"));
        app.Run(list.RefreshAsync);
        // An archived habit is hidden until archived habits are included.
        Assert.True(list.IsEmpty);
        app.Run(() => list.ToggleIncludeArchivedCommand.ExecuteAsync(null));
        Assert.Equal("archived", Assert.Single(list.Habits).StatusKey);
    }

    [Fact]
    public void A_habit_without_a_name_or_with_a_bad_time_is_refused()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileHabitFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        // A name of spaces only counts as missing.
        form.Name = "  ";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(CommonUiStrings.HabitNameRequiredMax150, form.ErrorMessage);

        form.Name = "Correr";
        // "7:00" lacks a two-digit hour, so it fails the HH:mm format. Nothing is saved, so the
        // manage actions stay hidden.
        form.Time = "7:00";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal("La hora debe tener formato HH:mm.", form.ErrorMessage);
        Assert.False(form.ShowManage);

        var list = app.Get<MobileHabitsViewModel>();
        app.Run(list.RefreshAsync);
        Assert.True(list.IsEmpty);
    }

    [Fact]
    public void A_journal_entry_with_a_new_tag_and_mood_is_found_by_its_tag_and_opens_again()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileJournalFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.Title = "Día de ahorro";
        form.Content = "Hoy separé el 10% del ingreso.";
        form.SelectedMood = form.Moods.Single(m => m.Value == "great");
        form.NewTagName = "ahorro";
        // Creating a tag adds it to the form already selected.
        app.Run(() => form.CreateTagCommand.ExecuteAsync(null));
        Assert.True(Assert.Single(form.Tags).IsSelected);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        Assert.Equal(MobileViewModelUiStrings.JournalEntrySaved, form.SuccessMessage);

        var journal = app.Get<MobileJournalViewModel>();
        app.Run(() => journal.LoadCommand.ExecuteAsync(null));
        // Setting the tag filter changes nothing until LoadCommand runs again.
        journal.SelectedTagFilter = journal.TagFilters.Single(t => t.Name == "ahorro");
        app.Run(() => journal.LoadCommand.ExecuteAsync(null));
        var entry = Assert.Single(journal.Entries);
        Assert.Equal(("Día de ahorro", "great"), (entry.Title, entry.Mood));
        Assert.Contains("10%", entry.Preview);
        // One entry counts this month.
        Assert.Equal("1", journal.SummaryMonth);

        // The mood filter "bad" is added while the tag filter is still set, so no entry matches.
        journal.SelectedMoodFilter = journal.MoodFilters.Single(m => m.Subtitle == "bad");
        app.Run(() => journal.LoadCommand.ExecuteAsync(null));
        Assert.True(journal.IsEmpty);

        var again = app.Get<MobileJournalFormViewModel>();
        (again.EntryId, again.EntryDateIso) = (entry.Id, entry.EntryDateIso);
        app.Run(() => again.LoadCommand.ExecuteAsync(null));
        Assert.Equal("Hoy separé el 10% del ingreso.", again.Content);
        Assert.Equal("great", again.SelectedMood?.Value);
        Assert.True(Assert.Single(again.Tags).IsSelected);
    }

    [Fact]
    public void A_journal_entry_with_no_content_is_refused_and_not_stored()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileJournalFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.Title = "Solo título";
        // Content of spaces only counts as missing. The entry is refused and the journal stays
        // empty.
        form.Content = "   ";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.JournalContentRequired, form.ErrorMessage);
        Assert.Null(form.SuccessMessage);

        var journal = app.Get<MobileJournalViewModel>();
        app.Run(() => journal.LoadCommand.ExecuteAsync(null));
        Assert.True(journal.IsEmpty);
    }
}
