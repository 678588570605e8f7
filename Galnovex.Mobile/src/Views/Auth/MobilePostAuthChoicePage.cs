/*
 * Shows the screen reached after sign-in or sign-up on the mobile shell, offering three choices:
 * start with new financial data, restore from a local backup, or restore from a cloud backup. The
 * constructor builds the layout, with MakeChoice producing each button-and-subtitle pair. Every
 * text stays empty until ApplyLocalizedStrings, registered through MauiUiLocalizer, fills it in.
 * Each choice resolves MobileSessionHost from MauiProgram.Services, records that the choice was
 * made when the user id is positive, and then switches the host to another view. Both restore
 * choices go to the main view and then navigate to the backups route.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Application.Localization.UiStrings;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views.Auth;

/// <summary>Após login/registo com shell móvel: dados novos ou restauro a partir de cópias de segurança.</summary>
public class MobilePostAuthChoicePage : ContentPage
{
    private readonly Button _back;
    private readonly Label _titleLabel;
    private readonly Label _leadLabel;
    private readonly Button _startFreshBtn;
    private readonly Label _startFreshSub;
    private readonly Button _restoreLocalBtn;
    private readonly Label _restoreLocalSub;
    private readonly Button _restoreCloudBtn;
    private readonly Label _restoreCloudSub;
    private readonly Label _laterHintLabel;

    public MobilePostAuthChoicePage()
    {
        BackgroundColor = Color.FromArgb("#F3F4F6");

        _back = MobileAuthNav.CreateBackRow(this);
        _titleLabel = new Label
        {
            FontSize = 26,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#111827")
        };
        _leadLabel = new Label { TextColor = Color.FromArgb("#6B7280"), LineBreakMode = LineBreakMode.WordWrap };

        // The out parameters hand the button and subtitle back to the readonly fields, while the
        // returned stack is what gets placed in the layout.
        var fresh = MakeChoice(out _startFreshBtn, out _startFreshSub, OnStartFresh);
        var restoreLocal = MakeChoice(out _restoreLocalBtn, out _restoreLocalSub, OnRestoreLocal);
        var restoreCloud = MakeChoice(out _restoreCloudBtn, out _restoreCloudSub, OnRestoreCloud);

        _laterHintLabel = new Label
        {
            FontSize = 12,
            TextColor = Color.FromArgb("#1E40AF"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        var hintBorder = new Border
        {
            Stroke = Color.FromArgb("#BFDBFE"),
            BackgroundColor = Color.FromArgb("#EFF6FF"),
            StrokeThickness = 1,
            Padding = new Thickness(12, 10),
            Margin = new Thickness(0, 8, 0, 0),
            Content = _laterHintLabel
        };

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 24,
                Spacing = 12,
                Children =
                {
                    _back,
                    _titleLabel,
                    _leadLabel,
                    fresh,
                    restoreLocal,
                    restoreCloud,
                    hintBorder
                }
            }
        };

        // ApplyLocalizedStrings is handed to the localizer rather than called here, and no other
        // code sets these texts, so without this binding every button and label stays blank.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
    }

    private void ApplyLocalizedStrings()
    {
        Title = AuthUiStrings.ConfigureDataTitle;
        MauiUiLocalizer.SetText(_back, MobileShellUiStrings.BackNav);
        MauiUiLocalizer.SetText(_titleLabel, AuthUiStrings.PostAuthConfigureTitle);
        MauiUiLocalizer.SetText(_leadLabel, AuthUiStrings.PostAuthConfigureLead);
        MauiUiLocalizer.SetText(_startFreshBtn, AuthUiStrings.StartFromScratch);
        MauiUiLocalizer.SetText(_startFreshSub, AuthUiStrings.RestoreModeNewLead);
        MauiUiLocalizer.SetText(_restoreLocalBtn, AuthUiStrings.PostAuthRestoreLocal);
        MauiUiLocalizer.SetText(_restoreLocalSub, AuthUiStrings.PostAuthRestoreLocalSub);
        MauiUiLocalizer.SetText(_restoreCloudBtn, AuthUiStrings.PostAuthRestoreCloud);
        MauiUiLocalizer.SetText(_restoreCloudSub, AuthUiStrings.PostAuthRestoreCloudSub);
        MauiUiLocalizer.SetText(_laterHintLabel, AuthUiStrings.PostAuthLaterHint);
    }

    /// <summary>
    /// Builds one choice card: an outlined button wired to handler, with a smaller wrapped label 4
    /// units below it. The caller receives both controls through out parameters so they can be
    /// localized later.
    /// </summary>
    private static View MakeChoice(out Button button, out Label subtitle, EventHandler handler)
    {
        button = new Button
        {
            BackgroundColor = Colors.White,
            TextColor = Color.FromArgb("#111827"),
            BorderColor = Color.FromArgb("#159A91"),
            BorderWidth = 1.5,
            CornerRadius = 14,
            Padding = new Thickness(16, 14)
        };
        button.Clicked += handler;

        subtitle = new Label
        {
            FontSize = 12,
            TextColor = Color.FromArgb("#6B7280"),
            LineBreakMode = LineBreakMode.WordWrap
        };

        return new VerticalStackLayout
        {
            Spacing = 4,
            Children = { button, subtitle }
        };
    }

    private async void OnStartFresh(object? sender, EventArgs e)
    {
        var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
        // ConfigureAwait(true) keeps the continuation on the UI context, so the later alert and
        // view switch run where the page's controls live.
        var go = await DisplayAlert(
                AuthUiStrings.PostAuthStartFreshConfirmTitle,
                AuthUiStrings.PostAuthStartFreshConfirmMessage,
                CommonUiStrings.Continue,
                CommonUiStrings.Cancel)
            .ConfigureAwait(true);
        // Cancelling the confirmation leaves both the data and the choice flag untouched.
        if (!go) return;

        try
        {
            host.StartFreshFinancialData();
        }
        catch (Exception ex)
        {
            // On failure the message is shown and the method returns before marking the choice
            // done or opening the wizard, so the user stays on this page and can pick again.
            await DisplayAlert(AuthUiStrings.ConfigureDataTitle, ex.Message, CommonUiStrings.Ok).ConfigureAwait(true);
            return;
        }

        var uid = host.Session.UserId;
        // The pattern is false for null as well as for zero or negative ids, so only a positive id
        // is recorded; the wizard is shown either way.
        if (uid is > 0)
            host.MarkPostAuthChoiceDone(uid.Value);

        host.ShowOnboardingWizard();
    }

    private void OnRestoreLocal(object? sender, EventArgs e)
    {
        var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
        CompleteAndEnter(host);
        // The navigation task is discarded, so any failure there is not observed here; it starts
        // after the host has switched to the main view.
        _ = MobileNavigator.GoToDesktopRouteAsync("backups");
    }

    private void OnRestoreCloud(object? sender, EventArgs e)
    {
        var host = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
        // Identical to the local restore path: the cloud option also lands on the backups route.
        CompleteAndEnter(host);
        _ = MobileNavigator.GoToDesktopRouteAsync("backups");
    }

    private void CompleteAndEnter(MobileSessionHost host)
    {
        // Unlike OnStartFresh, a missing session user id falls back to the IAuthSession registered
        // in the container before marking is skipped.
        var uid = host.Session.UserId ?? MauiProgram.Services.GetRequiredService<Galnovex.Application.Abstractions.IAuthSession>().UserId;
        if (uid is > 0)
            host.MarkPostAuthChoiceDone(uid.Value);

        host.ShowMain();
    }
}
