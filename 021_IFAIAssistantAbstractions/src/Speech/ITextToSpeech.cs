/*
 * Declares text-to-speech that either plays text or returns synthesized audio bytes.
 * IVoiceSelectableTextToSpeech extends it with a nullable current voice, voice switching, one-off
 * speech in a named voice, and a voice listing optionally filtered by locale.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface ITextToSpeech
{
    Task SpeakAsync(string text, CancellationToken cancellationToken = default);

    Task<byte[]> SynthesizeToAudioAsync(string text, CancellationToken cancellationToken = default);

    Task StopSpeakingAsync();
}

/// <summary>
/// Code holding an ITextToSpeech can test for this interface with a type check before using the
/// voice members.
/// </summary>
public interface IVoiceSelectableTextToSpeech : ITextToSpeech
{
    string? CurrentVoice { get; }

    void SetVoice(string voiceName);

    Task SpeakWithVoiceAsync(string text, string voiceName, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<VoiceInfo>> GetAvailableVoicesAsync(string? locale = null, CancellationToken cancellationToken = default);
}
