/*
 * Draws a circular progress indicator: a light grey full-circle track, then a coloured arc whose
 * sweep is Progress clamped to 0..1 times 360 degrees. Changing Progress or ColorHex invalidates
 * the view so the ring is redrawn.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ICanvas = Microsoft.Maui.Graphics.ICanvas;

namespace Galnovex.Mobile.Controls;

/// <summary>Circular progress ring.</summary>
public sealed class MobileRingProgress : GraphicsView, IDrawable
{
    public static readonly BindableProperty ProgressProperty =
        BindableProperty.Create(nameof(Progress), typeof(double), typeof(MobileRingProgress), 0d, propertyChanged: OnRedraw);

    public static readonly BindableProperty ColorHexProperty =
        BindableProperty.Create(nameof(ColorHex), typeof(string), typeof(MobileRingProgress), "#65BA9A", propertyChanged: OnRedraw);

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    public string ColorHex
    {
        get => (string)GetValue(ColorHexProperty);
        set => SetValue(ColorHexProperty, value);
    }

    public MobileRingProgress()
    {
        Drawable = this;
        HeightRequest = 56;
        WidthRequest = 56;
        BackgroundColor = Colors.Transparent;
        HorizontalOptions = LayoutOptions.Center;
        VerticalOptions = LayoutOptions.Center;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Shrinks the diameter by 8 so the 7-wide stroke stays inside the bounds; the default 56
        // by 56 size gives a 48-unit circle.
        var d = Math.Min(dirtyRect.Width, dirtyRect.Height) - 8f;
        var x = dirtyRect.Center.X - d / 2;
        var y = dirtyRect.Center.Y - d / 2;
        canvas.StrokeSize = 7;
        canvas.StrokeLineCap = LineCap.Round;
        canvas.StrokeColor = Color.FromArgb("#E8ECF2");
        canvas.DrawArc(x, y, d, d, 0, 360, false, false);
        var sweep = (float)(Math.Clamp(Progress, 0, 1) * 360);
        // Zero or negative progress leaves only the grey track visible.
        if (sweep <= 0)
        {
            return;
        }

        // A blank ColorHex, or one whose parsing throws, falls back to the default green.
        try
        {
            canvas.StrokeColor = Color.FromArgb(string.IsNullOrWhiteSpace(ColorHex) ? "#65BA9A" : ColorHex);
        }
        catch
        {
            canvas.StrokeColor = Color.FromArgb("#65BA9A");
        }

        // The arc starts at -90 degrees and ends at -90 plus sweep, so a Progress of 0.25 gives a
        // sweep of 90 and an end angle of 0.
        canvas.DrawArc(x, y, d, d, -90, -90 + sweep, false, false);
    }

    private static void OnRedraw(BindableObject b, object oldValue, object newValue) =>
        ((MobileRingProgress)b).Invalidate();
}
