using System.Text;
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Core.Speech;

/// <summary>
/// Paragraph chunker: hands back buffered text up to the first blank line found after
/// <see cref="VoiceChunkingOptions.MinChunkLength"/> characters, so short paragraphs join the next;
/// a paragraph longer than the maximum length is split at its best sentence or clause break.
/// </summary>
public sealed class ParagraphChunker
{
    private readonly VoiceChunkingOptions _options;
    private readonly StringBuilder _buffer = new();

    public ParagraphChunker(VoiceChunkingOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public string? AddContent(string content)
    {
        _buffer.Append(content);
        var text = _buffer.ToString();
        var position = text.IndexOf("\n\n", Math.Min(Math.Max(_options.MinChunkLength, 1), text.Length), StringComparison.Ordinal);
        if (position < 0 && text.Length >= _options.MaxChunkLength)
        {
            position = StreamingSpeechSynthesizer.FindBestBreakPoint(text);
            if (position <= 0)
                position = text.Length;
        }

        if (position <= 0)
            return null;

        _buffer.Remove(0, position);
        var chunk = text.Substring(0, position).Trim();
        return chunk.Length > 0 ? chunk : null;
    }

    public string? FlushRemaining()
    {
        var rest = _buffer.ToString().Trim();
        _buffer.Clear();
        return rest.Length > 0 ? rest : null;
    }
}
