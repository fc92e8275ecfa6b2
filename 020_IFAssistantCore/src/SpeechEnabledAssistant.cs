using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Speech;

namespace IF.Assistant.Core;

/// <summary>
/// Extension to IAssistant that adds speech-to-text and text-to-speech capabilities.
/// Handles the continuous listening loop, speech interruption, and TTS management.
/// </summary>
public sealed class SpeechEnabledAssistant : IDisposable
{
    /// <summary>
    /// Only the speech services are owned and disposed here; the wrapped assistant is not disposed.
    /// </summary>
    private readonly IAssistant _assistant;
    private ISpeechToText? _speechToText;
    private ITextToSpeech? _textToSpeech;
    private bool _continuousListening;
    private int _consecutiveNoMatch;
    private bool _disposed;

    /// <summary>
    /// Creates a new speech-enabled assistant wrapper.
    /// </summary>
    public SpeechEnabledAssistant(IAssistant assistant)
    {
        // Fields such as _continuousListening and _consecutiveNoMatch are unsynchronized, so the
        // wrapper is meant for use from a single loop.
        _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
    }

    /// <summary>
    /// Gets whether speech services are configured.
    /// </summary>
    public bool IsVoiceEnabled => _speechToText != null && _textToSpeech != null;

    /// <summary>
    /// Gets whether continuous listening is currently enabled.
    /// </summary>
    public bool IsContinuousListening => _continuousListening;

    /// <summary>
    /// Maximum consecutive no-match results before auto-disabling continuous listening.
    /// </summary>
    public int MaxConsecutiveNoMatch { get; set; } = 3;

    /// <summary>
    /// Delay in milliseconds before starting to listen after TTS ends.
    /// Prevents capturing audio feedback.
    /// </summary>
    public int ListenDelayMs { get; set; } = 300;

    /// <summary>
    /// Gets the underlying assistant.
    /// </summary>
    public IAssistant Assistant => _assistant;

    /// <summary>
    /// Conversation history delegated from the wrapped assistant.
    /// </summary>
    public IReadOnlyList<ChatMessage> History => _assistant.History;

    /// <summary>
    /// Gets the speech-to-text service (null if not configured).
    /// </summary>
    public ISpeechToText? SpeechToText => _speechToText;

    /// <summary>
    /// Gets the text-to-speech service (null if not configured).
    /// </summary>
    public ITextToSpeech? TextToSpeech => _textToSpeech;

    /// <summary>
    /// Event raised when the microphone starts listening.
    /// </summary>
    public event Action? OnListening;

    /// <summary>
    /// Event raised when speech is successfully recognized.
    /// </summary>
    public event Action<string>? OnHeard;

    /// <summary>
    /// Event raised when speech recognition fails to understand.
    /// </summary>
    public event Action<string>? OnRecognitionFailed;

    /// <summary>
    /// Event raised when continuous listening is auto-disabled.
    /// </summary>
    public event Action? OnContinuousListeningPaused;

    /// <summary>
    /// Event raised when processing a request.
    /// </summary>
    public event Action? OnProcessing;

    /// <summary>
    /// Event raised when processing completes.
    /// </summary>
    public event Action<string>? OnProcessed;

    /// <summary>
    /// Event raised when speech is interrupted by user.
    /// </summary>
    public event Action? OnSpeechInterrupted;

    /// <summary>
    /// Event raised on any error.
    /// </summary>
    public event Action<string>? OnError;

    /// <summary>
    /// Configures speech-to-text and text-to-speech services.
    /// </summary>
    public SpeechEnabledAssistant WithSpeech(ISpeechToText speechToText, ITextToSpeech textToSpeech)
    {
        // Both services must be given together; IsVoiceEnabled requires both.
        _speechToText = speechToText ?? throw new ArgumentNullException(nameof(speechToText));
        _textToSpeech = textToSpeech ?? throw new ArgumentNullException(nameof(textToSpeech));
        return this;
    }

    /// <summary>
    /// Enables continuous voice listening mode.
    /// </summary>
    public void EnableContinuousListening()
    {
        _continuousListening = true;
        // Resetting the failure count gives a re-enabled loop a full set of retries.
        _consecutiveNoMatch = 0;
    }

