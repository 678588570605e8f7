/*
 * Builds the mobile Capital screen, creating its view model from App.CapitalStore and refreshing
 * it each time the tab is activated. A nested factory builds each section chip in code: a rounded
 * border holding a bold label, with background and text colors driven by IsSelected through
 * converters. Tapping a chip runs SetSectionCommand on the CapitalRoot element's binding context,
 * passing the item's Key. Resources and named elements are looked up through parentValues, and
 * resources fall back to application resources.
 */
using CommunityToolkit.Maui.Views;
using Galnovex.Application.Services;
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

/// <summary>Mobile Capital screen.</summary>
public partial class MobileCapitalPage : ContentView, Controls.IMobileTab
{
    private CapitalPageViewModel Vm { get; }

    public MobileCapitalPage()
    {
        // App.CapitalStore is null-forgiven, so it must be set before this page is constructed.
        Vm = new CapitalPageViewModel(App.CapitalStore!);
        BindingContext = Vm;
    }

    public void OnTabActivated()
    {
        // Runs on every activation, so the data reloads whenever the tab is shown again.
        Vm.Refresh();
    }

    /// <summary>Builds one section chip: a rounded border with a bold label that selects its section when tapped.</summary>
    private sealed partial class ChipTemplateFactory
    {
        internal object LoadDataTemplate()
        {
            var chip = new Border
            {
                Padding = new Thickness(16d, 9d),
                StrokeThickness = 1d
            };
            // If no scope defines "Gray200", FindResource returns null and null is set as the
            // stroke.
            chip.SetValue(Border.StrokeProperty, FindResource("Gray200"));
            chip.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsSelected", converter: FindResource("ChipBackground") as IValueConverter));
            chip.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20d) };

            var tap = new TapGestureRecognizer();
            // The chip's own context is a section item, so the command comes from the CapitalRoot
            // element's context instead.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SetSectionCommand", source: FindByName("CapitalRoot")));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Key"));
            chip.GestureRecognizers.Add(tap);

            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13d
            };
            label.SetBinding(Label.TextProperty, new Binding("Label"));
            label.SetBinding(Label.TextColorProperty,
                new Binding("IsSelected", converter: FindResource("ChipText") as IValueConverter));

            chip.Content = label;
            return chip;
        }

        private object? FindResource(string key)
        {
            // The first VisualElement holding the key wins; other entries are skipped.
            foreach (var parent in parentValues)
            {
                if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                    return value;
            }

            var app = Microsoft.Maui.Controls.Application.Current;
            if (app != null && app.Resources.TryGetValue(key, out var appValue))
                return appValue;

            return null;
        }

        private object? FindByName(string name)
        {
            foreach (var parent in parentValues)
            {
                // Returns the first non-null match, or null when no entry finds the name.
                if (parent is Element element && element.FindByName(name) is { } found)
                    return found;
            }

            return null;
        }
    }
}
