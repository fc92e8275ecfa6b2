/*
 * Declares coordination of reply speech, where BeginReplySpeaking returns an IDisposable so
 * callers can hold it in a using block.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface ISpeechArbiter
{
    bool IsReplySpeaking { get; }

    Task WaitUntilReplyIdleAsync(CancellationToken cancellationToken);

    IDisposable BeginReplySpeaking();
}
