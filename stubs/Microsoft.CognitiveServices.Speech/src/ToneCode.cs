// Stands in for speech itself, for the Microsoft.CognitiveServices.Speech stand-in: its synthesizer "speaks" text
// as tones and its recognizer reads them back. Each UTF-8 byte of the text is a 40 ms sine tone at 400 + 25 x byte Hz
// (an exact bin of the 40 ms window), a space is 40 ms of silence, and two silent symbols end an utterance. A window
// that is neither silence nor one clean tone (other sound) is skipped, so audio without the code gives no text.
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.CognitiveServices.Speech;

internal static class ToneCode
{
    private const double SymbolSeconds = 0.04;

    /// <summary>The text as audio in the format asked; MP3 formats carry silent frames of the same length.</summary>
    public static byte[] Audio(string text, SpeechSynthesisOutputFormat format)
    {
        var rate = format is SpeechSynthesisOutputFormat.Riff24Khz16BitMonoPcm or SpeechSynthesisOutputFormat.Audio24Khz48KBitRateMonoMp3 ? 24000 : 16000;
        var bytes = Encoding.UTF8.GetBytes(Regex.Replace(text, @"\s+", " ").Trim() + "  ");
        var n = (int)(rate * SymbolSeconds);
        var pcm = new short[bytes.Length * n];
        for (var i = 0; i < bytes.Length; i++)
            if (bytes[i] != (byte)' ')
                for (var j = 0; j < n; j++)
                    pcm[i * n + j] = (short)(9000 * Math.Sin(2 * Math.PI * (400 + 25 * bytes[i]) * j / rate));

        if (format is SpeechSynthesisOutputFormat.Audio16Khz32KBitRateMonoMp3 or SpeechSynthesisOutputFormat.Audio24Khz48KBitRateMonoMp3)
        {
            // MPEG-2 Layer III mono frames of 576 samples and 144 bytes (32 kbit/s at 16 kHz, 48 kbit/s at 24 kHz);
            // all-zero side information decodes as silence.
            var mp3 = new byte[(pcm.Length + 575) / 576 * 144];
            for (var f = 0; f < mp3.Length; f += 144)
                (mp3[f], mp3[f + 1], mp3[f + 2], mp3[f + 3]) = ((byte)0xFF, (byte)0xF3, (byte)(rate == 24000 ? 0x64 : 0x48), (byte)0xC0);
            return mp3;
        }

        var data = MemoryMarshal.AsBytes(pcm.AsSpan()).ToArray();
        if (format == SpeechSynthesisOutputFormat.Raw16Khz16BitMonoPcm)
            return data;
        using var wav = new MemoryStream();
        using var w = new BinaryWriter(wav);
        w.Write("RIFF"u8);
        w.Write(36 + data.Length);
        w.Write("WAVEfmt "u8);
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(rate);
        w.Write(rate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data"u8);
        w.Write(data.Length);
        w.Write(data);
        w.Flush();
        return wav.ToArray();
    }

    /// <summary>The utterances in 16-bit mono PCM audio: raw at 16 kHz, or a WAV file at its own rate.</summary>
    public static List<string> Read(byte[] audio)
    {
        int rate = 16000, start = 0, length = audio.Length;
        if (audio.Length >= 12 && audio.AsSpan(0, 4).SequenceEqual("RIFF"u8))
        {
            for (var p = 12; p + 8 <= audio.Length;)
            {
                var size = BitConverter.ToInt32(audio, p + 4);
                if (audio.AsSpan(p, 4).SequenceEqual("fmt "u8))
                    rate = BitConverter.ToInt32(audio, p + 12);
                if (audio.AsSpan(p, 4).SequenceEqual("data"u8))
                {
                    (start, length) = (p + 8, Math.Min(size, audio.Length - p - 8));
                    break;
                }
                p += 8 + size + (size & 1);
            }
        }
        var pcm = MemoryMarshal.Cast<byte, short>(audio.AsSpan(start, length & ~1));
        var n = (int)(rate * SymbolSeconds);
        var utterances = new List<string>();
        var current = new List<byte>();
        var silent = 0;
        for (var s = 0; s + n <= pcm.Length; s += n)
        {
            var window = pcm.Slice(s, n);
            double energy = 0;
            foreach (var x in window)
                energy += (double)x * x;
            if (energy / n < 1e4)
            {
                if (++silent == 1)
                    current.Add((byte)' ');
                else if (silent == 2)
                    Flush();
                continue;
            }
            silent = 0;
            // Goertzel power of each code frequency; a clean tone holds about all of the window's energy.
            var (best, bestPower) = (0, 0.0);
            for (var b = 0; b < 256; b++)
            {
                var k = 2 * Math.Cos(2 * Math.PI * (400 + 25 * b) / rate);
                double s1 = 0, s2 = 0;
                foreach (var x in window)
                    (s1, s2) = (x + k * s1 - s2, s1);
                var power = s1 * s1 + s2 * s2 - k * s1 * s2;
                if (power > bestPower)
                    (best, bestPower) = (b, power);
            }
            if (bestPower > energy * n / 4)
                current.Add((byte)best);
        }
        Flush();
        return utterances;

        void Flush()
        {
            var text = Encoding.UTF8.GetString(current.ToArray()).Trim();
            if (text.Length > 0)
                utterances.Add(text);
            current.Clear();
        }
    }
}
