/*
 * Draws a rounded, bordered chip with one bold label. Changing IsSelected, Text or TextSelector
 * calls Paint, which recomputes the label text and all three colours from the current state, so
 * the order in which these are set does not matter. Tag only stores a value for the chip's users
 * and has no effect on how it looks.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>A rounded filter chip; filled green when selected.</summary>
public sealed class MobileFilterChip : ContentView
{
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MobileFilterChip), false, propertyChanged: (b, _, _) => ((MobileFilterChip)b).Paint());
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MobileFilterChip), propertyChanged: (b, _, _) => ((MobileFilterChip)b).Paint());
    public static readonly BindableProperty TextSelectorProperty = BindableProperty.Create(nameof(TextSelector), typeof(string), typeof(MobileFilterChip), propertyChanged: (b, _, _) => ((MobileFilterChip)b).Paint());
    /// <summary>
    /// There is no change callback, because Tag has no effect on what is drawn.
    /// </summary>
    public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(object), typeof(MobileFilterChip));

    private readonly Border _chip;
    private readonly Label _label = new() { FontSize = 13, FontAttributes = FontAttributes.Bold };

    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    /// <summary>Short text shown when <see cref="Text"/> is empty.</summary>
    public string? TextSelector { get => (string?)GetValue(TextSelectorProperty); set => SetValue(TextSelectorProperty, value); }

    /// <summary>The value the chip stands for.</summary>
    public object? Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }

    public MobileFilterChip()
    {
        // The Border is built in the constructor rather than a field initializer because it needs
        // _label as its content.
        _chip = new Border { Padding = new Thickness(14, 8), StrokeThickness = 1, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 16 }, Content = _label };
        Content = _chip;
        // The first paint applies the unselected look for the default values. If Text and
        // TextSelector are both null, the label text is null.
        Paint();
    }

    private void Paint()
    {
        // Null, empty or whitespace Text falls back to TextSelector. For example, Text " " with
        // TextSelector "All" shows "All".
        _label.Text = string.IsNullOrWhiteSpace(Text) ? TextSelector : Text;
        // When selected, the fill and stroke are both "GreenPrimary" and the text is "White". When
        // not selected, the fill is "White", the stroke is "Gray200" and the text is "Ink".
        _chip.SetDynamicResource(Border.BackgroundColorProperty, IsSelected ? "GreenPrimary" : "White");
        _chip.SetDynamicResource(Border.StrokeProperty, IsSelected ? "GreenPrimary" : "Gray200");
        _label.SetDynamicResource(Label.TextColorProperty, IsSelected ? "White" : "Ink");
    }
}
