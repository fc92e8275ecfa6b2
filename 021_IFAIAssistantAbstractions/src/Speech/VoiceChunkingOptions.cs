namespace IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Configurable options for voice-optimized chunking of TTS output.
/// Controls how text is segmented for streaming synthesis.
/// </summary>
public class VoiceChunkingOptions
{
    /// <summary>
    /// Chunking mode - Voice (fixed-size) or Sentence (traditional)
    /// </summary>
    public ChunkingMode Mode { get; set; }

    /// <summary>
    /// Minimum characters before speaking a chunk (default: 80 for optimal voice synthesis)
    /// </summary>
    public int MinChunkLength { get; set; } = 80;

    /// <summary>
    /// Maximum characters per chunk (default: 400)
    /// </summary>
    public int MaxChunkLength { get; set; } = 400;

    /// <summary>
    /// Maximum buffer time before force-flush (milliseconds, default: 2000)
    /// </summary>
    public int MaxBufferTimeMs { get; set; } = 2000;

    /// <summary>
    /// Enable chunking optimization for voice output (default: true)
    /// </summary>
    public bool EnableChunking { get; set; } = true;

    /// <summary>
    /// Disable chunking for very short messages (default: 100 chars)
    /// </summary>
    public int DisableChunkingBelowLength { get; set; } = 100;

    /// <summary>
    /// Enable speculative prefetching (default: true)
    /// </summary>
    public bool EnablePrefetch { get; set; } = true;
}
