/*
 * Builds in code the data template for one report line: a styled card that wraps a four-column,
 * two-row grid, with a trend chip, title, amount, chevron and a subtitle row. Each element binds
 * to properties of the item (MetaIcon, IsIncome, Title, AmountLabel, Subtitle, Detail). Colors,
 * converters and the card style come from FindTemplateResource, which looks in the page's
 * resources first and then in the application's.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileExecutiveReportsPage : ContentPage
{
    /// <summary>
    /// Card for a single report line: trend chip, title, amount, chevron and a
    /// subtitle row with an optional detail part.
    /// </summary>
    private DataTemplate CreateReportLineTemplate() => new(() =>
    {
        // The factory lambda runs each time the template is instantiated, so each card gets its
        // own elements and repeats its resource lookups.
        var chipIcon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        chipIcon.SetBinding(MobileLucideIcon.IconProperty, new Binding("MetaIcon"));
        chipIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        // IsIncome drives three converters: icon color, chip background and amount color. If a key
        // is absent or is not an IValueConverter, the `as` cast yields null and the binding runs
        // without a converter.
        chipIcon.SetBinding(MobileLucideIcon.ColorProperty,
            new Binding("IsIncome", converter: FindTemplateResource("TrendTextColor") as IValueConverter));

        var chip = new Border
        {
            WidthRequest = 38,
            HeightRequest = 38,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            VerticalOptions = LayoutOptions.Center,
            Content = chipIcon
        };
        // Spanning both rows keeps the chip vertically centered beside the title and subtitle
        // stack.
        Grid.SetRowSpan(chip, 2);
        chip.SetBinding(VisualElement.BackgroundColorProperty,
            new Binding("IsIncome", converter: FindTemplateResource("TrendChipColor") as IValueConverter));

        var title = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2
        };
        // Column 0 holds the chip, column 1 the title and meta row, column 2 the amount and column
        // 3 the chevron.
        Grid.SetColumn(title, 1);
        title.SetBinding(Label.TextProperty, new Binding("Title"));
        title.SetValue(Label.TextColorProperty, FindTemplateResource("Ink"));

        var amount = new Label
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.End,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        Grid.SetColumn(amount, 2);
        // The amount spans both rows, so it stays centered against the two-line text block.
        Grid.SetRowSpan(amount, 2);
        amount.SetBinding(Label.TextProperty, new Binding("AmountLabel"));
        amount.SetBinding(Label.TextColorProperty,
            new Binding("IsIncome", converter: FindTemplateResource("IncomeColor") as IValueConverter));

        var chevron = new MobileLucideIcon
        {
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(chevron, 3);
        Grid.SetRowSpan(chevron, 2);
        chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
        chevron.SetValue(MobileLucideIcon.SizeProperty, 16d);
        // The chevron's icon, size and color are fixed values rather than bindings, so every card
        // shows the same chevron.
        chevron.SetValue(MobileLucideIcon.ColorProperty, FindTemplateResource("Gray400"));

        var subtitle = new Label
        {
            FontSize = 11,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        subtitle.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        subtitle.SetValue(Label.TextColorProperty, FindTemplateResource("InkMuted"));

        var separator = new Label
        {
            Text = "·",
            FontSize = 11
        };
        separator.SetValue(Label.TextColorProperty, FindTemplateResource("Gray400"));
        // The separator and the detail use the same binding and converter on Detail, so the dot
        // appears and disappears together with the detail text.
        separator.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Detail", converter: FindTemplateResource("StringHasValue") as IValueConverter));

        var detail = new Label
        {
            FontSize = 11,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        detail.SetBinding(Label.TextProperty, new Binding("Detail"));
        detail.SetValue(Label.TextColorProperty, FindTemplateResource("InkMuted"));
        detail.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Detail", converter: FindTemplateResource("StringHasValue") as IValueConverter));

        var meta = new HorizontalStackLayout
        {
            Spacing = 4,
            Children = { subtitle, separator, detail }
        };
        // The subtitle, separator and detail labels get no grid position of their own; only their
        // stack is placed, in row 1 of column 1.
        Grid.SetColumn(meta, 1);
        Grid.SetRow(meta, 1);

        // Column 1 is the only star column, so it absorbs the width the Auto columns leave over.
        // This lets the title and meta labels truncate at the tail instead of pushing the amount
        // off the card.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 10,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto))
        };
        grid.Children.Add(chip);
        grid.Children.Add(title);
        grid.Children.Add(amount);
        grid.Children.Add(chevron);
        grid.Children.Add(meta);

        var card = new Border
        {
            Padding = 12,
            StrokeShape = new RoundRectangle { CornerRadius = 14 },
            Content = grid
        };
        // Padding and StrokeShape are set as local values, and in MAUI local values take
        // precedence over style setters, so this style cannot override them.
        card.SetValue(VisualElement.StyleProperty, FindTemplateResource("MobileCard"));
        return card;
    });

    private object? FindTemplateResource(string key)
    {
        // Page-level keys shadow application-level keys that have the same name.
        if (Resources.TryGetValue(key, out var value))
            return value;
        // The `== true` comparison folds a null Application.Current and a failed lookup into the
        // same null result.
        return Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
