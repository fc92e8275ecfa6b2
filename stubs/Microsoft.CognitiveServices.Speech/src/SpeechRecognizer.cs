// Stands in for SpeechRecognizer, its results and events of the Microsoft.CognitiveServices.Speech SDK.
// Recognition reads the utterances (see ToneCode) in the audio of its AudioConfig: once gives the first one or
// NoMatch; continuously raises Recognizing for each growing word prefix and Recognized for each utterance, then
// Canceled (EndOfStream) and SessionStopped at the end of a stream, while a microphone listens on until stopped.
// Without a microphone, recognition is canceled with an error.
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech;

public sealed class SpeechRecognizer : IDisposable
{
    private const string NoMicrophone = "No microphone on this machine (set SPEECH_MICROPHONE_WAV to a WAV file to stand in for one).";
    private readonly AudioConfig _audio;
    private CancellationTokenSource? _stop;
    private Task? _session;

    /// <summary>
    /// The speechConfig argument is ignored in this stub, so its settings change nothing here,
    /// unlike the SDK's recognizer, which uses them.
    /// </summary>
    public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig) => _audio = audioConfig;

    public event EventHandler<SpeechRecognitionEventArgs>? Recognizing;

    public event EventHandler<SpeechRecognitionEventArgs>? Recognized;

    public event EventHandler<SpeechRecognitionCanceledEventArgs>? Canceled;

    public event EventHandler<SessionEventArgs>? SessionStarted;

    public event EventHandler<SessionEventArgs>? SessionStopped;

    public Task<SpeechRecognitionResult> RecognizeOnceAsync() => Task.Run(() =>
        _audio.ReadAll() is not { } audio
            ? new SpeechRecognitionResult(ResultReason.Canceled, "", NoMicrophone)
            : ToneCode.Read(audio).FirstOrDefault() is { } text
                ? new SpeechRecognitionResult(ResultReason.RecognizedSpeech, text)
                : new SpeechRecognitionResult(ResultReason.NoMatch, ""));

    public Task StartContinuousRecognitionAsync()
    {
        var stop = _stop = new CancellationTokenSource();
        _session = Task.Run(async () =>
        {
            var session = new SessionEventArgs();
            SessionStarted?.Invoke(this, session);
            if (_audio.ReadAll() is not { } audio)
                Canceled?.Invoke(this, new(CancellationReason.Error, CancellationErrorCode.RuntimeError, NoMicrophone));
            else
            {
                foreach (var utterance in ToneCode.Read(audio).TakeWhile(_ => !stop.IsCancellationRequested))
                {
                    var words = utterance.Split(' ');
                    for (var i = 1; i <= words.Length; i++)
                        Recognizing?.Invoke(this, new(new(ResultReason.RecognizingSpeech, string.Join(' ', words[..i]))));
                    Recognized?.Invoke(this, new(new(ResultReason.RecognizedSpeech, utterance)));
                }
                if (!_audio.IsMicrophone)
                    Canceled?.Invoke(this, new(CancellationReason.EndOfStream, CancellationErrorCode.NoError, ""));
                else
                    await Task.Delay(Timeout.Infinite, stop.Token).ContinueWith(_ => { });
            }
            SessionStopped?.Invoke(this, session);
        });
        return Task.CompletedTask;
    }

    public async Task StopContinuousRecognitionAsync()
    {
        _stop?.Cancel();
        if (_session != null)
            await _session.ConfigureAwait(false);
    }

    /// <summary>Ends a running session without raising its stop event.</summary>
    public void Dispose()
    {
        SessionStopped = null;
        _stop?.Cancel();
    }
}

public class SpeechRecognitionResult
{
    internal SpeechRecognitionResult(ResultReason reason, string text, string? errorDetails = null)
    {
        Reason = reason;
        Text = text;
        ErrorDetails = errorDetails;
    }

    public ResultReason Reason { get; }

    public string Text { get; }

    internal string? ErrorDetails { get; }
}

public sealed class CancellationDetails
{
    private CancellationDetails(string? errorDetails) => ErrorDetails = errorDetails;

    public static CancellationDetails FromResult(SpeechRecognitionResult result) => new(result.ErrorDetails);

    /// <summary>
    /// This is always Error in this stub, unlike the SDK, which reports the result's own
    /// cancellation reason, such as EndOfStream.
    /// </summary>
    public CancellationReason Reason => CancellationReason.Error;

    /// <summary>
    /// This is always RuntimeError in this stub, unlike the SDK, which gives the result's own error
    /// code, such as NoError at the end of a stream.
    /// </summary>
    public CancellationErrorCode ErrorCode => CancellationErrorCode.RuntimeError;

    public string? ErrorDetails { get; }
}

/// <summary>
/// This stub's session event args carry no SessionId, unlike the SDK's SessionEventArgs.
/// </summary>
public class SessionEventArgs : EventArgs
{
}

public class SpeechRecognitionEventArgs : EventArgs
{
    internal SpeechRecognitionEventArgs(SpeechRecognitionResult result) => Result = result;

    public SpeechRecognitionResult Result { get; }
}

public sealed class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
{
    internal SpeechRecognitionCanceledEventArgs(CancellationReason reason, CancellationErrorCode errorCode, string errorDetails)
        : base(new SpeechRecognitionResult(ResultReason.Canceled, "", errorDetails))
    {
        Reason = reason;
        ErrorCode = errorCode;
        ErrorDetails = errorDetails;
    }

    public CancellationReason Reason { get; }

    public CancellationErrorCode ErrorCode { get; }

    public string ErrorDetails { get; }
}
