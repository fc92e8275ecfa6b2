/*
 * Declares disposable audio capture that raises byte chunks through an event and returns the
 * captured bytes on request. Sample rate, channel count and bit depth are exposed so callers can
 * read the raw format.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface IAudioSource : IDisposable
{
    Task StartCaptureAsync(CancellationToken cancellationToken = default);

    Task StopCaptureAsync();

    byte[] GetCapturedAudio();

    bool IsCapturing { get; }

    event Action<byte[]>? OnAudioDataAvailable;

    int SampleRate { get; }

    int Channels { get; }

    int BitsPerSample { get; }
}
