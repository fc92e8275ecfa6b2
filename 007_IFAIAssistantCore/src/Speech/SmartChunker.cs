using System.Diagnostics;
using System.Text;
using IF.AI.Assistant.Abstractions.Speech;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Speech;

/// <summary>
/// Sentence chunker: buffers streamed text and hands back the next speakable piece at a sentence,
/// paragraph or list boundary once <see cref="VoiceChunkingOptions.MinChunkLength"/> is reached,
/// or at the best break when the buffer grows past the maximum length or waits past the maximum time.
/// </summary>
public sealed class SmartChunker
{
    private readonly VoiceChunkingOptions _options;
    private readonly ILogger _logger;
    private readonly StringBuilder _buffer = new();
    private readonly Stopwatch _bufferTimer = Stopwatch.StartNew();

    public SmartChunker(VoiceChunkingOptions options, ILogger logger)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger;
    }

    public string? AddContent(string content)
    {
        _buffer.Append(content);
        var text = _buffer.ToString();
        var position = StreamingSpeechSynthesizer.FindNaturalBreakPoint(text, _options.MinChunkLength);
        if (position <= 0 && (text.Length >= _options.MaxChunkLength
            || (_bufferTimer.ElapsedMilliseconds >= _options.MaxBufferTimeMs && text.Length >= _options.MinChunkLength)))
        {
            position = StreamingSpeechSynthesizer.FindBestBreakPoint(text);
            if (position <= 0)
                position = text.Length;
            _logger?.LogDebug("[Speech] Forced chunk split at {Position} of {Length} chars", position, text.Length);
        }

        if (position <= 0)
            return null;

        _buffer.Remove(0, position);
        _bufferTimer.Restart();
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
