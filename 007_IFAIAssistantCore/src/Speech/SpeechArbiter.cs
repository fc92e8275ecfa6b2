namespace IF.AI.Assistant.Core.Speech;

using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Default <see cref="ISpeechArbiter"/> implementation. Tracks an internal
/// reference count of in-flight reply-speech operations; the background
/// speech queue gates synthesis on the count hitting zero.
/// </summary>
/// <remarks>
/// Reference-counted rather than a simple bool so a train that calls
/// <see cref="BeginReplySpeaking"/> twice in quick succession (e.g. partial
/// replies being timed across two TTS chunks) does not release the queue
/// during the gap between them. Each train disposes its scope when its
/// reply finishes flowing through the device; the queue unblocks only
/// when every train has done so.
/// </remarks>
public sealed class SpeechArbiter : ISpeechArbiter
{
    /// <summary>
    /// Polling granularity: background speech may start up to 50 ms after the last reply scope
    /// ends.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(50);

    /// <summary>Default no-op instance for tests that don't exercise the gate.</summary>
    public static ISpeechArbiter Null { get; } = new NullSpeechArbiter();

    private int _speakingDepth;

    /// <inheritdoc />
    public bool IsReplySpeaking => Volatile.Read(ref _speakingDepth) > 0;

    /// <inheritdoc />
    public IDisposable BeginReplySpeaking()
    {
        // Every increment must be paired with one disposal of the returned scope; a leaked scope
        // holds the background queue shut indefinitely.
        Interlocked.Increment(ref _speakingDepth);
        return new ReplySpeakingScope(this);
    }

    /// <inheritdoc />
    public async Task WaitUntilReplyIdleAsync(CancellationToken cancellationToken)
    {
        // The condition is re-read each pass, so a new reply starting during a delay keeps the
        // waiter blocked until the depth is zero again.
        while (IsReplySpeaking)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Task.Delay with the token throws on cancellation mid-wait, so a cancelled caller
            // stops within one poll rather than waiting out the idle state.
            await Task.Delay(PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    private void EndReplySpeaking()
    {
        Interlocked.Decrement(ref _speakingDepth);
    }

    private sealed class ReplySpeakingScope : IDisposable
    {
        private SpeechArbiter? _owner;

        public ReplySpeakingScope(SpeechArbiter owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // Exchange makes Dispose idempotent: a scope disposed twice, or from two threads at
            // once, decrements the depth exactly once, so the count cannot go negative and release
            // another train's hold.
            var owner = Interlocked.Exchange(ref _owner, null);
            owner?.EndReplySpeaking();
        }
    }

    private sealed class NullSpeechArbiter : ISpeechArbiter
    {
        public bool IsReplySpeaking => false;

        public Task WaitUntilReplyIdleAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public IDisposable BeginReplySpeaking() => NoopScope.Instance;
    }

    private sealed class NoopScope : IDisposable
    {
        public static readonly NoopScope Instance = new NoopScope();

        public void Dispose()
        {
        }
    }
}
