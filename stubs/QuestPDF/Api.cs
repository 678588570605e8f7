// Stand-in for QuestPDF (not served by the package registry). It offers only the fluent members the
// app calls and writes real PDF pages through PdfPig (see Layout.cs). Written from the callers.
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    /// <summary>Library settings; the licence is recorded but not checked.</summary>
    public static class Settings
    {
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional, Enterprise }

    /// <summary>
    /// The package's Unit also covers other measures such as inches and centimetres; here only
    /// points and millimetres exist, and only page margins take a unit.
    /// </summary>
    public enum Unit { Point, Millimetre }

    /// <summary>A slot in the element tree that one fluent call fills.</summary>
    public interface IContainer { }

    /// <summary>A table cell slot; it can span several columns.</summary>
    public interface ITableCellContainer : IContainer { }

    public interface IDocumentContainer
    {
        void Page(Action<PageDescriptor> handler);
    }

    /// <summary>Text style; unset values come from the page default (Helvetica 12, black).</summary>
    public sealed record TextStyle
    {
        internal float? Size { get; init; }
        internal string? Color { get; init; }
        internal bool? IsBold { get; init; }
        internal bool? IsItalic { get; init; }
        internal float? Leading { get; init; }
        internal float? Tracking { get; init; }

        public TextStyle FontSize(float value) => this with { Size = value };
        public TextStyle FontColor(string color) => this with { Color = color };
        /// <summary>Every family maps to the standard Helvetica font.</summary>
        public TextStyle FontFamily(string family) => this;

        internal TextStyle Over(TextStyle d) => new()
        {
            Size = Size ?? d.Size ?? 12, Color = Color ?? d.Color ?? "#000000",
            IsBold = IsBold ?? d.IsBold ?? false, IsItalic = IsItalic ?? d.IsItalic ?? false,
            Leading = Leading ?? d.Leading ?? 1, Tracking = Tracking ?? d.Tracking ?? 0,
        };
    }
}

namespace QuestPDF.Helpers
{
    /// <summary>Page size in points.</summary>
    public sealed class PageSize(float width, float height)
    {
        public float Width { get; } = width;
        public float Height { get; } = height;
        public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
    }

    public static class PageSizes
    {
        public static PageSize A4 => new(595.28f, 841.89f);
    }

    /// <summary>Colours as "#RRGGBB" strings.</summary>
    public static class Colors
    {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";

