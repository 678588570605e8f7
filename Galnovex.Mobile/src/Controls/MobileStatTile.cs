/*
 * Shows a caption and a bold value, both bound to the tile's own Label and Value properties,
 * inside a Border whose look comes from the "MobileCard" style resource.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>A small card with a caption and a bold value.</summary>
public sealed class MobileStatTile : ContentView
{
    public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(MobileStatTile));
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(MobileStatTile));

    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

    public string? Value { get => (string?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

    public MobileStatTile()
    {
        var card = new Border
        {
            Content = new VerticalStackLayout
            {
                Spacing = 2,
                Children =
                {
                    MobileControlText.Bound(this, nameof(Label), 12, "InkMuted", center: false),
                    MobileControlText.Bound(this, nameof(Value), 18, "Ink", bold: true, center: false),
                },
            },
        };
        // The style is looked up by resource key, so the card follows later changes to the
        // "MobileCard" resource.
        card.SetDynamicResource(StyleProperty, "MobileCard");
        Content = card;
    }
}
