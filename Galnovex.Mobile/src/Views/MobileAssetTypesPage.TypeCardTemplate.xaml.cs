/*
 * Builds the visual tree for one asset-type card in code, using nested object initializers. Two
 * small helpers, With and Bound, set a property value or a binding on an element and hand the
 * element back, so nested calls fit inside the initializers. Colours, text and statuses come from
 * bindings against the card's binding context. Shared palette entries and converters are looked up
 * once while the tree is built, from the page's resources first and then the application's. A tap
 * on the card is routed to the page's OnItemTapped handler, with the bound item passed along as
 * the command parameter.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Galnovex.Mobile.Views
{
    public partial class MobileAssetTypesPage : ContentPage
    {
        /// <summary>
        /// Stateless builder nested inside the page, so it can reach the page's OnItemTapped
        /// handler and resources. Each call to LoadDataTemplate produces a fresh, independent card;
        /// nothing is cached between calls.
        /// </summary>
        private sealed class AssetTypeCardTemplate
        {
            /// <summary>
            /// Sets a constant value on any bindable property and returns the same instance, so
            /// calls can be nested inside object initializers. This is how attached properties such
            /// as Grid.ColumnProperty are applied, since an initializer cannot set them. Nesting
            /// runs from the inside out: in With(With(x, A, 1), B, 2), A is set before B.
            /// </summary>
            private static T With<T>(T target, BindableProperty property, object value) where T : BindableObject
            {
                // The value goes in unchanged, so it must already suit the property's type. That
                // is why the numeric sizes are passed as doubles (20d, 18d) rather than as int
                // literals.
                target.SetValue(property, value);
                // Returning the same instance, and not a copy, lets the call sit anywhere an
                // element is expected, for example as a Children entry or a Content value.
                return target;
            }

            /// <summary>
            /// Attaches a one-path binding, with an optional converter, and returns the target for
            /// nesting. The path is resolved against whatever binding context the element inherits
            /// from the card, so it only produces values once the card is given an item.
            /// </summary>
            private static T Bound<T>(T target, BindableProperty property, string path, IValueConverter? converter = null) where T : BindableObject
            {
                // A new Binding object is created on every call, so no two elements share a
                // binding instance even when they use the same path and converter. "Color", for
                // instance, is bound separately on the stripe, the icon, the icon tile and the
                // category chip.
                target.SetBinding(property, new Binding(path, converter: converter));
                // The returned instance is the original target, so Bound and With can be stacked.
                // Bound(Bound(label, TextProperty, ...), TextColorProperty, ...) gives one label
                // two bindings.
                return target;
            }

            /// <summary>
            /// Returns the card's root Border typed as object. The caller is expected to treat it
            /// as the view for one item and to supply the binding context. Every resource lookup
            /// and converter cast happens right here, so a missing key or a wrong resource type
            /// fails when the card is built.
            /// </summary>
            internal object LoadDataTemplate(MobileAssetTypesPage root)
            {
                // Resource checks the page's own Resources first and falls back to the application
                // dictionary, so a page-level key overrides an app-level key of the same name. The
                // fallback uses an indexer rather than TryGetValue. A key missing from both
                // dictionaries therefore throws while the template is being built, not later at
                // render time. The null-forgiving operator on Microsoft.Maui.Controls.Application.Current assumes the
                // template is only loaded once the application object exists. Every Resource call
                // in this method runs while the template is being constructed, not per item. A
                // change to the dictionaries after that does not reach cards that were already
                // built this way.
                object Resource(string key) =>
                    root.Resources.TryGetValue(key, out object value) ? value : Microsoft.Maui.Controls.Application.Current!.Resources[key];
                // The cast throws if the resource under the key exists but is not an
                // IValueConverter. Each call looks the key up again and returns the stored
                // instance, so every binding that names "HexToColor" uses the same converter
                // object.
                IValueConverter Converter(string key) => (IValueConverter)Resource(key);

                // A new recognizer is created per card. The tap is therefore handled on the whole
                // Border, not on any single child.
                var tap = new TapGestureRecognizer();
                // Subscribing the page's handler ties each card's recognizer back to the page that
                // built it. A card built from one page instance always reports taps to that
                // instance.
                tap.Tapped += root.OnItemTapped;
                // Binding to "." makes the command parameter the card's whole binding context,
                // meaning the item itself, rather than one of its properties. The handler can then
                // tell which item was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                // The outer Grid has a 4-unit column for a coloured stripe and a star column for
                // the content. The stripe BoxView sets no Grid.Column and so sits in column 0,
                // while the content stack is moved to column 1 with With. The only trigger on the
                // card lowers its opacity to 0.78 when StatusKey equals "archived"; any other
                // value leaves full opacity. The content stack holds, in order: a header row, two
                // wrapping chip rows, a 1-unit divider and a footer. The footer pairs the fixed
                // hint text "Toca para acciones" with a "more-horizontal" icon whose name is a
                // constant rather than a binding.
                var card = new Border
                {
                    StrokeThickness = 1,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16, 16, 16, 16) },
                    Padding = new Thickness(0),
                    Triggers =
                    {
                        new DataTrigger(typeof(Border)) { Binding = new Binding("StatusKey"), Value = "archived",
                            Setters = { new Setter { Property = VisualElement.OpacityProperty, Value = 0.78 } } },
                    },
                    GestureRecognizers = { tap },
                    Content = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(new GridLength(4)),
                            new ColumnDefinition(GridLength.Star),
                        },
                        Children =
                        {
                            Bound(new BoxView
                            {
                                WidthRequest = 4,
                                VerticalOptions = LayoutOptions.Fill,
                            }, BoxView.ColorProperty, "Color", Converter("HexToColor")),
                            With(new VerticalStackLayout
                            {
                                Padding = new Thickness(14, 14, 14, 12),
                                Spacing = 10,
                                Children =
                                {
                                    new Grid
                                    {
                                        // The header row has three columns. The icon tile sets no
                                        // Grid.Column, so it lands in column 0; the title and
                                        // subtitle stack takes column 1; the status badge takes
                                        // column 2. Only the middle column stretches, so long
                                        // titles truncate after two lines instead of pushing the
                                        // badge off the card. The badge Border and its Label have
                                        // no base background or text colour. They get these only
                                        // from the three StatusKey triggers ("active", "archived",
                                        // "inactive"), so any other status value shows the badge
                                        // text with default colours and no fill.
                                        ColumnDefinitions =
                                        {
                                            new ColumnDefinition(GridLength.Auto),
                                            new ColumnDefinition(GridLength.Star),
                                            new ColumnDefinition(GridLength.Auto),
                                        },
                                        ColumnSpacing = 12,
                                        Children =
                                        {
                                            Bound(new Border
                                            {
                                                WidthRequest = 44,
                                                HeightRequest = 44,
                                                VerticalOptions = LayoutOptions.Start,
                                                StrokeThickness = 0,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(13, 13, 13, 13) },
                                                Content = Bound(Bound(With(new MobileLucideIcon
                                                {
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    VerticalOptions = LayoutOptions.Center,
                                                }, MobileLucideIcon.SizeProperty, 20d),
                                                    MobileLucideIcon.IconProperty, "MetaIcon"),
                                                    MobileLucideIcon.ColorProperty, "Color", Converter("HexToColor")),
                                            }, VisualElement.BackgroundColorProperty, "Color", Converter("HexToSoftColor")),
                                            With(new VerticalStackLayout
                                            {
                                                Spacing = 4,
                                                VerticalOptions = LayoutOptions.Center,
                                                Children =
                                                {
                                                    With(Bound(new Label
                                                    {
                                                        FontSize = 16,
                                                        FontAttributes = FontAttributes.Bold,
                                                        LineBreakMode = LineBreakMode.TailTruncation,
                                                        MaxLines = 2,
                                                    }, Label.TextProperty, "Title"), Label.TextColorProperty, Resource("Ink")),
                                                    With(Bound(new Label
                                                    {
                                                        FontSize = 12,
                                                        LineBreakMode = LineBreakMode.WordWrap,
                                                        MaxLines = 2,
                                                    }, Label.TextProperty, "Subtitle"), Label.TextColorProperty, Resource("InkMuted")),
                                                },
                                            }, Grid.ColumnProperty, 1),
                                            With(new Border
                                            {
                                                Padding = new Thickness(10, 4),
                                                VerticalOptions = LayoutOptions.Start,
                                                StrokeThickness = 0,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                Triggers =
                                                {
                                                    new DataTrigger(typeof(Border)) { Binding = new Binding("StatusKey"), Value = "active",
                                                        Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0.8627451f, 0.9882353f, 0.90588236f) } } },
                                                    new DataTrigger(typeof(Border)) { Binding = new Binding("StatusKey"), Value = "archived",
                                                        Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("Gray100") } } },
                                                    new DataTrigger(typeof(Border)) { Binding = new Binding("StatusKey"), Value = "inactive",
                                                        Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource("Gray100") } } },
                                                },
                                                Content = Bound(new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                    Triggers =
                                                    {
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("StatusKey"), Value = "active",
                                                            Setters = { new Setter { Property = Label.TextColorProperty, Value = new Color(0.08627451f, 0.39607844f, 0.20392157f) } } },
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("StatusKey"), Value = "archived",
                                                            Setters = { new Setter { Property = Label.TextColorProperty, Value = Resource("InkMuted") } } },
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("StatusKey"), Value = "inactive",
                                                            Setters = { new Setter { Property = Label.TextColorProperty, Value = Resource("InkMuted") } } },
                                                    },
                                                }, Label.TextProperty, "Badge"),
                                            }, Grid.ColumnProperty, 2),
                                        },
                                    },
                                    new FlexLayout
                                    {
                                        Wrap = FlexWrap.Wrap,
                                        Direction = FlexDirection.Row,
                                        AlignItems = FlexAlignItems.Start,
                                        JustifyContent = FlexJustify.Start,
                                        Children =
                                        {
                                            Bound(Bound(new Border
                                            {
                                                Margin = new Thickness(0, 0, 6, 6),
                                                Padding = new Thickness(10, 4),
                                                StrokeThickness = 1,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                Content = Bound(Bound(new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                }, Label.TextProperty, "MetaCategoryLabel"),
                                                    Label.TextColorProperty, "Color", Converter("HexToColor")),
                                            }, VisualElement.BackgroundColorProperty, "Color", Converter("HexToSoftColor")),
                                                Border.StrokeProperty, "Color", Converter("HexToColor")),
                                            With(new Border
                                            {
                                                Margin = new Thickness(0, 0, 6, 6),
                                                Padding = new Thickness(10, 4),
                                                StrokeThickness = 1,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                BackgroundColor = new Color(0.972549f, 0.98039216f, 0.9882353f),
                                                Content = Bound(new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                    TextColor = new Color(0.2784314f, 0.33333334f, 0.4117647f),
                                                }, Label.TextProperty, "Detail"),
                                            }, Border.StrokeProperty, Resource("Gray200")),
                                            With(new Border
                                            {
                                                Margin = new Thickness(0, 0, 6, 6),
                                                Padding = new Thickness(10, 4),
                                                StrokeThickness = 1,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                BackgroundColor = new Color(0.972549f, 0.98039216f, 0.9882353f),
                                                Content = Bound(new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                    TextColor = new Color(0.2784314f, 0.33333334f, 0.4117647f),
                                                }, Label.TextProperty, "AmountLabel"),
                                            }, Border.StrokeProperty, Resource("Gray200")),
                                        },
                                    },
                                    new FlexLayout
                                    {
                                        Wrap = FlexWrap.Wrap,
                                        Direction = FlexDirection.Row,
                                        AlignItems = FlexAlignItems.Start,
                                        JustifyContent = FlexJustify.Start,
                                        Children =
                                        {
                                            new Border
                                            {
                                                // The first chip row shows the category label,
                                                // coloured from the item's "Color" through both
                                                // converters, plus the Detail and AmountLabel chips
                                                // with fixed neutral colours. This row and the flag
                                                // row below it both wrap onto new lines, and a right
                                                // margin of 6 spaces the chips apart. Each flag chip
                                                // here starts with its "yes" styling as local values
                                                // and no text of its own. A "False" trigger replaces
                                                // the text and colours, and a "True" trigger sets
                                                // only the text. If the bound flag matches neither
                                                // value, the chip keeps the "yes" colours with an
                                                // empty label. StyleId gives the chip a fixed name,
                                                // and nothing in this method reads it.
                                                StyleId = "IncomeChip",
                                                Margin = new Thickness(0, 0, 6, 0),
                                                Padding = new Thickness(10, 4),
                                                StrokeThickness = 1,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                BackgroundColor = new Color(0.8627451f, 0.9882353f, 0.90588236f),
                                                Stroke = new SolidColorBrush(new Color(0.73333335f, 0.96862745f, 0.8156863f)),
                                                Content = new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                    TextColor = new Color(0.08627451f, 0.39607844f, 0.20392157f),
                                                    Triggers =
                                                    {
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("MetaGeneratesIncome"), Value = "False",
                                                            Setters =
                                                            {
                                                                new Setter { Property = Label.TextProperty, Value = "Ingresos · No" },
                                                                new Setter { Property = Label.TextColorProperty, Value = new Color(0.39215687f, 0.45490196f, 0.54509807f) },
                                                            } },
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("MetaGeneratesIncome"), Value = "True",
                                                            Setters = { new Setter { Property = Label.TextProperty, Value = "Ingresos · Sí" } } },
                                                    },
                                                },
                                                Triggers =
                                                {
                                                    new DataTrigger(typeof(Border)) { Binding = new Binding("MetaGeneratesIncome"), Value = "False",
                                                        Setters =
                                                        {
                                                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0.94509804f, 0.9607843f, 0.9764706f) },
                                                            new Setter { Property = Border.StrokeProperty, Value = Resource("Gray200") },
                                                        } },
                                                },
                                            },
                                            new Border
                                            {
                                                StyleId = "NetWorthChip",
                                                Margin = new Thickness(0, 0, 6, 0),
                                                Padding = new Thickness(10, 4),
                                                StrokeThickness = 1,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                BackgroundColor = new Color(0.8627451f, 0.9882353f, 0.90588236f),
                                                Stroke = new SolidColorBrush(new Color(0.73333335f, 0.96862745f, 0.8156863f)),
                                                Content = new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                    TextColor = new Color(0.08627451f, 0.39607844f, 0.20392157f),
                                                    Triggers =
                                                    {
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("MetaIncludesInNetWorth"), Value = "False",
                                                            Setters =
                                                            {
                                                                new Setter { Property = Label.TextProperty, Value = "Patrimonio · No" },
                                                                new Setter { Property = Label.TextColorProperty, Value = new Color(0.39215687f, 0.45490196f, 0.54509807f) },
                                                            } },
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("MetaIncludesInNetWorth"), Value = "True",
                                                            Setters = { new Setter { Property = Label.TextProperty, Value = "Patrimonio · Sí" } } },
                                                    },
                                                },
                                                Triggers =
                                                {
                                                    new DataTrigger(typeof(Border)) { Binding = new Binding("MetaIncludesInNetWorth"), Value = "False",
                                                        Setters =
                                                        {
                                                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0.94509804f, 0.9607843f, 0.9764706f) },
                                                            new Setter { Property = Border.StrokeProperty, Value = Resource("Gray200") },
                                                        } },
                                                },
                                            },
                                            new Border
                                            {
                                                StyleId = "DepreciableChip",
                                                Padding = new Thickness(10, 4),
                                                StrokeThickness = 1,
                                                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(999, 999, 999, 999) },
                                                BackgroundColor = new Color(0.8627451f, 0.9882353f, 0.90588236f),
                                                Stroke = new SolidColorBrush(new Color(0.73333335f, 0.96862745f, 0.8156863f)),
                                                Content = new Label
                                                {
                                                    FontSize = 11,
                                                    FontAttributes = FontAttributes.Bold,
                                                    TextColor = new Color(0.08627451f, 0.39607844f, 0.20392157f),
                                                    Triggers =
                                                    {
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("MetaIsDepreciable"), Value = "False",
                                                            Setters =
                                                            {
                                                                new Setter { Property = Label.TextProperty, Value = "Depreciable · No" },
                                                                new Setter { Property = Label.TextColorProperty, Value = new Color(0.39215687f, 0.45490196f, 0.54509807f) },
                                                            } },
                                                        new DataTrigger(typeof(Label)) { Binding = new Binding("MetaIsDepreciable"), Value = "True",
                                                            Setters = { new Setter { Property = Label.TextProperty, Value = "Depreciable · Sí" } } },
                                                    },
                                                },
                                                Triggers =
                                                {
                                                    new DataTrigger(typeof(Border)) { Binding = new Binding("MetaIsDepreciable"), Value = "False",
                                                        Setters =
                                                        {
                                                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0.94509804f, 0.9607843f, 0.9764706f) },
                                                            new Setter { Property = Border.StrokeProperty, Value = Resource("Gray200") },
                                                        } },
                                                },
                                            },
                                        },
                                    },
                                    new BoxView { HeightRequest = 1, Color = new Color(0.93333334f, 0.9490196f, 0.9647059f) },
                                    new Grid
                                    {
                                        ColumnDefinitions =
                                        {
                                            new ColumnDefinition(GridLength.Star),
                                            new ColumnDefinition(GridLength.Auto),
                                        },
                                        Children =
                                        {
                                            With(new Label
                                            {
                                                Text = "Toca para acciones",
                                                FontSize = 11,
                                                VerticalOptions = LayoutOptions.Center,
                                            }, Label.TextColorProperty, Resource("Gray500")),
                                            With(With(With(With(new MobileLucideIcon
                                            {
                                                VerticalOptions = LayoutOptions.Center,
                                            }, Grid.ColumnProperty, 1),
                                                MobileLucideIcon.IconProperty, "more-horizontal"),
                                                MobileLucideIcon.SizeProperty, 18d),
                                                MobileLucideIcon.ColorProperty, Resource("Gray400")),
                                        },
                                    },
                                },
                            }, Grid.ColumnProperty, 1),
                        },
                    },
                };
                // The background is set after construction from the "White" resource, not in the
                // initializer. The card's trigger only changes opacity, so this value is never
                // overridden by the archived state.
                card.SetValue(VisualElement.BackgroundColorProperty, Resource("White"));
                // Stroke is assigned once here for the whole card, independent of the item.
                // Resource returns an object, so the stored value must already be something
                // Border.StrokeProperty accepts.
                card.SetValue(Border.StrokeProperty, Resource("Gray200"));
                // Each call returns a distinct tree whose bindings have not yet resolved. Bound
                // values appear only after a binding context is set on this Border or inherited by
                // it.
                return card;
            }
        }
    }
}
