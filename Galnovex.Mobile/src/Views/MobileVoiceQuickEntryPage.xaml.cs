/*
 * Runs a voice quick-entry page that uses its injected view model as the binding context and fills
 * its labels and buttons with localized strings. Holding the mic area calls MicPressedAsync, and
 * releasing it calls MicReleasedAsync. Each time the page appears, the conversation is
 * initialized. When it disappears, the mic is stopped.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views;

public partial class MobileVoiceQuickEntryPage : ContentPage
{
    private readonly MobileVoiceQuickEntryViewModel _viewModel;
    private TouchBehavior? _micTouch;

    public MobileVoiceQuickEntryPage(MobileVoiceQuickEntryViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = _viewModel;

        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        SetupMicHold();
    }

    private void ApplyLocalizedStrings()
    {
        Title = FormUiStrings.VoiceTitle;
        MauiUiLocalizer.SetText(SectionLabel, MobileShellUiStrings.VoiceQuickSection);
        MauiUiLocalizer.SetText(TitleLabel, FormUiStrings.VoiceTitle);
        MauiUiLocalizer.SetText(ListeningLabel, VoiceUserMessages.Listening);
        MauiUiLocalizer.SetText(ProcessingLabel, VoiceUserMessages.Processing);
        MauiUiLocalizer.SetPlaceholder(TranscriptEntry, MobileShellUiStrings.VoiceTextPlaceholder);
        MauiUiLocalizer.SetText(HoldHintLabel, MobileShellUiStrings.VoiceHoldHint);
        MauiUiLocalizer.SetText(SendButton, FormUiStrings.VoiceSend);
        MauiUiLocalizer.SetText(ConfirmButton, FormUiStrings.VoiceConfirmSave);
        MauiUiLocalizer.SetText(ResetButton, MobileShellUiStrings.VoiceReset);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.InitializeConversation();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // The returned task is discarded, so OnDisappearing returns without waiting for the mic to
        // stop.
        _ = _viewModel.StopMicCompletelyAsync();
    }

    private void SetupMicHold()
    {
        // Children of MicHoldArea are made input-transparent so that touches anywhere inside the
        // area reach this behavior.
        _micTouch = new TouchBehavior
        {
            PressedOpacity = 0.65,
            PressedScale = 0.95,
            ShouldMakeChildrenInputTransparent = true
        };

        _micTouch.CurrentTouchStatusChanged += OnMicTouchStatusChanged;
        MicHoldArea.Behaviors.Add(_micTouch);
    }

    private void OnMicTouchStatusChanged(object? sender, TouchStatusChangedEventArgs e)
    {
        switch (e.Status)
        {
            case TouchStatus.Started:
                // The task is not awaited, so the touch handler returns at once.
                _ = _viewModel.MicPressedAsync();
                break;
            // A cancelled hold ends the same way as a finished one.
            case TouchStatus.Canceled:
            case TouchStatus.Completed:
                _ = _viewModel.MicReleasedAsync();
                break;
        }
    }
}
