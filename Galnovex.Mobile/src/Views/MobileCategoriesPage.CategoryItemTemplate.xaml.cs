/*
 * Builds in code the item template for the page's categories list, where each bound item becomes a
 * tappable card with a colored icon swatch, a title, an optional subtitle, a detail line and a
 * status chip. LoadUnifiedList only assigns the template; the bindings inside resolve later
 * against each item's Color, MetaIcon, Title, Subtitle, Detail, Badge and StatusKey. Styles,
 * colors and converters come through Get, and taps are routed to OnItemTapped, both on the partial
 * page class.
 */
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileCategoriesPage : ContentPage
{
    private void LoadUnifiedList()
    {
        // The factory runs each time the list creates an item view, so every view gets its own
        // element tree, gesture recognizer and Tapped subscription, while all of them share the
        // resources fetched through Get.
        CategoriesList.ItemTemplate = new DataTemplate(() =>
        {
            var root = new Border
            {
                Padding = 16,
                Style = Get<Style>("MobileCard")   // static: resolved at template-build time
            };

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnItemTapped;
            // Binding the parameter to "." passes the whole bound item, not one of its properties,
            // so OnItemTapped can read it from the event arguments.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            root.GestureRecognizers.Add(tap);

            // The layout uses three columns: the swatch, a star column for the text that takes the
            // leftover width, and the chevron or chip. Column 0 of row 2 stays empty.
            var content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 12,
                RowSpacing = 6
            };

            // Color swatch (spans row 0-1)
            var swatch = new Border
            {
                WidthRequest = 44, HeightRequest = 44,
                StrokeThickness = 0,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(14) },
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(swatch, 0);
            // Spanning rows 0 and 1 keeps the 44-unit swatch beside both the title and the
            // subtitle; with Start alignment it stays top-aligned when the title wraps to two
            // lines.
            Grid.SetRowSpan(swatch, 2);
            // The same hex Color string feeds two converters: a soft tint for the swatch
            // background and a full color for the icon on top of it.
            swatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color", converter: Get<IValueConverter>("HexToSoftColor")));

            var swatchIcon = new MobileLucideIcon
            {
                Size = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The icon name comes from the item's MetaIcon, unlike the chevron and layers icons
            // below, which are fixed.
            swatchIcon.SetBinding(MobileLucideIcon.IconProperty, "MetaIcon");
            swatchIcon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("Color", converter: Get<IValueConverter>("HexToColor")));
            swatch.Content = swatchIcon;

            content.Children.Add(swatch);

            var title = new Label
            {
                TextColor = Get<Color>("Ink"),
                FontSize = 17, FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                VerticalOptions = LayoutOptions.Center
            };
            title.SetBinding(Label.TextProperty, "Title");
            Grid.SetRow(title, 0);
            Grid.SetColumn(title, 1);
            content.Children.Add(title);

            var chevron = new MobileLucideIcon
            {
                Color = Get<Color>("Gray400"),
                VerticalOptions = LayoutOptions.Center,
                Icon = "chevron-right",
                Size = 20
            };
            Grid.SetRow(chevron, 0);
            Grid.SetColumn(chevron, 2);
            content.Children.Add(chevron);

            // Subtitle row
            var subtitle = new Label
            {
                TextColor = Get<Color>("InkMuted"),
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap
            };
            subtitle.SetBinding(Label.TextProperty, "Subtitle");
            // Text and visibility bind to the same Subtitle, so an item without subtitle text
            // hides the label instead of showing a blank line.
            subtitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("Subtitle", converter: Get<IValueConverter>("StringHasValue")));
            Grid.SetRow(subtitle, 1);
            Grid.SetColumn(subtitle, 1);
            // Spanning into column 2 lets the subtitle wrap beneath the chevron as well, which
            // column 2 alone could not give it.
            Grid.SetColumnSpan(subtitle, 2);
            content.Children.Add(subtitle);

            var detail = new Label
            {
                TextColor = Get<Color>("InkMuted"), FontSize = 13,
                VerticalOptions = LayoutOptions.Center
            };
            detail.SetBinding(Label.TextProperty, "Detail");

            // A fixed layers icon sits before the Detail text and is packed with it in a
            // horizontal stack so both share the single grid cell.
            var detailRow = new HorizontalStackLayout
            {
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new MobileLucideIcon { Icon = "layers", Size = 14, Color = Get<Color>("Gray400"), VerticalOptions = LayoutOptions.Center },
                    detail
                }
            };
            Grid.SetRow(detailRow, 2);
            Grid.SetColumn(detailRow, 1);
            content.Children.Add(detailRow);

            // Status chip — a pill behind a label, recolored per StatusKey
            var badge = new Label
            {
                FontSize = 11, FontAttributes = FontAttributes.Bold,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        // Only the keys active, archived and inactive change the badge color; any
                        // other StatusKey, null included, leaves the label's default text color.
                        Binding = new Binding("StatusKey"), Value = "active",
                        Setters = { new Setter { Property = Label.TextColorProperty, Value = Get<Color>("GalnovexTeal") } }
                    },
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("StatusKey"), Value = "archived",
                        Setters = { new Setter {
                            Property = Label.TextColorProperty,
                            Value = Get<Color>("InkMuted")
                        } }
                    },
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("StatusKey"), Value = "inactive",
                        Setters = { new Setter { Property = Label.TextColorProperty, Value = Get<Color>("OrangeAccent") } }
                    }
                }
            };
            badge.SetBinding(Label.TextProperty, "Badge");

            // GreenSoft is the base pill color. No trigger matches active, so active items and
            // unknown keys both keep it, while archived and inactive swap it through the triggers
            // below.
            var chip = new Border
            {
                Padding = new Thickness(8, 4),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                StrokeThickness = 0,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
                BackgroundColor = Get<Color>("GreenSoft"),
                Triggers =
                {
                    new DataTrigger(typeof(Border))
                    {
                        // When StatusKey moves off a matching value, the trigger drops its setter
                        // and the background returns to GreenSoft.
                        Binding = new Binding("StatusKey"), Value = "archived",
                        Setters = { new Setter {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = Get<Color>("Gray100")
                        } }
                    },
                    new DataTrigger(typeof(Border))
                    {
                        Binding = new Binding("StatusKey"), Value = "inactive",
                        Setters = { new Setter {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = Get<Color>("OrangeSoft")
                        } }
                    }
                },
                Content = badge
            };
            // The chip shares row 2 with the detail line, and End alignment pins it to the card's
            // right edge under the chevron.
            Grid.SetRow(chip, 2);
            Grid.SetColumn(chip, 2);
            content.Children.Add(chip);

            root.Content = content;
            // The bordered card is the template's root view, so its padding, style and tap
            // recognizer apply to the whole item.
            return root;
        });

    }
}
