/*
 * Builds the mobile landing page in code as a scrollable column: logo, tagline, hero image, two
 * call-to-action bars, a card for linking a desktop and a security footer. Each tappable area
 * pushes a new page onto the navigation stack. The builder methods create the translatable labels
 * with no text and return them through out parameters into readonly fields. ApplyLocalizedStrings
 * then fills those labels, and the constructor passes it to MauiUiLocalizer.Bind as its final
 * step.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views.Auth;

/// <summary>Landing móvil.</summary>
public class MobileWelcomePage : ContentPage
{
    /// <summary>
    /// These labels get their text from localized strings. Each is assigned once in the
    /// constructor, either directly or through a builder's out argument, and after that only its
    /// text is changed.
    /// </summary>
    private readonly Label _taglineLabel;
    private readonly Label _loginCtaLabel;
    private readonly Label _registerCtaLabel;
    private readonly Label _desktopQuestionLabel;
    private readonly Label _desktopLinkLabel;
    private readonly Label _desktopHintLabel;
    private readonly Label _securityLabel;

    public MobileWelcomePage()
    {
        BackgroundColor = Colors.White;
        // Hides the navigation bar when the page sits inside a NavigationPage.
        NavigationPage.SetHasNavigationBar(this, false);

        // The wordmark is built from two spans so the "365" suffix can take the teal accent
        // colour.
        var logo = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 32,
            FontAttributes = FontAttributes.Bold,
            FormattedText = new FormattedString
            {
                Spans =
                {
                    new Span { Text = "Galnovex", TextColor = Color.FromArgb("#111827") },
                    new Span { Text = "365", TextColor = MobileAuthVisual.Teal }
                }
            }
        };

        // Created with no text; the localized tagline is set through ApplyLocalizedStrings.
        _taglineLabel = new Label
        {
            FontSize = 15,
            TextColor = MobileAuthVisual.Muted,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap,
            Margin = new Thickness(12, 0, 12, 4)
        };

        // The out argument can fill a readonly field because this runs inside the constructor.
        // Each tap pushes a new MobileLoginPage instance.
        var loginButton = BuildCtaButton(filled: true, out _loginCtaLabel, async () =>
            await Navigation.PushAsync(new MobileLoginPage()).ConfigureAwait(true));

        var registerButton = BuildCtaButton(filled: false, out _registerCtaLabel, async () =>
            await Navigation.PushAsync(new MobileRegisterPage()).ConfigureAwait(true));

        // Three labels come back for localization, and a tap anywhere on the card opens the device
        // link page.
        var desktopCard = BuildDesktopLinkCard(out _desktopQuestionLabel, out _desktopLinkLabel, out _desktopHintLabel, async () =>
            await Navigation.PushAsync(new MobileDeviceLinkPage()).ConfigureAwait(true));

        var securityFooter = BuildSecurityFooter(out _securityLabel);

        // The ScrollView lets the tall column scroll on short screens, so the footer can still be
        // reached.
        var scroll = new ScrollView();
        var stack = new VerticalStackLayout
        {
            Padding = new Thickness(24, 36, 24, 28),
            Spacing = 14,
            Children =
            {
                new Image
                {
                    // Image sources are given as file names, which MAUI resolves from the app's
                    // bundled images.
                    Source = "welcome_logo.png",
                    WidthRequest = 64,
                    HeightRequest = 64,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit
                },
                logo,
                _taglineLabel,
                new Image
                {
                    Source = "welcome_devices_hero.png",
                    HeightRequest = 220,
                    HorizontalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 4, 0, 8)
                },
                loginButton,
                registerButton,
                desktopCard,
                securityFooter
            }
        };

        scroll.Content = stack;
        Content = scroll;

        // Runs after every label field has been assigned, so the callback finds all of the labels
        // built.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        // The title is fixed text and is not looked up through the localizer.
        Title = "Galnedor365";
        MauiUiLocalizer.SetText(_taglineLabel, AuthUiStrings.WelcomeTagline);
        MauiUiLocalizer.SetText(_loginCtaLabel, AuthUiStrings.LoginButton);
        MauiUiLocalizer.SetText(_registerCtaLabel, AuthUiStrings.RegisterButton);
        MauiUiLocalizer.SetText(_desktopQuestionLabel, AuthUiStrings.HaveDesktop);
        MauiUiLocalizer.SetText(_desktopLinkLabel, AuthUiStrings.LinkDesktop);
        MauiUiLocalizer.SetText(_desktopHintLabel, AuthUiStrings.WelcomeDesktopLinkHint);
        MauiUiLocalizer.SetText(_securityLabel, AuthUiStrings.WelcomeSecurity);
    }

    /// <summary>
    /// Builds a rounded 52-high tappable bar with an icon and a caption. When filled is true it has
    /// a teal background and white text; otherwise it has a white background, a 1.5 teal outline
    /// and teal text. The caption label is handed back through label so it can be localized.
    /// </summary>
    private static View BuildCtaButton(bool filled, out Label label, Func<Task> onClick)
    {
        label = new Label
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            TextColor = filled ? Colors.White : MobileAuthVisual.Teal,
            VerticalTextAlignment = TextAlignment.Center
        };

        var icon = new Label
        {
            Text = "👤",
            FontSize = 16,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };

        var border = new Border
        {
            HeightRequest = 52,
            StrokeThickness = filled ? 0 : 1.5,
            Stroke = MobileAuthVisual.Teal,
            BackgroundColor = filled ? MobileAuthVisual.Teal : Colors.White,
            StrokeShape = new RoundRectangle { CornerRadius = 14 },
            Padding = new Thickness(16, 0),
            Content = new HorizontalStackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { icon, label }
            }
        };

        // The gesture is attached to the Border, so the whole bar responds to taps and not just
        // the text.
        var tap = new TapGestureRecognizer();
        tap.Tapped += async (_, _) => await onClick().ConfigureAwait(true);
        border.GestureRecognizers.Add(tap);

        return border;
    }

    /// <summary>
    /// Builds the light blue card: a white 52x52 icon square beside a stack of three text labels.
    /// The labels are returned with no text so they can be localized, and the whole card reacts to
    /// taps.
    /// </summary>
    private static View BuildDesktopLinkCard(
        out Label questionLabel,
        out Label linkLabel,
        out Label hintLabel,
        Func<Task> onClick)
    {
        var iconBox = new Border
        {
            WidthRequest = 52,
            HeightRequest = 52,
            StrokeThickness = 0,
            BackgroundColor = Colors.White,
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Padding = 8,
            Content = new Label
            {
                Text = "▦",
                FontSize = 22,
                TextColor = MobileAuthVisual.Ink,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            }
        };

        questionLabel = new Label
        {
            FontSize = 12,
            TextColor = MobileAuthVisual.Muted,
            LineBreakMode = LineBreakMode.WordWrap
        };

        linkLabel = new Label
        {
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            TextColor = MobileAuthVisual.Ink
        };

        hintLabel = new Label
        {
            FontSize = 12,
            TextColor = MobileAuthVisual.Muted,
            LineBreakMode = LineBreakMode.WordWrap
        };

        var textStack = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center,
            Children = { questionLabel, linkLabel, hintLabel }
        };

        // Auto then Star columns keep the icon at its requested width and give the remaining width
        // to the text, whose question and hint labels wrap.
        var innerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            },
            ColumnSpacing = 12
        };

        innerGrid.Add(iconBox, column: 0, row: 0);
        innerGrid.Add(textStack, column: 1, row: 0);

        var border = new Border
        {
            StrokeThickness = 0,
            BackgroundColor = Color.FromArgb("#EAF6FF"),
            StrokeShape = new RoundRectangle { CornerRadius = 16 },
            Padding = new Thickness(14),
            Margin = new Thickness(0, 8, 0, 0),
            Content = innerGrid
        };

        var tap = new TapGestureRecognizer();
        tap.Tapped += async (_, _) => await onClick().ConfigureAwait(true);
        border.GestureRecognizers.Add(tap);

        return border;
    }

    /// <summary>
    /// Builds a two-column footer with a shield glyph at its natural width beside a wrapping
    /// security label, which is returned for localization.
    /// </summary>
    private static View BuildSecurityFooter(out Label securityLabel)
    {
        securityLabel = new Label
        {
            FontSize = 12,
            TextColor = MobileAuthVisual.Muted,
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalTextAlignment = TextAlignment.Center
        };

        var footer = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            },
            ColumnSpacing = 8,
            Margin = new Thickness(8, 12, 8, 0)
        };

        // The glyph label is not stored in a field because its text never changes.
        footer.Add(new Label
        {
            Text = "🛡",
            FontSize = 14,
            VerticalTextAlignment = TextAlignment.Center
        }, 0, 0);

        // Column 1 is the Star column, so long security text wraps inside the footer's margins.
        footer.Add(securityLabel, 1, 0);
        return footer;
    }
}
