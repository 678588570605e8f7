/*
 * Static catalog of the choice lists for the mobile editor forms, in two shapes: MobilePickerItem
 * lists for pickers and MobileVisualChoice lists for icon-and-color tiles. Small helper factories
 * build each entry, pairing a stable key (kept in Subtitle or Key) with a display name from
 * FormUiStrings. The picker lists are static properties, created once and shared by every caller,
 * while the Create* methods build a fresh list on each call. IconSwatches and ColorSwatches reuse
 * each input string as both key and label, so duplicate inputs give duplicate keys.
 */
using System.Linq;
using Galnovex.Application.Localization.UiStrings;

namespace Galnovex.Mobile.Shared.Models;

/// <summary>Catalog of the static choice values the write forms offer. No data access — pure constants for the mobile editors.</summary>
public static class MobileFormCatalog
{
    /// <summary>
    /// Each currency uses its code as both name and subtitle and has Id 0. Every currency therefore
    /// shares Id 0 and can only be told apart by Name or Subtitle.
    /// </summary>
    private static MobilePickerItem Item(string code) => new MobilePickerItem { Id = 0, Name = code, Subtitle = code };
    /// <summary>
    /// Each picker helper follows the same pattern: Id is the position the caller passes, Name is
    /// the label FormUiStrings returns for the key, and Subtitle keeps the raw key so the key
    /// survives whatever the label text is.
    /// </summary>
    private static MobilePickerItem Picker(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.DestinationLabel(key), Subtitle = key };
    /// <summary>
    /// Freq serves both RecurrenceFrequencies and ExpenseFrequencies, so the same key can get
    /// different Ids. For example, "weekly" is Id 1 in the first list and Id 2 in the second.
    /// </summary>
    private static MobilePickerItem Freq(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.RecurrenceFrequencyLabel(key), Subtitle = key };
    private static MobilePickerItem Nature(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.ExpenseNatureLabel(key), Subtitle = key };
    private static MobilePickerItem Class(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.ExpenseClassificationLabel(key), Subtitle = key };
    /// <summary>
    /// Priority is shared by PrioritiesMedium and DebtPriorities, which list the keys in opposite
    /// orders. As a result, an Id alone does not identify a priority without knowing which list it
    /// came from.
    /// </summary>
    private static MobilePickerItem Priority(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.PriorityLabel(key), Subtitle = key };
    private static MobilePickerItem DebtStatus(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.DebtStatusLabel(key), Subtitle = key };
    private static MobilePickerItem RecurrenceStatus(int id, string key) => new MobilePickerItem { Id = id, Name = FormUiStrings.RecurrenceStatusLabel(key), Subtitle = key };
    /// <summary>
    /// Color comes before Tint in the parameters, so in the lists below the first hex of each pair
    /// becomes Color and the second becomes Tint. The hint slot is free text: the destination list
    /// passes a label from FormUiStrings, several habit lists pass an emoji, and the rest pass
    /// null.
    /// </summary>
    private static MobileVisualChoice Choice(string key, string name, string? hint, string icon, string color, string tint) => new MobileVisualChoice { Key = key, Name = name, Hint = hint, Icon = icon, Color = color, Tint = tint };

    /// <summary>Income destinations, each with its label and hint.</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateIncomeDestinations() =>
    [
        Choice("gastos", FormUiStrings.DestinationLabel("gastos"), FormUiStrings.DestinationHintText("gastos"), "wallet", "#6D5DF6", "#EEE9FF"),
        Choice("deudas", FormUiStrings.DestinationLabel("deudas"), FormUiStrings.DestinationHintText("deudas"), "credit-card", "#EF4444", "#FEE2E2"),
        Choice("patrimonio", FormUiStrings.DestinationLabel("patrimonio"), FormUiStrings.DestinationHintText("patrimonio"), "shield", "#3B82F6", "#DBEAFE"),
        Choice("inversiones", FormUiStrings.DestinationLabel("inversiones"), FormUiStrings.DestinationHintText("inversiones"), "bar-chart-3", "#10B981", "#D1FAE5"),
        Choice("metas", FormUiStrings.DestinationLabel("metas"), FormUiStrings.DestinationHintText("metas"), "target", "#F59E0B", "#FEF3C7"),
        Choice("empresa", FormUiStrings.DestinationLabel("empresa"), FormUiStrings.DestinationHintText("empresa"), "briefcase", "#0F172A", "#E2E8F0"),
        Choice("caja", FormUiStrings.DestinationLabel("caja"), FormUiStrings.DestinationHintText("caja"), "coins", "#64748B", "#E2E8F0"),
        Choice("none", FormUiStrings.DestinationLabel("none"), FormUiStrings.DestinationHintText("none"), "circle", "#94A3B8", "#F1F5F9")
    ];

