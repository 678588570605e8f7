using System.Collections.Generic;
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views {
    
    
    public partial class MobileCeoAdvisorPage : Microsoft.Maui.Controls.ContentPage {
        
        private sealed partial class CardTemplateBuilder {
            /// <summary>
            /// Called once per item. The card binds IconBackground, Icon and IconTint through the
            /// HexToColor converter, and binds Text.
            /// </summary>
            internal object LoadDataTemplate() {
                Border card = new Border();
                // FindResource throws KeyNotFoundException when "MobileCard" is found neither on a
                // parent nor in the application resources.
                card.Style = (Style) FindResource("MobileCard");
                card.Padding = new Thickness(12d);
                card.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14d, 14d, 14d, 14d) };

                Grid grid = new Grid();
                grid.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star));
                grid.ColumnSpacing = 10d;

                Border iconBadge = new Border();
                iconBadge.WidthRequest = 30d;
                iconBadge.HeightRequest = 30d;
                iconBadge.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IconBackground", converter: (IValueConverter) FindResource("HexToColor")));
                iconBadge.StrokeThickness = 0d;
                iconBadge.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(9d, 9d, 9d, 9d) };
                iconBadge.VerticalOptions = LayoutOptions.Start;

                MobileLucideIcon icon = new MobileLucideIcon();
                icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
                // Fixed 14-unit glyph, centred inside the 30-unit badge.
                icon.SetValue(MobileLucideIcon.SizeProperty, 14d);
                icon.SetBinding(MobileLucideIcon.ColorProperty,
                    new Binding("IconTint", converter: (IValueConverter) FindResource("HexToColor")));
                icon.HorizontalOptions = LayoutOptions.Center;
                icon.VerticalOptions = LayoutOptions.Center;

                iconBadge.Content = icon;
                grid.Children.Add(iconBadge);

                Label textLabel = new Label();
                Grid.SetColumn(textLabel, 1);
                textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                textLabel.FontSize = 13d;
                textLabel.TextColor = (Microsoft.Maui.Graphics.Color) FindResource("Ink");
                // Long texts are cut at the end rather than wrapped.
                textLabel.LineBreakMode = LineBreakMode.TailTruncation;
                textLabel.VerticalOptions = LayoutOptions.Center;

                grid.Children.Add(textLabel);
                card.Content = grid;
                return card;
            }

            /// <summary>
            /// Searches the Resources of each parent in parentValues order, skipping non-visual
            /// parents. Then it searches the application resources. With neither holding the key it
            /// throws rather than returning null, so a missing resource fails while the card is
            /// built.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value)) {
                        return value;
                    }
                }
                if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out object appValue)) {
                    return appValue;
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
