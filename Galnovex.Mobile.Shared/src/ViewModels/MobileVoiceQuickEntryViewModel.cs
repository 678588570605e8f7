/*
 * Drives a voice chat that builds one financial entry question by question. Capture events are
 * moved to the main thread, and a finished capture puts its text in Transcript and submits it, the
 * same path a typed answer takes. SubmitAnswer echoes the reply, then either reads it as the
 * confirmation or advances the engine. Say appends the next line and sets ShowConfirmation from
 * _state.Step. _state is replaced on reset and after a successful save, so each entry starts again
 * from the first question.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Voice;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The voice chat: each answer (spoken through <see cref="IVoiceSpeechCapture"/> or typed) moves
/// <see cref="VoiceConversationEngine"/> on; a confirmed entry is saved by <see cref="VoiceQuickEntrySaver"/>.
/// </summary>
public sealed partial class MobileVoiceQuickEntryViewModel : MobileViewModelBase
{
    private readonly IVoiceSpeechCapture _capture;
    private readonly VoiceQuickEntrySaver _saver;
    /// <summary>
    /// The engine mutates this state with each reply, and the saver reads it when the entry is
    /// confirmed.
    /// </summary>
    private VoiceConversationState _state = new();

    [ObservableProperty] private string transcript = "";
    [ObservableProperty] private bool isListening;
    [ObservableProperty] private bool isProcessing;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private bool showConfirmation;
    [ObservableProperty] private string? successMessage;

    public ObservableCollection<VoiceChatMessage> ChatMessages { get; } = [];

    public MobileVoiceQuickEntryViewModel(IVoiceSpeechCapture capture, VoiceQuickEntrySaver saver)
    {
        _capture = capture;
        _saver = saver;
        // Capture events may arrive off the UI thread, so the bound properties are only changed on
        // the main thread.
        _capture.PartialTextUpdated += (_, text) => MainThread.BeginInvokeOnMainThread(() => Transcript = text);
        _capture.CaptureCompleted += (_, result) => MainThread.BeginInvokeOnMainThread(() => OnCaptureCompleted(result));
    }

    /// <summary>Starts a fresh conversation with the first question.</summary>
    public void InitializeConversation()
    {
        _state = new VoiceConversationState();
        ChatMessages.Clear();
        Transcript = "";
        ErrorMessage = null;
        SuccessMessage = null;
        ShowConfirmation = false;
        Say(VoiceConversationEngine.GetPrompt(_state));
    }

    public async Task MicPressedAsync()
    {
        // Ignoring presses while listening or processing keeps a second capture from starting over
        // the first.
        if (IsListening || IsProcessing)
            return;
        ErrorMessage = null;
        bool granted;
        try
        {
            granted = await _capture.RequestPermissionsAsync();
        }
        catch (Exception)
        {
            // Off a device the permission APIs are not implemented: there is no recognizer to use.
            ErrorMessage = VoiceUserMessages.SpeechUnavailable;
            return;
        }

        if (!granted)
        {
            ErrorMessage = VoiceUserMessages.MicPermissionDenied;
            return;
        }

        Transcript = "";
        IsListening = true;
        // An empty busy setter keeps IsLoading untouched. RunAsync clears ErrorMessage first, so a
        // non-null value here means StartAsync threw.
        await RunAsync(() => _capture.StartAsync(), _ => { });
        if (ErrorMessage != null)
            IsListening = false;
    }

    public async Task MicReleasedAsync()
    {
        if (!IsListening)
            return;
        // IsProcessing stays on until OnCaptureCompleted clears it.
        IsProcessing = true;
        await RunAsync(() => _capture.StopAsync(), _ => { });
    }

    public async Task StopMicCompletelyAsync()
    {
        // Both flags are cleared before aborting, because an aborted capture may not report
        // completion.
        IsListening = false;
        IsProcessing = false;
        await RunAsync(() => _capture.AbortAsync(), _ => { });
    }

    private void OnCaptureCompleted(VoiceSpeechCaptureResult result)
    {
        IsListening = false;
        IsProcessing = false;
        if (!result.IsSuccessful)
        {
            ErrorMessage = VoiceUserMessages.MapSpeechError(result.ErrorMessage);
            return;
        }

        // A successful result is taken to carry text.
        Transcript = result.Text!;
        SubmitAnswer();
    }

    [RelayCommand]
    private void SubmitAnswer()
    {
        var text = Transcript.Trim();
        ErrorMessage = null;
        if (text.Length == 0)
        {
            ErrorMessage = VoiceUserMessages.EmptyTranscript;
            return;
        }

        ChatMessages.Add(new VoiceChatMessage { IsUser = true, Text = text });
        Transcript = "";
        if (_state.Step == VoiceConversationStep.Confirm)
        {
            VoiceConversationEngine.TryProcessConfirmation(_state, text, out var answer);
            if (answer == VoiceConfirmationResult.Affirmative)
            {
                // The save runs without being awaited; its result or error reaches the chat
                // through ConfirmSaveAsync.
                _ = ConfirmSaveCommand.ExecuteAsync(null);
                return;
            }

            // Every answer except Affirmative or Unrecognized, including Correction, shows
            // ConfirmDeclined, and the prompt for the current step follows.
            Say(answer == VoiceConfirmationResult.Unrecognized ? VoiceUserMessages.ConfirmUnrecognized : VoiceUserMessages.ConfirmDeclined);
        }
        else if (!VoiceConversationEngine.TryAdvance(_state, text, out var error))
        {
            // Only the error is said; the question is not repeated after it.
            Say(error ?? VoiceUserMessages.NotUnderstood);
            return;
        }

        Say(VoiceConversationEngine.GetPrompt(_state));
    }

    [RelayCommand]
    private Task ConfirmSaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        try
        {
            // Wrapping the exception lets RunAsync show the SaveFailed text. Because the throw
            // skips the reset below, the gathered entry is kept for another try.
            SuccessMessage = await _saver.SaveAsync(_state, ct);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(string.Format(VoiceUserMessages.SaveFailed, ex.Message), ex);
        }

        Say(SuccessMessage);
        // A fresh state restarts the dialog at the first question for the next entry.
        _state = new VoiceConversationState();
        Say(VoiceConversationEngine.GetPrompt(_state));
    }, b => IsSaving = b);

    [RelayCommand]
    private void ResetConversation() => InitializeConversation();

    private void Say(string text)
    {
        // Blank text adds no message, but ShowConfirmation is still refreshed from the current
        // step.
        if (!string.IsNullOrWhiteSpace(text))
            ChatMessages.Add(new VoiceChatMessage { Text = text });
        ShowConfirmation = _state.Step == VoiceConversationStep.Confirm;
    }
}
