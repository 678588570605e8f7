/*
 * Draws stroke icons onto a MAUI GraphicsView from shape parts that a catalog returns for an icon
 * name, laid out in a 24-unit square box. The view's Draw clips to its rect and passes the rect to
 * MobileLucideDrawing. That class scales and centres the box, sets round stroke styling and draws
 * each part. Path parts go through MobileLucidePathParser, which tokenizes SVG-style path data and
 * replays it onto a PathF, approximating elliptical arcs with cubic Béziers. Changing a bindable
 * property invalidates the view, and changing Size also pins the view's width and height.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Controls;

internal static class MobileLucidePathParser
{
    /// <summary>
    /// Keeps a current command, a current point and the start of the current subpath. Number tokens
    /// after a command reuse that command until a letter appears. Empty or whitespace input returns
    /// an empty path.
    /// </summary>
    public static PathF Parse(string data)
    {
        var path = new PathF();
        if (string.IsNullOrWhiteSpace(data)) return path;

        var tokens = Tokenize(data);
        var index = 0;
        var command = 'M';
        double currentX = 0, currentY = 0, startX = 0, startY = 0;

        while (index < tokens.Count)
        {
            // Only a letter token changes the command, so trailing numbers repeat the previous
            // one.
            if (char.IsLetter(tokens[index][0])) command = tokens[index++][0];

            switch (command)
            {
                case 'M':
                    // Switching to L makes extra pairs after a moveto become lines, so "M1 2 3 4"
                    // moves to (1,2) and then draws a line to (3,4). The start point is recorded
                    // for Z.
                    currentX = Read(ref index, tokens); currentY = Read(ref index, tokens); path.MoveTo((float)currentX, (float)currentY); startX = currentX; startY = currentY; command = 'L';
                    break;
                case 'm':
                    // Offsets are taken from the current point, so after "z" a following "m 2 0"
                    // lands 2 units right of the last subpath start.
                    currentX += Read(ref index, tokens); currentY += Read(ref index, tokens); path.MoveTo((float)currentX, (float)currentY); startX = currentX; startY = currentY; command = 'l';
                    break;
                case 'L':
                    // Consumes coordinate pairs until the next letter. Read yields 0 at the end or
                    // at a letter, so a missing y becomes 0.
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0])) { currentX = Read(ref index, tokens); currentY = Read(ref index, tokens); path.LineTo((float)currentX, (float)currentY); }
                    break;
                case 'l':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0])) { currentX += Read(ref index, tokens); currentY += Read(ref index, tokens); path.LineTo((float)currentX, (float)currentY); }
                    break;
                case 'H':
                    // A horizontal line changes only x and keeps currentY.
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0])) { currentX = Read(ref index, tokens); path.LineTo((float)currentX, (float)currentY); }
                    break;
                case 'h':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0])) { currentX += Read(ref index, tokens); path.LineTo((float)currentX, (float)currentY); }
                    break;
                case 'V':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0])) { currentY = Read(ref index, tokens); path.LineTo((float)currentX, (float)currentY); }
                    break;
                case 'v':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0])) { currentY += Read(ref index, tokens); path.LineTo((float)currentX, (float)currentY); }
                    break;
                case 'C':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0]))
                    {
                        // Control points go straight to CurveTo, and only the endpoint becomes the
                        // current point.
                        var c1x = Read(ref index, tokens); var c1y = Read(ref index, tokens); var c2x = Read(ref index, tokens); var c2y = Read(ref index, tokens);
                        currentX = Read(ref index, tokens); currentY = Read(ref index, tokens);
                        path.CurveTo((float)c1x, (float)c1y, (float)c2x, (float)c2y, (float)currentX, (float)currentY);
                    }
                    break;
                case 'c':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0]))
                    {
                        // All three points are offsets from the point where the segment starts,
                        // which is why the control points are computed before currentX and
                        // currentY advance. From (10,10), "c 1 0 2 0 3 0" gives controls (11,10)
                        // and (12,10) and ends at (13,10).
                        var c1x = currentX + Read(ref index, tokens); var c1y = currentY + Read(ref index, tokens); var c2x = currentX + Read(ref index, tokens); var c2y = currentY + Read(ref index, tokens);
                        currentX += Read(ref index, tokens); currentY += Read(ref index, tokens);
                        path.CurveTo((float)c1x, (float)c1y, (float)c2x, (float)c2y, (float)currentX, (float)currentY);
                    }
                    break;
                case 'A':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0]))
                    {
                        // Flags are read as numbers, and any nonzero value counts as true.
                        var rx = Read(ref index, tokens); var ry = Read(ref index, tokens); var rotation = Read(ref index, tokens); var large = Read(ref index, tokens) != 0; var sweep = Read(ref index, tokens) != 0;
                        var x = Read(ref index, tokens); var y = Read(ref index, tokens);
                        AddSvgArc(path, currentX, currentY, rx, ry, rotation, large, sweep, x, y);
                        currentX = x; currentY = y;
                    }
                    break;
                case 'a':
                    while (index < tokens.Count && !char.IsLetter(tokens[index][0]))
                    {
                        var rx = Read(ref index, tokens); var ry = Read(ref index, tokens); var rotation = Read(ref index, tokens); var large = Read(ref index, tokens) != 0; var sweep = Read(ref index, tokens) != 0;
                        // Only the endpoint is relative; the radii and rotation stay absolute.
                        var x = currentX + Read(ref index, tokens); var y = currentY + Read(ref index, tokens);
                        AddSvgArc(path, currentX, currentY, rx, ry, rotation, large, sweep, x, y);
                        currentX = x; currentY = y;
                    }
                    break;
                case 'Z':
                case 'z':
                    path.Close();
                    // Closing returns the current point to the subpath start, so later relative
                    // commands measure from there.
                    currentX = startX; currentY = startY;
                    break;
                default:
                    // For any other command letter, one numeric token is skipped per pass so the
                    // loop keeps advancing; those numbers are discarded.
                    if (index < tokens.Count && !char.IsLetter(tokens[index][0])) index++;
                    break;
            }
        }
        return path;
    }

    /// <summary>
    /// Converts the endpoint form of an arc (two points, radii, rotation, flags) into a centre, a
    /// start angle and a sweep. It then emits cubic curves from the current point to (x2,y2).
    /// </summary>
    private static void AddSvgArc(PathF path, double x1, double y1, double rx, double ry, double phiDeg, bool largeArc, bool sweep, double x2, double y2)
    {
        // Coincident endpoints produce no segment at all.
        if (Math.Abs(x1 - x2) < 0.0001 && Math.Abs(y1 - y2) < 0.0001) return;
        rx = Math.Abs(rx);
        ry = Math.Abs(ry);
        // A near-zero radius degrades to a straight line.
        if (rx < 0.0001 || ry < 0.0001) { path.LineTo((float)x2, (float)y2); return; }

        var phi = phiDeg * Math.PI / 180.0;
        var cosPhi = Math.Cos(phi);
        var sinPhi = Math.Sin(phi);
        var dx = (x1 - x2) / 2.0;
        var dy = (y1 - y2) / 2.0;
        // Rotates the half-chord into the ellipse's axis frame.
        var x1p = cosPhi * dx + sinPhi * dy;
        var y1p = -sinPhi * dx + cosPhi * dy;

        // lambda > 1 means the radii are too small to reach both endpoints, so they are scaled up
        // until they just fit. With rx=ry=1 from (0,0) to (4,0): x1p=-2, lambda=4, the radii
        // become 2, the numerator is 0 and the centre is the midpoint (2,0).
        var lambda = (x1p * x1p) / (rx * rx) + (y1p * y1p) / (ry * ry);
        if (lambda > 1)
        {
            var scale = Math.Sqrt(lambda);
            rx *= scale;
            ry *= scale;
        }

        var rx2 = rx * rx;
        var ry2 = ry * ry;
        var x1p2 = x1p * x1p;
        var y1p2 = y1p * y1p;
        // Max(0, …) absorbs small negative rounding left after the radii are rescaled.
        var numerator = Math.Max(0, (rx2 * ry2) - (rx2 * y1p2) - (ry2 * x1p2));
        var denominator = (rx2 * y1p2) + (ry2 * x1p2);
        var factor = denominator <= 0 ? 0 : Math.Sqrt(numerator / denominator);
        // Two centres satisfy the radii, and the sign picks the one that matches the large-arc and
        // sweep flags.
        if (largeArc == sweep) factor = -factor;

        var cxp = factor * (rx * y1p) / ry;
        var cyp = factor * -(ry * x1p) / rx;
        var cx = cosPhi * cxp - sinPhi * cyp + (x1 + x2) / 2.0;
        var cy = sinPhi * cxp + cosPhi * cyp + (y1 + y2) / 2.0;

        var theta1 = VectorAngle(1, 0, (x1p - cxp) / rx, (y1p - cyp) / ry);
        var delta = VectorAngle((x1p - cxp) / rx, (y1p - cyp) / ry, (-x1p - cxp) / rx, (-y1p - cyp) / ry);
        // Forces the sweep direction to match the flag: positive when sweep is set, negative
        // otherwise.
        if (!sweep && delta > 0) delta -= Math.PI * 2;
        else if (sweep && delta < 0) delta += Math.PI * 2;

        // Splits the arc into pieces of at most 90 degrees. A sweep of π gives 2 pieces, and k =
        // 4/3·tan(π/8) ≈ 0.552.
        var segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(delta) / (Math.PI / 2)));
        var segmentDelta = delta / segments;
        var k = (4.0 / 3.0) * Math.Tan(segmentDelta / 4.0);
        var angle = theta1;

        for (var i = 0; i < segments; i++)
        {
            var nextAngle = angle + segmentDelta;
            var p1 = EllipsePoint(cx, cy, rx, ry, cosPhi, sinPhi, angle);
            var p2 = EllipsePoint(cx, cy, rx, ry, cosPhi, sinPhi, nextAngle);
            var d1 = EllipseDerivative(rx, ry, cosPhi, sinPhi, angle);
            var d2 = EllipseDerivative(rx, ry, cosPhi, sinPhi, nextAngle);
            // Each control point is an endpoint pushed along its tangent by k.
            path.CurveTo(
                (float)(p1.X + k * d1.X), (float)(p1.Y + k * d1.Y),
                (float)(p2.X - k * d2.X), (float)(p2.Y - k * d2.Y),
                (float)p2.X, (float)p2.Y);
            angle = nextAngle;
        }
    }

    /// <summary>
    /// Returns the point at parametric angle theta on the ellipse, rotated by phi and translated to
    /// the centre.
    /// </summary>
    private static (double X, double Y) EllipsePoint(double cx, double cy, double rx, double ry, double cosPhi, double sinPhi, double theta)
    {
        var ex = rx * Math.Cos(theta);
        var ey = ry * Math.Sin(theta);
        return (cx + cosPhi * ex - sinPhi * ey, cy + sinPhi * ex + cosPhi * ey);
    }

    /// <summary>
    /// Returns the tangent with respect to theta, rotated by phi but not translated, because it is
    /// a direction.
    /// </summary>
    private static (double X, double Y) EllipseDerivative(double rx, double ry, double cosPhi, double sinPhi, double theta)
    {
        var dx = -rx * Math.Sin(theta);
        var dy = ry * Math.Cos(theta);
        return (cosPhi * dx - sinPhi * dy, sinPhi * dx + cosPhi * dy);
    }

    /// <summary>
    /// Returns the signed angle from u to v, with the sign taken from the cross product.
    /// Zero-length vectors give 0, and the clamp keeps rounding inside Acos's domain.
    /// </summary>
    private static double VectorAngle(double ux, double uy, double vx, double vy)
    {
        var dot = ux * vx + uy * vy;
        var lengths = Math.Sqrt((ux * ux + uy * uy) * (vx * vx + vy * vy));
        if (lengths < 1e-12) return 0;
        var angle = Math.Acos(Math.Clamp(dot / lengths, -1, 1));
        return ux * vy - uy * vx < 0 ? -angle : angle;
    }

    /// <summary>
    /// Does not advance at the end or at a letter, returning 0. A numeric token that fails to parse
    /// is still consumed and yields 0.
    /// </summary>
    private static double Read(ref int i, IReadOnlyList<string> tokens)
    {
        if (i >= tokens.Count || char.IsLetter(tokens[i][0])) return 0;

        return double.TryParse(tokens[i++], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;
    }

    /// <summary>
    /// Letters become their own tokens, and spaces and commas separate numbers. A '-' starts a new
    /// number, so "1-2" gives "1" and "-2". A second '.' also starts one, so "0.5.5" gives "0.5"
    /// and ".5".
    /// </summary>
    private static List<string> Tokenize(string data)
    {
        var list = new List<string>();
        var current = "";
        foreach (var c in data)
        {
            if (char.IsLetter(c)) { Flush(list, ref current); list.Add(c.ToString()); continue; }
            if (c == ' ' || c == ',') { Flush(list, ref current); continue; }
            if (c == '-') { Flush(list, ref current); current = "-"; continue; }
            if (c == '.' && current.Contains('.')) { Flush(list, ref current); current = "."; continue; }
            current += c;
        }
        Flush(list, ref current);
        return list;
    }

    private static void Flush(List<string> list, ref string current)
    {
        // Empty text and a lone "-" are dropped.
        if (current.Length > 0 && current != "-") list.Add(current);
        current = "";
    }
}

internal static class MobileLucideDrawing
{
    public static void Draw(ICanvas canvas, RectF rect, string iconName, Color stroke, float strokeWidth = 1.75f)
    {
        // Fits the 24-unit box into the shorter side. For a 40×30 rect the scale is 1.25, and the
        // translation puts box point (12,12) at the rect centre.
        var scale = Math.Min(rect.Width, rect.Height) / 24f;
        if (scale <= 0) return;
        canvas.SaveState();
        canvas.Translate(rect.Center.X - 12f * scale, rect.Center.Y - 12f * scale);
        canvas.Scale(scale, scale);
        canvas.StrokeColor = stroke;
        // Divides by the scale so the stroke keeps strokeWidth on screen after scaling; 1.75 at a
        // scale of 1.25 becomes 1.4 units.
        canvas.StrokeSize = strokeWidth / scale;
        canvas.StrokeLineCap = LineCap.Round;
        canvas.StrokeLineJoin = LineJoin.Round;
        canvas.FillColor = Colors.Transparent;

        try
        {
            foreach (var part in Galnovex.Mobile.Shared.Icons.MobileLucideCatalog.PartsFor(iconName))
            {
                switch (part.Kind)
                {
                    case Galnovex.Mobile.Shared.Icons.MobileLucidePartKind.Path:
                        canvas.DrawPath(MobileLucidePathParser.Parse(part.Data));
                        break;
                    case Galnovex.Mobile.Shared.Icons.MobileLucidePartKind.Circle:
                        canvas.DrawCircle((float)part.X, (float)part.Y, (float)part.R);
                        break;
                    case Galnovex.Mobile.Shared.Icons.MobileLucidePartKind.Rect:
                        // Rect parts draw with corner radius Rx.
                        canvas.DrawRoundedRectangle((float)part.X, (float)part.Y, (float)part.W, (float)part.H, (float)part.Rx);
                        break;
                    case Galnovex.Mobile.Shared.Icons.MobileLucidePartKind.Line:
                        canvas.DrawLine((float)part.X, (float)part.Y, (float)part.X2, (float)part.Y2);
                        break;
                }
            }
        }
        catch
        {
            // On any exception a circle of radius 8 is drawn in the middle of the box. Parts
            // already drawn stay, and the state is restored either way.
            canvas.DrawCircle(12f, 12f, 8f);
        }

        canvas.RestoreState();
    }
}

/// <summary>
/// A GraphicsView that acts as its own drawable, so the bindable properties feed its own Draw.
/// </summary>
public sealed class MobileLucideIcon : GraphicsView, IDrawable
{
    public static readonly BindableProperty IconProperty = BindableProperty.Create(
        nameof(Icon), typeof(string), typeof(MobileLucideIcon), null, propertyChanged: OnRedraw);

    public static readonly BindableProperty SizeProperty = BindableProperty.Create(
        nameof(Size), typeof(double), typeof(MobileLucideIcon), 20d, propertyChanged: OnSizeChanged);

    public static readonly BindableProperty ColorProperty = BindableProperty.Create(
        nameof(Color), typeof(Color), typeof(MobileLucideIcon), Color.FromArgb("#64748B"), propertyChanged: OnRedraw);

    public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(
        nameof(StrokeWidth), typeof(float), typeof(MobileLucideIcon), 1.75f, propertyChanged: OnRedraw);

    public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }

    public MobileLucideIcon()
    {
        // Without this the view has nothing to draw.
        Drawable = this;
        BackgroundColor = Colors.Transparent;
        // Touches pass through the icon to whatever lies beneath it.
        InputTransparent = true;
        HorizontalOptions = LayoutOptions.Center;
        VerticalOptions = LayoutOptions.Center;
        // Applies the size here because the Size change callback does not run for the default
        // value.
        ApplySize(Size);
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Clip to the view bounds first — nested GraphicsViews otherwise paint
        // outside their 20dp allocation and "spill" over neighbouring controls.
        canvas.SaveState();
        canvas.ClipRectangle(dirtyRect);
        // The clip rect is also the layout rect, so the icon is centred in it.
        MobileLucideDrawing.Draw(canvas, dirtyRect, Icon, Color, StrokeWidth);
        canvas.RestoreState();
    }

    private static void OnRedraw(BindableObject bindable, object? oldValue, object? newValue)
    {
        // Any change to Icon, Color or StrokeWidth repaints the view.
        if (bindable is MobileLucideIcon v) v.Invalidate();
    }

    private static void OnSizeChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is not MobileLucideIcon v) return;
        v.ApplySize(v.Size);
        v.Invalidate();
    }

    private void ApplySize(double size)
    {
        // Setting the requested, minimum and maximum sizes to the same value stops layout from
        // stretching or shrinking the view.
        WidthRequest = MinimumWidthRequest = MaximumWidthRequest = size;
        HeightRequest = MinimumHeightRequest = MaximumHeightRequest = size;
    }
}
