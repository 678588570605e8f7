/*
 * Builds one board item's view in code: a bold title above a smaller body, both word-wrapped,
 * bound to the item's Title and Body and colored from theme resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileModuleBoardPage : ContentPage
{
	private sealed partial class BoardItemTemplate
	{
		/// <summary>
		/// Each call builds a new layout, so items never share controls.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var titleLabel = new Label
			{
				FontSize = 15.0,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.WordWrap
			};
			titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
			// A dynamic resource lets the color follow runtime changes to Ink.
			titleLabel.SetDynamicResource(Label.TextColorProperty, "Ink");

			var bodyLabel = new Label
			{
				FontSize = 13.0,
				LineBreakMode = LineBreakMode.WordWrap
			};
			bodyLabel.SetBinding(Label.TextProperty, new Binding("Body"));
			bodyLabel.SetDynamicResource(Label.TextColorProperty, "InkMuted");

			var layout = new VerticalStackLayout
			{
				Spacing = 6.0
			};
			layout.Children.Add(titleLabel);
			layout.Children.Add(bodyLabel);
			return layout;
		}
	}
}