    /// <summary>Expense classification (necessary/variable/luxury/investment/wealth/emergency).</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateExpenseClassifications() =>
    [
        Choice("necessary", FormUiStrings.ExpenseClassificationLabel("necessary"), null, "shield", "#3B82F6", "#DBEAFE"),
        Choice("variable", FormUiStrings.ExpenseClassificationLabel("variable"), null, "trending-up", "#F59E0B", "#FEF3C7"),
        Choice("luxury", FormUiStrings.ExpenseClassificationLabel("luxury"), null, "sparkles", "#EC4899", "#FCE7F3"),
        Choice("investment", FormUiStrings.ExpenseClassificationLabel("investment"), null, "coins", "#10B981", "#D1FAE5"),
        Choice("wealth", FormUiStrings.ExpenseClassificationLabel("wealth"), null, "landmark", "#10B981", "#D1FAE5"),
        Choice("emergency", FormUiStrings.ExpenseClassificationLabel("emergency"), null, "alert-circle", "#EF4444", "#FEE2E2")
    ];

    /// <summary>
    /// Static property initializers run once, when the class is first used. Their labels are read
    /// from FormUiStrings at that moment, and the same list instance is returned on every access.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> CurrenciesIncome { get; } =
    [
        Item("COP"), Item("USD"), Item("EUR"), Item("MXN"), Item("CLP"), Item("PEN"), Item("ARS"), Item("BRL"), Item("GBP"), Item("JPY")
    ];

    /// <summary>
    /// This list is a three-code subset of CurrenciesIncome, so a currency offered for income can
    /// be missing from the expense picker.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> CurrenciesExpense { get; } = [Item("COP"), Item("USD"), Item("EUR")];

    /// <summary>
    /// These use the same keys in the same order as CreateIncomeDestinations, with Ids 1–8
    /// following that order. Adding a destination means updating both lists. Note that "none" here
    /// is Id 8, not 0.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> IncomeDestinations { get; } =
    [
        Picker(1, "gastos"), Picker(2, "deudas"), Picker(3, "patrimonio"), Picker(4, "inversiones"),
        Picker(5, "metas"), Picker(6, "empresa"), Picker(7, "caja"), Picker(8, "none")
    ];

    /// <summary>
    /// This list lacks "daily", "quarterly" and "semiannual", which ExpenseFrequencies offers, so a
    /// recurrence cannot take those values from this picker.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> RecurrenceFrequencies { get; } =
        [Freq(1, "weekly"), Freq(2, "biweekly"), Freq(3, "monthly"), Freq(4, "annual")];

    public static IReadOnlyList<MobilePickerItem> ExpenseFrequencies { get; } =
        [Freq(1, "daily"), Freq(2, "weekly"), Freq(3, "biweekly"), Freq(4, "monthly"), Freq(5, "quarterly"), Freq(6, "semiannual"), Freq(7, "annual")];

    /// <summary>
    /// Four natures with Ids 1–4. Both "investment" here and "investment" in the classification
    /// lists use the same key string in different lists.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> ExpenseNatures { get; } =
        [Nature(1, "one_time"), Nature(2, "recurring"), Nature(3, "debt_installment"), Nature(4, "investment")];

    /// <summary>
    /// Same keys and order as CreateExpenseClassifications, with Ids 1–6.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> ExpenseClassifications { get; } =
        [Class(1, "necessary"), Class(2, "variable"), Class(3, "luxury"), Class(4, "investment"), Class(5, "wealth"), Class(6, "emergency")];

    /// <summary>
    /// Ordered from high to low, so "high" is Id 1. DebtPriorities runs from low to critical, so
    /// "high" is Id 3 there.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> PrioritiesMedium { get; } =
        [Priority(1, "high"), Priority(2, "medium"), Priority(3, "low")];

    /// <summary>
    /// Four debt states with Ids 1–4, labelled through FormUiStrings.DebtStatusLabel.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> DebtStatuses { get; } =
        [DebtStatus(1, "active"), DebtStatus(2, "paid"), DebtStatus(3, "overdue"), DebtStatus(4, "refinanced")];

    /// <summary>
    /// This list adds "critical" as Id 4, which PrioritiesMedium does not offer.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> DebtPriorities { get; } =
        [Priority(1, "low"), Priority(2, "medium"), Priority(3, "high"), Priority(4, "critical")];

    /// <summary>
    /// Only two recurrence states, "active" as Id 1 and "suspended" as Id 2.
    /// </summary>
    public static IReadOnlyList<MobilePickerItem> RecurrenceStatuses { get; } =
        [RecurrenceStatus(1, "active"), RecurrenceStatus(2, "suspended")];

    /// <summary>
    /// The None* entries are standalone placeholders with Id 0 and are not part of any list here.
    /// Each is created once and shared by every caller.
    /// </summary>
    public static MobilePickerItem NoneMethod { get; } = new MobilePickerItem { Id = 0, Name = FormUiStrings.NoneMethod };

    public static MobilePickerItem NoneOrigin { get; } = new MobilePickerItem { Id = 0, Name = FormUiStrings.NoneOrigin };

