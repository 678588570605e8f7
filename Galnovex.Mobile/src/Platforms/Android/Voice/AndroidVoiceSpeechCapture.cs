/*
 * Wraps Android's SpeechRecognizer as a push-to-talk IVoiceSpeechCapture. StartAsync resets state
 * and starts a recognizer on the main thread, and a nested listener forwards recognizer callbacks
 * to the Handle methods. Each capture raises at most one CaptureCompleted, carrying either text or
 * an error message. The flags _completed and _aborted gate the callbacks, and the last partial
 * text is kept so a stop, timeout or some errors can still complete with what was heard. StopAsync
 * schedules a delayed finalize that runs unless final results arrive first, and AbortAsync
 * silences further events and destroys the recognizer.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.Voice;
using Microsoft.Maui.ApplicationModel;
using Java.Lang;

namespace Galnovex.Mobile.Platforms.Android.Voice;

public sealed class AndroidVoiceSpeechCapture : IVoiceSpeechCapture
{
    /// <summary>
    /// Two minutes, passed as both silence lengths in CreateIntent, so a pause is not meant to end
    /// the session and the user's stop decides the end.
    /// </summary>
    private const long PushToTalkSilenceMillis = 120_000L;

    private SpeechRecognizer? _recognizer;
    private RecognitionListener? _listener;
    /// <summary>
    /// Last corrected partial transcript. It becomes the result when final results are blank, or
    /// when a stop, timeout, no-match or client error ends the capture.
    /// </summary>
    private string _partialText = "";
    /// <summary>
    /// Marks the capture as ended, after which every Handle method and StopAsync return early.
    /// </summary>
    private bool _completed;
    /// <summary>
    /// Also makes RaiseCompleted return early, so an aborted capture raises no event.
    /// </summary>
    private bool _aborted;
    /// <summary>
    /// Set by OnReadyForSpeech. Until it is set, StopAsync sends no StopListening and only waits
    /// for the delayed finalize.
    /// </summary>
    private bool _readyForSpeech;
    /// <summary>
    /// Replaced on each schedule, and cancelled, disposed and cleared by CancelFinalize.
    /// </summary>
    private CancellationTokenSource? _finalizeCts;
    /// <summary>
    /// Time the recognizer gets after a stop or client error to deliver results before
    /// FinalizeAfterStopTimeout takes over.
    /// </summary>
    private static readonly TimeSpan StopFinalizeDelay = TimeSpan.FromMilliseconds(700);

    /// <summary>
    /// First configured language tag, or es-CO when none is configured. It is used for both
    /// language extras of the intent.
    /// </summary>
    private static string PrimaryLocale =>
        VoiceSpeechLocale.LanguageTags().FirstOrDefault() ?? "es-CO";

    public event EventHandler<string>? PartialTextUpdated;
    public event EventHandler<VoiceSpeechCaptureResult>? CaptureCompleted;

    public async Task<bool> RequestPermissionsAsync(CancellationToken cancellationToken = default)
    {
        // Only Granted gives true. The cancellation token is not used.
        var status = await Permissions.RequestAsync<Permissions.Microphone>().ConfigureAwait(false);
        return status == PermissionStatus.Granted;
    }

    public Task StartAsync(CancellationToken cancellationToken = default)
    {
        // Flags and partial text are reset, and any finalize still pending from a previous stop is
        // cancelled so it cannot complete the new capture.
        _partialText = "";
        _completed = false;
        _aborted = false;
        _readyForSpeech = false;
        CancelFinalize();

        // A missing activity or an unavailable recognition service ends the capture at once with
        // SpeechUnavailable.
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            var activity = Platform.CurrentActivity;
            if (activity is null)
            {
                RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = VoiceUserMessages.SpeechUnavailable });
                return;
            }

            if (!SpeechRecognizer.IsRecognitionAvailable(activity))
            {
                RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = VoiceUserMessages.SpeechUnavailable });
                return;
            }

            StartListening(activity);
        });
    }

    public Task StopAsync(CancellationToken cancellationToken = default)
    {
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (_completed || _aborted)
            {
                return;
            }

            try
            {
                // After ready, StopListening asks for final results. On both paths, and when it
                // throws, the delayed finalize is scheduled as a fallback.
                if (_readyForSpeech)
                {
                    _recognizer?.StopListening();
                }
                else
                {
                    // El motor aún no capturó audio — abortar dispara ERROR_CLIENT en algunos Android.
                    ScheduleFinalizeAfterStop();
                    return;
                }
            }
            catch
            {
                // ignore
            }

            ScheduleFinalizeAfterStop();
        });
    }

    public Task AbortAsync(CancellationToken cancellationToken = default)
    {
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Both flags are set first so queued callbacks are ignored and RaiseCompleted stays
            // silent.
            _aborted = true;
            _completed = true;
            CancelFinalize();
            DestroyRecognizer();
        });
    }

    internal void HandleReadyForSpeech()
    {
        _readyForSpeech = true;
    }

    internal void HandlePartialResults(Bundle? bundle)
    {
        if (_completed || _aborted)
        {
            return;
        }

        // Blank partials are skipped before correction, so they never overwrite _partialText.
        // Subscribers get the event on the main thread.
        var text = ExtractBestMatch(bundle);
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        text = VoiceSttTranscriptCorrector.Apply(text);
        _partialText = text;
        MainThread.BeginInvokeOnMainThread(() => PartialTextUpdated?.Invoke(this, text));
    }

    internal void HandleResults(Bundle? bundle)
    {
        if (_completed || _aborted)
        {
            return;
        }

        // Final results cancel the delayed finalize. Blank results fall back to the last partial,
        // and if that is also blank the capture ends with SpeechTimeout.
        CancelFinalize();
        var text = ExtractBestMatch(bundle);
        if (string.IsNullOrWhiteSpace(text))
        {
            text = _partialText;
        }

        text = VoiceSttTranscriptCorrector.Apply(text);

        if (string.IsNullOrWhiteSpace(text))
        {
            RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = VoiceUserMessages.SpeechTimeout });
            DestroyRecognizer();
            return;
        }

        CompleteSuccess(text);
    }

    internal void HandleError(SpeechRecognizerError error)
    {
        if (_completed || _aborted)
        {
            return;
        }

        // With partial text, NoMatch, SpeechTimeout and Client complete successfully with that
        // text. Without partial text, Client waits for the delayed finalize, while NoMatch and
        // SpeechTimeout end with their mapped message. Any other error cancels the finalize and
        // ends with its mapped message, so for example Network ends as an error even when partial
        // text exists.
        var hasPartial = !string.IsNullOrWhiteSpace(_partialText);
        if (hasPartial && error is SpeechRecognizerError.NoMatch or SpeechRecognizerError.SpeechTimeout or SpeechRecognizerError.Client)
        {
            CompleteSuccess(_partialText);
            return;
        }

        // ERROR_CLIENT (5) a veces llega por cancel interno; esperamos la finalización diferida.
        if (error == SpeechRecognizerError.Client)
        {
            ScheduleFinalizeAfterStop();
            return;
        }

        if (error is SpeechRecognizerError.SpeechTimeout or SpeechRecognizerError.NoMatch)
        {
            if (!string.IsNullOrWhiteSpace(_partialText))
            {
                CompleteSuccess(_partialText);
                return;
            }

            RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = MapAndroidSpeechError(error) });
            DestroyRecognizer();
            return;
        }

        CancelFinalize();
        RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = MapAndroidSpeechError(error) });
        DestroyRecognizer();
    }

    /// <summary>
    /// The earlier recognizer is destroyed and its listener disposed before a new pair is created.
    /// If creation returns null, the capture ends with SpeechUnavailable.
    /// </summary>
    private void StartListening(Context context)
    {
        try
        {
            _recognizer?.Destroy();
        }
        catch
        {
            // ignore
        }

        _listener?.Dispose();
        _recognizer = SpeechRecognizer.CreateSpeechRecognizer(context);
        if (_recognizer is null)
        {
            RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = VoiceUserMessages.SpeechUnavailable });
            return;
        }

        _listener = new RecognitionListener(this);
        _recognizer.SetRecognitionListener(_listener);
        var intent = CreateIntent();
        _recognizer.StartListening(intent);
    }

    /// <summary>
    /// Trims the text, raises the success result and then releases the recognizer.
    /// </summary>
    private void CompleteSuccess(string text)
    {
        CancelFinalize();
        _completed = true;
        RaiseCompleted(new VoiceSpeechCaptureResult { Text = text.Trim() });
        DestroyRecognizer();
    }

    /// <summary>
    /// Sets _completed immediately to block later callbacks, and posts the event to the main
    /// thread.
    /// </summary>
    private void RaiseCompleted(VoiceSpeechCaptureResult result)
    {
        if (_aborted)
        {
            return;
        }

        CancelFinalize();
        _completed = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            CaptureCompleted?.Invoke(this, result);
        });
    }

    /// <summary>
    /// Each call replaces any earlier timer, so repeated stops or client errors restart the 700 ms
    /// wait instead of stacking. A cancelled delay ends the background task quietly, and otherwise
    /// the finalize runs on the main thread.
    /// </summary>
    private void ScheduleFinalizeAfterStop()
    {
        CancelFinalize();
        _finalizeCts = new CancellationTokenSource();
        var token = _finalizeCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(StopFinalizeDelay, token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            MainThread.BeginInvokeOnMainThread(FinalizeAfterStopTimeout);
        }, token);
    }

    /// <summary>
    /// Runs once the delay passes if nothing else has completed the capture. Partial text wins, and
    /// otherwise the result is NoSpeechUnderstood.
    /// </summary>
    private void FinalizeAfterStopTimeout()
    {
        if (_completed || _aborted)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(_partialText))
        {
            CompleteSuccess(_partialText);
            return;
        }

        RaiseCompleted(new VoiceSpeechCaptureResult { ErrorMessage = VoiceUserMessages.NoSpeechUnderstood });
        DestroyRecognizer();
    }

    /// <summary>
    /// Exceptions from Cancel and Dispose are swallowed, and the field is cleared. A call with
    /// nothing pending therefore does nothing.
    /// </summary>
    private void CancelFinalize()
    {
        try
        {
            _finalizeCts?.Cancel();
            _finalizeCts?.Dispose();
        }
        catch
        {
            // ignore
        }

        _finalizeCts = null;
    }

    /// <summary>
    /// Also cancels any pending finalize, then drops both references so the next StartListening
    /// builds fresh ones.
    /// </summary>
    private void DestroyRecognizer()
    {
        CancelFinalize();
        try
        {
            _recognizer?.Destroy();
        }
        catch
        {
            // ignore
        }

        _listener?.Dispose();
        _listener = null;
        _recognizer = null;
    }

    /// <summary>
    /// A null bundle, a missing list or only blank matches give an empty string. Otherwise
    /// PickBestCandidate chooses among the non-blank matches.
    /// </summary>
    private static string ExtractBestMatch(Bundle? bundle)
    {
        var matches = bundle?.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
        if (matches is null || matches.Count == 0)
        {
            return "";
        }

        var candidates = matches
            .Cast<string>()
            .Where(m => !string.IsNullOrWhiteSpace(m))
            .ToList();
        if (candidates.Count == 0)
        {
            return "";
        }

        return VoiceSttTranscriptCorrector.PickBestCandidate(candidates);
    }

    /// <summary>
    /// Requests free-form recognition in the primary locale only, with partial results and up to 10
    /// alternatives, and with online recognition allowed. The three extras named by string set both
    /// silence lengths to two minutes and the minimum length to 50 ms.
    /// </summary>
    private static Intent CreateIntent()
    {
        var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
        intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
        intent.PutExtra(RecognizerIntent.ExtraCallingPackage, Platform.AppContext.PackageName);
        intent.PutExtra(RecognizerIntent.ExtraPartialResults, true);
        intent.PutExtra(RecognizerIntent.ExtraMaxResults, 10);
        intent.PutExtra(RecognizerIntent.ExtraLanguage, PrimaryLocale);
        intent.PutExtra(RecognizerIntent.ExtraLanguagePreference, PrimaryLocale);
        intent.PutExtra(RecognizerIntent.ExtraOnlyReturnLanguagePreference, true);
        intent.PutExtra(RecognizerIntent.ExtraPreferOffline, false);
        intent.PutExtra(RecognizerIntent.ExtraPrompt, "Habla en español de Colombia");
        intent.PutExtra("android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS", PushToTalkSilenceMillis);
        intent.PutExtra("android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS", PushToTalkSilenceMillis);
        intent.PutExtra("android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS", 50L);
        return intent;
    }

    /// <summary>
    /// Network and Server share one message, and RecognizerBusy has an inline message. Any error
    /// not listed falls back to the NoMatch text.
    /// </summary>
    private static string MapAndroidSpeechError(SpeechRecognizerError error)
    {
        return error switch
        {
            SpeechRecognizerError.NoMatch => VoiceUserMessages.NoMatch,
            SpeechRecognizerError.SpeechTimeout => VoiceUserMessages.SpeechTimeout,
            SpeechRecognizerError.Network or SpeechRecognizerError.Server => VoiceUserMessages.SpeechNetwork,
            SpeechRecognizerError.Client => VoiceUserMessages.SpeechClient,
            SpeechRecognizerError.InsufficientPermissions => VoiceUserMessages.MicPermissionDenied,
            SpeechRecognizerError.RecognizerBusy => "El reconocimiento de voz está ocupado. Espera un momento e intenta de nuevo.",
            _ => VoiceUserMessages.NoMatch,
        };
    }

    /// <summary>
    /// Forwards the error, partial, ready and final callbacks to the owner, and ignores the others.
    /// </summary>
    private sealed class RecognitionListener : Java.Lang.Object, IRecognitionListener
    {
        private readonly AndroidVoiceSpeechCapture _owner;

        public RecognitionListener(AndroidVoiceSpeechCapture owner)
        {
            _owner = owner;
        }

        public void OnBeginningOfSpeech()
        {
        }

        public void OnBufferReceived(byte[]? buffer)
        {
        }

        public void OnEndOfSpeech()
        {
        }

        public void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            _owner.HandleError(error);
        }

        public void OnEvent(int eventType, Bundle? @params)
        {
        }

        public void OnPartialResults(Bundle? partialResults)
        {
            _owner.HandlePartialResults(partialResults);
        }

        public void OnReadyForSpeech(Bundle? @params)
        {
            _owner.HandleReadyForSpeech();
        }

        public void OnResults(Bundle? results)
        {
            _owner.HandleResults(results);
        }

        public void OnRmsChanged(float rmsdB)
        {
        }
    }
}
