/*
 * Builds in code the visual tree for one session entry: a rounded, light-filled border around a
 * vertical stack of three labels. The labels are bound to the item's Device, Browser and
 * StartedLabel properties. LoadDataTemplate creates new controls on each call and returns the
 * border as an object. FindResource supplies the stroke and text colors from application
 * resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views
{
    public partial class MobileAccountPage : ContentPage
    {
        private sealed partial class AccountBlockTemplate {
            internal object LoadDataTemplate() {
                var border = new Border
                {
                    BackgroundColor = Color.FromArgb("#F8FAFC"),
                    StrokeThickness = 1d,
                    Padding = new Thickness(12d),
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12d, 12d, 12d, 12d) }
                };
                // The stroke color comes from the "Gray200" application resource; if that key is
                // absent, the stroke is set to null.
                border.SetValue(Border.StrokeProperty, FindResource("Gray200"));

                var stack = new VerticalStackLayout { Spacing = 2d };

                var deviceLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13d
                };
                // No binding source is set, so each binding resolves against whatever
                // BindingContext the hosting item receives.
                deviceLabel.SetBinding(Label.TextProperty, new Binding("Device"));
                stack.Children.Add(deviceLabel);

                var browserLabel = new Label { FontSize = 12d };
                browserLabel.SetBinding(Label.TextProperty, new Binding("Browser"));
                browserLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
                stack.Children.Add(browserLabel);

                var startedLabel = new Label { FontSize = 11d };
                startedLabel.SetBinding(Label.TextProperty, new Binding("StartedLabel"));
                startedLabel.SetValue(Label.TextColorProperty, FindResource("Gray400"));
                stack.Children.Add(startedLabel);

                border.Content = stack;
                return border;
            }

            private static object FindResource(string key) {
                var app = Microsoft.Maui.Controls.Application.Current;
                // Yields null either when no Application is running or when the key is absent.
                return app != null && app.Resources.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
