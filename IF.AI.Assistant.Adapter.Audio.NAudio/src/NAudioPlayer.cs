using IF.AI.Assistant.Abstractions.Speech;
using NAudio.Wave;
using MmException = NAudio.MmException;

namespace IF.AI.Assistant.Adapter.Audio.NAudio;

/// <summary>
/// Plays WAV buffers on the default output device through NAudio's WaveOutEvent (winmm, so Windows only).
/// Where no device can be opened, PlayAsync fails at once with a PlatformNotSupportedException.
/// </summary>
public sealed class NAudioPlayer : IAudioPlayer
{
    private WaveOutEvent? _output;
    private bool _disposed;

    /// <inheritdoc />
    public bool IsPlaying => _output?.PlaybackState == PlaybackState.Playing;

    /// <summary>Plays the buffer to its end, until <see cref="Stop"/> or until cancelled; a playback already running is stopped first.</summary>
    public async Task PlayAsync(byte[] wavData, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        Stop();

        using var reader = new WaveFileReader(new MemoryStream(wavData));
        using var output = new WaveOutEvent();
        var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        output.PlaybackStopped += (_, e) =>
        {
            if (e.Exception != null)
                stopped.TrySetException(e.Exception);
            else
                stopped.TrySetResult();
        };

        try
        {
            output.Init(reader);
            output.Play();
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or MmException)
        {
            throw new PlatformNotSupportedException("No audio output device could be opened (NAudio's WaveOut plays on Windows only).", ex);
        }

        _output = output;
        try
        {
            using (cancellationToken.Register(output.Stop))
                await stopped.Task.ConfigureAwait(false);
        }
        finally
        {
            Interlocked.CompareExchange(ref _output, null, output);
        }
        cancellationToken.ThrowIfCancellationRequested();
    }

    /// <inheritdoc />
    public void Stop() => _output?.Stop();

    public void Dispose()
    {
        _disposed = true;
        Stop();
    }
}
