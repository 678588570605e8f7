/*
 * Maps an icon name to a one-character glyph string so that names from one icon naming scheme can
 * be shown with a glyph font. GlyphFor trims and lowercases the name, then looks it up in a fixed
 * switch. Blank input and any name not listed both yield Unknown, so callers always get a non-null
 * glyph.
 */
namespace Galnovex.UI.Icons;

/// <summary>
/// Lucide → Fluent glyph fallback table.
///
/// Every entry maps to an idiomatic Segoe Fluent Icons equivalent chosen by semantic
/// meaning (not a near-identical shape).
/// </summary>
public static class GalnovexLucideGlyphs
{
    /// <summary>Fallback for unmapped or missing icon names.</summary>
    public const string Unknown = "\uEA3A";

    /// <summary>
    /// Returns the glyph for a kebab-case icon name. Several names share one glyph: bar-chart-2,
    /// bar-chart-3 and chart-no-axes-column all return the same value, and circle and none return
    /// the same value as Unknown.
    /// </summary>
    public static string GlyphFor(string? icon)
    {
        // Null, empty and whitespace-only names return here, before Trim, so Trim is never called
        // on null.
        if (string.IsNullOrWhiteSpace(icon)) return Unknown;
        // Normalizing makes matching ignore case and surrounding spaces, so " Home " becomes
        // "home" and hits the home arm. Inner spacing is kept, so "trash 2" does not match
        // trash-2.
        var normalized = icon.Trim().ToLowerInvariant();

        // The discard arm catches every name not listed, including near misses such as "bar-chart"
        // or "dashboard", and returns Unknown rather than throwing. Supporting a new icon means
        // adding an arm here.
        return normalized switch
        {
            "layout-dashboard" => "\uF246",
            "trending-up" => "\uE9D2",
            "wallet" => "\uE8C7",
            "credit-card" => "\uEF40",
            "coins" => "\uE81D",
            "pie-chart" => "\uE9D9",
            "landmark" => "\uE825",
            "home" => "\uE80F",
            "layers" => "\uE81C",
            "folder" => "\uE8B7",
            "target" => "\uE7B5",
            "check-circle" => "\uE73E",
            "book-open" => "\uE8A5",
            "folder-kanban" => "\uE7C4",
            "scale" => "\uE9E2",
            "bar-chart-3" => "\uE9E9",
            "bar-chart-2" => "\uE9E9",
            "activity" => "\uE9E1",
            "sparkles" => "\uE734",
            "settings" => "\uE713",
            "help" => "\uE897",
            "shield" => "\uE72E",
            "briefcase" => "\uE821",
            "building-2" => "\uE7F4",
            "piggy-bank" => "\uE8D0",
            "bank" => "\uE825",
            "gem" => "\uE735",
            "car" => "\uE7BF",
            "laptop" => "\uE7F8",
            "plane" => "\uE709",
            "graduation-cap" => "\uE7BE",
            "heart" => "\uEB52",
            "calendar" => "\uE787",
            "user" => "\uE77B",
            "percent" => "\uE94E",
            "zap" => "\uE945",
            "gift" => "\uE8A7",
            "inbox" => "\uE715",
            "alert-circle" => "\uE7BA",
            "alert-triangle" => "\uE7BA",
            "info" => "\uE946",
            "archive" => "\uE7B8",
            "box" => "\uE7B8",
            "circle" => "\uEA3A",
            "play-circle" => "\uE768",
            "pause-circle" => "\uE769",
            "x-circle" => "\uEA39",
            "package-check" => "\uE7B8",
            "none" => "\uEA3A",
            "star" => "\uEB51",
            "trophy" => "\uE735",
            "flame" => "\uE9D9",
            "lightbulb" => "\uE826",
            "clock" => "\uE121",
            "lock" => "\uE72E",
            "cloud" => "\uE753",
            "hard-drive" => "\uE7F8",
            "server" => "\uE968",
            "smartphone" => "\uE8EA",
            "monitor" => "\uE7F4",
            "search" => "\uE721",
            "bell" => "\uE7E7",
            "plus" => "\uE710",
            "x" => "\uE711",
            "check" => "\uE73E",
            "pencil" => "\uE70F",
            "pen-line" => "\uE70F",
            "trash-2" => "\uE74D",
            "download" => "\uE896",
            "upload" => "\uE898",
            "filter" => "\uE71C",
            "copy" => "\uE8C8",
            "printer" => "\uE749",
            "share" => "\uE72D",
            "sliders" => "\uE90F",
            "file-text" => "\uE8A5",
            "refresh-cw" => "\uE72C",
            "paperclip" => "\uE723",
            "chevron-down" => "\uE70D",
            "chevron-left" => "\uE76B",
            "chevron-right" => "\uE76C",
            "arrow-right" => "\uE72A",
            "arrow-up-right" => "\uE8AD",
            "menu" => "\uE700",
            "panel-left" => "\uE8A0",
            "log-out" => "\uE7E8",
            "more-horizontal" => "\uE712",
            "more-vertical" => "\uE712",
            "sun" => "\uE706",
            "moon" => "\uE708",
            "loader" => "\uE712",
            "chart-no-axes-column" => "\uE9E9",
            _ => Unknown,
        };
    }
}
