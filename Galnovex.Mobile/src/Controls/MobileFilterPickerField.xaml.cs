/*
 * Builds two MAUI form controls: a label row that pairs an icon with bold, wrapping text, and a
 * content view that exposes a caption, an item list and a selected item as bindable properties.
 * The label row pushes each property change straight into its own child views, with no bindings.
 * The picker field's visual content comes from its XAML, which the constructor loads.
 */
using System.Collections;
using Galnovex.Mobile.Shared.Models;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Controls;

public sealed class MobileFormFieldLabel : HorizontalStackLayout
{
    public static readonly BindableProperty IconProperty =
        BindableProperty.Create(
            nameof(Icon),
            typeof(string),
            typeof(MobileFormFieldLabel),
            propertyChanged: (b, _, n) =>
            {
                // Any non-string value reaches the icon as null.
                if (b is MobileFormFieldLabel self) self._icon.Icon = n as string;
            });

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(MobileFormFieldLabel),
            propertyChanged: (b, _, n) =>
            {
                // A null or non-string value shows as an empty string rather than null.
                if (b is MobileFormFieldLabel self) self._text.Text = n as string ?? "";
            });

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Both children are created once in the constructor; later property changes only update them.
    /// </summary>
    readonly MobileLucideIcon _icon;
    readonly Label _text;

    public MobileFormFieldLabel()
    {
        Spacing = 8;
        Margin = new Thickness(0, 4, 0, 0);
        VerticalOptions = LayoutOptions.Center;

        _icon = new MobileLucideIcon
        {
            Size = 14,
            Color = Color.FromArgb("#6D5DF6"),
            StrokeWidth = 1.85f,
            VerticalOptions = LayoutOptions.Center
        };

        _text = new Label
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#0F172A"),
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.WordWrap
        };

        // The icon is added first, so it sits to the left of the text.
        Children.Add(_icon);
        Children.Add(_text);
    }
}

public partial class MobileFilterPickerField : ContentView
{
    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(
            nameof(LabelText),
            typeof(string),
            typeof(MobileFilterPickerField),
            string.Empty,
            BindingMode.OneWay);

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IEnumerable),
            typeof(MobileFilterPickerField));

    /// <summary>
    /// Binds two-way by default, so a selection made in the view is written back to the bound
    /// source; the null default means nothing is selected.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(
            nameof(SelectedItem),
            typeof(MobilePickerItem),
            typeof(MobileFilterPickerField),
            null,
            BindingMode.TwoWay);

    public MobileFilterPickerField()
    {
        // Loads the children declared in the XAML file; it must run before the view is used.
        InitializeComponent();
    }

    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public MobilePickerItem? SelectedItem
    {
        get => (MobilePickerItem?)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }
}
