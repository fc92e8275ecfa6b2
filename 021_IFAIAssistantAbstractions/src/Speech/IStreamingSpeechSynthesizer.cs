/*
 * Declares synthesis from a whole string or from an IAsyncEnumerable of text pieces. It raises
 * chunk start and chunk completion events carrying SpeechChunkEventArgs, plus a plain
 * SpeechCompleted event.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface IStreamingSpeechSynthesizer
{
    Task SpeakAsync(string text, CancellationToken cancellationToken = default);

    Task SpeakStreamingAsync(IAsyncEnumerable<string> textStream, CancellationToken cancellationToken = default);

    Task StopAsync();

    bool IsSpeaking { get; }

    event EventHandler<SpeechChunkEventArgs>? ChunkStarting;

    event EventHandler<SpeechChunkEventArgs>? ChunkCompleted;

    event EventHandler? SpeechCompleted;
}
