/*
 * Adapts the Azure Speech SDK to the assistant's speech-to-text abstraction. It offers one-shot
 * recognition from the default microphone or from a byte buffer, plus continuous microphone
 * recognition that reports through callbacks and events. The constructor validates the settings
 * and builds one SpeechConfig, which every recognizer created later shares. One-shot calls create
 * and dispose their own recognizer per call. Continuous mode keeps one recognizer and a linked
 * token source in fields until StopContinuousRecognitionAsync or Dispose releases them, and
 * starting a new session first stops the previous one. SDK outcomes become SpeechRecognitionResult
 * values, with cancellations split by HandleCancellation into errors and cancelled results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Speech;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using SpeechRecognitionResult = IF.AI.Assistant.Abstractions.Speech.SpeechRecognitionResult;
using ProfanityOption = Microsoft.CognitiveServices.Speech.ProfanityOption;

namespace IF.AI.Assistant.Adapter.Speech.Azure.Native
{
    /// <summary>
    /// Native Azure Speech-to-Text implementation using Microsoft.CognitiveServices.Speech SDK.
    /// This adapter uses the official Azure Speech SDK.
    /// </summary>
    public sealed class NativeAzureSpeechToText : ISpeechToText, IConfigurableAdapter, IDisposable
    {
        /// <summary>
        /// Kept only so GetConfigurationOptions can report the values it was constructed with.
        /// </summary>
        private readonly SpeechConfiguration _config;
        /// <summary>
        /// Built once; the language and profanity setting applied in the constructor carry over to
        /// every recognizer made from it.
        /// </summary>
        private readonly SpeechConfig _speechConfig;
        /// <summary>
        /// Recognizer for continuous mode only; it is null whenever no continuous session is
        /// active.
        /// </summary>
        private SpeechRecognizer? _recognizer;
        /// <summary>
        /// Created per continuous session by linking to the caller's token; cancelled and disposed
        /// when the session is stopped or the object disposed.
        /// </summary>
        private CancellationTokenSource? _continuousCts;
        /// <summary>
        /// Set by the SDK's SessionStarted and SessionStopped handlers, which the SDK raises on its
        /// own threads, and cleared again by StopContinuousRecognitionAsync.
        /// </summary>
        private bool _isListening;
        private bool _disposed;

        /// <inheritdoc />
        public bool IsListening => _isListening;

        /// <inheritdoc />
        public event Action<string>? OnRecognizing;

        /// <inheritdoc />
        public event Action? OnSessionStarted;

        /// <inheritdoc />
        public event Action? OnSessionStopped;

        /// <summary>
        /// Creates a new native Azure Speech-to-Text instance.
        /// </summary>
        /// <param name="config">Speech configuration.</param>
        public NativeAzureSpeechToText(SpeechConfiguration config)
        {
            // All three checks run before any SDK object is created, so a bad configuration leaves
            // nothing to dispose.
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (string.IsNullOrEmpty(config.ApiKey))
                throw new ArgumentException("ApiKey is required", nameof(config));

            if (string.IsNullOrEmpty(config.Region))
                throw new ArgumentException("Region is required", nameof(config));

            _config = config;

            // Create Speech SDK configuration
            _speechConfig = SpeechConfig.FromSubscription(config.ApiKey, config.Region);
            _speechConfig.SpeechRecognitionLanguage = config.Language;
            // Unknown filter values fall back to Masked through MapProfanityOption.
            _speechConfig.SetProfanity(MapProfanityOption(config.ProfanityFilter));
        }

        /// <inheritdoc />
        public async Task<SpeechRecognitionResult> RecognizeOnceAsync(CancellationToken cancellationToken = default)
        {
            // Each call opens the microphone with its own recognizer, disposed on return, so it
            // never touches the continuous-mode recognizer.
            using var audioConfig = AudioConfig.FromDefaultMicrophoneInput();
            using var recognizer = new SpeechRecognizer(_speechConfig, audioConfig);

            // Only the cancellation registration below ever completes this source.
            var tcs = new TaskCompletionSource<SpeechRecognitionResult>();

            // Completing this source ends the wait early, so the method returns a cancelled
            // result without waiting for the SDK call to finish.
            using (cancellationToken.Register(() => tcs.TrySetResult(
                SpeechRecognitionResult.Cancelled("Recognition was cancelled"))))
            {
                try
                {
                    var recognizeTask = recognizer.RecognizeOnceAsync();
                    // Races the SDK call against cancellation; whichever finishes first decides
                    // the outcome.
                    var completed = await Task.WhenAny(recognizeTask, tcs.Task).ConfigureAwait(false);
                    if (completed == tcs.Task)
                    {
                        // The abandoned SDK task keeps running; reading its exception when it
                        // faults marks that exception as observed, so it is not reported later as
                        // unobserved.
                        _ = recognizeTask.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                        return await tcs.Task.ConfigureAwait(false);
                    }

                    // The task has already completed here, so this either yields the result at
                    // once or rethrows its failure into the catch below.
                    var result = await recognizeTask.ConfigureAwait(false);

                    switch (result.Reason)
                    {
                        case ResultReason.RecognizedSpeech:
                            return SpeechRecognitionResult.Success(result.Text);

                        case ResultReason.NoMatch:
                            return SpeechRecognitionResult.NoMatch();

                        case ResultReason.Canceled:
                            var details = CancellationDetails.FromResult(result);
                            return HandleCancellation(details);

                        default:
                            return SpeechRecognitionResult.Error($"Unexpected result reason: {result.Reason}");
                    }
                }
                catch (Exception ex)
                {
                    // Every exception becomes an Error result, so callers inspect the result
                    // instead of catching.
                    return SpeechRecognitionResult.Error(ex.Message);
                }
            }
        }

        /// <inheritdoc />
        public async Task<SpeechRecognitionResult> RecognizeFromAudioAsync(byte[] audioData, CancellationToken cancellationToken = default)
        {
            // The whole buffer is written and the stream closed before the recognizer exists, so
            // the SDK sees end of stream right after the data. These lines sit outside the try, so
            // failures here propagate as exceptions rather than Error results.
            using var pushStream = AudioInputStream.CreatePushStream();
            pushStream.Write(audioData);
            pushStream.Close();

            using var audioConfig = AudioConfig.FromStreamInput(pushStream);
            using var recognizer = new SpeechRecognizer(_speechConfig, audioConfig);

            try
            {
                // Only the first utterance in the buffer is returned; any later speech in the same
                // data is not recognized.
                var result = await recognizer.RecognizeOnceAsync().ConfigureAwait(false);

                switch (result.Reason)
                {
                    case ResultReason.RecognizedSpeech:
                        return SpeechRecognitionResult.Success(result.Text);

                    case ResultReason.NoMatch:
                        return SpeechRecognitionResult.NoMatch();

                    case ResultReason.Canceled:
                        var details = CancellationDetails.FromResult(result);
                        return HandleCancellation(details);

                    default:
                        return SpeechRecognitionResult.Error($"Unexpected result reason: {result.Reason}");
                }
            }
            catch (Exception ex)
            {
                return SpeechRecognitionResult.Error(ex.Message);
            }
        }

        /// <inheritdoc />
        public async Task StartContinuousRecognitionAsync(Action<SpeechRecognitionResult> onRecognized, CancellationToken cancellationToken = default)
        {
            // Stop any existing continuous recognition
            await StopContinuousRecognitionAsync().ConfigureAwait(false);

            _continuousCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var audioConfig = AudioConfig.FromDefaultMicrophoneInput();
            _recognizer = new SpeechRecognizer(_speechConfig, audioConfig);

            // Subscribe to events
            _recognizer.Recognizing += (s, e) =>
            {
                // Forwards interim hypotheses, which may change before the final result arrives.
                OnRecognizing?.Invoke(e.Result.Text);
            };

            _recognizer.Recognized += (s, e) =>
            {
                // NoMatch results and finals with empty or whitespace text are dropped, so
                // onRecognized receives only non-empty speech or errors.
                if (e.Result.Reason == ResultReason.RecognizedSpeech && !string.IsNullOrWhiteSpace(e.Result.Text))
                {
                    onRecognized(SpeechRecognitionResult.Success(e.Result.Text));
                }
            };

            _recognizer.SessionStarted += (s, e) =>
            {
                // IsListening turns true only when the SDK reports the session started, not when
                // StartContinuousRecognitionAsync returns.
                _isListening = true;
                OnSessionStarted?.Invoke();
            };

            _recognizer.SessionStopped += (s, e) =>
            {
                _isListening = false;
                OnSessionStopped?.Invoke();
            };

            _recognizer.Canceled += (s, e) =>
            {
                // Only error cancellations reach onRecognized, formatted as "code: details"; other
                // cancellation reasons are silent.
                if (e.Reason == CancellationReason.Error)
                {
                    onRecognized(SpeechRecognitionResult.Error($"{e.ErrorCode}: {e.ErrorDetails}"));
                }
            };

            // Returns once the SDK has started; results then arrive only through the handlers
            // above.
            await _recognizer.StartContinuousRecognitionAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task StopContinuousRecognitionAsync()
        {
            // Fields are captured and cleared first, so a later call finds nulls and skips the
            // teardown; the same holds for Start's preliminary stop when nothing is running.
            var recognizer = _recognizer;
            var cts = _continuousCts;

            _recognizer = null;
            _continuousCts = null;

            if (recognizer != null)
            {
                try
                {
                    // Stop failures are swallowed, and the finally disposes the recognizer either
                    // way.
                    await recognizer.StopContinuousRecognitionAsync().ConfigureAwait(false);
                }
                catch { /* Ignore errors during shutdown */ }
                finally
                {
                    recognizer.Dispose();
                }
            }

            if (cts != null)
            {
                try
                {
                    cts.Cancel();
                    cts.Dispose();
                }
                catch { /* Ignore errors during shutdown */ }
            }

            // If the SDK's SessionStopped handler already cleared the flag, this is skipped;
            // otherwise subscribers still get one OnSessionStopped here.
            if (_isListening)
            {
                _isListening = false;
                OnSessionStopped?.Invoke();
            }
        }

        /// <summary>
        /// Error cancellations become Error results carrying "code: details"; any other reason
        /// becomes a Cancelled result holding just the reason's name.
        /// </summary>
        private static SpeechRecognitionResult HandleCancellation(CancellationDetails details)
        {
            if (details.Reason == CancellationReason.Error)
            {
                return SpeechRecognitionResult.Error($"{details.ErrorCode}: {details.ErrorDetails}");
            }
            return SpeechRecognitionResult.Cancelled(details.Reason.ToString());
        }

        /// <summary>
        /// Any value outside the three known options maps to Masked, which is also the default
        /// advertised in GetConfigurationOptions.
        /// </summary>
        private static ProfanityOption MapProfanityOption(Abstractions.Speech.ProfanityOption option)
        {
            return option switch
            {
                Abstractions.Speech.ProfanityOption.Masked => ProfanityOption.Masked,
                Abstractions.Speech.ProfanityOption.Removed => ProfanityOption.Removed,
                Abstractions.Speech.ProfanityOption.Raw => ProfanityOption.Raw,
                _ => ProfanityOption.Masked
            };
        }

        /// <inheritdoc />
        public IReadOnlyList<ConfigurationOption> GetConfigurationOptions()
        {
            // Builds a new list on each call, reading the current values from _config at that
            // moment.
            return new List<ConfigurationOption>
            {
                new ConfigurationOption(
                    key: "Language",
                    description: "Speech recognition language (e.g., 'en-US', 'es-ES', 'fr-FR')",
                    type: ConfigurationOptionType.String,
                    defaultValue: "en-US",
                    currentValue: _config.Language,
                    isRequired: false
                ),
                new ConfigurationOption(
                    key: "SilenceTimeoutMs",
                    description: "Milliseconds of silence before ending recognition",
                    type: ConfigurationOptionType.Integer,
                    defaultValue: 2000,
                    currentValue: _config.SilenceTimeoutMs,
                    isRequired: false,
                    minValue: 500,
                    maxValue: 10000
                ),
                new ConfigurationOption(
                    key: "InitialSilenceTimeoutMs",
                    description: "Milliseconds to wait for speech before giving up",
                    type: ConfigurationOptionType.Integer,
                    defaultValue: 5000,
                    currentValue: _config.InitialSilenceTimeoutMs,
                    isRequired: false,
                    minValue: 1000,
                    maxValue: 30000
                ),
                new ConfigurationOption(
                    key: "ProfanityFilter",
                    description: "How to handle profanity in recognized text",
                    type: ConfigurationOptionType.Enum,
                    defaultValue: Abstractions.Speech.ProfanityOption.Masked,
                    currentValue: _config.ProfanityFilter,
                    isRequired: false,
                    allowedValues: new object[]
                    {
                        Abstractions.Speech.ProfanityOption.Raw,
                        Abstractions.Speech.ProfanityOption.Masked,
                        Abstractions.Speech.ProfanityOption.Removed
                    }
                )
            };
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases continuous-mode resources only once; unlike StopContinuousRecognitionAsync
            // it neither stops the SDK session first nor raises OnSessionStopped.
            if (!_disposed)
            {
                _recognizer?.Dispose();
                _continuousCts?.Cancel();
                _continuousCts?.Dispose();
                _disposed = true;
            }
        }
    }
}
