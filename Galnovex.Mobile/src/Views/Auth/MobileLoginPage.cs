/*
 * Builds a code-only MAUI login screen and runs the sign-in flow behind it. The constructor
 * creates the controls, wires the register, forgot-password and device-link buttons to push new
 * pages, prefills the email from a linked device profile, and binds ApplyLocalizedStrings so the
 * text comes from the string tables. Tapping login runs OnLogin, which calls the LoginUser use
 * case, then checks product access and hands off to the session host. Services are fetched from
 * MauiProgram.Services when needed, not injected through the constructor.
 */
using Galnovex.Application.DeviceLink;
using Galnovex.Application.UseCases;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views.Auth;

public class MobileLoginPage : ContentPage
{
    /// <summary>
    /// Controls that show text are kept as fields so ApplyLocalizedStrings can set their text again
    /// later.
    /// </summary>
    private readonly Entry _email;
    private readonly Entry _password;
    private readonly Label _error;
    private readonly Button _login;
    private readonly Button _back;
    private readonly Label _brandSubtitle;
    private readonly Label _titleLabel;
    private readonly Label _leadLabel;
    private readonly Button _registerBtn;
    private readonly Button _forgotBtn;
    private readonly Button _linkBtn;
    private readonly Label _haveDesktopLabel;
    private readonly Label _qrHintLabel;

