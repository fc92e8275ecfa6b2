/*
 * Declares disposable playback of a WAV byte array, with a stop call and a playing flag.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface IAudioPlayer : IDisposable
{
    Task PlayAsync(byte[] wavData, CancellationToken cancellationToken = default);

    void Stop();

    bool IsPlaying { get; }
}
