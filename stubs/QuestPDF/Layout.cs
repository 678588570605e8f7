// Stand-in for QuestPDF (not served by the package registry): the element tree built by the fluent
// calls, a top-to-bottom page layout, and the drawing, which writes real PDF pages through PdfPig's
// PdfDocumentBuilder with the standard Helvetica fonts.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts;
using UglyToad.PdfPig.Fonts.Encodings;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace QuestPDF;

/// <summary>An element measures itself for a width and draws itself into a rectangle (y grows down).</summary>
internal abstract class Element
{
    public abstract float Height(float width);
    public virtual float Natural(float width) => width;
    public abstract void Draw(Canvas canvas, float x, float y, float w, float h);
}

/// <summary>A slot with at most one decoration (padding, fill, border, alignment or size) and one child.</summary>
internal class Box : Element, IContainer
{
    public Element? Child;
    public float PadL, PadT, PadR, PadB, BorderL, BorderT, BorderR, BorderB;
    public float? FixedWidth, FixedHeight;
    public string? Fill;
    public string BorderColor = "#000000";
    public int AlignH, AlignV; // 0 none; 1 centre/middle; 2 right/bottom

    /// <summary>True when only padding wraps the child, so a page break may fall inside it.</summary>
    public bool Plain => Fill == null && BorderL + BorderT + BorderR + BorderB == 0 && FixedWidth == null
        && FixedHeight == null && AlignH == 0 && AlignV == 0;

    public override float Height(float width)
        => FixedHeight ?? PadT + PadB + (Child?.Height(ChildWidth(FixedWidth ?? width)) ?? 0);

    public override float Natural(float width)
        => FixedWidth ?? PadL + PadR + (Child?.Natural(Math.Max(0, width - PadL - PadR)) ?? 0);

    private float ChildWidth(float width)
    {
        var inner = Math.Max(0, width - PadL - PadR);
        return AlignH != 0 && Child != null ? Math.Min(inner, Child.Natural(inner)) : inner;
    }

    public override void Draw(Canvas canvas, float x, float y, float w, float h)
    {
        if (FixedWidth is { } fw) w = Math.Min(w, fw);
        // A fixed height is kept even when the child needs more, and text children then draw past
        // the box; the package instead fails the layout when content can't fit a size constraint.
        if (FixedHeight is { } fh) h = fh;
        if (Fill != null) canvas.Rect(x, y, w, h, Fill);
        if (BorderT > 0) canvas.Rect(x, y, w, BorderT, BorderColor);
        if (BorderB > 0) canvas.Rect(x, y + h - BorderB, w, BorderB, BorderColor);
        if (BorderL > 0) canvas.Rect(x, y, BorderL, h, BorderColor);
        if (BorderR > 0) canvas.Rect(x + w - BorderR, y, BorderR, h, BorderColor);
        if (Child == null) return;
        float cx = x + PadL, cy = y + PadT, cw = Math.Max(0, w - PadL - PadR), ch = Math.Max(0, h - PadT - PadB);
        if (AlignH != 0)
        {
            var nw = ChildWidth(w);
            cx += AlignH == 1 ? (cw - nw) / 2 : cw - nw;
            cw = nw;
        }
        if (AlignV != 0)
        {
            var nh = Math.Min(ch, Child.Height(cw));
            cy += AlignV == 1 ? (ch - nh) / 2 : ch - nh;
            ch = nh;
        }
        Child.Draw(canvas, cx, cy, cw, ch);
    }
}

internal sealed class TableCell : Box, ITableCellContainer
{
    public int Span = 1;
}

internal sealed class ColumnElement : Element
{
    public readonly List<Box> Items = [];
    public float Spacing;

    public override float Height(float width)
        => Items.Sum(i => i.Height(width)) + Spacing * Math.Max(0, Items.Count - 1);

    public override float Natural(float width) => Items.Count == 0 ? 0 : Items.Max(i => i.Natural(width));

    public override void Draw(Canvas canvas, float x, float y, float w, float h)
    {
        foreach (var item in Items)
        {
            var ih = item.Height(w);
            item.Draw(canvas, x, y, w, ih);
            y += ih + Spacing;
        }
    }
}

/// <summary>Items side by side: constant widths first, auto items at their natural width, the rest shared by relative size.</summary>
internal sealed class RowElement : Element
{
    public const int Relative = 0, Constant = 1, Auto = 2;
    public readonly List<(int Kind, float Size, Box Box)> Items = [];

