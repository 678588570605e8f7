/*
 * Builds one habit card entirely in code and returns its root element, binding each control to
 * properties of the card's binding context, such as Name, CategoryName, StatusKey,
 * ProgressFraction and StreakLabel. The card is a styled Border that stacks three grids: a header
 * with the icon, text and status badge; a stats row with progress, streak and compliance; and an
 * action row with two buttons. Every style, color and converter comes through LookupResource,
 * which reads the page's resources first and then the application's. "Hoy" reaches a command on
 * the context of the element named HabitsRoot, while "Más" calls OnEditClicked.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views;

public partial class MobileHabitsPage
{
    /// <summary>
    /// Tarjeta de un hábito: icono, nombre, categoría, detalle, descripción y recordatorio,
    /// badge de estado, progreso, racha y cumplimiento, con los botones "Hoy" y "Más".
    /// </summary>
    private object LoadDataTemplate()
    {
        var metaIcon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        // The icon glyph comes from MetaIcon, and its tint comes from the item's Color passed
        // through the HexToColor converter; the icon box background further down uses the same
        // Color value with HexToSoftColor, so one property drives both.
        metaIcon.SetBinding(MobileLucideIcon.IconProperty, new Binding("MetaIcon"));
        // SetValue fixes the size at 20 for every card, unlike the bound icon and color.
        metaIcon.SetValue(MobileLucideIcon.SizeProperty, 20d);
        metaIcon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("Color", converter: (IValueConverter)LookupResource("HexToColor")));

        // The 44 by 44 box with a corner radius of 14 sits at the top (Start), so it stays aligned
        // with the name when the info stack grows taller than the box.
        var iconBox = new Border
        {
            WidthRequest = 44,
            HeightRequest = 44,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(14, 14, 14, 14)
            },
            VerticalOptions = LayoutOptions.Start,
            Content = metaIcon
        };
        iconBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color", converter: (IValueConverter)LookupResource("HexToSoftColor")));

        // With MaxLines 2 and TailTruncation, a long name wraps once and ends with an ellipsis
        // instead of pushing the card taller.
        var nameLabel = new Label
        {
            FontSize = 17,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("Ink"),
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2
        };
        nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

        var categoryLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("GalnovexTeal")
        };
        categoryLabel.SetBinding(Label.TextProperty, new Binding("CategoryName"));

        var categoryBadge = new Border
        {
            Padding = new Thickness(8, 4),
            HorizontalOptions = LayoutOptions.Start,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(8, 8, 8, 8)
            },
            BackgroundColor = (Color)LookupResource("GreenSoft"),
            Content = categoryLabel
        };
        // The pill's visibility follows CategoryName through the StringHasValue converter, so it
        // is hidden together with its background when that converter reports no value.
        categoryBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding("CategoryName", converter: (IValueConverter)LookupResource("StringHasValue")));

        var detailLabel = new Label
        {
            FontSize = 12,
            TextColor = (Color)LookupResource("InkMuted"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        detailLabel.SetBinding(Label.TextProperty, new Binding("Detail"));

        var descriptionLabel = new Label
        {
            FontSize = 13,
            TextColor = (Color)LookupResource("InkMuted"),
            LineBreakMode = LineBreakMode.WordWrap,
            MaxLines = 2
        };
        descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
        // Text and visibility both bind to Description, so visibility follows the same
        // StringHasValue test as the category badge.
        descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Description", converter: (IValueConverter)LookupResource("StringHasValue")));

        var bellIcon = new MobileLucideIcon
        {
            VerticalOptions = LayoutOptions.Center
        };
        // The bell is fixed rather than bound, so every card shows the same icon and only the
        // label text changes.
        bellIcon.SetValue(MobileLucideIcon.IconProperty, "bell");
        bellIcon.SetValue(MobileLucideIcon.SizeProperty, 14d);
        // The color resource is passed as returned, without the cast to Color used elsewhere.
        bellIcon.SetValue(MobileLucideIcon.ColorProperty, LookupResource("GalnovexTeal"));

        var reminderLabel = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("GalnovexTeal"),
            VerticalOptions = LayoutOptions.Center
        };
        reminderLabel.SetBinding(Label.TextProperty, new Binding("ReminderLabel"));

        var reminderRow = new HorizontalStackLayout
        {
            Spacing = 6,
            Children =
            {
                bellIcon,
                reminderLabel
            }
        };
        // ShowReminder hides the whole row, bell included, so no lone icon is left behind when
        // there is no reminder.
        reminderRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReminder"));

        var infoStack = new VerticalStackLayout
        {
            Spacing = 6,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                nameLabel,
                categoryBadge,
                detailLabel,
                descriptionLabel,
                reminderRow
            }
        };

        // The default text color is OrangeAccent. The DataTriggers on StatusKey switch it to
        // GalnovexTeal for "done" and InkMuted for "archived", and any other key keeps orange.
        // When StatusKey changes to an unmatched value, the trigger's setter is removed and the
        // base color returns.
        var badgeLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("OrangeAccent"),
            Triggers =
            {
                new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("StatusKey"),
                    Value = "done",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Label.TextColorProperty,
                            Value = LookupResource("GalnovexTeal")
                        }
                    }
                },
                new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("StatusKey"),
                    Value = "archived",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Label.TextColorProperty,
                            Value = LookupResource("InkMuted")
                        }
                    }
                }
            }
        };
        badgeLabel.SetBinding(Label.TextProperty, new Binding("Badge"));

        // These background triggers mirror the text triggers above: OrangeSoft by default,
        // GreenSoft for "done" and Gray100 for "archived". A new status needs a matching pair in
        // both places.
        var statusBadge = new Border
        {
            Padding = new Thickness(8, 4),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(8, 8, 8, 8)
            },
            BackgroundColor = (Color)LookupResource("OrangeSoft"),
            Triggers =
            {
                new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("StatusKey"),
                    Value = "done",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = LookupResource("GreenSoft")
                        }
                    }
                },
                new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("StatusKey"),
                    Value = "archived",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = LookupResource("Gray100")
                        }
                    }
                }
            },
            Content = badgeLabel
        };

        // The columns are Auto, Star and Auto, so the info stack gets only the width left between
        // the icon and the badge. That bounded width is what makes the name's truncation take
        // effect.
        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 12
        };
        header.Add(iconBox, 0);
        header.Add(infoStack, 1);
        header.Add(statusBadge, 2);

        var progressBar = new ProgressBar
        {
            ProgressColor = (Color)LookupResource("GalnovexTeal"),
            HeightRequest = 6
        };
        // ProgressFraction is bound directly, and ProgressBar reads Progress on a 0 to 1 scale, so
        // 0.5 fills half the bar.
        progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("ProgressFraction"));

        var progressLabel = new Label
        {
            FontSize = 10,
            TextColor = (Color)LookupResource("InkMuted"),
            HorizontalTextAlignment = TextAlignment.Center
        };
        progressLabel.SetBinding(Label.TextProperty, new Binding("ProgressLabel"));

        // WidthRequest 48 keeps the Auto column narrow, so the two Star columns beside it share
        // the rest of the row equally.
        var progressStack = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 48,
            Children =
            {
                progressBar,
                progressLabel
            }
        };

        var streakValue = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("Ink")
        };
        streakValue.SetBinding(Label.TextProperty, new Binding("StreakLabel"));

        var streakStack = new VerticalStackLayout
        {
            Spacing = 2,
            Children =
            {
                new Label
                {
                    // These captions are fixed Spanish text, not bound.
                    Text = "Racha",
                    FontSize = 11,
                    TextColor = (Color)LookupResource("Gray500")
                },
                streakValue
            }
        };

        var complianceValue = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("Ink")
        };
        // This binds ProgressLabel, the same property as the small label under the progress bar,
        // so both show identical text.
        complianceValue.SetBinding(Label.TextProperty, new Binding("ProgressLabel"));

        var complianceStack = new VerticalStackLayout
        {
            Spacing = 2,
            Children =
            {
                new Label
                {
                    Text = "Cumplimiento",
                    FontSize = 11,
                    TextColor = (Color)LookupResource("Gray500")
                },
                complianceValue
            }
        };

        // Progress takes the width it needs, and streak and compliance then split what remains in
        // half each.
        var stats = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 12
        };
        stats.Add(progressStack, 0);
        stats.Add(streakStack, 1);
        stats.Add(complianceStack, 2);

        var todayButton = new Button
        {
            Text = "Hoy",
            Style = (Style)LookupResource("MobileSecondaryButton"),
            FontSize = 14
        };
        // The card's own binding context is the item, so the source is the element named
        // HabitsRoot, and the path walks to its BindingContext to find ToggleTodayCommand.
        todayButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ToggleTodayCommand", source: FindByName("HabitsRoot")));
        // The "." path passes the whole item as the parameter, so the command knows which habit to
        // toggle.
        todayButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        // InvertedBool on IsArchived disables the button for archived habits.
        todayButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsArchived", converter: (IValueConverter)LookupResource("InvertedBool")));

        var moreButton = new Button
        {
            Text = "Más",
            Style = (Style)LookupResource("MobileSecondaryButton"),
            FontSize = 14
        };
        // This button uses a Clicked handler rather than a Command. Binding the item as
        // CommandParameter still makes it available on the sending button.
        moreButton.Clicked += OnEditClicked;
        moreButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

        var actions = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 8
        };
        actions.Add(todayButton, 0);
        actions.Add(moreButton, 1);

        // Padding is set locally, and local values take precedence over any padding set by the
        // MobileCard style.
        return new Border
        {
            Style = (Style)LookupResource("MobileCard"),
            Padding = new Thickness(16),
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children =
                {
                    header,
                    stats,
                    actions
                }
            }
        };
    }

    /// <summary>
    /// TryGetValue on the page's Resources is tried first. On a miss, for example "Ink" defined
    /// only at application level, the application dictionary's indexer is used, and it throws if
    /// the key is absent there as well. Callers cast the result, so a resource of the wrong type
    /// fails at the cast.
    /// </summary>
    private object LookupResource(string key) =>
        Resources.TryGetValue(key, out var value)
            ? value
            : Microsoft.Maui.Controls.Application.Current.Resources[key];
}