    public MobileLoginPage()
    {
        _email = new Entry { Keyboard = Keyboard.Email };
        _password = new Entry { IsPassword = true };
        // Stays hidden until OnLogin puts a message in it, and word wrap keeps long exception
        // messages readable.
        _error = new Label { TextColor = Color.FromArgb("#EF4444"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap, FontSize = 13 };

        BackgroundColor = MobileAuthVisual.PageBg;
        NavigationPage.SetHasNavigationBar(this, false);
        MobileAuthVisual.StyleField(_email);
        MobileAuthVisual.StyleField(_password);

        // Buttons start with empty captions and ApplyLocalizedStrings fills them in.
        _login = MobileAuthVisual.PrimaryButton("");
        _login.Clicked += OnLogin;
        _registerBtn = MobileAuthVisual.OutlineButton("");
        // Each tap pushes a new page instance, so pages are not reused between visits.
        _registerBtn.Clicked += async (_, _) => await Navigation.PushAsync(new MobileRegisterPage());

        _forgotBtn = new Button
        {
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Teal,
            FontSize = 13,
            Padding = 0,
            HorizontalOptions = LayoutOptions.Start
        };
        _forgotBtn.Clicked += async (_, _) => await Navigation.PushAsync(new MobileForgotPasswordPage());
        _linkBtn = MobileAuthVisual.SoftButton("");
        _linkBtn.Clicked += async (_, _) => await Navigation.PushAsync(new MobileDeviceLinkPage());

        // When a profile is linked, only its email is copied into the field and the password stays
        // empty.
        var link = MauiProgram.Services.GetRequiredService<MobileSessionHost>().DeviceLink.GetLinkedProfile();
        if (link != null)
            _email.Text = link.Email;

        var divider = new BoxView
        {
            HeightRequest = 1,
            Color = MobileAuthVisual.Line,
            Margin = new Thickness(0, 8)
        };

        // The back row is kept in _back so its label can be localized like the other controls.
        _back = MobileAuthNav.CreateBackRow(this);
        var brand = MobileAuthVisual.BrandBlock();
        // Only the subtitle label of the brand block is kept, because the localizer needs it; the
        // block's root goes into the layout.
        _brandSubtitle = brand.SubtitleLabel;
        _titleLabel = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink, Margin = new Thickness(0, 8, 0, 0) };
        _leadLabel = new Label { FontSize = 14, TextColor = MobileAuthVisual.Muted, LineBreakMode = LineBreakMode.WordWrap };
        _haveDesktopLabel = new Label { FontSize = 13, TextColor = MobileAuthVisual.Muted, HorizontalTextAlignment = TextAlignment.Center };
        _qrHintLabel = new Label { FontSize = 12, TextColor = MobileAuthVisual.Soft, HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };

        // Wrapping the stack in a ScrollView lets the form scroll when it is taller than the
        // visible area.
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(28, 48, 28, 32),
                Spacing = 16,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    _back,
                    brand.Root,
                    _titleLabel,
                    _leadLabel,
                    WrapField(_email),
                    WrapField(_password),
                    _error,
                    _login,
                    _forgotBtn,
                    _registerBtn,
                    divider,
                    _haveDesktopLabel,
                    _linkBtn,
                    _qrHintLabel
                }
            }
        };
        // Until ApplyLocalizedStrings runs through this binding, every label, button and
        // placeholder has empty text.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    /// <summary>
    /// The page Title and the large title label both use the LoginButton string.
    /// </summary>
    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.LoginButton;
        MauiUiLocalizer.SetText(_back, MobileShellUiStrings.BackNav);
        MauiUiLocalizer.SetText(_brandSubtitle, AuthUiStrings.WelcomeTagline);
        MauiUiLocalizer.SetText(_titleLabel, AuthUiStrings.LoginButton);
        MauiUiLocalizer.SetText(_leadLabel, AuthUiStrings.MobileLoginLead);
        MauiUiLocalizer.SetPlaceholder(_email, CommonUiStrings.Email);
        MauiUiLocalizer.SetPlaceholder(_password, CommonUiStrings.Password);
        MauiUiLocalizer.SetText(_login, AuthUiStrings.LoginButton);
        MauiUiLocalizer.SetText(_forgotBtn, AuthUiStrings.ForgotPassword);
        MauiUiLocalizer.SetText(_registerBtn, AuthUiStrings.RegisterButton);
        MauiUiLocalizer.SetText(_linkBtn, AuthUiStrings.LinkDesktop);
        MauiUiLocalizer.SetText(_haveDesktopLabel, AuthUiStrings.HaveDesktop);
        MauiUiLocalizer.SetText(_qrHintLabel, AuthUiStrings.DesktopQrHint);
    }

    /// <summary>
    /// The entry sits inside a white rounded border, and the padding is horizontal only, so the
    /// entry sets the field's height.
    /// </summary>
    private static View WrapField(Entry entry) => new Border
    {
        Stroke = MobileAuthVisual.FieldBorder,
        StrokeThickness = 1,
        BackgroundColor = Colors.White,
        Padding = new Thickness(12, 0),
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
        Content = entry
    };

    /// <summary>
    /// This is async void because it is an event handler, so the catch below is what keeps failures
    /// from escaping the handler.
    /// </summary>
    private async void OnLogin(object sender, EventArgs e)
    {
        _error.IsVisible = false;
        // Disabling the button blocks a second submit while the call is awaited, and the finally
        // block turns it back on on every path, including the early returns.
        _login.IsEnabled = false;
        try
        {
            var (ok, err, userId, subActive) = await MauiProgram.Services.GetRequiredService<LoginUser>()
                .ExecuteAsync(_email.Text ?? "", _password.Text ?? "", true);
            if (!ok)
            {
                // When login fails without an error text, a generic invalid-login message is shown
                // instead.
                _error.Text = err ?? AuthUiStrings.LoginInvalid;
                _error.IsVisible = true;
                return;
            }

            var access = await MauiProgram.Services.GetRequiredService<EnsureProductAccess>().ExecuteAsync();
            // The flow is diverted only when access is denied and the mode is TrialExpired; other
            // denied modes still go on to EnterAfterAuthAsync.
            if (!access.Allowed && access.Mode == Galnovex.Application.Abstractions.ProductAccessMode.TrialExpired)
            {
                MauiProgram.Services.GetRequiredService<MobileSessionHost>().ShowTrialContinuation();
                return;
            }

            // The userId and subActive values from the login result are passed to the session host
            // unchanged.
            await MauiProgram.Services.GetRequiredService<MobileSessionHost>().EnterAfterAuthAsync(userId, subActive);
        }
        catch (Exception ex)
        {
            // The exception message is shown to the user exactly as it was thrown, with no
            // mapping.
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
        finally
        {
            _login.IsEnabled = true;
        }
    }
}
