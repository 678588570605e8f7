/*
 * Builds a color-picker item view in code: a circle filled from each item's Color and outlined
 * from its StrokeHex, both passed through a hex-to-color converter. Tapping the circle runs
 * SelectColorCommand from the page root's binding context, with the tapped item as the parameter.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(FundIdText), "fundId")]
public partial class MobileFundFormPage : ContentPage
{
    private sealed class ColorChoiceTemplate
    {
        private readonly MobileFundFormPage _page;

        internal ColorChoiceTemplate(MobileFundFormPage page)
        {
            _page = page;
        }

        internal object LoadDataTemplate()
        {
            var border = new Border
            {
                WidthRequest = 36,
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.Center,
                StrokeThickness = 2,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(18) },
            };
            border.SetBinding(Border.StrokeProperty,
                new Binding("StrokeHex", converter: FindHexToColor()));
            border.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Color", converter: FindHexToColor()));

            // The command is bound through the element named Root because each template instance's
            // binding context is a color item, not the page's view model.
            var rootRef = _page.FindByName("Root");
            var gesture = new TapGestureRecognizer();
            gesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SelectColorCommand", source: rootRef));
            // The "." path passes the whole bound item to the command.
            gesture.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Binding("."));
            border.GestureRecognizers.Add(gesture);

            return border;
        }

        /// <summary>
        /// Page resources are checked before application resources.
        /// </summary>
        private IValueConverter? FindHexToColor()
        {
            if (_page.Resources.TryGetValue("HexToColor", out var value))
                return value as IValueConverter;

            if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("HexToColor", out value) == true)
                return value as IValueConverter;

            // Null comes back when neither scope has the key or the value is not a converter, and
            // the bindings then run without one.
            return null;
        }
    }
}
