using System;

namespace IF.AI.Assistant.Abstractions.Speech;

/// <summary>
/// Event args for streaming speech chunks during LLM generation.
/// </summary>
public class SpeechChunkEventArgs : EventArgs
{
    /// <summary>
    /// The text chunk to be spoken (unfiltered from LLM)
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Sequence number for ordering chunks
    /// </summary>
    public int ChunkIndex { get; }

    /// <summary>
    /// Whether this is the final chunk in the response
    /// </summary>
    public bool IsLastChunk { get; }

    /// <summary>
    /// Stores the arguments as given: text is not checked for null, chunkIndex is not
    /// range-checked, and isLastChunk defaults to false.
    /// </summary>
    public SpeechChunkEventArgs(string text, int chunkIndex, bool isLastChunk = false)
    {
        Text = text;
        ChunkIndex = chunkIndex;
        IsLastChunk = isLastChunk;
    }
}
