/*
 * Builds the shared pieces of the sign-in screens: two navigation buttons, a fixed color palette,
 * a brand header and factory methods for styled buttons and entries. The back button pops the
 * owning page when there is a page beneath it and otherwise falls through to GoHomeAsync, which
 * the home link always uses. GoHomeAsync resolves MobileSessionHost from MauiProgram.Services when
 * a tap happens and asks it to show the auth screen. Every factory call returns a new control, so
 * only the static readonly colors are shared between screens.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views.Auth;

internal static class MobileAuthNav
{
    /// <summary>
    /// The label falls back to MobileShellUiStrings.BackNav only when null, and it is read once
    /// here, so a page that localizes later must reset the button's text itself.
    /// </summary>
    public static Button CreateBackRow(Page page, string? label = null)
    {
        var button = new Button
        {
            Text = label ?? MobileShellUiStrings.BackNav,
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Teal,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Start,
            Padding = new Thickness(0, 4)
        };
        button.Clicked += async (_, _) =>
        {
            // With a null Navigation or NavigationStack the lifted comparison is false, so a page
            // outside a navigation stack goes home instead of throwing; a stack of exactly one
            // page also goes home, because popping it would leave nothing on screen.
            if (page.Navigation?.NavigationStack?.Count > 1)
                await page.Navigation.PopAsync().ConfigureAwait(true);
            else
                await GoHomeAsync().ConfigureAwait(true);
        };
        return button;
    }

    public static Button CreateHomeLink(Page page, string? label = null)
    {
        var button = new Button
        {
            Text = label ?? CommonUiStrings.GoHome,
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Muted,
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(0, 8)
        };
        // Unlike the back button, this ignores the navigation stack and always goes straight to
        // the auth screen.
        button.Clicked += async (_, _) => await GoHomeAsync().ConfigureAwait(true);
        return button;
    }

    /// <summary>
    /// GetRequiredService throws if MobileSessionHost is not registered; passing default means the
    /// call cannot be cancelled.
    /// </summary>
    public static Task GoHomeAsync() =>
        MauiProgram.Services.GetRequiredService<MobileSessionHost>().ShowAuthAsync(ct: default);
}

internal static class MobileAuthVisual
{
    public static readonly Color PageBg = Color.FromArgb("#F3F4F6");

    public static readonly Color Teal = Color.FromArgb("#159A91");
    public static readonly Color Ink = Color.FromArgb("#111827");
    public static readonly Color Muted = Color.FromArgb("#6B7280");
    public static readonly Color Soft = Color.FromArgb("#9CA3AF");
    public static readonly Color Line = Color.FromArgb("#E5E7EB");
    public static readonly Color FieldBorder = Color.FromArgb("#D1D5DB");

    /// <summary>
    /// Assembles the logo image, the product name and the subtitle in a stack with 8 units of
    /// spacing; a null subtitle uses AuthUiStrings.WelcomeTagline.
    /// </summary>
    public static BrandBlockResult BrandBlock(string? subtitle = null)
    {
        var subtitleLabel = new Label
        {
            Text = subtitle ?? AuthUiStrings.WelcomeTagline,
            FontSize = 15,
            TextColor = Muted,
            LineBreakMode = LineBreakMode.WordWrap
        };

        var stack = new VerticalStackLayout { Spacing = 8 };
        stack.Children.Add(new Image
        {
            Source = "galnedor365_brand.png",
            WidthRequest = 44,
            HeightRequest = 44,
            HorizontalOptions = LayoutOptions.Start,
            Aspect = Aspect.AspectFit
        });
        stack.Children.Add(new Label
        {
            Text = "Galnedor365",
            FontSize = 28,
            FontAttributes = FontAttributes.Bold,
            TextColor = Ink,
            Margin = new Thickness(0, 4, 0, 0)
        });
        stack.Children.Add(subtitleLabel);
        // The subtitle label is returned as well so that callers can change its text after the
        // block is built.
        return new BrandBlockResult(stack, subtitleLabel);
    }

    /// <summary>
    /// Mutates the given entry in place and sets its margin to zero, so call this before applying a
    /// custom margin.
    /// </summary>
    public static void StyleField(Entry entry)
    {
        entry.BackgroundColor = Colors.White;
        entry.TextColor = Ink;
        entry.PlaceholderColor = Soft;
        entry.HeightRequest = 48;
        entry.Margin = new Thickness(0);
    }

    /// <summary>
    /// Pairs the root view with its subtitle label.
    /// </summary>
    public readonly record struct BrandBlockResult(View Root, Label SubtitleLabel)
    {
        /// <summary>
        /// Lets a BrandBlockResult be added wherever a View is expected, such as a Children
        /// collection, without spelling out .Root.
        /// </summary>
        public static implicit operator View(BrandBlockResult result) => result.Root;
    }

    public static Button PrimaryButton(string text) =>
        new Button
        {
            Text = text,
            BackgroundColor = Teal,
            TextColor = Colors.White,
            CornerRadius = 10,
            HeightRequest = 48,
            FontAttributes = FontAttributes.Bold
        };

    public static Button OutlineButton(string text) =>
        new Button
        {
            Text = text,
            BackgroundColor = Colors.White,
            TextColor = Teal,
            BorderColor = Teal,
            BorderWidth = 1,
            CornerRadius = 10,
            HeightRequest = 48
        };

    public static Button SoftButton(string text) =>
        new Button
        {
            Text = text,
            BackgroundColor = Color.FromArgb("#EEF0F3"),
            TextColor = Color.FromArgb("#374151"),
            CornerRadius = 10,
            HeightRequest = 44
        };
}