        public static class Grey
        {
            public const string Lighten2 = "#E0E0E0";
        }
    }
}

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocumentContainer
    {
        private readonly List<PageDescriptor> _pages = [];

        private Document() { }

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        void IDocumentContainer.Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            _pages.Add(page);
        }

        /// <summary>Lays the pages out and returns the PDF file's bytes.</summary>
        public byte[] GeneratePdf() => Renderer.Render(_pages);
    }

    public sealed class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal float Top = 0, Bottom = 0, Left = 0, Right = 0;
        internal TextStyle Style = new();
        internal readonly Box HeaderSlot = new(), FooterSlot = new(), ContentSlot = new();

        private static float Pt(float value, Unit unit) => unit == Unit.Millimetre ? value * 72f / 25.4f : value;

        public void Size(PageSize size) => PageSize = size;
        public void Margin(float value, Unit unit = Unit.Point) => Top = Bottom = Left = Right = Pt(value, unit);
        public void MarginTop(float value, Unit unit = Unit.Point) => Top = Pt(value, unit);
        public void MarginBottom(float value, Unit unit = Unit.Point) => Bottom = Pt(value, unit);
        public void MarginHorizontal(float value, Unit unit = Unit.Point) => Left = Right = Pt(value, unit);
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(new TextStyle());
        public IContainer Header() => HeaderSlot;
        public IContainer Footer() => FooterSlot;
        public IContainer Content() => ContentSlot;
    }

    public sealed class ColumnDescriptor
    {
        internal readonly ColumnElement Column = new();
        public void Spacing(float value) => Column.Spacing = value;
        public IContainer Item() { var box = new Box(); Column.Items.Add(box); return box; }
    }

    public sealed class RowDescriptor
    {
        internal readonly RowElement Row = new();
        private Box Add(int kind, float size) { var box = new Box(); Row.Items.Add((kind, size, box)); return box; }
        public IContainer RelativeItem(float size = 1) => Add(RowElement.Relative, size);
        public IContainer ConstantItem(float size) => Add(RowElement.Constant, size);
        public IContainer AutoItem() => Add(RowElement.Auto, 0);
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly List<(bool Relative, float Size)> Columns = [];
        public void ConstantColumn(float width) => Columns.Add((false, width));
        public void RelativeColumn(float size = 1) => Columns.Add((true, size));
    }

    public sealed class TableCellDescriptor
    {
        internal readonly List<TableCell> Cells = [];
        public ITableCellContainer Cell() { var cell = new TableCell(); Cells.Add(cell); return cell; }
    }

    public sealed class TableDescriptor
    {
        internal readonly TableElement Table = new();
        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
        {
            var d = new TableColumnsDefinitionDescriptor();
            handler(d);
            Table.Columns.AddRange(d.Columns);
        }
        /// <summary>Header cells are repeated at the top of every page the table reaches.</summary>
        public void Header(Action<TableCellDescriptor> handler)
        {
            var d = new TableCellDescriptor();
            handler(d);
            Table.Header.AddRange(d.Cells);
        }
        public ITableCellContainer Cell() { var cell = new TableCell(); Table.Cells.Add(cell); return cell; }
    }

    /// <summary>One run of text (or a page number) with its own style.</summary>
    public sealed class TextSpanDescriptor
    {
        internal string Text = "";
        internal int Kind; // 0 text, 1 current page, 2 total pages
        internal TextStyle Style = new();
        private TextSpanDescriptor Set(TextStyle style) { Style = style; return this; }

        public TextSpanDescriptor FontSize(float value) => Set(Style with { Size = value });
        public TextSpanDescriptor FontColor(string color) => Set(Style with { Color = color });
        /// <summary>
        /// The family is ignored here as well, so every span is drawn in Helvetica.
        /// </summary>
        public TextSpanDescriptor FontFamily(string family) => this;
        public TextSpanDescriptor Bold() => Set(Style with { IsBold = true });
        /// <summary>
        /// SemiBold gives the same bold Helvetica as Bold, since only regular and bold weights
        /// exist here; the package uses a lighter semibold weight where the font has one.
        /// </summary>
        public TextSpanDescriptor SemiBold() => Set(Style with { IsBold = true });
        public TextSpanDescriptor Italic() => Set(Style with { IsItalic = true });
        /// <summary>Extra space between letters, as a fraction of the font size.</summary>
        public TextSpanDescriptor LetterSpacing(float value) => Set(Style with { Tracking = value });
        /// <summary>Line height as a multiple of the font's normal line height.</summary>
        public TextSpanDescriptor LineHeight(float value) => Set(Style with { Leading = value });
    }

    public sealed class TextDescriptor
    {
        internal readonly TextElement Element = new();
        private TextSpanDescriptor Add(string text, int kind)
        {
            var span = new TextSpanDescriptor { Text = text, Kind = kind };
            Element.Spans.Add(span);
            return span;
        }
        public TextSpanDescriptor Span(string? text) => Add(text ?? "", 0);
        public TextSpanDescriptor CurrentPageNumber() => Add("", 1);
        public TextSpanDescriptor TotalPages() => Add("", 2);
    }

    public sealed class LineDescriptor
    {
        internal readonly LineElement Line;
        internal LineDescriptor(LineElement line) => Line = line;
        public LineDescriptor LineColor(string color) { Line.Color = color; return this; }
    }

    public static class ContainerExtensions
    {
        private static Box Wrap(IContainer container, Action<Box> set)
        {
            var box = new Box();
            set(box);
            ((Box)container).Child = box;
            return box;
        }

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var d = new ColumnDescriptor();
            handler(d);
            ((Box)container).Child = d.Column;
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            var d = new RowDescriptor();
            handler(d);
            ((Box)container).Child = d.Row;
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var d = new TableDescriptor();
            handler(d);
            ((Box)container).Child = d.Table;
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var d = new TextDescriptor();
            handler(d);
            ((Box)container).Child = d.Element;
        }

        public static TextSpanDescriptor Text(this IContainer container, string? text)
        {
            var d = new TextDescriptor();
            ((Box)container).Child = d.Element;
            return d.Span(text);
        }

        public static LineDescriptor LineHorizontal(this IContainer container, float thickness)
        {
            var line = new LineElement { Thickness = thickness };
            ((Box)container).Child = line;
            return new LineDescriptor(line);
        }

        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
        {
            ((TableCell)cell).Span = (int)Math.Max(1, columns);
            return cell;
        }

        /// <summary>
        /// These decorations take sizes in points only; the package's versions also accept an
        /// optional unit.
        /// </summary>
        public static IContainer Padding(this IContainer c, float v) => Wrap(c, b => b.PadL = b.PadT = b.PadR = b.PadB = v);
        public static IContainer PaddingTop(this IContainer c, float v) => Wrap(c, b => b.PadT = v);
        public static IContainer PaddingBottom(this IContainer c, float v) => Wrap(c, b => b.PadB = v);
        public static IContainer PaddingLeft(this IContainer c, float v) => Wrap(c, b => b.PadL = v);
        public static IContainer PaddingRight(this IContainer c, float v) => Wrap(c, b => b.PadR = v);
        public static IContainer PaddingVertical(this IContainer c, float v) => Wrap(c, b => b.PadT = b.PadB = v);
        public static IContainer PaddingHorizontal(this IContainer c, float v) => Wrap(c, b => b.PadL = b.PadR = v);
        public static IContainer Background(this IContainer c, string color) => Wrap(c, b => b.Fill = color);
        public static IContainer Border(this IContainer c, float v) => Wrap(c, b => b.BorderL = b.BorderT = b.BorderR = b.BorderB = v);
        public static IContainer BorderTop(this IContainer c, float v) => Wrap(c, b => b.BorderT = v);
        public static IContainer BorderBottom(this IContainer c, float v) => Wrap(c, b => b.BorderB = v);
        public static IContainer BorderLeft(this IContainer c, float v) => Wrap(c, b => b.BorderL = v);
        /// <summary>Colours the border set by the preceding Border call.</summary>
        public static IContainer BorderColor(this IContainer c, string color) { ((Box)c).BorderColor = color; return c; }
        public static IContainer AlignRight(this IContainer c) => Wrap(c, b => b.AlignH = 2);
        public static IContainer AlignCenter(this IContainer c) => Wrap(c, b => b.AlignH = 1);
        public static IContainer AlignMiddle(this IContainer c) => Wrap(c, b => b.AlignV = 1);
        public static IContainer AlignBottom(this IContainer c) => Wrap(c, b => b.AlignV = 2);
        public static IContainer Height(this IContainer c, float v) => Wrap(c, b => b.FixedHeight = v);
        public static IContainer Width(this IContainer c, float v) => Wrap(c, b => b.FixedWidth = v);
    }
}
