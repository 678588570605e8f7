using Galnovex.Application.Localization;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Small helpers shared by the capital, goal and vault forms.</summary>
internal static class MobileFormHelpers
{
    public static readonly string[] Icons = ["wallet", "landmark", "shield", "target", "briefcase", "coins", "piggy-bank", "home", "car", "graduation-cap"];
    public static readonly string[] Colors = ["#6D5DF6", "#159A91", "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#EC4899", "#64748B"];

    /// <summary>A picker entry whose Subtitle holds the stored key.</summary>
    public static MobilePickerItem Pick(string key, string labelKey, string fallback) =>
        new() { Name = GalnovexLocale.T(labelKey, fallback), Subtitle = key };

    public static IReadOnlyList<MobilePickerItem> Priorities { get; } =
    [
        Pick("high", "form.priority.high", "Alta"),
        Pick("medium", "form.priority.medium", "Media"),
        Pick("low", "form.priority.low", "Baja"),
    ];

    /// <summary>The entry whose key (Subtitle) or name matches, else the first one.</summary>
    public static MobilePickerItem? Find(IReadOnlyList<MobilePickerItem> items, string? key) =>
        items.FirstOrDefault(i => string.Equals(i.Subtitle, key, StringComparison.OrdinalIgnoreCase)
                                  || string.Equals(i.Name, key, StringComparison.OrdinalIgnoreCase))
        ?? items.FirstOrDefault();

    public static decimal ParseAmount(string? text) =>
        MobileMoneyFormatter.TryParseAmount(text, out var value) ? value : 0m;

    /// <summary>Marks one choice selected (by key) and clears the others; returns the selected key.</summary>
    public static string? Select(IReadOnlyList<MobileVisualChoice> choices, string? key)
    {
        foreach (var choice in choices)
            choice.IsSelected = string.Equals(choice.Key, key, StringComparison.OrdinalIgnoreCase);
        return choices.FirstOrDefault(c => c.IsSelected)?.Key;
    }

    public static string Amount(decimal value) =>
        value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
}
