/*
 * Draws Values as one polyline in a GraphicsView that serves as its own drawable. Assigning Values
 * or Stroke invalidates the view, and the platform then calls Draw with the current bounds.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>Sparkline: draws <see cref="Values"/> as one polyline in <see cref="Stroke"/>.</summary>
public sealed class MobileLineChart : GraphicsView, IDrawable
{
    public static readonly BindableProperty ValuesProperty = BindableProperty.Create(
        nameof(Values), typeof(IReadOnlyList<double>), typeof(MobileLineChart), null,
        propertyChanged: (b, _, _) => ((MobileLineChart)b).Invalidate());

    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(
        nameof(Stroke), typeof(Color), typeof(MobileLineChart), Colors.Teal,
        propertyChanged: (b, _, _) => ((MobileLineChart)b).Invalidate());

    public MobileLineChart() => Drawable = this;

    public IReadOnlyList<double>? Values
    {
        get => (IReadOnlyList<double>?)GetValue(ValuesProperty);
        set => SetValue(ValuesProperty, value);
    }

    public Color Stroke
    {
        get => (Color)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    /// <inheritdoc />
    public void Draw(ICanvas canvas, RectF rect)
    {
        var values = Values;
        // A null list or one with fewer than two points draws nothing.
        if (values is not { Count: > 1 })
            return;
        // The span is floored at 1e-9 so equal values do not divide by zero. In that case every
        // point maps to the bottom edge.
        double min = values.Min(), span = Math.Max(values.Max() - min, 1e-9);
        var path = new PathF();
        for (var i = 0; i < values.Count; i++)
        {
            // Points are spaced evenly across the width. For example, 3 values on a width of 100
            // fall at Left + 0, 50 and 100.
            var x = rect.Left + rect.Width * i / (values.Count - 1);
            // The y axis is flipped, so the minimum sits on the bottom edge and the maximum on the
            // top.
            var y = rect.Bottom - (float)((values[i] - min) / span) * rect.Height;
            if (i == 0) path.MoveTo(x, y); else path.LineTo(x, y);
        }
        canvas.StrokeColor = Stroke;
        canvas.StrokeSize = 2;
        canvas.DrawPath(path);
    }
}
