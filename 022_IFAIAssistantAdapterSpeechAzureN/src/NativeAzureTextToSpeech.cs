/*
 * Adapts Azure Speech SDK synthesis to the assistant's text-to-speech abstraction. Text is wrapped
 * in SSML and synthesized in memory to a byte array in the configured format, then optionally
 * handed to an injected IAudioPlayer for playback. One SpeechConfig and one SpeechSynthesizer are
 * created in the constructor and reused for every synthesis and voice query. The active voice
 * lives in _currentVoice and is written into each SSML request, and SpeakWithVoiceAsync swaps it
 * only for the duration of one call. Voice listing maps SDK voice records onto the abstraction's
 * VoiceInfo, and both dispose paths release the synthesizer once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Speech;
using Microsoft.CognitiveServices.Speech;
using VoiceInfo = IF.AI.Assistant.Abstractions.Speech.VoiceInfo;

namespace IF.AI.Assistant.Adapter.Speech.Azure.Native
{
    /// <summary>
    /// Native Azure Text-to-Speech implementation using Microsoft.CognitiveServices.Speech SDK.
    /// This adapter uses the official Azure Speech SDK.
    /// Speaking capability enabled via optional IAudioPlayer dependency injection.
    /// </summary>
    public sealed class NativeAzureTextToSpeech : IVoiceSelectableTextToSpeech, IConfigurableAdapter, IDisposable, IAsyncDisposable
    {
        private readonly SpeechConfiguration _config;
        private readonly IAudioPlayer? _audioPlayer;
        private readonly SpeechConfig _speechConfig;
        private readonly SpeechSynthesizer _synthesizer;
        /// <summary>
        /// Read each time an SSML request is built, so a change applies to the next synthesis.
        /// </summary>
        private string _currentVoice;
        private bool _disposed;

        /// <inheritdoc />
        public string CurrentVoice => _currentVoice;

        /// <summary>
        /// Creates a new native Azure Text-to-Speech instance.
        /// </summary>
        /// <param name="config">Speech configuration.</param>
        /// <param name="audioPlayer">Optional audio player for speaking. If null, only synthesis is available.</param>
        public NativeAzureTextToSpeech(SpeechConfiguration config, IAudioPlayer? audioPlayer = null)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (string.IsNullOrEmpty(config.ApiKey))
                throw new ArgumentException("ApiKey is required", nameof(config));

            if (string.IsNullOrEmpty(config.Region))
                throw new ArgumentException("Region is required", nameof(config));

            _config = config;
            _audioPlayer = audioPlayer;
            // Only null falls back to the default voice; an empty VoiceName is kept as given.
            _currentVoice = config.VoiceName ?? "en-US-JennyNeural";

            _speechConfig = SpeechConfig.FromSubscription(config.ApiKey, config.Region);
            _speechConfig.SpeechSynthesisVoiceName = _currentVoice;
            _speechConfig.SpeechSynthesisLanguage = config.Language;
            // Formats outside the mapped set fall back to 16 kHz 32 kbit/s mono MP3.
            _speechConfig.SetSpeechSynthesisOutputFormat(MapOutputFormat(config.OutputFormat));

            // Synthesizer without audio config for memory synthesis to bytes
            _synthesizer = new SpeechSynthesizer(_speechConfig, null);
        }

        /// <inheritdoc />
        public void SetVoice(string voiceName)
        {
            // Accepts any non-empty name; it is not checked against the available voices, so a bad
            // name surfaces only when synthesis fails.
            if (string.IsNullOrEmpty(voiceName))
                throw new ArgumentException("Voice name cannot be null or empty", nameof(voiceName));

            _currentVoice = voiceName;
            _speechConfig.SpeechSynthesisVoiceName = voiceName;
        }

        /// <inheritdoc />
        public async Task SpeakAsync(string text, CancellationToken cancellationToken = default)
        {
            // Checked before synthesis, so no service request is made when playback is impossible.
            if (_audioPlayer == null)
                throw new InvalidOperationException("No audio player configured. Use SynthesizeToAudioAsync() for synthesis-only mode, or provide an IAudioPlayer to enable playback.");

            var audioData = await SynthesizeToAudioAsync(text, cancellationToken).ConfigureAwait(false);
            // Cancellation requested during synthesis stops here, before any audio is played.
            cancellationToken.ThrowIfCancellationRequested();
            await _audioPlayer.PlayAsync(audioData, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<byte[]> SynthesizeToAudioAsync(string text, CancellationToken cancellationToken = default)
        {
            // Example: with language "en-US" and text "a<b" the body becomes a&lt;b inside a voice
            // element named by the current voice. The voice name and language are inserted without
            // escaping.
            var ssml = $"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='{_config.Language}'>\n" +
                       $"<voice name='{_currentVoice}'>{EscapeXml(text)}</voice>\n" +
                       $"</speak>";

            using var result = await _synthesizer.SpeakSsmlAsync(ssml).ConfigureAwait(false);

            // A Canceled result throws with the SDK's reason and details; any other result besides
            // completed audio throws with the reason alone.
            if (result.Reason == ResultReason.Canceled)
            {
                var details = SpeechSynthesisCancellationDetails.FromResult(result);
                throw new InvalidOperationException($"Speech synthesis failed: {details.Reason} - {details.ErrorDetails}");
            }
            else if (result.Reason != ResultReason.SynthesizingAudioCompleted)
            {
                throw new InvalidOperationException($"Speech synthesis unexpected result: {result.Reason}");
            }

            // Empty audio is treated as a failure, so a successful return always holds at least
            // one byte.
            if (result.AudioData == null || result.AudioData.Length == 0)
            {
                throw new InvalidOperationException("Speech synthesis returned empty audio data");
            }

            return result.AudioData;
        }

        private static string EscapeXml(string text)
        {
            // Ampersands are replaced first so later entities are not escaped twice; for example
            // "<" becomes "&lt;", whereas replacing "&" last would turn that into "&amp;lt;".
            return text
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        /// <inheritdoc />
        public Task StopSpeakingAsync()
        {
            // Only stops the player; with no player configured this does nothing.
            _audioPlayer?.Stop();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task SpeakWithVoiceAsync(string text, string voiceName, CancellationToken cancellationToken = default)
        {
            // Both checks run before the voice is changed, so a failure here leaves the current
            // voice untouched.
            if (string.IsNullOrEmpty(voiceName))
                throw new ArgumentException("Voice name cannot be null or empty", nameof(voiceName));

            if (_audioPlayer == null)
                throw new InvalidOperationException("No audio player configured. Provide an IAudioPlayer to enable playback.");

            // The previous voice is restored in finally, even when synthesis or playback throws or
            // is cancelled.
            var previousVoice = _currentVoice;
            try
            {
                SetVoice(voiceName);
                await SpeakAsync(text, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                SetVoice(previousVoice);
            }
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<VoiceInfo>> GetAvailableVoicesAsync(
            string? locale = null,
            CancellationToken cancellationToken = default)
        {
            // The SDK result is disposed when the method returns, so its voices are copied into
            // new VoiceInfo objects first.
            using var result = await _synthesizer.GetVoicesAsync(locale ?? string.Empty).ConfigureAwait(false);

            if (result.Reason == ResultReason.VoicesListRetrieved)
            {
                // VoiceInfo.StyleList may be null - guard against that
                return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(result.Voices, v => new VoiceInfo(
                    shortName: v.ShortName,
                    displayName: v.Name,
                    locale: v.Locale,
                    gender: ParseGender(v.Gender),
                    voiceType: v.VoiceType.ToString(),
                    localName: v.LocalName,
                    styles: v.StyleList is { } styles ? System.Linq.Enumerable.ToArray(styles) : Array.Empty<string>()
                )));
            }

            // Any other outcome, such as a cancellation or service error, throws with the reason.
            throw new InvalidOperationException($"Failed to get voices: {result.Reason}");
        }

        /// <summary>
        /// Only Male and Female map directly; every other SDK value, including unknown, becomes
        /// Neutral.
        /// </summary>
        private static VoiceGender ParseGender(SynthesisVoiceGender gender)
        {
            return gender switch
            {
                SynthesisVoiceGender.Male => VoiceGender.Male,
                SynthesisVoiceGender.Female => VoiceGender.Female,
                _ => VoiceGender.Neutral
            };
        }

        /// <summary>
        /// Mirrors the five formats listed in GetConfigurationOptions; anything else maps to the
        /// same MP3 default.
        /// </summary>
        private static SpeechSynthesisOutputFormat MapOutputFormat(SpeechOutputFormat format)
        {
            return format switch
            {
                SpeechOutputFormat.Raw16Khz16BitMonoPcm => SpeechSynthesisOutputFormat.Raw16Khz16BitMonoPcm,
                SpeechOutputFormat.Audio16Khz32KBitRateMonoMp3 => SpeechSynthesisOutputFormat.Audio16Khz32KBitRateMonoMp3,
                SpeechOutputFormat.Audio24Khz48KBitRateMonoMp3 => SpeechSynthesisOutputFormat.Audio24Khz48KBitRateMonoMp3,
                SpeechOutputFormat.Riff16Khz16BitMonoPcm => SpeechSynthesisOutputFormat.Riff16Khz16BitMonoPcm,
                SpeechOutputFormat.Riff24Khz16BitMonoPcm => SpeechSynthesisOutputFormat.Riff24Khz16BitMonoPcm,
                _ => SpeechSynthesisOutputFormat.Audio16Khz32KBitRateMonoMp3
            };
        }

        /// <inheritdoc />
        public IReadOnlyList<ConfigurationOption> GetConfigurationOptions()
        {
            // Reports the configured VoiceName, which may be null, rather than a voice chosen
            // later through SetVoice.
            return new List<ConfigurationOption>
            {
                new ConfigurationOption(
                    key: "VoiceName",
                    description: "The neural voice to use for speech synthesis (e.g., 'en-US-JennyNeural')",
                    type: ConfigurationOptionType.String,
                    defaultValue: "en-US-JennyNeural",
                    currentValue: _config.VoiceName,
                    isRequired: false
                ),
                new ConfigurationOption(
                    key: "OutputFormat",
                    description: "Audio output format for synthesized speech",
                    type: ConfigurationOptionType.Enum,
                    defaultValue: SpeechOutputFormat.Audio16Khz32KBitRateMonoMp3,
                    currentValue: _config.OutputFormat,
                    isRequired: false,
                    allowedValues: new object[]
                    {
                        SpeechOutputFormat.Raw16Khz16BitMonoPcm,
                        SpeechOutputFormat.Audio16Khz32KBitRateMonoMp3,
                        SpeechOutputFormat.Audio24Khz48KBitRateMonoMp3,
                        SpeechOutputFormat.Riff16Khz16BitMonoPcm,
                        SpeechOutputFormat.Riff24Khz16BitMonoPcm
                    }
                )
            };
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Repeat calls return at once, so the synthesizer is disposed at most once.
            if (_disposed)
                return;

            // Stop any ongoing synthesis
            try
            {
                // Stops any synthesis in progress before disposal; a failure here is ignored so
                // disposal still happens.
                await _synthesizer.StopSpeakingAsync().ConfigureAwait(false);
            }
            catch { /* Ignore errors during shutdown */ }

            _synthesizer.Dispose();
            _disposed = true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The synchronous path skips StopSpeakingAsync and disposes the synthesizer directly.
            if (_disposed)
                return;

            _synthesizer.Dispose();
            _disposed = true;
        }
    }
}
