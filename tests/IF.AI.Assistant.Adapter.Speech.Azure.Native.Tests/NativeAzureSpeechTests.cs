/*
 * Tests the native Azure speech adapter by round trip: text turned into audio by
 * NativeAzureTextToSpeech is recognized back by NativeAzureSpeechToText, so each assertion checks
 * both directions at once. Microphone input comes from the WAV file named by the process-wide
 * SPEECH_MICROPHONE_WAV variable, which the Microphone helper sets or clears. The shared Config
 * and the recording Player keep audio in memory instead of sounding it.
 */
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Adapter.Speech.Azure.Native.Tests;

// The adapter on the in-process Speech SDK stand-in, which speaks text as tones and reads them back. One class, so the
// tests that set the stand-in microphone (SPEECH_MICROPHONE_WAV) run one after another.
public class NativeAzureSpeechTests
{
    /// <summary>
    /// The synthesized bytes are written out as the microphone's WAV file below, so the output
    /// format must be a RIFF one.
    /// </summary>
    private static readonly SpeechConfiguration Config = new() { ApiKey = "key", Region = "local", OutputFormat = SpeechOutputFormat.Riff16Khz16BitMonoPcm };

    /// <summary>
    /// Records each played buffer instead of sounding it. IsPlaying is always false, and Stop and
    /// Dispose do nothing.
    /// </summary>
    private sealed class Player : IAudioPlayer
    {
        public readonly List<byte[]> Played = [];
        public bool IsPlaying => false;
        public Task PlayAsync(byte[] wavData, CancellationToken cancellationToken = default) { Played.Add(wavData); return Task.CompletedTask; }
        public void Stop() { }
        public void Dispose() { }
    }

    /// <summary>
    /// A fresh recognizer is built for each call, so nothing carries over between recognitions.
    /// </summary>
    private static async Task<string> Hear(byte[] audio) => (await new NativeAzureSpeechToText(Config).RecognizeFromAudioAsync(audio)).Text;

    /// <summary>Points the stand-in microphone at a WAV file of the text, or at none.</summary>
    private static async Task Microphone(string? text)
    {
        // GetTempFileName creates an empty file that the synthesized audio then fills. With null
        // text, setting the variable to null removes it, so no microphone exists.
        var path = text == null ? null : Path.GetTempFileName();
        if (path != null)
            await File.WriteAllBytesAsync(path, await new NativeAzureTextToSpeech(Config).SynthesizeToAudioAsync(text!));
        Environment.SetEnvironmentVariable("SPEECH_MICROPHONE_WAV", path);
    }

    [Fact]
    public async Task Speak_plays_the_xml_escaped_text_through_the_player()
    {
        var player = new Player();
        // The text contains XML-special characters, yet the played audio must be heard as exactly
        // the original text.
        await new NativeAzureTextToSpeech(Config, player).SpeakAsync("a<b & 'c'");
        Assert.Equal("a<b & 'c'", await Hear(Assert.Single(player.Played)));
    }

    [Fact]
    public async Task SetVoice_picks_the_voice_synthesis_uses()
    {
        var tts = new NativeAzureTextToSpeech(Config);
        // An unknown voice makes synthesis throw InvalidOperationException, and a valid voice can
        // still be set afterwards.
        tts.SetVoice("xx-XX-NobodyNeural");
        await Assert.ThrowsAsync<InvalidOperationException>(() => tts.SynthesizeToAudioAsync("hi"));
        tts.SetVoice("en-GB-RyanNeural");
        Assert.NotEmpty(await tts.SynthesizeToAudioAsync("hi"));
    }

    [Fact]
    public async Task SpeakWithVoice_speaks_once_and_restores_the_voice_even_on_failure()
    {
        var player = new Player();
        var tts = new NativeAzureTextToSpeech(Config, player);
        await tts.SpeakWithVoiceAsync("hi", "en-GB-SoniaNeural");
        // The failed call plays nothing, so only one buffer is recorded. Both calls put the voice
        // back to en-US-JennyNeural, the voice the adapter starts with when Config names none.
        await Assert.ThrowsAsync<InvalidOperationException>(() => tts.SpeakWithVoiceAsync("hi", "xx-XX-NobodyNeural"));
        Assert.Single(player.Played);
        Assert.Equal("en-US-JennyNeural", tts.CurrentVoice);
    }

    [Fact]
    public async Task Voices_are_listed_by_locale()
    {
        var voices = await new NativeAzureTextToSpeech(Config).GetAvailableVoicesAsync("en-GB");
        // Only en-GB voices come back, Sonia before Ryan.
        Assert.Equal(["en-GB-SoniaNeural", "en-GB-RyanNeural"], voices.Select(v => v.ShortName));
        Assert.Equal("Sonia", voices[0].LocalName);
        Assert.Equal(["cheerful", "sad"], voices[0].Styles);
    }

    [Fact]
    public async Task RecognizeOnce_hears_the_microphone_and_reports_a_missing_one()
    {
        var stt = new NativeAzureSpeechToText(Config);
        await Microphone("turn left");
        Assert.Equal("turn left", (await stt.RecognizeOnceAsync()).Text);
        // A missing microphone is reported as a result with Reason Error rather than as an
        // exception.
        await Microphone(null);
        Assert.Equal(SpeechRecognitionReason.Error, (await stt.RecognizeOnceAsync()).Reason);
    }

    [Fact]
    public async Task Continuous_recognition_reports_partial_and_final_text_and_session_until_stopped()
    {
        using var stt = new NativeAzureSpeechToText(Config);
        var (partial, events) = (new List<string>(), new List<string>());
        var final = new TaskCompletionSource<SpeechRecognitionResult>();
        // OnRecognizing receives the growing partial text, one string per step.
        stt.OnRecognizing += partial.Add;
        stt.OnSessionStarted += () => events.Add("started");
        stt.OnSessionStopped += () => events.Add("stopped");
        await Microphone("open the door");
        // TrySetResult is used so that any later final result does not throw.
        await stt.StartContinuousRecognitionAsync(r => final.TrySetResult(r));
        // The 30-second wait makes a hang fail the test instead of blocking it.
        Assert.Equal("open the door", (await final.Task.WaitAsync(TimeSpan.FromSeconds(30))).Text);
        Assert.True(stt.IsListening);
        await stt.StopContinuousRecognitionAsync();
        // Partial results grow one word at a time, up to the final text.
        Assert.Equal(["open", "open the", "open the door"], partial);
        Assert.Equal(["started", "stopped"], events);
        Assert.False(stt.IsListening);
    }

    [Fact]
    public async Task Continuous_recognition_passes_errors_to_the_callback()
    {
        using var stt = new NativeAzureSpeechToText(Config);
        var result = new TaskCompletionSource<SpeechRecognitionResult>();
        await Microphone(null);
        // Errors arrive through the callback as a result with Reason Error, not as a thrown
        // exception.
        await stt.StartContinuousRecognitionAsync(r => result.TrySetResult(r));
        Assert.Equal(SpeechRecognitionReason.Error, (await result.Task.WaitAsync(TimeSpan.FromSeconds(30))).Reason);
        await stt.StopContinuousRecognitionAsync();
    }
}
