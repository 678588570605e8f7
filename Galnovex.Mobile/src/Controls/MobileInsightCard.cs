/*
 * Wraps one wrapping label in a Border styled by the "MobileCard" resource; the label shows the
 * BindingContext itself, such as a plain string item, through Binding.SelfPath.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>A card showing one insight line (its binding context's text).</summary>
public sealed class MobileInsightCard : ContentView
{
    public MobileInsightCard()
    {
        var text = new Label { FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
        text.SetBinding(Label.TextProperty, Binding.SelfPath);
        text.SetDynamicResource(Label.TextColorProperty, "Ink");
        var card = new Border { Padding = 12, Content = text };
        card.SetDynamicResource(StyleProperty, "MobileCard");
        Content = card;
    }
}
