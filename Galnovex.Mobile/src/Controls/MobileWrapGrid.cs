/*
 * Lays out one view per item of a bound sequence in a fixed number of equal-width columns, filling
 * each row left to right. Setting any of the three bindable properties, or loading the control,
 * calls Rebuild. Rebuild discards all children and all row and column definitions, then recreates
 * them from the current items and template.
 */
using System;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Controls;

public sealed class MobileWrapGrid : Grid
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(MobileWrapGrid), null, propertyChanged: OnRebuild);

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(MobileWrapGrid), null, propertyChanged: OnRebuild);

    /// <summary>
    /// Defaults to 5 columns, and Rebuild treats any value below 1 as 1.
    /// </summary>
    public static readonly BindableProperty SpanProperty =
        BindableProperty.Create(nameof(Span), typeof(int), typeof(MobileWrapGrid), 5, propertyChanged: OnRebuild);

    public System.Collections.IEnumerable ItemsSource
    {
        get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public int Span
    {
        get => (int)GetValue(SpanProperty);
        set => SetValue(SpanProperty, value);
    }

    public MobileWrapGrid()
    {
        ColumnSpacing = 8;
        RowSpacing = 8;
        HorizontalOptions = LayoutOptions.Fill;
        // Rebuilds once more on load, in addition to each property change.
        Loaded += (_, _) => Rebuild();
    }

    private static void OnRebuild(BindableObject bindable, object oldValue, object newValue)
    {
        ((MobileWrapGrid)bindable).Rebuild();
    }

    private void Rebuild()
    {
        Children.Clear();
        ColumnDefinitions.Clear();
        RowDefinitions.Clear();

        var span = Math.Max(1, Span);
        var template = ItemTemplate;
        var itemsSource = ItemsSource;
        // With no template or no source the grid stays empty, because the clearing above has
        // already run.
        if (template is null || itemsSource is null)
            return;

        for (var col = 0; col < span; col++)
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        }

        var index = 0;
        foreach (var item in itemsSource)
        {
            // Items fill rows left to right: with span 5, the eighth item (index 7) goes to row 1,
            // column 2.
            var row = index / span;
            var col = index % span;
            while (RowDefinitions.Count <= row)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Template content that is not a View is skipped without advancing index, so the next
            // item takes its cell.
            if (template.CreateContent() is not View view)
                continue;

            view.BindingContext = item;
            Grid.SetRow(view, row);
            Grid.SetColumn(view, col);
            Children.Add(view);
            index++;
        }
    }
}
