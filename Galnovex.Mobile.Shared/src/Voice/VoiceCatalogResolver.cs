/*
 * Picks the catalog entry (income source, expense category with subcategory, or debt) whose text
 * scores best against a spoken hint via VoiceTextMatcher.Score. Each method has a minimum score
 * and a fixed fallback when nothing qualifies. Each sorts by descending score and takes the first
 * item at or above its threshold, so the result is the top scorer if it passes. Stable sorting
 * keeps list order on ties.
 */
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>Mapea hints de voz a catálogos reales; sin IA.</summary>
public static class VoiceCatalogResolver
{
    /// <summary>
    /// An empty list gives null, and a blank hint gives the first source. The threshold is 40; when
    /// the best score falls short, the first source is returned rather than null.
    /// </summary>
    public static MobilePickerItem? MatchIncomeSource(
        IReadOnlyList<MobilePickerItem> sources,
        string? hint)
    {
        if (sources.Count == 0)
            return null;
        if (string.IsNullOrWhiteSpace(hint))
            return sources[0];

        return sources
            .OrderByDescending(s => VoiceTextMatcher.Score(s.Name, hint))
            .FirstOrDefault(s => VoiceTextMatcher.Score(s.Name, hint) >= 40)
            ?? sources[0];
    }

    /// <summary>
    /// Category and subcategory are matched with the same hint against name plus slug, at threshold
    /// 35. An empty category list gives (null, null).
    /// </summary>
    public static (Application.ReadModels.ExpenseCategoryCardRow? Category, Application.ReadModels.ExpenseSubcategoryRow? Subcategory) MatchExpenseCategory(
        IReadOnlyList<Application.ReadModels.ExpenseCategoryCardRow> categories,
        string? hint)
    {
        if (categories.Count == 0)
            return (null, null);

        Application.ReadModels.ExpenseCategoryCardRow? category = null;
        if (!string.IsNullOrWhiteSpace(hint))
        {
            category = categories
                .OrderByDescending(c => VoiceTextMatcher.Score(c.Name + " " + c.Slug, hint))
                .FirstOrDefault(c => VoiceTextMatcher.Score(c.Name + " " + c.Slug, hint) >= 35);
        }

        // Without a match, a category whose normalized name or slug contains «otros» is preferred,
        // then the first one, so category is never null past here.
        category ??= categories.FirstOrDefault(c =>
                         VoiceTextMatcher.Normalize(c.Name).Contains("otros", StringComparison.Ordinal) ||
                         VoiceTextMatcher.Normalize(c.Slug).Contains("otros", StringComparison.Ordinal))
                     ?? categories[0];

        // Only subcategories whose status key is «active» (any case) are candidates, ordered by
        // SortOrder.
        var subs = category.Subcategories
            .Where(s => s.StatusKey.Equals("active", StringComparison.OrdinalIgnoreCase))
            .OrderBy(s => s.SortOrder)
            .ToList();

        // The default is the lowest-SortOrder active subcategory, or null if there is none; a hint
        // match scoring 35 or more replaces it.
        var subcategory = subs.FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(hint))
        {
            subcategory = subs
                              .OrderByDescending(s => VoiceTextMatcher.Score(s.Name + " " + s.Slug, hint))
                              .FirstOrDefault(s => VoiceTextMatcher.Score(s.Name + " " + s.Slug, hint) >= 35)
                          ?? subcategory;
        }

        return (category, subcategory);
    }

    /// <summary>
    /// Works like the income source match but with threshold 35.
    /// </summary>
    public static MobilePickerItem? MatchDebt(
        IReadOnlyList<MobilePickerItem> debts,
        string? hint)
    {
        if (debts.Count == 0)
            return null;
        if (string.IsNullOrWhiteSpace(hint))
            return debts[0];

        return debts
            .OrderByDescending(d => VoiceTextMatcher.Score(d.Name, hint))
            .FirstOrDefault(d => VoiceTextMatcher.Score(d.Name, hint) >= 35)
            ?? debts[0];
    }
}
