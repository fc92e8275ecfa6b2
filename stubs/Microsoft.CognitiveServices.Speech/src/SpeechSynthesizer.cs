// Stands in for SpeechSynthesizer, its results and VoiceInfo of the Microsoft.CognitiveServices.Speech SDK.
// Synthesis reads the SSML's voice and text and returns audio of the text in the configured output format
// (see ToneCode); an unknown voice or bad SSML gives a canceled result as the service would. Audio goes to
// memory only (this machine has no speaker). Voices come from a fixed list of neural voice names.
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.CognitiveServices.Speech;

public sealed class SpeechSynthesizer : IDisposable
{
    private static readonly VoiceInfo[] Voices =
    [
        new("en-US", "Jenny", SynthesisVoiceGender.Female, "assistant", "chat", "cheerful", "sad"),
        new("en-US", "Guy", SynthesisVoiceGender.Male, "newscast", "cheerful"),
        new("en-US", "Aria", SynthesisVoiceGender.Female, "chat", "customerservice", "empathetic"),
        new("en-GB", "Sonia", SynthesisVoiceGender.Female, "cheerful", "sad"),
        new("en-GB", "Ryan", SynthesisVoiceGender.Male, "chat", "cheerful"),
        new("de-DE", "Katja", SynthesisVoiceGender.Female),
        new("de-DE", "Conrad", SynthesisVoiceGender.Male),
        new("fr-FR", "Denise", SynthesisVoiceGender.Female),
        new("es-ES", "Elvira", SynthesisVoiceGender.Female),
    ];

    private readonly SpeechConfig _config;

    public SpeechSynthesizer(SpeechConfig speechConfig, Audio.AudioConfig? audioConfig) => _config = speechConfig;

    public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml) => Task.Run(() =>
    {
        XElement speak;
        try
        {
            speak = XElement.Parse(ssml);
        }
        catch (XmlException ex)
        {
            return new SpeechSynthesisResult(ResultReason.Canceled, [], "SSML is not valid XML: " + ex.Message);
        }
        var voice = (string?)speak.Descendants().FirstOrDefault(e => e.Name.LocalName == "voice")?.Attribute("name")
            ?? _config.SpeechSynthesisVoiceName
            ?? Voices.FirstOrDefault(v => v.Locale == _config.SpeechSynthesisLanguage)?.ShortName;
        return Voices.Any(v => v.ShortName == voice)
            ? new SpeechSynthesisResult(ResultReason.SynthesizingAudioCompleted, ToneCode.Audio(speak.Value, _config.OutputFormat), null)
            : new SpeechSynthesisResult(ResultReason.Canceled, [], $"Unsupported voice '{voice}'.");
    });

    /// <summary>Voices whose locale starts with <paramref name="locale"/>; all voices for an empty one.</summary>
    public Task<SynthesisVoicesResult> GetVoicesAsync(string locale = "") =>
        Task.FromResult(new SynthesisVoicesResult(Voices.Where(v => v.Locale.StartsWith(locale, StringComparison.OrdinalIgnoreCase)).ToList()));

    /// <summary>Synthesis here ends before its call returns and plays nothing, so there is nothing left to stop.</summary>
    public Task StopSpeakingAsync() => Task.CompletedTask;

    public void Dispose() { }
}

public sealed class SpeechSynthesisResult : IDisposable
{
    internal SpeechSynthesisResult(ResultReason reason, byte[] audioData, string? errorDetails)
    {
        Reason = reason;
        AudioData = audioData;
        ErrorDetails = errorDetails;
    }

    public ResultReason Reason { get; }

    public byte[] AudioData { get; }

    internal string? ErrorDetails { get; }

    public void Dispose() { }
}

public sealed class SpeechSynthesisCancellationDetails
{
    private SpeechSynthesisCancellationDetails(string? errorDetails) => ErrorDetails = errorDetails;

    public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result) => new(result.ErrorDetails);

    public CancellationReason Reason => CancellationReason.Error;

    public string? ErrorDetails { get; }
}

public sealed class SynthesisVoicesResult : IDisposable
{
    internal SynthesisVoicesResult(IReadOnlyCollection<VoiceInfo> voices) => Voices = voices;

    public ResultReason Reason => ResultReason.VoicesListRetrieved;

    public IReadOnlyCollection<VoiceInfo> Voices { get; }

    public void Dispose() { }
}

public sealed class VoiceInfo
{
    internal VoiceInfo(string locale, string localName, SynthesisVoiceGender gender, params string[] styles)
    {
        Locale = locale;
        LocalName = localName;
        ShortName = $"{locale}-{localName}Neural";
        Name = $"Microsoft Server Speech Text to Speech Voice ({locale}, {localName}Neural)";
        Gender = gender;
        StyleList = styles;
    }

    public string Name { get; }

    public string ShortName { get; }

    public string Locale { get; }

    public string LocalName { get; }

    public SynthesisVoiceGender Gender { get; }

    public SynthesisVoiceType VoiceType => SynthesisVoiceType.OnlineNeural;

    public IReadOnlyCollection<string> StyleList { get; }
}
