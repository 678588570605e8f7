/*
 * Draws a grouped bar chart that renders itself: for each column it draws three rounded bars for
 * income, costs and utility fractions side by side, with the column's label centred underneath.
 * Setting Columns invalidates the view, which leads the graphics system back to Draw. Draw splits
 * the available width equally between columns and shares one baseline and bar height scale across
 * all of them.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Galnovex.Mobile.Shared.Models;
using ICanvas = Microsoft.Maui.Graphics.ICanvas;

namespace Galnovex.Mobile.Controls;

/// <summary>Income / costs / profitability grouped bars with no axis numbers.</summary>
public sealed class MobileGroupedBarChart : GraphicsView, IDrawable
{
    /// <summary>
    /// Defaults to an empty array, so Draw exits early until data is bound; any change invalidates
    /// the view through OnRedraw.
    /// </summary>
    public static readonly BindableProperty ColumnsProperty =
        BindableProperty.Create(nameof(Columns), typeof(IReadOnlyList<MobileProjectChartColumn>), typeof(MobileGroupedBarChart),
            Array.Empty<MobileProjectChartColumn>(), propertyChanged: OnRedraw);

    public IReadOnlyList<MobileProjectChartColumn>? Columns
    {
        get => (IReadOnlyList<MobileProjectChartColumn>?)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public MobileGroupedBarChart()
    {
        // The control is its own drawable, so Invalidate re-runs this class's Draw.
        Drawable = this;
        HeightRequest = 168;
        BackgroundColor = Colors.Transparent;
        // Touches pass through to whatever lies beneath the chart.
        InputTransparent = true;
        HorizontalOptions = LayoutOptions.Fill;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        var cols = Columns ?? Array.Empty<MobileProjectChartColumn>();
        if (cols.Count == 0)
        {
            return;
        }

        canvas.SaveState();
        canvas.ClipRectangle(dirtyRect);
        var labelH = 18f;
        var chartTop = dirtyRect.Y + 4f;
        // Reserves an 18-unit label strip plus a 2-unit gap under the baseline; with a 168-high
        // rect, chartTop is 4, chartBottom 148 and chartH 144.
        var chartBottom = dirtyRect.Bottom - labelH - 2f;
        // Floors the bar area at 8 so very short views still get a positive height.
        var chartH = Math.Max(8f, chartBottom - chartTop);
        var colW = dirtyRect.Width / cols.Count;

        canvas.StrokeColor = Color.FromArgb("#E2E8F0");
        canvas.StrokeSize = 1;
        canvas.DrawLine(dirtyRect.Left, chartBottom, dirtyRect.Right, chartBottom);

        for (var i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            var x0 = dirtyRect.X + i * colW + 6;
            // Each column keeps 6 units of padding per side; for a 300-wide rect with 3 columns,
            // colW is 100, w is 88 and barW is (88 - 6) / 3, about 27.3.
            var w = Math.Max(12f, colW - 12);
            var innerGap = 3f;
            var barW = Math.Max(5f, (w - innerGap * 2) / 3f);
            var bottom = chartBottom;

            DrawBar(canvas, x0, bottom, barW, chartH, c.IncomeFraction, Color.FromArgb("#10B981"));
            DrawBar(canvas, x0 + barW + innerGap, bottom, barW, chartH, c.CostsFraction, Color.FromArgb("#EF4444"));
            DrawBar(canvas, x0 + (barW + innerGap) * 2f, bottom, barW, chartH, c.UtilityFraction, Color.FromArgb("#3B82F6"));

            canvas.FontColor = Color.FromArgb("#64748B");
            canvas.FontSize = 11;
            var cell = new RectF(dirtyRect.X + i * colW, chartBottom + 2f, colW, labelH);
            canvas.DrawString(c.Label ?? "", cell.X, cell.Y, cell.Width, cell.Height, HorizontalAlignment.Center, VerticalAlignment.Top, TextFlow.ClipBounds, 0f);
        }

        canvas.RestoreState();
    }

    private static void DrawBar(ICanvas canvas, float x, float bottom, float width, float chartH, double fraction, Color color)
    {
        // Fractions are clamped to 0..1 and scaled to chartH minus 4, with a 4-unit minimum so
        // zero values still show a stub; with chartH 144, a fraction of 0.5 gives 70.
        var h = Math.Max(4f, (float)(Math.Clamp(fraction, 0, 1) * (chartH - 4f)));
        canvas.FillColor = color;
        canvas.FillRoundedRectangle(x, bottom - h, width, h, 3);
    }

    private static void OnRedraw(BindableObject b, object oldValue, object newValue) =>
        ((MobileGroupedBarChart)b).Invalidate();
}
