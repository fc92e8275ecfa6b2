namespace IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Result of speech recognition operation.
/// </summary>
public sealed class SpeechRecognitionResult
{
    /// <summary>
    /// Whether the recognition was successful
    /// </summary>
    public bool IsSuccess { get; init; }

    /// <summary>
    /// Recognized text (if successful)
    /// </summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>
    /// The reason for the recognition result
    /// </summary>
    public SpeechRecognitionReason Reason { get; init; }

    /// <summary>
    /// Error message (if cancelled or failed)
    /// </summary>
    public string ErrorMessage { get; init; }

    /// <summary>
    /// Optional confidence score (0-1, if supported)
    /// </summary>
    public double? Confidence { get; init; }

    /// <summary>
    /// Create a successful result
    /// </summary>
    public static SpeechRecognitionResult Success(string text, double? confidence = null) => new()
    {
        IsSuccess = true,
        Text = text,
        Reason = SpeechRecognitionReason.RecognizedSpeech,
        Confidence = confidence
    };

    /// <summary>
    /// Create a no-match result (silence/no speech detected)
    /// </summary>
    public static SpeechRecognitionResult NoMatch() => new()
    {
        IsSuccess = false,
        Reason = SpeechRecognitionReason.NoMatch
    };

    /// <summary>
    /// Create a cancelled result
    /// </summary>
    public static SpeechRecognitionResult Cancelled(string errorMessage = null) => new()
    {
        IsSuccess = false,
        Reason = SpeechRecognitionReason.Cancelled,
        ErrorMessage = errorMessage
    };

    /// <summary>
    /// Create an error result
    /// </summary>
    public static SpeechRecognitionResult Error(string errorMessage) => new()
    {
        IsSuccess = false,
        Reason = SpeechRecognitionReason.Error,
        ErrorMessage = errorMessage
    };
}
