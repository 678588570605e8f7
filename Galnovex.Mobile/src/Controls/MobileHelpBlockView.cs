/*
 * Shows a help block as a bold title over a muted body text; both labels wrap and are bound by
 * path to the Title and Body of the inherited BindingContext.
 */
namespace Galnovex.Mobile.Controls;

/// <summary>One help block (its binding context's Title and Body).</summary>
public sealed class MobileHelpBlockView : ContentView
{
    public MobileHelpBlockView()
    {
        var title = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap };
        // No source is given, so the path is resolved against whatever BindingContext the view
        // receives.
        title.SetBinding(Label.TextProperty, "Title");
        title.SetDynamicResource(Label.TextColorProperty, "Ink");
        var body = new Label { FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
        body.SetBinding(Label.TextProperty, "Body");
        body.SetDynamicResource(Label.TextColorProperty, "InkMuted");
        Content = new VerticalStackLayout { Spacing = 4, Children = { title, body } };
    }
}
