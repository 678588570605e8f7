/*
 * Builds in code the view for one help-category chip on the module board page: a rounded Border
 * wrapping a Label. The chip's bindings expect an item that exposes Key, Title and IsActive. Title
 * fills the label, IsActive switches the background, text color and weight through paired data
 * triggers, and Key is passed along when the chip is tapped. Taps go to OnHelpCategoryTapped on
 * root.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Galnovex.Mobile.Views;

namespace Galnovex.Mobile.Views;

public partial class MobileModuleBoardPage
{
    private sealed partial class HelpCategoryCardTemplate
    {
        /// <summary>
        /// Creates a new Border, recognizer and label on every call, so each rendered item gets its
        /// own tree and triggers.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // This binding resolves against the item's binding context, so the tapped chip's Key
            // becomes the recognizer's CommandParameter.
            Binding parameterBinding = new Binding("Key");

            TapGestureRecognizer recognizer = new TapGestureRecognizer();

            // The handler is subscribed to the Tapped event rather than set as a command, so the
            // bound Key reaches it through the event args' Parameter.
            recognizer.Tapped += root.OnHelpCategoryTapped;

            recognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, parameterBinding);

            Border chip = new Border
            {
                Padding = new Thickness(12, 10),
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(10)
                }
            };

            // The recognizer is attached to the Border rather than the Label, so the whole padded
            // area responds to taps.
            chip.GestureRecognizers.Add(recognizer);

            // Each IsActive state has its own trigger. If the value matches neither, such as null,
            // the Border keeps its default background.
            chip.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding("IsActive"),
                Value = "True",
                Setters =
                {
                    new Setter
                    {
                        Property = Border.BackgroundColorProperty,
                        Value = Color.FromArgb("#146545DF")
                    }
                }
            });

            chip.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding("IsActive"),
                Value = "False",
                Setters =
                {
                    new Setter
                    {
                        Property = Border.BackgroundColorProperty,
                        Value = Colors.Transparent
                    }
                }
            });

            // WordWrap lets long titles span several lines. Active text is bold and colored, while
            // inactive text only changes color, so its weight stays at the default.
            Label label = new Label
            {
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                Triggers =
                {
                    new DataTrigger (typeof (Label))
                    {
                        Binding = new Binding("IsActive"),
                        Value = "True",
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.FontAttributesProperty,
                                Value = FontAttributes.Bold
                            },
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = Color.FromArgb("#6545DF")
                            }
                        }
                    },
                    new DataTrigger (typeof (Label))
                    {
                        Binding = new Binding("IsActive"),
                        Value = "False",
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = Color.FromArgb("#64748B")
                            }
                        }
                    }
                }
            };

            // Title is read from the same item context as Key and IsActive.
            label.SetBinding(Label.TextProperty, new Binding("Title"));

            chip.Content = label;

            // The caller receives the chip as the root view for the item.
            return chip;
        }
    }
}
