using System;
using System.Text;
using System.Text.RegularExpressions;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Core.Response;

/// <summary>
/// Parses response channels and buffers content for safe streaming output.
/// Handles partial tags at buffer boundaries.
/// </summary>
public sealed class ResponseChannelParser
{
    // Pattern for extracting thinking content
    private static readonly Regex ThinkingPattern = 
        new(@"<thinking>(.*?)</thinking>", RegexOptions.Compiled | RegexOptions.Singleline);
    
    // Pattern for extracting spoken content  
    private static readonly Regex SpokenPattern = 
        new(@"<spoken>(.*?)</spoken>", RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>
    /// Parse a complete response and extract all channels.
    /// </summary>
    public ResponseChannels Parse(string content)
    {
        // Null and empty both yield an empty written channel, with thinking and spoken left null.
        if (string.IsNullOrEmpty(content))
        {
            return new ResponseChannels { Written = string.Empty };
        }

        // Extract thinking channel (may not be present in non-agent responses)
        string? thinking = null;
        // Match finds only the first block; later thinking blocks are not captured but are still
        // removed from written text.
        var thinkingMatch = ThinkingPattern.Match(content);
        if (thinkingMatch.Success)
        {
            thinking = thinkingMatch.Groups[1].Value.Trim();
        }

        // Extract spoken channel
        string? spoken = null;
        // Same rule as thinking: only the first spoken block is kept.
        var spokenMatch = SpokenPattern.Match(content);
        if (spokenMatch.Success)
        {
            spoken = spokenMatch.Groups[1].Value.Trim();
        }

        // Remaining content is the written channel
        // Remove the thinking and spoken blocks to get pure written text
        var written = content;
        // Replace strips every block, not just the first, so no tag text leaks into the written
        // channel.
        written = ThinkingPattern.Replace(written, string.Empty);
        written = SpokenPattern.Replace(written, string.Empty);
        // Trimmed last so whitespace left where blocks were removed does not remain at the ends.
        written = written.Trim();

        return new ResponseChannels
        {
            Thinking = thinking,
            Spoken = spoken,
            Written = written
        };
    }

    /// <summary>
    /// Create a streaming parser that buffers content appropriately.
    /// </summary>
    public StreamingChannelParser CreateStreamingParser()
    {
        return new StreamingChannelParser();
    }
}

/// <summary>
/// Streaming parser that buffers partial responses.
/// Yields safe content to write channel while holding back potential partial tags.
/// </summary>
public sealed class StreamingChannelParser
{
    // Maximum buffer size before flushing (prevents unbounded memory growth)
    private const int MaxBufferSize = 1024 * 1024; // 1MB
    
    /// <summary>
    /// Holds every chunk received so far; scanning restarts from _processedUpTo rather than from
    /// zero.
    /// </summary>
    private readonly StringBuilder _fullContent = new();
    /// <summary>
    /// Running total of text already returned, which Complete uses as the written channel.
    /// </summary>
    private readonly StringBuilder _writtenYielded = new();
    /// <summary>
    /// Index into _fullContent before which everything has been yielded or consumed as a tag.
    /// </summary>
    private int _processedUpTo = 0;
    private string? _thinking;
    private string? _spoken;
    private bool _bufferExceeded = false;

    /// <summary>
    /// Callback fired when thinking content is extracted.
    /// </summary>
    public Action<string>? OnThinkingExtracted { get; set; }
    
    /// <summary>
    /// Callback fired when spoken content is extracted.
    /// </summary>
    public Action<string>? OnSpokenExtracted { get; set; }

    /// <summary>
    /// Add a chunk and get safe content to stream.
    /// </summary>
    public string AddChunk(string chunk)
    {
        if (string.IsNullOrEmpty(chunk))
        {
            return string.Empty;
        }

        // If buffer exceeded, just pass through without XML filtering
        if (_bufferExceeded)
        {
            _writtenYielded.Append(chunk);
            return chunk;
        }

        // Check buffer size before appending
        if (_fullContent.Length + chunk.Length > MaxBufferSize)
        {
            // Once set, this stays true for the rest of the stream and tags are no longer
            // filtered.
            _bufferExceeded = true;
            
            // Emit any unprocessed content before switching to passthrough
            var unprocessed = _fullContent.ToString(_processedUpTo, _fullContent.Length - _processedUpTo);
            // Held-back text, possibly a partial tag, is released so nothing is lost when
            // filtering stops.
            _writtenYielded.Append(unprocessed);
            _writtenYielded.Append(chunk);
            // Marks everything as processed so Complete does not append the held-back text a
            // second time.
            _processedUpTo = _fullContent.Length;
            
            return unprocessed + chunk;
        }

        // Appended before scanning so tags split across chunks are seen whole.
        _fullContent.Append(chunk);

        // We're continuing - process only new content
        var result = ProcessContent();
        return result;
    }

