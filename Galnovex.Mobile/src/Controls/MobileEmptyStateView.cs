/*
 * Shows an empty state as three centred labels (glyph, bold title, message) bound to the view's
 * own properties, inside a horizontally centred padded stack. The helper MobileControlText.Bound
 * is also used by the category card and stat tile. It builds a word-wrapped label whose text is
 * bound to a named property of a given source object and whose colour comes from a theme resource
 * key.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>Centred glyph, title and message shown when a list has nothing to show.</summary>
public sealed class MobileEmptyStateView : ContentView
{
    public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(MobileEmptyStateView));
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(MobileEmptyStateView));
    public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(MobileEmptyStateView));

    public string? Glyph { get => (string?)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public string? Message { get => (string?)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }

    public MobileEmptyStateView()
    {
        // The padding is 16 on the left and right and 24 on the top and bottom. The glyph is much
        // larger (32) than the title (16) and the message (13).
        Content = new VerticalStackLayout
        {
            Spacing = 6,
            Padding = new Thickness(16, 24),
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                MobileControlText.Bound(this, nameof(Glyph), 32, "GreenPrimary"),
                MobileControlText.Bound(this, nameof(Title), 16, "Ink", bold: true),
                MobileControlText.Bound(this, nameof(Message), 13, "InkMuted"),
            },
        };
    }
}

/// <summary>Centred labels bound to a control's own text properties.</summary>
internal static class MobileControlText
{
    /// <summary>A label showing <paramref name="source"/>.<paramref name="path"/> in a theme colour.</summary>
    public static Label Bound(BindableObject source, string path, double size, string colorKey, bool bold = false, bool center = true)
    {
        // WordWrap lets long text wrap onto more lines instead of being cut. The center flag only
        // changes horizontal text alignment, not the label's own layout position.
        var label = new Label
        {
            FontSize = size,
            FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None,
            HorizontalTextAlignment = center ? TextAlignment.Center : TextAlignment.Start,
            LineBreakMode = LineBreakMode.WordWrap,
        };
        // The binding names its source explicitly, so it reads the control's property whatever
        // BindingContext the label inherits. For example, path "Title" shows source.Title.
        label.SetBinding(Label.TextProperty, new Binding(path, source: source));
        // The text colour is looked up by resource key and follows later changes to that resource.
        label.SetDynamicResource(Label.TextColorProperty, colorKey);
        return label;
    }
}
