/*
 * Collects a name, email, password and confirmation for a new account and passes them to the
 * RegisterUser use case. The layout is built once in the constructor. Button texts start empty and
 * placeholders start unset until ApplyLocalizedStrings, bound through MauiUiLocalizer, supplies
 * them. On a successful registration the name and email are saved in Preferences and
 * MobileSessionHost switches to product access. Failures appear in a red error label that is
 * otherwise hidden.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Application.Localization.UiStrings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace Galnovex.Mobile.Views.Auth;

public class MobileRegisterPage : ContentPage
{
    private readonly Entry _name = new();
    /// <summary>
    /// The email keyboard only changes the on-screen keyboard; this page performs no format check
    /// of its own.
    /// </summary>
    private readonly Entry _email = new() { Keyboard = Keyboard.Email };
    private readonly Entry _password = new() { IsPassword = true };
    private readonly Entry _confirm = new() { IsPassword = true };
    private readonly Label _error;
    private readonly Button _register;
    private readonly Button _back;
    private readonly Button _homeLink;
    private readonly Label _brandSubtitle;
    private readonly Label _titleLabel;
    private readonly Label _leadLabel;
    private readonly Button _loginBtn;

    public MobileRegisterPage()
    {
        // Hidden until OnRegister has a message to show; word wrap lets long error messages span
        // several lines.
        _error = new Label { TextColor = Color.FromArgb("#EF4444"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap, FontSize = 13 };

        BackgroundColor = MobileAuthVisual.PageBg;
        // The navigation bar is hidden, so the back row created below is the visible way back.
        NavigationPage.SetHasNavigationBar(this, false);

        MobileAuthVisual.StyleField(_name);
        MobileAuthVisual.StyleField(_email);
        MobileAuthVisual.StyleField(_password);
        MobileAuthVisual.StyleField(_confirm);

        // The empty text is replaced when the localizer applies the strings.
        _register = MobileAuthVisual.PrimaryButton("");
        _register.Clicked += OnRegister;

        _loginBtn = MobileAuthVisual.OutlineButton("");
        // Each tap pushes a new MobileLoginPage onto the current navigation stack rather than
        // popping this page.
        _loginBtn.Clicked += async (_, _) => await Navigation.PushAsync(new MobileLoginPage()).ConfigureAwait(true);

        _back = MobileAuthNav.CreateBackRow(this);

        var brand = MobileAuthVisual.BrandBlock();
        // Only the subtitle is kept, because it is the only brand text that gets localized.
        _brandSubtitle = brand.SubtitleLabel;

        _titleLabel = new Label
        {
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            TextColor = MobileAuthVisual.Ink,
            Margin = new Thickness(0, 8, 0, 0)
        };

        _leadLabel = new Label
        {
            FontSize = 14,
            TextColor = MobileAuthVisual.Muted,
            LineBreakMode = LineBreakMode.WordWrap
        };

        _homeLink = MobileAuthNav.CreateHomeLink(this);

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
                    WrapField(_name),
                    WrapField(_email),
                    WrapField(_password),
                    WrapField(_confirm),
                    _error,
                    _register,
                    _loginBtn,
                    _homeLink
                }
            }
        };

        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.RegisterButton;
        MauiUiLocalizer.SetText(_back, MobileShellUiStrings.BackNav);
        MauiUiLocalizer.SetText(_brandSubtitle, AuthUiStrings.WelcomeTagline);
        MauiUiLocalizer.SetText(_titleLabel, AuthUiStrings.RegisterButton);
        MauiUiLocalizer.SetText(_leadLabel, AuthUiStrings.RegisterLeadMobile);
        MauiUiLocalizer.SetPlaceholder(_name, CommonUiStrings.Name);
        MauiUiLocalizer.SetPlaceholder(_email, CommonUiStrings.Email);
        MauiUiLocalizer.SetPlaceholder(_password, AuthUiStrings.PasswordMin);
        MauiUiLocalizer.SetPlaceholder(_confirm, AuthUiStrings.ConfirmPassword);
        MauiUiLocalizer.SetText(_register, AuthUiStrings.RegisterButton);
        MauiUiLocalizer.SetText(_loginBtn, AuthUiStrings.AlreadyHaveAccount);
        MauiUiLocalizer.SetText(_homeLink, CommonUiStrings.GoHome);
    }

    /// <summary>
    /// Places the entry inside a white rounded border with 12 units of horizontal padding, so the
    /// field's look comes from the border rather than from the entry itself.
    /// </summary>
    private static View WrapField(Entry entry)
    {
        var border = new Border
        {
            Stroke = MobileAuthVisual.FieldBorder,
            StrokeThickness = 1,
            BackgroundColor = Colors.White,
            Padding = new Thickness(12, 0),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Content = entry
        };
        return border;
    }

    private async void OnRegister(object? sender, EventArgs e)
    {
        _error.IsVisible = false;
        // Disabling the button blocks a second submission while the awaited use case runs. The
        // finally block re-enables it on every exit, including the early return on failure.
        _register.IsEnabled = false;
        try
        {
            var register = MauiProgram.Services.GetRequiredService<Galnovex.Application.UseCases.RegisterUser>();
            // Null entry texts become empty strings, so the use case always receives non-null
            // arguments; the third tuple value is ignored.
            var (ok, err, _) = await register.ExecuteAsync(_name.Text ?? "", _email.Text ?? "", _password.Text ?? "", _confirm.Text ?? "").ConfigureAwait(true);
            if (!ok)
            {
                // When the use case reports failure without a message, the generic RegisterFailed
                // text is shown instead.
                _error.Text = err ?? AuthUiStrings.RegisterFailed;
                _error.IsVisible = true;
                return;
            }

            // Name and email are written under the pending license keys before leaving the page,
            // so they outlive it; ShowProductAccess then moves the host away from this screen.
            Preferences.Default.Set("galnovex.mobile.pending_license_name", _name.Text ?? "");
            Preferences.Default.Set("galnovex.mobile.pending_license_email", _email.Text ?? "");
            MauiProgram.Services.GetRequiredService<MobileSessionHost>().ShowProductAccess();
        }
        catch (Exception ex)
        {
            // Exceptions from resolving or running the use case are shown as their raw messages in
            // the same label.
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
        finally
        {
            _register.IsEnabled = true;
        }
    }
}
