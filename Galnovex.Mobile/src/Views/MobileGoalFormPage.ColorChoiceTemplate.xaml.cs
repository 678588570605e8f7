/*
 * Builds, in code, the visual for each color choice on the goal form: a round bordered swatch
 * whose fill and outline come from hex strings on the bound item. The hex strings go through a
 * converter that is looked up from a root element upward, then in application resources. Tapping a
 * swatch runs the root's SelectColorCommand with the item itself as parameter.
 */
using Galnovex.Mobile.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views
{
    [QueryProperty(nameof(GoalIdText), "goalId")]
    public partial class MobileGoalFormPage : ContentPage
    {
        /// <summary>
        /// Filled during navigation from the goalId query parameter, as the class attribute
        /// declares.
        /// </summary>
        public string? GoalIdText { get; set; }

        private sealed class ColorSwatchTemplate
        {
            private readonly Element root;

            internal ColorSwatchTemplate(Element root)
            {
                this.root = root;
            }

            internal object LoadDataTemplate()
            {
                // Null when no resource has this key or the resource found is not a value
                // converter.
                var hexToColor = FindResource("HexToColor") as IValueConverter;

                var tap = new TapGestureRecognizer();

                var swatch = new Border
                {
                    StrokeThickness = 2,
                    WidthRequest = 36,
                    HeightRequest = 36,
                    HorizontalOptions = LayoutOptions.Center,
                    StrokeShape = new RoundRectangle { CornerRadius = new Microsoft.Maui.CornerRadius(18) }
                };
                swatch.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: hexToColor));
                swatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color", converter: hexToColor));

                // Sourced from root because the swatch's own binding context is the color item,
                // not the page's view model.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectColorCommand", source: root));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                swatch.GestureRecognizers.Add(tap);

                return swatch;
            }

            private object? FindResource(string key)
            {
                // The nearest ancestor defining the key wins, and the search stops at that first
                // match.
                for (Element? element = root; element != null; element = element.Parent)
                {
                    if (element is VisualElement visual && visual.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