    /// <summary>
    /// Disables continuous voice listening mode.
    /// </summary>
    public void DisableContinuousListening()
    {
        _continuousListening = false;
    }

    /// <summary>
    /// Listens for speech input once.
    /// </summary>
    public async Task<string?> ListenAsync(CancellationToken cancellationToken = default)
    {
        if (_speechToText == null)
        {
            throw new InvalidOperationException("Speech-to-text is not configured. Call WithSpeech() first.");
        }

        // The delay runs before every recognition, not only after speech, and cancellation during
        // it throws.
        if (ListenDelayMs > 0)
        {
            await Task.Delay(ListenDelayMs, cancellationToken);
        }

        OnListening?.Invoke();

        var result = await _speechToText.RecognizeOnceAsync(cancellationToken);

        // A successful result with blank text counts as a failure toward the no-match limit.
        if (result.IsSuccess && !string.IsNullOrWhiteSpace(result.Text))
        {
            _consecutiveNoMatch = 0;
            OnHeard?.Invoke(result.Text);
            return result.Text;
        }

        _consecutiveNoMatch++;
        var message = $"{result.Reason}: {result.ErrorMessage ?? "Could not understand"}";
        OnRecognitionFailed?.Invoke(message);

        // Example: with the default of 3, the third failure in a row turns off continuous
        // listening and resets the count, so the voice loop idles.
        if (_consecutiveNoMatch >= MaxConsecutiveNoMatch)
        {
            _continuousListening = false;
            _consecutiveNoMatch = 0;
            OnContinuousListeningPaused?.Invoke();
        }

        return null;
    }

    /// <summary>
    /// Speaks text using text-to-speech.
    /// </summary>
    public async Task<bool> SpeakAsync(string text, Func<bool>? isInterrupted = null, CancellationToken cancellationToken = default)
    {
        if (_textToSpeech == null)
        {
            throw new InvalidOperationException("Text-to-speech is not configured. Call WithSpeech() first.");
        }

        // Without an interrupt callback the call waits for the whole utterance and always returns
        // true.
        if (isInterrupted == null)
        {
            await _textToSpeech.SpeakAsync(text, cancellationToken);
            return true;
        }

        // Speak with interruption monitoring
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source lets the interrupt cancel speech without cancelling the caller's
        // token.
        var speakTask = _textToSpeech.SpeakAsync(text, cts.Token);

        while (!speakTask.IsCompleted)
        {
            // The callback is polled every 50 ms, so an interruption is noticed up to about 50 ms
            // late.
            if (isInterrupted())
            {
                cts.Cancel();
                OnSpeechInterrupted?.Invoke();

                try
                {
                    // Awaiting the cancelled task lets it unwind before returning, and it absorbs
                    // the expected cancellation.
                    await speakTask;
                }
                catch (OperationCanceledException)
                {
                    // Expected
                }

                return false; // Interrupted
            }

            // Cancelling the caller's token ends the wait with an exception here, while speakTask
            // is cancelled through the linked source.
            await Task.Delay(50, cancellationToken);
        }

        // Awaiting here passes on any exception the speech task ended with.
        await speakTask;
        return true; // Completed
    }

