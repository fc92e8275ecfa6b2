/*
 * Declares mute, unmute and stop controls, with flags for muted, speaking and voice availability.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface ISpeechControl
{
    bool IsMuted { get; }

    bool IsSpeaking { get; }

    bool IsVoiceAvailable { get; }

    void Mute();

    void Unmute();

    void StopSpeaking();
}