    private float[] Widths(float width)
    {
        var widths = new float[Items.Count];
        float used = 0, shares = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var (kind, size, box) = Items[i];
            if (kind == Relative) { shares += size; continue; }
            widths[i] = kind == Constant ? size : box.Natural(width);
            used += widths[i];
        }
        var left = Math.Max(0, width - used);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == Relative) widths[i] = shares > 0 ? left * Items[i].Size / shares : 0;
        return widths;
    }

    public override float Height(float width)
    {
        var widths = Widths(width);
        return Items.Count == 0 ? 0 : Items.Select((item, i) => item.Box.Height(widths[i])).Max();
    }

    public override float Natural(float width)
        => Items.Sum(i => i.Kind == Constant ? i.Size : i.Box.Natural(width));

    public override void Draw(Canvas canvas, float x, float y, float w, float h)
    {
        var widths = Widths(w);
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Box.Draw(canvas, x, y, widths[i], h);
            x += widths[i];
        }
    }
}

/// <summary>Cells fill the columns left to right, row by row; a row is as tall as its tallest cell.</summary>
internal sealed class TableElement : Element
{
    public readonly List<(bool Relative, float Size)> Columns = [];
    public readonly List<TableCell> Header = [], Cells = [];

    internal sealed record Line(List<(TableCell Cell, float X, float W)> Cells, float Height);

    internal List<Line> Lines(List<TableCell> cells, float width)
    {
        var n = Math.Max(1, Columns.Count);
        var fixedSum = Columns.Where(c => !c.Relative).Sum(c => c.Size);
        var shares = Columns.Where(c => c.Relative).Sum(c => c.Size);
        var widths = Columns.Count == 0 ? [width]
            : Columns.Select(c => c.Relative ? Math.Max(0, width - fixedSum) * c.Size / Math.Max(shares, 1e-6f) : c.Size).ToArray();
        var rows = new List<List<(TableCell, float, float)>>();
        var column = n;
        foreach (var cell in cells)
        {
            var span = Math.Min(cell.Span, n);
            // A cell whose span doesn't fit the columns left starts a new row, leaving the rest of
            // the current row empty; for example with 3 columns, spans 2 then 2 give two rows. The
            // package also places cells by row span and by explicit row and column, which this
            // layout doesn't do.
            if (column + span > n) { rows.Add([]); column = 0; }
            rows[^1].Add((cell, widths.Take(column).Sum(), widths.Skip(column).Take(span).Sum()));
            column += span;
        }
        return rows.Select(r => new Line(r, r.Max(c => c.Item1.Height(c.Item3)))).ToList();
    }

    public override float Height(float width) => Lines(Header, width).Concat(Lines(Cells, width)).Sum(l => l.Height);

    public static void DrawLine(Canvas canvas, Line line, float x, float y)
    {
        foreach (var (cell, cx, cw) in line.Cells) cell.Draw(canvas, x + cx, y, cw, line.Height);
    }

    public override void Draw(Canvas canvas, float x, float y, float w, float h)
    {
        foreach (var line in Lines(Header, w).Concat(Lines(Cells, w)))
        {
            DrawLine(canvas, line, x, y);
            y += line.Height;
        }
    }
}

internal sealed class LineElement : Element
{
    public float Thickness;
    public string Color = "#000000";
    public override float Height(float width) => Thickness;
    public override void Draw(Canvas canvas, float x, float y, float w, float h) => canvas.Rect(x, y, w, Thickness, Color);
}

/// <summary>Spans wrapped at spaces (long words are cut) into lines of the given width.</summary>
internal sealed class TextElement : Element
{
    public readonly List<TextSpanDescriptor> Spans = [];

    private sealed record Piece(string Text, TextStyle Style, float Width);
    private sealed record TextLine(List<Piece> Pieces, float Width, float Height, float Size);

    private List<TextLine> Lines(float width)
    {
        var lines = new List<TextLine>();
        var current = new List<Piece>();
        void Break()
        {
            var size = current.Count == 0 ? Renderer.DefaultStyle.Size!.Value : current.Max(p => p.Style.Size!.Value);
            var height = current.Count == 0 ? size * 1.2f : current.Max(p => p.Style.Size!.Value * 1.2f * p.Style.Leading!.Value);
            lines.Add(new TextLine(current, current.Sum(p => p.Width), height, size));
            current = [];
        }
        foreach (var span in Spans)
        {
            var style = span.Style.Over(Renderer.DefaultStyle);
            var text = span.Kind switch { 1 => Renderer.PageNumber.ToString(), 2 => Renderer.TotalPages.ToString(), _ => span.Text };
            foreach (Match m in Regex.Matches(text.Replace("\r", ""), @"\n|[^\S\n]*[^\s]+[^\S\n]*|[^\S\n]+"))
            {
                if (m.Value == "\n") { Break(); continue; }
                var token = Fonts.Safe(m.Value);
                var used = current.Sum(p => p.Width);
                if (current.Count > 0 && used + Fonts.Measure(token.TrimEnd(), style) > width) Break();
                while (current.Count == 0 && token.Length > 1 && Fonts.Measure(token.TrimEnd(), style) > width)
                {
                    var n = 1;
                    while (n < token.Length - 1 && Fonts.Measure(token[..(n + 1)], style) <= width) n++;
                    current.Add(new Piece(token[..n], style, Fonts.Measure(token[..n], style)));
                    Break();
                    token = token[n..];
                }
                current.Add(new Piece(token, style, Fonts.Measure(token, style)));
            }
        }
        if (current.Count > 0 || lines.Count == 0) Break();
        return lines;
    }