    /// <summary>
    /// Processes a prompt and optionally speaks the response.
    /// </summary>
    public async Task<string> ProcessAsync(string prompt, bool speakResponse = false, Func<bool>? isInterrupted = null, CancellationToken cancellationToken = default)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SpeechEnabledAssistant));

        try
        {
            OnProcessing?.Invoke();

            var response = await _assistant.ProcessAsync(prompt, cancellationToken);
            OnProcessed?.Invoke(response.Content);

            if (speakResponse && _textToSpeech != null)
            {
                // The result is ignored: interrupted or not, listening resumes below.
                await SpeakAsync(response.Content, isInterrupted, cancellationToken);

                if (IsVoiceEnabled)
                {
                    // Speaking a reply turns continuous listening back on, even after it was
                    // paused or disabled.
                    _continuousListening = true;
                }
            }

            return response.Content;
        }
        catch (Exception ex)
        {
            // Errors are reported through OnError and then rethrown, so callers still see the
            // exception.
            OnError?.Invoke(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Processes an image with an optional prompt and optionally speaks the response.
    /// </summary>
    public async Task<string> ProcessImageAsync(string imagePath, string? prompt = null, bool speakResponse = false, Func<bool>? isInterrupted = null, CancellationToken cancellationToken = default)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SpeechEnabledAssistant));

        try
        {
            OnProcessing?.Invoke();

            var contentParts = new List<ContentPart>();
            var imageContent = await ImageContent.FromFileAsync(imagePath, cancellationToken);
            contentParts.Add(imageContent);
            // Image first, then text. With no prompt, a default question is used.
            contentParts.Add(new TextContent(prompt ?? "What is in this image?"));

            var response = await _assistant.ProcessAsync(contentParts, cancellationToken);
            OnProcessed?.Invoke(response.Content);

            if (speakResponse && _textToSpeech != null)
            {
                await SpeakAsync(response.Content, isInterrupted, cancellationToken);

                if (IsVoiceEnabled)
                {
                    _continuousListening = true;
                }
            }

            return response.Content;
        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Processes a prompt with streaming and optionally speaks the response.
    /// </summary>
    public async Task<string> ProcessStreamingAsync(
        string prompt,
        Action<string>? onChunk = null,
        bool speakResponse = false,
        Func<bool>? isInterrupted = null,
        CancellationToken cancellationToken = default)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SpeechEnabledAssistant));

        try
        {
            OnProcessing?.Invoke();

            var fullResponse = new System.Text.StringBuilder();

            // Each chunk is forwarded to onChunk as it arrives and also collected, so the full
            // text can be spoken at the end.
            await foreach (var chunk in _assistant.ProcessStreamingAsync(prompt, cancellationToken))
            {
                fullResponse.Append(chunk);
                onChunk?.Invoke(chunk);
            }

            var responseText = fullResponse.ToString();
            OnProcessed?.Invoke(responseText);

            if (speakResponse && _textToSpeech != null)
            {
                await SpeakAsync(responseText, isInterrupted, cancellationToken);

                if (IsVoiceEnabled)
                {
                    _continuousListening = true;
                }
            }

            return responseText;
        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Runs the continuous voice loop.
    /// </summary>
    public async Task RunVoiceLoopAsync(
        Action<string>? onChunk = null,
        Func<bool>? isInterrupted = null,
        Func<string, bool>? shouldExit = null,
        CancellationToken cancellationToken = default)
    {
        // Both speech services are required here, unlike ProcessAsync, which only needs
        // text-to-speech to speak.
        if (!IsVoiceEnabled)
        {
            throw new InvalidOperationException("Voice mode is not enabled. Call WithSpeech() first.");
        }

        // Forces listening on even if it was previously disabled or paused.
        _continuousListening = true;

        while (!cancellationToken.IsCancellationRequested)
        {
            // While paused, the loop polls every 100 ms; only a processed reply or an external
            // call turns listening back on.
            if (!_continuousListening)
            {
                await Task.Delay(100, cancellationToken);
                continue;
            }

            // Null input means nothing was recognized; the loop simply tries again.
            var input = await ListenAsync(cancellationToken);

            if (input != null)
            {
                // The exit check sees the recognized text before it is sent to the assistant.
                if (shouldExit?.Invoke(input) == true)
                {
                    break;
                }

                // Exceptions from processing are not caught here and end the loop.
                await ProcessStreamingAsync(input, onChunk, speakResponse: true, isInterrupted, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Clears conversation history.
    /// </summary>
    public void ClearHistory()
    {
        _assistant.ClearHistory();
    }

    /// <summary>
    /// Undoes the last exchange.
    /// </summary>
    public bool UndoLast()
    {
        return _assistant.UndoLast();
    }

    /// <summary>
    /// Disposes speech services.
    /// </summary>
    public void Dispose()
    {
        // Checking _disposed first makes repeated Dispose calls do nothing.
        if (_disposed) return;

        (_speechToText as IDisposable)?.Dispose();
        (_textToSpeech as IDisposable)?.Dispose();
        _disposed = true;
    }
}