    /// <summary>
    /// NoneFunding is the only None* entry that sets Subtitle, to the key "none". The others leave
    /// it at its default.
    /// </summary>
    public static MobilePickerItem NoneFunding { get; } = new MobilePickerItem { Id = 0, Name = FormUiStrings.NoneFunding, Subtitle = "none" };

    public static MobilePickerItem NoneGoal { get; } = new MobilePickerItem { Id = 0, Name = FormUiStrings.NoGoalOptional };

    /// <summary>
    /// NoneProject takes its name from FormUiStrings.GeneralProject, not from a none-style string,
    /// but it still has Id 0.
    /// </summary>
    public static MobilePickerItem NoneProject { get; } = new MobilePickerItem { Id = 0, Name = FormUiStrings.GeneralProject };

    /// <summary>Habit time of day (dawn/morning/noon/afternoon/night/custom).</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateHabitTimeOfDay() =>
    [
        Choice("dawn", FormUiStrings.HabitTimeOfDayLabel("dawn"), "🌅", "sun", "#6D5DF6", "#EEE9FF"),
        Choice("morning", FormUiStrings.HabitTimeOfDayLabel("morning"), "🌞", "sun", "#6D5DF6", "#EEE9FF"),
        Choice("noon", FormUiStrings.HabitTimeOfDayLabel("noon"), "☀\uFE0F", "sun", "#6D5DF6", "#EEE9FF"),
        Choice("afternoon", FormUiStrings.HabitTimeOfDayLabel("afternoon"), "🌇", "sun", "#6D5DF6", "#EEE9FF"),
        Choice("night", FormUiStrings.HabitTimeOfDayLabel("night"), "🌙", "moon", "#6D5DF6", "#EEE9FF"),
        Choice("custom", FormUiStrings.HabitTimeOfDayLabel("custom"), "🕒", "clock", "#6D5DF6", "#EEE9FF")
    ];

    /// <summary>Habit frequency (every day / weekdays / weekend / custom).</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateHabitFrequency() =>
    [
        Choice("everyday", FormUiStrings.HabitFrequencyLabel("everyday"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("weekdays", FormUiStrings.HabitFrequencyLabel("weekdays"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("weekend", FormUiStrings.HabitFrequencyLabel("weekend"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("custom", FormUiStrings.HabitFrequencyLabel("custom"), null, "calendar", "#6D5DF6", "#EEE9FF")
    ];

    /// <summary>Custom-frequency weekday choices (1–7).</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateHabitWeekdays() =>
    [
        Choice("1", FormUiStrings.WeekdayLabel("1"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("2", FormUiStrings.WeekdayLabel("2"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("3", FormUiStrings.WeekdayLabel("3"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("4", FormUiStrings.WeekdayLabel("4"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("5", FormUiStrings.WeekdayLabel("5"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("6", FormUiStrings.WeekdayLabel("6"), null, "calendar", "#6D5DF6", "#EEE9FF"),
        Choice("7", FormUiStrings.WeekdayLabel("7"), null, "calendar", "#6D5DF6", "#EEE9FF")
    ];

    /// <summary>Habit priority (high/medium/low).</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateHabitPriority() =>
    [
        Choice("high", FormUiStrings.PriorityLabel("high"), "🔴", "alert-circle", "#EF4444", "#FEE2E2"),
        Choice("medium", FormUiStrings.PriorityLabel("medium"), "🟠", "minus", "#F59E0B", "#FEF3C7"),
        Choice("low", FormUiStrings.PriorityLabel("low"), "🟢", "check", "#16A34A", "#DCFCE7")
    ];

    /// <summary>Habit difficulty — easy ⭐ / medium ⭐⭐ / hard ⭐⭐⭐.</summary>
    public static IReadOnlyList<MobileVisualChoice> CreateHabitDifficulty() =>
    [
        Choice("easy", FormUiStrings.DifficultyLabel("easy"), "⭐", "star", "#6D5DF6", "#EEE9FF"),
        Choice("medium", FormUiStrings.DifficultyLabel("medium"), "⭐⭐", "star", "#6D5DF6", "#EEE9FF"),
        Choice("hard", FormUiStrings.DifficultyLabel("hard"), "⭐⭐⭐", "star", "#6D5DF6", "#EEE9FF")
    ];

    /// <summary>Icon swatches; each name serves as key, label and icon.</summary>
    public static IReadOnlyList<MobileVisualChoice> IconSwatches(params string[] names) =>
        names.Select(n => Choice(n, n, null, n, "#6D5DF6", "#EEE9FF")).ToList();

    /// <summary>Color swatches; each hex serves as key, label, color and tint.</summary>
    public static IReadOnlyList<MobileVisualChoice> ColorSwatches(params string[] hexes) =>
        hexes.Select(h => Choice(h, h, null, "circle", h, h)).ToList();
}
