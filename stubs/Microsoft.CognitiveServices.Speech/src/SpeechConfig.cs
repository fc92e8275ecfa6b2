// Stands in for SpeechConfig of the Microsoft.CognitiveServices.Speech SDK: the settings a synthesizer or
// recognizer of this in-process stand-in reads. Any key and region are accepted, as no service is called.
namespace Microsoft.CognitiveServices.Speech;

public sealed class SpeechConfig
{
    private SpeechConfig() { }

    public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new();

    /// <summary>Recorded only: the stand-in's recognizer reads the same tone code in every language.</summary>
    public string SpeechRecognitionLanguage { get; set; } = "en-US";

    /// <summary>Picks the voice (the first of this locale) when neither the SSML nor <see cref="SpeechSynthesisVoiceName"/> names one.</summary>
    public string SpeechSynthesisLanguage { get; set; } = "en-US";

    public string? SpeechSynthesisVoiceName { get; set; }

    internal SpeechSynthesisOutputFormat OutputFormat { get; private set; } = SpeechSynthesisOutputFormat.Riff24Khz16BitMonoPcm;

    /// <summary>Recorded only: the stand-in lists no word as profane, so every option gives the same text.</summary>
    internal ProfanityOption Profanity { get; private set; } = ProfanityOption.Masked;

    public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format) => OutputFormat = format;

    public void SetProfanity(ProfanityOption profanity) => Profanity = profanity;
}