    private string ProcessContent()
    {
        // The whole buffer is copied on each chunk, so cost grows with total response length.
        var content = _fullContent.ToString();
        var result = new StringBuilder();
        
        // Only process new content from where we left off
        int i = _processedUpTo;
        
        while (i < content.Length)
        {
            // Find next opening tag
            var thinkingStart = content.IndexOf("<thinking>", i, StringComparison.Ordinal);
            var spokenStart = content.IndexOf("<spoken>", i, StringComparison.Ordinal);
            
            // Determine which tag comes first
            int tagStart = -1;
            string tagType = "";
            string closingTag = "";
            int openTagLength = 0;
            int closeTagLength = 0;
            
            // Whichever tag starts earlier wins; thinking is taken when both are absent or it
            // comes first.
            if (thinkingStart >= 0 && (spokenStart < 0 || thinkingStart < spokenStart))
            {
                tagStart = thinkingStart;
                tagType = "thinking";
                closingTag = "</thinking>";
                // Lengths must match the literal tags; a mismatch would shift every extracted
                // substring.
                openTagLength = 10; // "<thinking>".Length
                closeTagLength = 11; // "</thinking>".Length
            }
            else if (spokenStart >= 0)
            {
                tagStart = spokenStart;
                tagType = "spoken";
                closingTag = "</spoken>";
                openTagLength = 8; // "<spoken>".Length
                closeTagLength = 9; // "</spoken>".Length
            }
            
            if (tagStart < 0)
            {
                // No more tags - check for partial tag at end
                // Check last 15 chars for "<" that might start a closing tag
                var searchStart = Math.Max(i, content.Length - 15);
                // Looks for the last "<" within the final 15 characters, enough to cover the
                // longest tag, "</thinking>" at 11.
                var potentialTagIdx = content.LastIndexOf('<', content.Length - 1, content.Length - searchStart);
                
                // Any "<" near the end is held back even if it is ordinary text; it is released by
                // a later chunk or by Complete.
                if (potentialTagIdx >= i)
                {
                    // Yield safe content before potential tag
                    if (potentialTagIdx > i)
                    {
                        result.Append(content, i, potentialTagIdx - i);
                        // Advancing here keeps the yielded text from being emitted again on the
                        // next chunk.
                        _processedUpTo = potentialTagIdx;
                    }
                    
                    // Hold back from the potential tag start
                    break;
                }
                
                // No partial tag, safe to yield all remaining content
                result.Append(content, i, content.Length - i);
                _processedUpTo = content.Length;
                break;
            }
            
            // Found an opening tag
            // Yield any content before this tag
            if (tagStart > i)
            {
                // _processedUpTo is not advanced here; it is set in both branches below, so this
                // text is not repeated.
                result.Append(content, i, tagStart - i);
            }
            
            // Look for closing tag
            var closeStart = content.IndexOf(closingTag, tagStart + openTagLength, StringComparison.Ordinal);
            
            if (closeStart >= 0)
            {
                // Complete tag found - extract content
                var tagContent = content.Substring(tagStart + openTagLength, closeStart - tagStart - openTagLength).Trim();
                
                if (tagType == "thinking")
                {
                    // A later block of the same kind replaces the earlier value, unlike Parse,
                    // which keeps the first.
                    _thinking = tagContent;
                    OnThinkingExtracted?.Invoke(tagContent);
                }
                else if (tagType == "spoken")
                {
                    _spoken = tagContent;
                    OnSpokenExtracted?.Invoke(tagContent);
                }
                
                // Move past this tag
                _processedUpTo = closeStart + closeTagLength;
                i = _processedUpTo;
            }
            else
            {
                // Opening tag found but no closing tag - hold back from tag start
                _processedUpTo = tagStart;
                break;
            }
        }
        
        // Append to running total of written content
        if (result.Length > 0)
        {
            // Kept so Complete can rebuild the full written text without rescanning.
            _writtenYielded.Append(result);
        }
        
        return result.ToString();
    }
    
    /// <summary>
    /// Mark the streaming as complete and get final channels.
    /// </summary>
    public ResponseChannels Complete()
    {
        var content = _fullContent.ToString();
        
        // Yield any remaining unprocessed content
        if (_processedUpTo < content.Length)
        {
            // Releases any held-back tail, including an unclosed tag, as written text.
            _writtenYielded.Append(content, _processedUpTo, content.Length - _processedUpTo);
        }
        
        return new ResponseChannels
        {
            Thinking = _thinking,
            Spoken = _spoken,
            Written = _writtenYielded.ToString().Trim()
        };
    }
}
