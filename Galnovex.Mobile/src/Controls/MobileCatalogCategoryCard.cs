/*
 * Builds a tappable category row from four grid columns: a 40×40 rounded bubble holding the glyph,
 * a stack of four labels, a host for optional trailing content, and a chevron. The text labels
 * read the card's own string properties through bindings created by MobileControlText.Bound.
 * Colour, expansion, chevron visibility and trailing content have no bindings of their own; their
 * property-changed callbacks write straight into the private child views. A tap recognizer on the
 * row raises Clicked, and the constructor paints the bubble once so it starts transparent.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>A category row: tinted glyph, title, subtitle, status and subcategory text, optional trailing view and chevron; raises <see cref="Clicked"/> on tap.</summary>
public sealed class MobileCatalogCategoryCard : ContentView
{
    public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(MobileCatalogCategoryCard));
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(MobileCatalogCategoryCard));
    public static readonly BindableProperty SubtitleProperty = BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(MobileCatalogCategoryCard));
    public static readonly BindableProperty StatusLabelProperty = BindableProperty.Create(nameof(StatusLabel), typeof(string), typeof(MobileCatalogCategoryCard));
    public static readonly BindableProperty SubcategoryMetaTextProperty = BindableProperty.Create(nameof(SubcategoryMetaText), typeof(string), typeof(MobileCatalogCategoryCard));
    /// <summary>
    /// Each change of Color repaints the bubble through PaintColor. Text that is null or does not
    /// parse leaves the bubble transparent rather than keeping the previous tint.
    /// </summary>
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(string), typeof(MobileCatalogCategoryCard), propertyChanged: (b, _, n) => ((MobileCatalogCategoryCard)b).PaintColor(n as string));
    /// <summary>
    /// When true, the chevron turns 90 degrees; any other value sets it back to 0. The callback
    /// runs only on a change, so the default false relies on the chevron being built with no
    /// rotation.
    /// </summary>
    public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(MobileCatalogCategoryCard), false, propertyChanged: (b, _, n) => ((MobileCatalogCategoryCard)b)._chevron.Rotation = n is true ? 90 : 0);
    /// <summary>
    /// The default is true, and the callback does not run for a default value. The chevron
    /// therefore starts visible only because a Label is visible by default.
    /// </summary>
    public static readonly BindableProperty IsChevronVisibleProperty = BindableProperty.Create(nameof(IsChevronVisible), typeof(bool), typeof(MobileCatalogCategoryCard), true, propertyChanged: (b, _, n) => ((MobileCatalogCategoryCard)b)._chevron.IsVisible = n is true);
    /// <summary>
    /// The new view goes into the host in column 2, and null empties that host. The value is not
    /// copied or wrapped.
    /// </summary>
    public static readonly BindableProperty TrailingContentProperty = BindableProperty.Create(nameof(TrailingContent), typeof(View), typeof(MobileCatalogCategoryCard), propertyChanged: (b, _, n) => ((MobileCatalogCategoryCard)b)._trailing.Content = n as View);

    /// <summary>
    /// The bubble's background is set only by PaintColor. Its own stroke is zero, so the only
    /// visible part is the tinted rounded square.
    /// </summary>
    private readonly Border _bubble = new() { WidthRequest = 40, HeightRequest = 40, StrokeThickness = 0, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 12 } };
    /// <summary>
    /// The text is fixed. Only the chevron's rotation, visibility and theme colour change after
    /// construction.
    /// </summary>
    private readonly Label _chevron = new() { Text = "›", FontSize = 22, VerticalOptions = LayoutOptions.Center };
    private readonly ContentView _trailing = new() { VerticalOptions = LayoutOptions.Center };

    public event EventHandler? Clicked;

    public string? Glyph { get => (string?)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public string? Subtitle { get => (string?)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }

    public string? StatusLabel { get => (string?)GetValue(StatusLabelProperty); set => SetValue(StatusLabelProperty, value); }

    public string? SubcategoryMetaText { get => (string?)GetValue(SubcategoryMetaTextProperty); set => SetValue(SubcategoryMetaTextProperty, value); }

    /// <summary>Accent colour as "#RRGGBB".</summary>
    public string? Color { get => (string?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

    public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

    public bool IsChevronVisible { get => (bool)GetValue(IsChevronVisibleProperty); set => SetValue(IsChevronVisibleProperty, value); }

    public View? TrailingContent { get => (View?)GetValue(TrailingContentProperty); set => SetValue(TrailingContentProperty, value); }

    public MobileCatalogCategoryCard()
    {
        // Bound centres text by default, so the glyph is centred in the bubble. The title and meta
        // labels below pass center: false to align at the start instead.
        var glyph = MobileControlText.Bound(this, nameof(Glyph), 18, "Ink");
        glyph.VerticalOptions = LayoutOptions.Center;
        _bubble.Content = glyph;
        // A dynamic resource is used so the chevron follows later changes to the "Gray400"
        // resource.
        _chevron.SetDynamicResource(Label.TextColorProperty, "Gray400");
        // The stack holds four labels in a fixed order: title, subtitle, status and meta text.
        // Each one is bound to the card property of the same name.
        var texts = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                MobileControlText.Bound(this, nameof(Title), 15, "Ink", bold: true, center: false),
                MobileControlText.Bound(this, nameof(Subtitle), 12, "InkMuted", center: false),
                MobileControlText.Bound(this, nameof(StatusLabel), 11, "GreenPrimary", center: false),
                MobileControlText.Bound(this, nameof(SubcategoryMetaText), 11, "InkMuted", center: false),
            },
        };
        // The four columns, in order, are auto for the bubble, star for the texts, auto for the
        // trailing view and auto for the chevron. The star column takes whatever width the other
        // three leave, so long titles wrap there.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitionCollection(new(GridLength.Auto), new(GridLength.Star), new(GridLength.Auto), new(GridLength.Auto)), ColumnSpacing = 10 };
        row.Add(_bubble, 0);
        row.Add(texts, 1);
        row.Add(_trailing, 2);
        row.Add(_chevron, 3);
        // The recognizer sits on the whole grid. A tap on it raises Clicked with the card itself
        // as sender and empty arguments.
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => Clicked?.Invoke(this, EventArgs.Empty);
        row.GestureRecognizers.Add(tap);
        Content = row;
        // Color defaults to null and its callback does not fire for a default, so this call is
        // what gives the bubble its initial transparent background.
        PaintColor(null);
    }

    /// <summary>
    /// The text is parsed with Color.TryParse, and success keeps the colour at 15% opacity. For
    /// example, "#22AA66" gives the same RGB at alpha 0.15.
    /// </summary>
    private void PaintColor(string? hex) =>
        _bubble.BackgroundColor = Microsoft.Maui.Graphics.Color.TryParse(hex, out var c) ? c.WithAlpha(0.15f) : Colors.Transparent;
}
