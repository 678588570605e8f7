/*
 * Builds the visual tree for one card on the module board page and receives the module key from
 * navigation. The factory creates a styled border holding three labels bound to Label, Value and
 * Hint on the binding context, resolving each style and colour by key through the owner's
 * ancestors, then the application.
 */
using Galnovex.Mobile.Shared;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(ModuleKeyText), "key")]
public partial class MobileModuleBoardPage : ContentPage
{
    /// <summary>
    /// Shell navigation sets this from the "key" query parameter; it is write-only, so the page
    /// reads _moduleKey instead.
    /// </summary>
    public string ModuleKeyText { set => this._moduleKey = value; }

    private sealed class CardTemplateFactory
    {
        private readonly Element _owner;

        public CardTemplateFactory(Element owner) => _owner = owner;

        /// <summary>
        /// Each call returns a new Border, so every item gets its own tree.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var card = new Border();
            card.SetValue(VisualElement.StyleProperty, FindResource("MobileCard"));
            card.Padding = new Thickness(12);

            var stack = new VerticalStackLayout { Spacing = 4 };
            stack.Children.Add(CreateLabel("Label", 11d, FontAttributes.None, "InkMuted"));
            stack.Children.Add(CreateLabel("Value", 16d, FontAttributes.Bold, "Ink"));
            stack.Children.Add(CreateLabel("Hint", 10d, FontAttributes.None, "Gray500"));

            card.Content = stack;
            return card;
        }

        private Label CreateLabel(string path, double fontSize, FontAttributes attributes, string colorKey)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            if (attributes != FontAttributes.None)
                label.FontAttributes = attributes;
            label.FontSize = fontSize;
            label.SetValue(Label.TextColorProperty, FindResource(colorKey));
            return label;
        }

        private object FindResource(string key)
        {
            // The nearest ancestor wins: a key in the owner's own resources shadows the same key
            // higher up or in the application. Non-visual elements are only stepped through.
            for (Element element = _owner; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources.TryGetValue(key, out var value))
                    return value;
            }

            var resources = Microsoft.Maui.Controls.Application.Current?.Resources;
            if (resources != null && resources.TryGetValue(key, out var appValue))
                return appValue;

            // A missing key throws while the template is built, not later at render time.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
