/*
 * Builds, in code, the card shown for each financial KPI item. The card is a rounded Border
 * holding a header row (an icon badge and a caption), a bold value line and an optional hint line.
 * LoadDataTemplate creates a new element tree on each call and binds it to properties of the
 * card's binding context. Styles, colors and converters come from FindResource, which checks
 * parentValues before the application resources.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
namespace Galnovex.Mobile.Views;
public partial class MobileExecutiveReportsPage : global::Microsoft.Maui.Controls.ContentPage
{
	private sealed partial class FinancialKpiTemplate
	{
		internal object LoadDataTemplate()
		{
			var card = new Border
			{
				Style = FindResource("MobileCard") as Style,
				Padding = new Thickness(12.0),
				Margin = new Thickness(0.0, 0.0, 0.0, 8.0),
				MinimumHeightRequest = 112.0,
				StrokeShape = new RoundRectangle
				{
					CornerRadius = new CornerRadius(16.0, 16.0, 16.0, 16.0)
				}
			};
			// A relative basis of 0.48 gives each card 48% of the FlexLayout's main axis, so two
			// cards fit on one row with some space left over.
			FlexLayout.SetBasis(card, new FlexBasis(0.48f, true));

			var content = new VerticalStackLayout
			{
				Spacing = 5.0
			};

			var header = new HorizontalStackLayout
			{
				Spacing = 8.0
			};

			var iconBadge = new Border
			{
				WidthRequest = 30.0,
				HeightRequest = 30.0,
				StrokeThickness = 0.0,
				StrokeShape = new RoundRectangle
				{
					CornerRadius = new CornerRadius(9.0, 9.0, 9.0, 9.0)
				},
				VerticalOptions = LayoutOptions.Center
			};
			// Colors arrive as hex strings and pass through HexToColor. If that resource is not
			// found, the as-cast yields null and the binding has no converter.
			iconBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackground", converter: FindResource("HexToColor") as IValueConverter));

			var icon = new MobileLucideIcon();
			icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
			// The icon size is set once, not bound, so the 14-unit glyph sits centered in the
			// 30-unit badge.
			icon.SetValue(MobileLucideIcon.SizeProperty, 14.0);
			icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("IconTint", converter: FindResource("HexToColor") as IValueConverter));
			icon.HorizontalOptions = LayoutOptions.Center;
			icon.VerticalOptions = LayoutOptions.Center;
			iconBadge.Content = icon;
			header.Children.Add(iconBadge);

			var captionLabel = new Label
			{
				FontSize = 12.0,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.WordWrap
			};
			captionLabel.SetBinding(Label.TextProperty, new Binding("Label"));
			captionLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
			header.Children.Add(captionLabel);
			content.Children.Add(header);

			var valueLabel = new Label
			{
				FontSize = 17.0,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation,
				MaxLines = 2
			};
			valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
			valueLabel.SetBinding(Label.TextColorProperty, new Binding("ValueColor", converter: FindResource("HexToColor") as IValueConverter));
			content.Children.Add(valueLabel);

			var hintLabel = new Label
			{
				FontSize = 11.0,
				LineBreakMode = LineBreakMode.WordWrap
			};
			hintLabel.SetBinding(Label.TextProperty, new Binding("Hint"));
			hintLabel.SetBinding(Label.TextColorProperty, new Binding("HintColor", converter: FindResource("HexToColor") as IValueConverter));
			// Visibility is bound to Hint itself through StringHasValue, so whether the hint row
			// shows depends on the hint text, not on a separate flag.
			hintLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Hint", converter: FindResource("StringHasValue") as IValueConverter));
			content.Children.Add(hintLabel);

			card.Content = content;
			return card;
		}

		private object FindResource(string key)
		{
			// Earlier entries in parentValues take precedence. A null list skips straight to the
			// application dictionary.
			if (parentValues != null)
			{
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
					{
						return value;
					}
				}
			}
			if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out var appValue))
			{
				return appValue;
			}
			// Returning null lets the callers' as-casts produce a null Style or converter instead
			// of throwing.
			return null;
		}
	}
}
