/*
 * Wraps the Community Toolkit speech-to-text engine for voice capture and raises partial text and
 * a final result or error as events on the main thread. StartAsync attaches the engine handlers
 * and tries each voice culture until one starts listening. The completion handler detaches the
 * handlers and turns the final text, or the last partial, into one CaptureCompleted event.
 * AbortAsync detaches first, so an aborted capture raises no completion.
 */
using CommunityToolkit.Maui.Media;
using Galnovex.Mobile.Shared.Abstractions;
using Galnovex.Mobile.Shared.Voice;
using Microsoft.Maui.ApplicationModel;

namespace Galnovex.Mobile.Infrastructure.Voice;

public sealed class MobileVoiceSpeechCapture : IVoiceSpeechCapture
{
    private readonly ISpeechToText _speech;
    /// <summary>
    /// Keeps handlers from being added twice when StartAsync runs again before a completion has
    /// detached them.
    /// </summary>
    private bool _handlersAttached;

    public MobileVoiceSpeechCapture()
        : this(SpeechToText.Default)
    {
    }

    internal MobileVoiceSpeechCapture(ISpeechToText speech) => _speech = speech;

    public event EventHandler<string>? PartialTextUpdated;
    public event EventHandler<VoiceSpeechCaptureResult>? CaptureCompleted;

    private string _lastPartial = "";

    /// <summary>
    /// Microphone permission is asked first. The engine's own permission is requested only if the
    /// microphone was granted.
    /// </summary>
    public async Task<bool> RequestPermissionsAsync(CancellationToken cancellationToken = default)
    {
        var mic = await Permissions.RequestAsync<Permissions.Microphone>().ConfigureAwait(false);
        if (mic != PermissionStatus.Granted)
        {
            return false;
        }

        return await _speech.RequestPermissions(cancellationToken).ConfigureAwait(false);
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        _lastPartial = "";
        AttachHandlers();

        Exception? lastError = null;
        // Cultures are tried in order. After a start that throws, a stop is attempted and any
        // error from it ignored. The caller's token is checked only between attempts, since each
        // start receives CancellationToken.None.
        foreach (var culture in VoiceSpeechLocale.Cultures())
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var options = new SpeechToTextOptions
                {
                    Culture = culture,
                    ShouldReportPartialResults = true,
                };

                await _speech.StartListenAsync(options, CancellationToken.None).ConfigureAwait(false);
                return;
            }
            catch (Exception ex)
            {
                lastError = ex;
                try
                {
                    await _speech.StopListenAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch
                {
                }
            }
        }

        // Reached only when no culture started. The handlers are removed, then the last error is
        // rethrown, or an engine-unavailable error if there were no cultures.
        DetachHandlers();
        throw lastError ?? new InvalidOperationException(VoiceUserMessages.SpeechEngineUnavailable);
    }

    /// <summary>
    /// Handlers stay attached, so the engine's completion still reaches CaptureCompleted.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _speech.StopListenAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task AbortAsync(CancellationToken cancellationToken = default)
    {
        DetachHandlers();
        _lastPartial = "";
        return _speech.StopListenAsync(cancellationToken);
    }

    private void AttachHandlers()
    {
        if (_handlersAttached)
        {
            return;
        }

        _speech.RecognitionResultUpdated += OnRecognitionUpdated;
        _speech.RecognitionResultCompleted += OnRecognitionCompleted;
        _handlersAttached = true;
    }

    private void OnRecognitionUpdated(object? sender, SpeechToTextRecognitionResultUpdatedEventArgs e)
    {
        var text = e.RecognitionResult ?? "";
        _lastPartial = text;
        MainThread.BeginInvokeOnMainThread(() => PartialTextUpdated?.Invoke(this, text));
    }

    private void OnRecognitionCompleted(object? sender, SpeechToTextRecognitionResultCompletedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            DetachHandlers();
            // A blank final result falls back to the last partial, so a final "" after a partial "
            // twenty " yields "twenty". If both are blank, the event carries an error message
            // mapped from the recognition exception's message, which may be null.
            var text = e.RecognitionResult.Text?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(_lastPartial))
            {
                text = _lastPartial.Trim();
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                CaptureCompleted?.Invoke(this, new VoiceSpeechCaptureResult { Text = text });
                return;
            }

            CaptureCompleted?.Invoke(this, new VoiceSpeechCaptureResult
            {
                ErrorMessage = VoiceUserMessages.MapSpeechError(e.RecognitionResult.Exception?.Message),
            });
        });
    }

    private void DetachHandlers()
    {
        if (!_handlersAttached)
        {
            return;
        }

        _speech.RecognitionResultUpdated -= OnRecognitionUpdated;
        _speech.RecognitionResultCompleted -= OnRecognitionCompleted;
        _handlersAttached = false;
    }
}
