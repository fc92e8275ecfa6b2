// Stands in for AudioConfig, AudioInputStream and PushAudioInputStream of the Microsoft.CognitiveServices.Speech
// SDK (namespace .Audio): where a recognizer's audio comes from. A push stream hands on the bytes written to it
// (16 kHz 16-bit mono PCM, or a WAV file). This machine has no microphone: the default microphone plays the WAV
// file named by the environment variable SPEECH_MICROPHONE_WAV, and without it recognition fails as on a machine
// without a microphone.
namespace Microsoft.CognitiveServices.Speech.Audio;

public sealed class AudioConfig : IDisposable
{
    private readonly Func<byte[]?> _read;

    private AudioConfig(Func<byte[]?> read, bool isMicrophone)
    {
        _read = read;
        IsMicrophone = isMicrophone;
    }

    /// <summary>A microphone keeps listening after its audio ends; a stream ends the session.</summary>
    internal bool IsMicrophone { get; }

    /// <summary>All audio from the source, or null when there is no device.</summary>
    internal byte[]? ReadAll() => _read();

    public static AudioConfig FromDefaultMicrophoneInput() =>
        new(() => Environment.GetEnvironmentVariable("SPEECH_MICROPHONE_WAV") is { Length: > 0 } path ? File.ReadAllBytes(path) : null, true);

    public static AudioConfig FromStreamInput(AudioInputStream audioStream) => new(audioStream.ReadAll, false);

    public void Dispose() { }
}

public abstract class AudioInputStream : IDisposable
{
    public static PushAudioInputStream CreatePushStream() => new();

    internal abstract byte[] ReadAll();

    public void Dispose() { }
}

public sealed class PushAudioInputStream : AudioInputStream
{
    private readonly MemoryStream _buffer = new();

    internal PushAudioInputStream() { }

    public void Write(byte[] dataBuffer) => _buffer.Write(dataBuffer);

    /// <summary>Marks the end of the audio; the recognizer reads what was written up to here.</summary>
    public void Close() { }

    internal override byte[] ReadAll() => _buffer.ToArray();
}