    public override float Height(float width) => Lines(width).Sum(l => l.Height);

    public override float Natural(float width) => Math.Min(width, Lines(width).Max(l => l.Width) + 0.01f);

    public override void Draw(Canvas canvas, float x, float y, float w, float h)
    {
        foreach (var line in Lines(w))
        {
            var baseline = y + (line.Height - line.Size * 1.2f) / 2 + line.Size * 0.95f;
            var px = x;
            foreach (var piece in line.Pieces)
            {
                canvas.Text(piece.Text, px, baseline, piece.Style);
                px += piece.Width;
            }
            y += line.Height;
        }
    }
}

/// <summary>Helvetica metrics from PdfPig's built-in font metrics, and the characters its writer encodes.</summary>
internal static class Fonts
{
    private static readonly ConcurrentDictionary<(int, char), float> Widths = new();
    private static readonly ConcurrentDictionary<char, bool> Encodable = new();

    public static Standard14Font Font(TextStyle s) => (s.IsBold == true, s.IsItalic == true) switch
    {
        (false, false) => Standard14Font.Helvetica,
        (true, false) => Standard14Font.HelveticaBold,
        (false, true) => Standard14Font.HelveticaOblique,
        _ => Standard14Font.HelveticaBoldOblique,
    };

    /// <summary>
    /// PdfPig writes the standard fonts in their built-in encoding, which has no accented letters:
    /// those lose their accent (á → a), and any other character it can't encode becomes '?'.
    /// </summary>
    public static string Safe(string text)
    {
        var sb = new StringBuilder(text.Length);
        foreach (var c in text)
        {
            if (char.IsWhiteSpace(c)) { sb.Append(' '); continue; }
            if (CanEncode(c)) { sb.Append(c); continue; }
            var baseChar = c.ToString().Normalize(NormalizationForm.FormD)[0];
            sb.Append(baseChar != c && CanEncode(baseChar) ? baseChar : '?');
        }
        return sb.ToString();
    }

    private static bool CanEncode(char c) => Encodable.GetOrAdd(c, ch =>
        StandardEncoding.Instance.ContainsName(GlyphList.AdobeGlyphList.UnicodeCodePointToName(ch)));

    public static float Measure(string text, TextStyle s)
    {
        var font = Font(s);
        var size = s.Size!.Value;
        float total = 0;
        foreach (var c in text)
        {
            total += Widths.GetOrAdd(((int)font, c), key =>
                Standard14.GetAdobeFontMetrics(font).CharacterMetrics.TryGetValue(
                    GlyphList.AdobeGlyphList.UnicodeCodePointToName(key.Item2), out var m) ? (float)m.Width.X / 1000f : 0.556f);
        }
        return total * size + text.Length * s.Tracking!.Value * size;
    }
}

/// <summary>Draws onto one PdfPig page, turning top-down coordinates into PDF's bottom-up ones.</summary>
internal sealed class Canvas(PdfPageBuilder page, Dictionary<Standard14Font, PdfDocumentBuilder.AddedFont> fonts, float pageHeight)
{
    private static (byte, byte, byte) Rgb(string color)
    {
        var hex = color.TrimStart('#');
        // An eight-digit colour is read as alpha plus RGB and the alpha is dropped, so it draws
        // opaque; the package draws such colours with transparency.
        if (hex.Length == 8) hex = hex[2..];
        if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, null, out var v)) v = 0;
        return ((byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    public void Rect(float x, float y, float w, float h, string color)
    {
        if (w <= 0 || h <= 0) return;
        var (r, g, b) = Rgb(color);
        page.SetStrokeColor(r, g, b);
        page.SetTextAndFillColor(r, g, b);
        page.DrawRectangle(new PdfPoint(x, pageHeight - y - h), w, h, 0, fill: true);
    }

    public void Text(string text, float x, float baseline, TextStyle s)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var (r, g, b) = Rgb(s.Color!);
        page.SetTextAndFillColor(r, g, b);
        var font = fonts[Fonts.Font(s)];
        if (s.Tracking == 0)
        {
            page.AddText(text, s.Size!.Value, new PdfPoint(x, pageHeight - baseline), font);
            return;
        }
        foreach (var c in text)
        {
            page.AddText(c.ToString(), s.Size!.Value, new PdfPoint(x, pageHeight - baseline), font);
            x += Fonts.Measure(c.ToString(), s);
        }
    }
}

