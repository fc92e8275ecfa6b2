namespace IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Configuration for Azure Speech Services.
/// </summary>
public sealed class SpeechConfiguration
{
    /// <summary>
    /// Azure Speech Services endpoint URL, e.g. https://region.api.cognitive.microsoft.com/ or https://foundryname.openai.azure.com/
    /// </summary>
    public string Endpoint { get; set; }

    /// <summary>
    /// Azure Speech Services API key
    /// </summary>
    public string ApiKey { get; set; }

    /// <summary>
    /// Azure region (e.g., "eastus", "westus2")
    /// </summary>
    public string Region { get; set; }

    /// <summary>
    /// Recognition language (e.g., "en-US")
    /// </summary>
    public string Language { get; set; } = "en-US";

    /// <summary>
    /// Default voice name for synthesis (e.g., "en-US-JennyNeural")
    /// </summary>
    public string VoiceName { get; set; } = "en-US-JennyNeural";

    /// <summary>
    /// Audio output format
    /// </summary>
    public SpeechOutputFormat OutputFormat { get; set; } = SpeechOutputFormat.Audio16Khz32KBitRateMonoMp3;

    /// <summary>
    /// Enable noise suppression for microphone input
    /// </summary>
    public bool EnableNoiseSuppression { get; set; } = true;

    /// <summary>
    /// Noise suppression level
    /// </summary>
    public NoiseSuppressionLevel NoiseSuppressionLevel { get; set; } = NoiseSuppressionLevel.High;

    /// <summary>
    /// Enable automatic gain control for microphone input
    /// </summary>
    public bool EnableAutoGainControl { get; set; } = true;

    /// <summary>
    /// Silence timeout in milliseconds (how long to wait after user stops speaking)
    /// </summary>
    public int SilenceTimeoutMs { get; set; } = 2000;

    /// <summary>
    /// Initial silence timeout in milliseconds (how long to wait before user starts speaking)
    /// </summary>
    public int InitialSilenceTimeoutMs { get; set; } = 5000;

    /// <summary>
    /// Enable profanity filtering
    /// </summary>
    public ProfanityOption ProfanityFilter { get; set; } = ProfanityOption.Masked;
}
