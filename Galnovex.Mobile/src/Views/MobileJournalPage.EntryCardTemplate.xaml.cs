/*
 * Builds, in code, the card that shows one journal entry: a rounded Border holding a three-column
 * grid with a book icon badge, a title, date and preview stack, and a chevron. The text labels
 * bind to the item's Title, DateLabel and Preview, so the card takes its data from whatever
 * binding context the list gives it. Tapping the card calls root.OnEntryTapped. Colors, the card
 * style and the converter are resolved by key through FindResource.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileJournalPage : ContentPage
{
    private sealed partial class JournalEntryTemplate
    {
        /// <summary>
        /// Each call returns a new card tree, so no views are shared between items. The root Border
        /// is returned as object.
        /// </summary>
        internal object LoadDataTemplate()
        {
            Border border = new();
            border.SetValue(VisualElement.StyleProperty, FindResource("MobileCard"));
            border.SetValue(Border.PaddingProperty, new Thickness(16.0));

            TapGestureRecognizer tapGestureRecognizer = new();
            tapGestureRecognizer.Tapped += root.OnEntryTapped;
            // Binding "." binds to the whole binding context, so the tapped entry item itself
            // reaches the handler as CommandParameter and the handler can tell which entry was
            // tapped.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            border.GestureRecognizers.Add(tapGestureRecognizer);

            Grid grid = new();
            // The columns are Auto for the icon, Star for the text and Auto for the chevron. The
            // text column gets whatever width is left, so long titles truncate instead of pushing
            // the chevron off the card.
            grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)));
            grid.SetValue(Grid.ColumnSpacingProperty, 12.0);

            // No Grid.Column is set here, so the badge takes the default column 0.
            Border iconBorder = new();
            iconBorder.SetValue(VisualElement.WidthRequestProperty, 44.0);
            iconBorder.SetValue(VisualElement.HeightRequestProperty, 44.0);
            iconBorder.SetValue(VisualElement.BackgroundColorProperty, FindResource("GreenSoft"));
            iconBorder.SetValue(Border.StrokeThicknessProperty, 0.0);
            iconBorder.SetValue(Border.StrokeShapeProperty, new RoundRectangle
            {
                CornerRadius = new CornerRadius(14.0, 14.0, 14.0, 14.0)
            });
            // Start alignment keeps the badge at the top of the card when the title wraps to two
            // lines or the preview is shown.
            iconBorder.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);

            MobileLucideIcon mobileLucideIcon = new();
            mobileLucideIcon.SetValue(MobileLucideIcon.IconProperty, "book-open");
            mobileLucideIcon.SetValue(MobileLucideIcon.SizeProperty, 20.0);
            mobileLucideIcon.SetValue(MobileLucideIcon.ColorProperty, FindResource("GalnovexTeal"));
            mobileLucideIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            mobileLucideIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            iconBorder.SetValue(Border.ContentProperty, mobileLucideIcon);
            grid.Children.Add(iconBorder);

            VerticalStackLayout verticalStackLayout = new();
            verticalStackLayout.SetValue(Grid.ColumnProperty, 1);
            verticalStackLayout.SetValue(StackBase.SpacingProperty, 4.0);
            verticalStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

            Label label = new();
            label.SetBinding(Label.TextProperty, new Binding("Title"));
            label.SetValue(Label.FontSizeProperty, 17.0);
            label.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            label.SetValue(Label.TextColorProperty, FindResource("Ink"));
            label.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
            // Long titles wrap to at most two lines, and tail truncation ends anything longer with
            // an ellipsis.
            label.SetValue(Label.MaxLinesProperty, 2);
            verticalStackLayout.Children.Add(label);

            Label label2 = new();
            label2.SetBinding(Label.TextProperty, new Binding("DateLabel"));
            label2.SetValue(Label.FontSizeProperty, 12.0);
            label2.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            label2.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
            verticalStackLayout.Children.Add(label2);

            Label label3 = new();
            label3.SetBinding(Label.TextProperty, new Binding("Preview"));
            label3.SetValue(Label.FontSizeProperty, 14.0);
            label3.SetValue(Label.TextColorProperty, FindResource("Gray500"));
            label3.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
            label3.SetValue(Label.MaxLinesProperty, 3);
            // Visibility comes from the StringHasValue converter applied to Preview, so this
            // line's shown state follows that converter's result.
            label3.SetBinding(VisualElement.IsVisibleProperty, new Binding("Preview", converter: (IValueConverter)FindResource("StringHasValue")));
            verticalStackLayout.Children.Add(label3);
            grid.Children.Add(verticalStackLayout);

            MobileLucideIcon mobileLucideIcon2 = new();
            mobileLucideIcon2.SetValue(Grid.ColumnProperty, 2);
            mobileLucideIcon2.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
            mobileLucideIcon2.SetValue(MobileLucideIcon.SizeProperty, 20.0);
            mobileLucideIcon2.SetValue(MobileLucideIcon.ColorProperty, FindResource("Gray400"));
            mobileLucideIcon2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            grid.Children.Add(mobileLucideIcon2);

            border.SetValue(Border.ContentProperty, grid);
            return border;
        }

        /// <summary>
        /// Page-level resources are checked first, so a key defined on root overrides the same key
        /// in the application resources.
        /// </summary>
        private object FindResource(string key)
        {
            if (root.Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // If neither dictionary has the key, null is returned, and callers pass it straight
            // into SetValue or the converter cast.
            return null;
        }
    }
}
