/*
 * Builds in code the visual tree for one project card. The tree stacks a header (a status icon, a
 * title block and badges), a four-column row of figures and a four-column row of action buttons.
 * Every data-driven value is a binding against the card's binding context, so one layout serves
 * any project item that exposes the bound property names. Fixed styling is pulled through
 * FindResource, which checks root's resources before the application's. The action buttons carry
 * the bound item as their CommandParameter and forward clicks to handlers on root.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views;

public partial class MobileProjectsPage : ContentPage
{
    private sealed partial class ProjectCardTemplate
    {
        /// <summary>
        /// Returns the finished Border as an object. Nothing here holds per-item data, so each call
        /// yields a fresh, unbound card that takes its values once a binding context is set.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var card = new Border();
            // The card's look comes from the "MobileCard" style resource. If neither resource
            // dictionary defines that key, FindResource returns null and the card gets no explicit
            // style.
            card.SetValue(VisualElement.StyleProperty, FindResource("MobileCard"));
            card.Padding = new Thickness(12);
            // Keeps the card at least 44 units tall even if every bound label collapses or hides.
            card.MinimumHeightRequest = 44;

            var content = new VerticalStackLayout { Spacing = 10 };

            // Header: status icon, title block and badges
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 10
            };

            var iconBox = new Border
            {
                WidthRequest = 40,
                HeightRequest = 40,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                VerticalOptions = LayoutOptions.Start
            };
            // The icon tile and the status badge both bind StatusBg through the soft converter, so
            // they share one background tint. The icon itself is coloured from StatusFg.
            iconBox.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("StatusBg", converter: (IValueConverter)FindResource("HexToSoftColor")));

            var icon = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("StatusIcon"));
            // Passed as a double literal because the size is set directly rather than bound.
            icon.SetValue(MobileLucideIcon.SizeProperty, 18d);
            icon.SetBinding(MobileLucideIcon.ColorProperty,
                new Binding("StatusFg", converter: (IValueConverter)FindResource("HexToColor")));
            iconBox.Content = icon;
            header.Children.Add(iconBox);

            var titleBlock = new VerticalStackLayout { Spacing = 3, VerticalOptions = LayoutOptions.Center };
            // Without an explicit column the title block would land in column 0 and overlap the
            // icon, which relies on the default column.
            Grid.SetColumn(titleBlock, 1);

            var nameLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 2
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.SetValue(Label.TextColorProperty, FindResource("Ink"));
            titleBlock.Children.Add(nameLabel);

            var clientLabel = new Label { FontSize = 12, LineBreakMode = LineBreakMode.TailTruncation };
            clientLabel.SetBinding(Label.TextProperty, new Binding("ClientLine"));
            clientLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            // The client line is hidden when ShowClient is false. Because hidden children take no
            // space in a stack layout, the meta line moves up.
            clientLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowClient"));
            titleBlock.Children.Add(clientLabel);

            var metaLabel = new Label { FontSize = 11, LineBreakMode = LineBreakMode.TailTruncation };
            metaLabel.SetBinding(Label.TextProperty, new Binding("MetaLine"));
            metaLabel.SetValue(Label.TextColorProperty, FindResource("Gray500"));
            metaLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMeta"));
            titleBlock.Children.Add(metaLabel);

            header.Children.Add(titleBlock);

            var badges = new VerticalStackLayout { Spacing = 4, VerticalOptions = LayoutOptions.Start };
            Grid.SetColumn(badges, 2);

            // The status badge has no visibility binding, so it shows on every card. The financial
            // badge below appears only when ShowFinancialStatus is true.
            badges.Children.Add(CreateBadge("StatusBg", "StatusLabel", "StatusFg"));

            var financialBadge = CreateBadge("FinancialStatusBg", "FinancialStatusLabel", "FinancialStatusFg");
            financialBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFinancialStatus"));
            badges.Children.Add(financialBadge);

            header.Children.Add(badges);
            content.Children.Add(header);

            // Figures: contracted amount, profit, margin and progress
            var figures = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 4
            };

            // No Grid.SetColumn call here, so the amount block takes the default column 0.
            var amountBlock = new VerticalStackLayout { Spacing = 1 };
            amountBlock.Children.Add(CreateCaption("Contratado"));
            var amountValue = CreateValue("AmountLabel", "Ink");
            // Amount and profit values may wrap onto a second line. The margin value is cut to one
            // line with an ellipsis.
            amountValue.LineBreakMode = LineBreakMode.WordWrap;
            amountValue.MaxLines = 2;
            amountBlock.Children.Add(amountValue);
            figures.Children.Add(amountBlock);

            var utilityBlock = new VerticalStackLayout { Spacing = 1 };
            Grid.SetColumn(utilityBlock, 1);
            utilityBlock.Children.Add(CreateCaption("Utilidad"));
            var utilityValue = CreateValue("UtilityLabel", "Success");
            utilityValue.LineBreakMode = LineBreakMode.WordWrap;
            utilityValue.MaxLines = 2;
            utilityBlock.Children.Add(utilityValue);
            figures.Children.Add(utilityBlock);

            var marginBlock = new VerticalStackLayout { Spacing = 1 };
            Grid.SetColumn(marginBlock, 2);
            marginBlock.Children.Add(CreateCaption("Rentabilidad"));
            var marginValue = CreateValue("MarginLabel", "GalnovexBlue");
            marginValue.LineBreakMode = LineBreakMode.TailTruncation;
            marginBlock.Children.Add(marginValue);
            figures.Children.Add(marginBlock);

            var progressBlock = new VerticalStackLayout { Spacing = 2 };
            Grid.SetColumn(progressBlock, 3);
            progressBlock.Children.Add(CreateCaption("Avance"));
            progressBlock.Children.Add(CreateValue("ProgressLabel", "Ink"));

            var progressBar = new ProgressBar { HeightRequest = 5 };
            // ProgressBar.Progress works on a 0-to-1 scale, so ProgressFraction must be a fraction
            // (0.4 for 40 %). It is not the percentage shown by ProgressLabel.
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("ProgressFraction"));
            progressBar.SetValue(ProgressBar.ProgressColorProperty, FindResource("GalnovexTeal"));
            progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowProgress"));
            progressBlock.Children.Add(progressBar);
            figures.Children.Add(progressBlock);

            content.Children.Add(figures);

            // Actions
            var actions = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 6
            };

            // The filled "Abrir" button sits in column 0 by default. The three outline buttons
            // fill columns 1 to 3.
            var openButton = new Button { Text = "Abrir" };
            openButton.SetValue(VisualElement.BackgroundColorProperty, FindResource("GalnovexBlue"));
            openButton.TextColor = Colors.White;
            openButton.FontSize = 11;
            openButton.FontAttributes = FontAttributes.Bold;
            openButton.HeightRequest = 36;
            openButton.MinimumHeightRequest = 36;
            openButton.CornerRadius = 10;
            openButton.Padding = new Thickness(4, 0);
            // Binding to "." hands the whole bound project to the button. A click handler can then
            // tell which card was pressed from the sender's CommandParameter.
            openButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // Every card's buttons subscribe to the same handlers on root, so one handler serves
            // all cards.
            openButton.Clicked += root.OnOpenClicked;
            actions.Children.Add(openButton);

            // "Editar" gets 4 units of side padding. The longer labels "Cotización" and
            // "Rentabilidad" get 2 so their text has more room inside an equal-width column.
            actions.Children.Add(CreateOutlineButton("Editar", 1, 4, root.OnEditClicked));
            actions.Children.Add(CreateOutlineButton("Cotización", 2, 2, root.OnQuoteClicked));
            actions.Children.Add(CreateOutlineButton("Rentabilidad", 3, 2, root.OnProfitClicked));

            content.Children.Add(actions);

            card.Content = content;
            return card;
        }

        /// <summary>
        /// Looks up a key in root's resources first, so a page-level entry wins over an
        /// application-level one with the same key.
        /// </summary>
        private object FindResource(string key)
        {
            if (root.Resources.TryGetValue(key, out var value))
                return value;
            // The null-conditional call yields null when there is no current application. The
            // comparison with true treats that case as not found.
            if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true)
                return value;
            // Callers pass null on to SetValue or cast it to IValueConverter. A null converter
            // leaves the binding unconverted, but a found resource of the wrong type makes that
            // cast throw InvalidCastException.
            return null;
        }

        /// <summary>
        /// Creates a pill-shaped badge whose background, text and text colour are three separate
        /// binding paths. The same builder serves both the status badge and the financial badge.
        /// </summary>
        private Border CreateBadge(string backgroundPath, string textPath, string foregroundPath)
        {
            var badge = new Border
            {
                StrokeThickness = 0,
                Padding = new Thickness(7, 3),
                HorizontalOptions = LayoutOptions.End,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) }
            };
            // The background binds through the soft-colour converter. The text colour uses the
            // plain hex converter on its own path, as with the icon tile.
            badge.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(backgroundPath, converter: (IValueConverter)FindResource("HexToSoftColor")));

            var text = new Label
            {
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            text.SetBinding(Label.TextProperty, new Binding(textPath));
            text.SetBinding(Label.TextColorProperty,
                new Binding(foregroundPath, converter: (IValueConverter)FindResource("HexToColor")));

            badge.Content = text;
            return badge;
        }

        /// <summary>
        /// Captions are fixed text in muted ink. The figure labels under them carry the bound
        /// values.
        /// </summary>
        private Label CreateCaption(string text)
        {
            var caption = new Label { Text = text, FontSize = 10 };
            caption.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            return caption;
        }

        /// <summary>
        /// colorKey is a resource key, not a binding path, so a value's colour stays the same for
        /// every item. For example, "UtilityLabel" is always shown in the "Success" colour.
        /// </summary>
        private Label CreateValue(string path, string colorKey)
        {
            var value = new Label { FontSize = 11, FontAttributes = FontAttributes.Bold };
            value.SetBinding(Label.TextProperty, new Binding(path));
            value.SetValue(Label.TextColorProperty, FindResource(colorKey));
            return value;
        }

        /// <summary>
        /// Places the button in the given actions-grid column. It matches the open button's 36-unit
        /// height, corner radius and font, but uses a white fill with a one-unit border.
        /// </summary>
        private Button CreateOutlineButton(string text, int column, double horizontalPadding, System.EventHandler clicked)
        {
            var button = new Button
            {
                Text = text,
                BackgroundColor = Colors.White
            };
            Grid.SetColumn(button, column);
            button.SetValue(Button.TextColorProperty, FindResource("Ink"));
            button.SetValue(Button.BorderColorProperty, FindResource("Gray200"));
            button.BorderWidth = 1;
            button.FontSize = 11;
            button.FontAttributes = FontAttributes.Bold;
            button.HeightRequest = 36;
            button.MinimumHeightRequest = 36;
            button.CornerRadius = 10;
            button.Padding = new Thickness(horizontalPadding, 0);
            // As with the open button, the bound item becomes the CommandParameter so the passed
            // handler can identify the project.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            button.Clicked += clicked;
            return button;
        }
    }
}