/// <summary>Flows a page's content down its pages; breaks fall between column items and table rows.</summary>
internal sealed class Pager(float top, float bottom)
{
    public readonly List<List<Action<Canvas>>> Pages = [];
    private float _y;
    private bool _atTop;

    public void NewPage() { Pages.Add([]); _y = top; _atTop = true; }
    public bool Fits(float h) => _atTop || _y + h <= bottom;
    public void Gap(float h) => _y += h;

    public void Place(float h, Action<Canvas, float> draw)
    {
        if (!Fits(h)) NewPage();
        var y = _y;
        Pages[^1].Add(canvas => draw(canvas, y));
        _y += h;
        _atTop = false;
    }

    public void Flow(Element element, float x, float w)
    {
        switch (element)
        {
            case ColumnElement column:
                for (var i = 0; i < column.Items.Count; i++)
                {
                    if (i > 0) Gap(column.Spacing);
                    Flow(column.Items[i], x, w);
                }
                break;
            // Only a box with nothing but padding is flowed through across pages; a box with a
            // fill, border, alignment or fixed size is placed whole, while the package splits such
            // decorated containers over pages.
            case Box { Plain: true, Child: ColumnElement or TableElement or Box } box:
                Gap(box.PadT);
                Flow(box.Child, x + box.PadL, Math.Max(0, w - box.PadL - box.PadR));
                Gap(box.PadB);
                break;
            case TableElement table:
                var header = table.Lines(table.Header, w);
                var headerHeight = header.Sum(l => l.Height);
                var needHeader = true;
                void PlaceHeader()
                {
                    foreach (var line in header) Place(line.Height, (c, y) => TableElement.DrawLine(c, line, x, y));
                    needHeader = false;
                }
                foreach (var line in table.Lines(table.Cells, w))
                {
                    if (!needHeader && !Fits(line.Height)) { NewPage(); needHeader = header.Count > 0; }
                    if (needHeader)
                    {
                        if (!Fits(headerHeight + line.Height)) NewPage();
                        PlaceHeader();
                    }
                    Place(line.Height, (c, y) => TableElement.DrawLine(c, line, x, y));
                }
                if (needHeader) PlaceHeader();
                break;
            default:
                // Anything else, text included, is placed whole: if it doesn't fit it moves to a
                // new page, and at the top of a page it is placed even when taller than the page,
                // running past the bottom margin. The package splits text lines over pages and
                // reports a layout error for content that can never fit.
                var h = element.Height(w);
                Place(h, (c, y) => element.Draw(c, x, y, w, h));
                break;
        }
    }
}

internal static class Renderer
{
    [ThreadStatic] public static int PageNumber, TotalPages;
    [ThreadStatic] private static TextStyle? _default;
    public static TextStyle DefaultStyle => _default ??= new TextStyle().Over(new TextStyle());

    public static byte[] Render(List<PageDescriptor> descriptors)
    {
        // Pass 1: lay content out (page numbers measured as "999"); pass 2: draw with the real numbers.
        PageNumber = TotalPages = 999;
        var pages = new List<(PageDescriptor Page, List<Action<Canvas>> Ops, float HeaderHeight, float FooterHeight)>();
        foreach (var d in descriptors)
        {
            _default = d.Style.Over(new TextStyle());
            var width = d.PageSize.Width - d.Left - d.Right;
            var headerHeight = d.HeaderSlot.Height(width);
            var footerHeight = d.FooterSlot.Height(width);
            var pager = new Pager(d.Top + headerHeight, d.PageSize.Height - d.Bottom - footerHeight);
            pager.NewPage();
            pager.Flow(d.ContentSlot, d.Left, width);
            pages.AddRange(pager.Pages.Select(ops => (d, ops, headerHeight, footerHeight)));
        }

        using var builder = new PdfDocumentBuilder();
        var fonts = new[] { Standard14Font.Helvetica, Standard14Font.HelveticaBold, Standard14Font.HelveticaOblique, Standard14Font.HelveticaBoldOblique }
            .ToDictionary(f => f, builder.AddStandard14Font);
        TotalPages = pages.Count;
        for (var i = 0; i < pages.Count; i++)
        {
            var (d, ops, headerHeight, footerHeight) = pages[i];
            PageNumber = i + 1;
            _default = d.Style.Over(new TextStyle());
            var canvas = new Canvas(builder.AddPage(d.PageSize.Width, d.PageSize.Height), fonts, d.PageSize.Height);
            var width = d.PageSize.Width - d.Left - d.Right;
            d.HeaderSlot.Draw(canvas, d.Left, d.Top, width, headerHeight);
            foreach (var op in ops) op(canvas);
            d.FooterSlot.Draw(canvas, d.Left, d.PageSize.Height - d.Bottom - footerHeight, width, footerHeight);
        }
        _default = null;
        return builder.Build();
    }
}
