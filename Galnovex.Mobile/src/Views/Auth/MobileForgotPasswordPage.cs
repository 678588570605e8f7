/*
 * Lets a user set a new password by giving their email, a recovery key and the new password twice.
 * The constructor styles the entries through MobileAuthVisual, wraps each in a rounded border and
 * stacks them in a scroll view. It then registers ApplyLocalizedStrings with MauiUiLocalizer.Bind
 * to fill every label, placeholder and button text. Tapping reset runs OnReset, which resolves the
 * ResetPasswordWithRecoveryKey use case from the app's service provider and shows either its error
 * or a success message under the fields.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views.Auth;

public sealed class MobileForgotPasswordPage : ContentPage
{
    private readonly Entry _email;
    private readonly Entry _recovery;
    private readonly Entry _password;
    private readonly Entry _confirm;
    private readonly Label _error;
    private readonly Label _success;
    private readonly Button _reset;
    private readonly Button _back;
    private readonly Label _brandSubtitle;
    private readonly Label _titleLabel;
    private readonly Label _leadLabel;

    public MobileForgotPasswordPage()
    {
        _email = new Entry { Keyboard = Keyboard.Email };
        _recovery = new Entry();
        _password = new Entry { IsPassword = true };
        _confirm = new Entry { IsPassword = true };
        // The error and success labels start hidden and are only made visible by OnReset.
        _error = new Label { TextColor = Color.FromArgb("#EF4444"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap, FontSize = 13 };
        _success = new Label { TextColor = Color.FromArgb("#059669"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap, FontSize = 13 };

        BackgroundColor = MobileAuthVisual.PageBg;
        NavigationPage.SetHasNavigationBar(this, false);

        MobileAuthVisual.StyleField(_email);
        MobileAuthVisual.StyleField(_recovery);
        MobileAuthVisual.StyleField(_password);
        MobileAuthVisual.StyleField(_confirm);

        // Built with empty text; the localized caption comes from ApplyLocalizedStrings.
        _reset = MobileAuthVisual.PrimaryButton("");
        _reset.Clicked += OnReset;

        _back = MobileAuthNav.CreateBackRow(this, null);

        var brand = MobileAuthVisual.BrandBlock(null);
        // Only the brand block's subtitle label is kept, so the localizer can later set it to the
        // forgot-password eyebrow text.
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

        var form = new VerticalStackLayout
        {
            Padding = new Thickness(28, 48, 28, 32),
            Spacing = 14,
            Children =
            {
                _back,
                brand.Root,
                _titleLabel,
                _leadLabel,
                WrapField(_email),
                WrapField(_recovery),
                WrapField(_password),
                WrapField(_confirm),
                _error,
                _success,
                _reset
            }
        };

        Content = new ScrollView { Content = form };
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.ForgotPasswordTitle;
        MauiUiLocalizer.SetText(_back, MobileShellUiStrings.BackNav);
        MauiUiLocalizer.SetText(_brandSubtitle, AuthUiStrings.ForgotPasswordEyebrow);
        MauiUiLocalizer.SetText(_titleLabel, AuthUiStrings.ForgotPasswordTitle);
        MauiUiLocalizer.SetText(_leadLabel, AuthUiStrings.ForgotPasswordLead);
        MauiUiLocalizer.SetPlaceholder(_email, CommonUiStrings.Email);
        MauiUiLocalizer.SetPlaceholder(_recovery, AuthUiStrings.RecoveryKeyPlaceholder);
        MauiUiLocalizer.SetPlaceholder(_password, AuthUiStrings.NewPassword);
        MauiUiLocalizer.SetPlaceholder(_confirm, AuthUiStrings.ConfirmPassword);
        MauiUiLocalizer.SetText(_reset, AuthUiStrings.ResetPasswordButton);
    }

    /// <summary>
    /// Gives each entry a 1-unit border stroke, a white background, 12 units of horizontal padding
    /// and corners rounded to 10.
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

    /// <summary>
    /// This is async void because it is a Clicked handler; the catch block turns any exception
    /// thrown during the reset into a visible error.
    /// </summary>
    private async void OnReset(object? sender, EventArgs e)
    {
        // Both messages are hidden and the button is disabled first, so an old message never sits
        // beside a new attempt and a second tap cannot start an overlapping reset.
        _error.IsVisible = false;
        _success.IsVisible = false;
        _reset.IsEnabled = false;
        try
        {
            // Null entry texts are passed as empty strings, and ConfigureAwait(true) resumes on
            // the captured UI context so the labels below are updated there.
            var useCase = MauiProgram.Services.GetRequiredService<ResetPasswordWithRecoveryKey>();
            (bool success, string? error) = await useCase.ExecuteAsync(
                _email.Text ?? "",
                _recovery.Text ?? "",
                _password.Text ?? "",
                _confirm.Text ?? "").ConfigureAwait(true);
            if (!success)
            {
                // A failure that comes back with no message falls back to the generic
                // invalid-login text.
                _error.Text = error ?? AuthUiStrings.LoginInvalid;
                _error.IsVisible = true;
                return;
            }

            // After a success both password entries are cleared, while the email and the recovery
            // key stay filled in.
            _password.Text = "";
            _confirm.Text = "";
            _success.Text = AuthUiStrings.ResetPasswordSuccess;
            _success.IsVisible = true;
        }
        catch (Exception ex)
        {
            // A thrown exception is shown as its raw message in the same error label.
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
        finally
        {
            // Runs on every path, including the early return after a failed reset, so the button
            // is usable again.
            _reset.IsEnabled = true;
        }
    }
}
