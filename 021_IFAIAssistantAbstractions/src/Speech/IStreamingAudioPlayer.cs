/*
 * Declares a disposable player fed WAV chunks with synchronous start, enqueue and complete calls.
 * WaitForCompletionAsync is its only awaitable member, and BufferedBytes plus two events expose
 * playback state.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface IStreamingAudioPlayer : IDisposable
{
    bool IsPlaying { get; }

    int BufferedBytes { get; }

    event EventHandler? PlaybackStarted;

    event EventHandler? PlaybackCompleted;

    void StartStreaming();

    void EnqueueWavData(byte[] wavData);

    void CompleteStreaming();

    void Stop();

    Task WaitForCompletionAsync(CancellationToken cancellationToken = default);
}
