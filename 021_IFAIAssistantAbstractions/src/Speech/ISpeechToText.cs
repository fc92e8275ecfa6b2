/*
 * Declares recognition as either one awaited result or continuous delivery of each
 * SpeechRecognitionResult to a callback, with a separate stop call.
 */
namespace IF.AI.Assistant.Abstractions.Speech;

public interface ISpeechToText
{
    Task<SpeechRecognitionResult> RecognizeOnceAsync(CancellationToken cancellationToken = default);

    Task StartContinuousRecognitionAsync(Action<SpeechRecognitionResult> onRecognized, CancellationToken cancellationToken = default);

    Task StopContinuousRecognitionAsync();
}
