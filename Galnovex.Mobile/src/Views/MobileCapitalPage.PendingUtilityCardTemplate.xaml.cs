/*
 * Builds, in code, the card that a data template produces for each pending item: a rounded,
 * theme-aware border containing a two-column grid. The left column stacks the bound Origin,
 * BusinessUnit and DateLabel texts, and the right column shows PendingLabel above a fixed "Asignar
 * →" hint. Tapping the card calls OnPendingUtilityTapped on root, passing the item's Id as the
 * tap's parameter. All bindings resolve against the item set as the card's BindingContext.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileCapitalPage : ContentView, IMobileTab
{
    private sealed partial class DataTemplateBuilder2
    {
        /// <summary>
        /// Each call returns a new, unshared view tree, so each item gets its own card and gesture
        /// recognizer.
        /// </summary>
        internal object LoadDataTemplate()
        {
            Border widgetCard = new Border();
            // The first color applies in the light theme and the second in the dark theme. The
            // cast requires the "White" key to be present in the application resources and to hold
            // a Color when the template loads.
            widgetCard.SetAppThemeColor(Border.BackgroundColorProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["White"], Color.FromArgb("#1E293B"));
            widgetCard.SetAppThemeColor(Border.StrokeProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray200"], Color.FromArgb("#334155"));
            widgetCard.Padding = new Thickness(14);
            widgetCard.StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(16, 16, 16, 16)
            };
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Subscribing by event ties the handler to root for the card's lifetime.
            tapGestureRecognizer.Tapped += root.OnPendingUtilityTapped;
            // The bound Id becomes the Parameter of the TappedEventArgs that the handler receives,
            // which identifies the tapped item.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id", Microsoft.Maui.Controls.BindingMode.Default, null, null, null));
            widgetCard.GestureRecognizers.Add(tapGestureRecognizer);
            // The star column takes whatever width the auto column leaves after sizing to the
            // pending amount and hint.
            Grid grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    [
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                    ]),
                ColumnSpacing = 12
            };
            // This stack has no column set, so it sits in column 0, the star column.
            VerticalStackLayout verticalStackLayout = new VerticalStackLayout
            {
                Spacing = 4
            };
            Label label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            label.SetBinding(Label.TextProperty, new Microsoft.Maui.Controls.Binding("Origin", Microsoft.Maui.Controls.BindingMode.Default, null, null, null));
            label.SetAppThemeColor(Label.TextColorProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["Ink"], (Color)Microsoft.Maui.Controls.Application.Current.Resources["White"]);
            // Tail truncation keeps a long Origin on one line inside the star column instead of
            // wrapping.
            label.LineBreakMode = LineBreakMode.TailTruncation;
            verticalStackLayout.Children.Add(label);
            Label label2 = new Label
            {
                FontSize = 12
            };
            label2.SetBinding(Label.TextProperty, new Microsoft.Maui.Controls.Binding("BusinessUnit", Microsoft.Maui.Controls.BindingMode.Default, null, null, null));
            label2.SetAppThemeColor(Label.TextColorProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["InkMuted"], (Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray200"]);
            verticalStackLayout.Children.Add(label2);
            Label label3 = new Label
            {
                FontSize = 11
            };
            label3.SetBinding(Label.TextProperty, new Microsoft.Maui.Controls.Binding("DateLabel", Microsoft.Maui.Controls.BindingMode.Default, null, null, null));
            label3.SetAppThemeColor(Label.TextColorProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray500"], (Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray200"]);
            verticalStackLayout.Children.Add(label3);
            grid.Children.Add(verticalStackLayout);
            VerticalStackLayout verticalStackLayout2 = new VerticalStackLayout
            {
                Spacing = 2
            };
            // Placing this stack in column 1 puts it in the auto column. Its labels are
            // end-aligned so they line up with the card's right edge.
            verticalStackLayout2.SetValue(Grid.ColumnProperty, 1);
            verticalStackLayout2.VerticalOptions = LayoutOptions.Center;
            Label label4 = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            label4.SetBinding(Label.TextProperty, new Microsoft.Maui.Controls.Binding("PendingLabel", Microsoft.Maui.Controls.BindingMode.Default, null, null, null));
            label4.SetAppThemeColor(Label.TextColorProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["GreenPrimary"], Color.FromArgb("#2D8C5E"));
            verticalStackLayout2.Children.Add(label4);
            // This label's text is fixed and unbound, so it reads the same on every card.
            Label label5 = new Label
            {
                Text = "Asignar →",
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            label5.SetAppThemeColor(Label.TextColorProperty, (Color)Microsoft.Maui.Controls.Application.Current.Resources["InkMuted"], (Color)Microsoft.Maui.Controls.Application.Current.Resources["Gray200"]);
            verticalStackLayout2.Children.Add(label5);
            grid.Children.Add(verticalStackLayout2);
            // The grid is the border's only child, so the 14-unit padding surrounds both columns.
            widgetCard.Content = grid;
            return widgetCard;
        }
    }
}
