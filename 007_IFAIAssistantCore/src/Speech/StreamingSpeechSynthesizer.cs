using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using IF.AI.Assistant.Abstractions.Speech;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Polyfills;

namespace IF.AI.Assistant.Core.Speech;

/// <summary>
/// Streaming speech synthesizer with concurrent prefetch.
/// Chunks are synthesized in parallel while the current chunk plays.
/// Supports three chunking modes: Paragraph (default), Sentence, and None (buffered).
/// </summary>
public class StreamingSpeechSynthesizer : IStreamingSpeechSynthesizer
{
    private readonly ITextToSpeech _tts;
    private readonly IAudioPlayer? _audioPlayer;
    private readonly IStreamingAudioPlayer? _streamingPlayer;
    private readonly VoiceChunkingOptions _options;
    private readonly ILogger _logger;

    private volatile bool _isSpeaking;
    private CancellationTokenSource? _stopCts;

    public bool IsSpeaking => _isSpeaking;
    public event EventHandler<SpeechChunkEventArgs>? ChunkStarting;
    public event EventHandler<SpeechChunkEventArgs>? ChunkCompleted;
    public event EventHandler? SpeechCompleted;

    public StreamingSpeechSynthesizer(
        ITextToSpeech tts,
        IAudioPlayer? audioPlayer = null,
        VoiceChunkingOptions? options = null,
        ILogger<StreamingSpeechSynthesizer>? logger = null)
    {
        _tts = tts ?? throw new ArgumentNullException(nameof(tts));
        _audioPlayer = audioPlayer;
        _streamingPlayer = audioPlayer as IStreamingAudioPlayer;
        _options = options ?? new VoiceChunkingOptions();
        _logger = logger ?? NullLogger<StreamingSpeechSynthesizer>.Instance;
    }

    /// <summary>
    /// Create synthesizer with streaming audio player for true concurrent playback.
    /// </summary>
    public StreamingSpeechSynthesizer(
        ITextToSpeech tts,
        IStreamingAudioPlayer streamingPlayer,
        VoiceChunkingOptions? options = null,
        ILogger<StreamingSpeechSynthesizer>? logger = null)
    {
        _tts = tts ?? throw new ArgumentNullException(nameof(tts));
        _streamingPlayer = streamingPlayer ?? throw new ArgumentNullException(nameof(streamingPlayer));
        _options = options ?? new VoiceChunkingOptions();
        _logger = logger ?? NullLogger<StreamingSpeechSynthesizer>.Instance;
    }

    public Task SpeakAsync(string text, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(text))
            return Task.CompletedTask;

        return SpeakStreamingAsync(ToAsyncEnumerable(text), cancellationToken);
    }

    private static async IAsyncEnumerable<string> ToAsyncEnumerable(string text)
    {
        yield return text;
        await Task.CompletedTask;
    }

    public async Task SpeakStreamingAsync(IAsyncEnumerable<string> textStream, CancellationToken cancellationToken = default)
    {
        var playerType = _streamingPlayer != null ? "Buffer" : "Sequential";
        _logger.LogDebug("[Speech] Starting streaming synthesis, Mode={Mode}, Player={PlayerType}", _options.Mode, playerType);

        // Use streaming player path when a streaming player is available
        if (_streamingPlayer != null)
        {
            await SpeakStreamingWithBufferAsync(textStream, cancellationToken);
        }
        else
        {
            await SpeakStreamingSequentialAsync(textStream, cancellationToken);
        }
    }

    /// <summary>
    /// Streaming player mode: Chunks text and builds audio buffers ahead.
    /// Playback continuously plays chunks from the buffer queue.
    /// </summary>
    private async Task SpeakStreamingWithBufferAsync(IAsyncEnumerable<string> textStream, CancellationToken cancellationToken)
    {
        var stopCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var stopToken = stopCts.Token;
        _stopCts = stopCts;
        _isSpeaking = true;

        var prefetchQueue = new ConcurrentQueue<Task<byte[]>>(); // Prefetched synthesis tasks (chunker → synthesizer)
        int chunkIndex = 0;
        bool isStreamingText = true; // True while text chunks are still coming from LLM

        // Initialize the appropriate chunker for synthesis detection
        SmartChunker? smartChunker = null;
        ParagraphChunker? paragraphChunker = null;

        if (_options.Mode == ChunkingMode.Paragraph)
        {
            paragraphChunker = new ParagraphChunker(_options);
        }
        else if (_options.Mode == ChunkingMode.Sentence)
        {
            smartChunker = new SmartChunker(_options, _logger);
        }

        try
        {
            // Start playback engine
            _streamingPlayer!.StartStreaming(); // Safe: SpeakAsync* uses _streamingPlayer != null

            // Track how many audio chunks we've enqueued for playback
            // Note: chunkIndex tracks text chunks; these may differ if synthesis fails
            int audioChunkIndex = 0;

            // Use Task.Run to drain the prefetch queue
            var drainTask = Task.Run(async () =>
            {
                // Loop ends when stop is requested, or when the text stream is done and no
                // synthesis task is left to await.
                while (!stopToken.IsCancellationRequested)
                {
                    if (prefetchQueue.TryDequeue(out var synthesizeTask))
                    {
                        try
                        {
                            _logger.LogDebug("[Speech] Waiting for chunk {Index} synthesis...", audioChunkIndex);
                            // Awaiting the head task holds back every later chunk, so one slow
                            // synthesis stalls playback of all chunks after it while they keep
                            // synthesizing.
                            var audioData = await synthesizeTask;
                            // Null or empty audio is skipped without advancing audioChunkIndex, so
                            // this index can fall behind chunkIndex.
                            if (audioData != null && audioData.Length > 0)
                            {
                                _logger.LogDebug("[Speech] Chunk {Index} synthesized ({Bytes} bytes), enqueuing for playback", audioChunkIndex, audioData.Length);
                                _streamingPlayer.EnqueueWavData(audioData);
                                audioChunkIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("[Speech] TTS synthesis failed for chunk {Index}: {Message}", audioChunkIndex, ex.Message);
                        }
                    }
                    else if (isStreamingText || !prefetchQueue.IsEmpty)
                    {
                        // Polling delay while text is still arriving. It takes the stop token, so
                        // a stop throws here and ends the drain task as cancelled.
                        await Task.Delay(10, stopToken);
                    }
                    else
                    {
                        // Reached only after isStreamingText has been cleared and the queue is
                        // seen empty, so no chunk queued before the flag was cleared is missed.
                        break; // All text processed and queue empty
                    }
                }
                _logger.LogDebug("[Speech] Drain task complete, {Count} audio chunks enqueued", audioChunkIndex);
            }, stopToken);

            // Collect text chunks and start synthesis immediately (prefetch)
            var fullTextBuffer = _options.Mode == ChunkingMode.None
                ? new System.Text.StringBuilder()
                : null;

            await foreach (var chunk in textStream.WithCancellation(stopToken))
            {
                if (_options.Mode == ChunkingMode.None)
                {
                    // Buffered: accumulate all text, no per-chunk synthesis
                    fullTextBuffer!.Append(chunk);
                }
                else
                {
                    // Paragraph or Sentence: chunk text at natural boundaries, then synthesize
                    var textChunk = _options.Mode == ChunkingMode.Paragraph
                        ? paragraphChunker!.AddContent(chunk)
                        : smartChunker!.AddContent(chunk);

                    if (!string.IsNullOrEmpty(textChunk))
                    {
                        var preview = textChunk.Length > 50 ? textChunk.Substring(0, 50) : textChunk;
                        _logger.LogDebug("[Speech] Chunk {Index} detected ({Length} chars): \"{Preview}...\"", chunkIndex, textChunk.Length, preview);
                        // In this path ChunkStarting and ChunkCompleted both fire when a chunk is
                        // queued for synthesis, not when its audio plays.
                        ChunkStarting?.Invoke(this, new SpeechChunkEventArgs(textChunk, chunkIndex));

                        // Start synthesis immediately (fire and forget)
                        var synthesizeTask = _tts.SynthesizeToAudioAsync(textChunk, stopToken);

                        // Queue for playback (will be played in order)
                        prefetchQueue.Enqueue(synthesizeTask);
                        _logger.LogDebug("[Speech] Chunk {Index} queued for synthesis", chunkIndex);
                        ChunkCompleted?.Invoke(this, new SpeechChunkEventArgs(textChunk, chunkIndex));
                        chunkIndex++;
                    }
                }
            }

            // Synthesize remaining text (if any)
            string? remainingText;
            if (_options.Mode == ChunkingMode.None)
            {
                // Buffered mode sends the whole trimmed answer as one final chunk, so nothing is
                // synthesized until the text stream ends.
                remainingText = fullTextBuffer!.ToString().Trim();
            }
            else if (_options.Mode == ChunkingMode.Paragraph)
            {
                remainingText = paragraphChunker!.FlushRemaining();
            }
            else
            {
                remainingText = smartChunker!.FlushRemaining();
            }

            if (!string.IsNullOrEmpty(remainingText))
            {
                var preview = remainingText.Length > 50 ? remainingText.Substring(0, 50) : remainingText;
                _logger.LogDebug("[Speech] Final chunk {Index} ({Length} chars): \"{Preview}...\"", chunkIndex, remainingText.Length, preview);
                ChunkStarting?.Invoke(this, new SpeechChunkEventArgs(remainingText, chunkIndex, true));
                var finalTask = _tts.SynthesizeToAudioAsync(remainingText, stopToken);
                prefetchQueue.Enqueue(finalTask);
                _logger.LogDebug("[Speech] Final chunk {Index} queued for synthesis", chunkIndex);
                ChunkCompleted?.Invoke(this, new SpeechChunkEventArgs(remainingText, chunkIndex, true));
            }
            else
            {
                _logger.LogDebug("[Speech] No remaining text to flush (total chunks: {Count})", chunkIndex);
            }

            // Signal that all text has been synthesized (or queued for synthesis)
            // The chunk synthesis tasks will continue running in the background
            isStreamingText = false;

            _logger.LogDebug("[Speech] Text streaming complete, waiting for audio playback...");

            // Wait for drainTask - it handles all remaining synthesis
            await drainTask;

            // Signal completion of all chunks and wait for playback to finish
            _streamingPlayer.CompleteStreaming();
            await _streamingPlayer.WaitForCompletionAsync(stopToken);

            _logger.LogDebug("[Speech] Playback complete");

            SpeechCompleted?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("[Speech] Cancelled");
            // Only cancellation is caught here; any other exception propagates after the finally
            // block.
            _streamingPlayer?.Stop();
        }
        finally
        {
            // Whatever ends the run, the flag and the linked token source are reset, so a later
            // StopAsync finds no source to cancel.
            _isSpeaking = false;
            Interlocked.CompareExchange(ref _stopCts, null, stopCts);
            stopCts.Cancel();
            stopCts.Dispose();
        }
    }

    /// <summary>
    /// Sequential chunking mode (legacy fallback): Chunks text and synthesizes/plays in sequence.
    /// </summary>
    private async Task SpeakStreamingSequentialAsync(IAsyncEnumerable<string> textStream, CancellationToken cancellationToken)
    {
        var stopCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var stopToken = stopCts.Token;
        _stopCts = stopCts;
        _isSpeaking = true;

        var chunkQueue = new BlockingCollection<(string text, int index, bool isFinal)>(new ConcurrentQueue<(string, int, bool)>());
        var audioQueue = new ConcurrentQueue<(string text, byte[] audio, int index, bool isFinal)>();

        var synthesizerComplete = false;
        Exception? exception = null;

        try
        {
            // Start chunker task - collects text chunks
            var chunkerTask = Task.Run(async () =>
            {
                try
                {
                    await CollectAndChunkAsync(textStream, chunkQueue, stopToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancelled
                }
                catch (Exception ex)
                {
                    // The first failure from either worker is kept and rethrown after both tasks
                    // finish; later failures are dropped.
                    exception ??= ex;
                }
                finally
                {
                    // Completing the collection in finally lets the synthesizer's consuming loop
                    // end even when chunking failed or was cancelled.
                    chunkQueue.CompleteAdding();
                }
            }, stopToken);

            // Start synthesizer task - converts text to audio
            var synthesizerTask = Task.Run(async () =>
            {
                try
                {
                    await SynthesizeChunksAsync(chunkQueue, audioQueue, stopToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancelled
                }
                catch (Exception ex)
                {
                    exception ??= ex;
                }
                finally
                {
                    // Set even on failure so the playback loop can stop waiting once the audio
                    // queue drains.
                    synthesizerComplete = true;
                }
            }, stopToken);

            // Playback on main task
            await PlayAudioQueueAsync(audioQueue, () => synthesizerComplete, stopToken);

            await Task.WhenAll(chunkerTask, synthesizerTask);

            if (exception != null)
            {
                // Rethrown outside the cancellation catch, so a chunker or synthesizer error
                // reaches the caller and SpeechCompleted is not raised.
                throw exception;
            }

            SpeechCompleted?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            // Cancelled
        }
        finally
        {
            _isSpeaking = false;
            chunkQueue.Dispose();
            Interlocked.CompareExchange(ref _stopCts, null, stopCts);
            stopCts.Cancel();
            stopCts.Dispose();
        }
    }

    /// <summary>
    /// Collects text and chunks at natural boundaries.
    /// </summary>
    private async Task CollectAndChunkAsync(IAsyncEnumerable<string> textStream, BlockingCollection<(string text, int index, bool isFinal)> chunkQueue, CancellationToken ct)
    {
        int chunkIndex = 0;
        SmartChunker? smartChunker = null;
        ParagraphChunker? paragraphChunker = null;
        StringBuilder? fullTextBuffer = null;

        // Create appropriate chunker based on mode
        if (_options.Mode == ChunkingMode.Paragraph)
        {
            paragraphChunker = new ParagraphChunker(_options);
        }
        else if (_options.Mode == ChunkingMode.Sentence)
        {
            smartChunker = new SmartChunker(_options, _logger);
        }
        else
        {
            // ChunkingMode.None
            fullTextBuffer = new StringBuilder();
        }

        await foreach (var chunk in textStream.WithCancellation(ct))
        {
            if (_options.Mode == ChunkingMode.None)
            {
                // Buffered mode: accumulate all text, no chunking
                fullTextBuffer!.Append(chunk);
            }
            else
            {
                // Paragraph or Sentence: chunk at natural boundaries
                var textChunk = _options.Mode == ChunkingMode.Paragraph
                    ? paragraphChunker!.AddContent(chunk)
                    : smartChunker!.AddContent(chunk);

                if (!string.IsNullOrEmpty(textChunk))
                {
                    _logger.LogDebug("[Speech] Chunk {Index} detected ({Length} chars): \"{Preview}...\"", chunkIndex, textChunk.Length, textChunk.Length > 50 ? textChunk.Substring(0, 50) : textChunk);
                    // The index advances only for chunks actually queued, so indexes are dense
                    // from 0; the final chunk takes the next unused one.
                    chunkQueue.Add((textChunk, chunkIndex++, false), ct);
                }
            }
        }

        // Flush remaining text
        string? remainingText;
        if (_options.Mode == ChunkingMode.None)
        {
            remainingText = fullTextBuffer!.ToString().Trim();
        }
        else if (_options.Mode == ChunkingMode.Paragraph)
        {
            remainingText = paragraphChunker!.FlushRemaining();
        }
        else
        {
            remainingText = smartChunker!.FlushRemaining();
        }

        if (!string.IsNullOrEmpty(remainingText))
        {
            _logger.LogDebug("[Speech] Final chunk {Index} ({Length} chars): \"{Preview}...\"", chunkIndex, remainingText.Length, remainingText.Length > 50 ? remainingText.Substring(0, 50) : remainingText);
            // isFinal marks the last chunk so playback can stop right after it without waiting on
            // the synthesizer flag.
            chunkQueue.Add((remainingText, chunkIndex, true), ct);
        }
        else
        {
            _logger.LogDebug("[Speech] No remaining text to flush (total chunks: {Count})", chunkIndex);
        }
    }

    [Obsolete("Use CollectAndChunkAsync with ChunkingMode instead")]
    private async Task CollectAndChunkLegacyAsync(IAsyncEnumerable<string> textStream, BlockingCollection<(string text, int index, bool isFinal)> chunkQueue, CancellationToken ct)
    {
        var buffer = new StringBuilder();
        int chunkIndex = 0;
        var bufferTimer = Stopwatch.StartNew();

        await foreach (var chunk in textStream.WithCancellation(ct))
        {
            buffer.Append(chunk);

            // Emit chunk if we have enough text and hit a natural boundary
            bool shouldEmit = false;
            int emitPosition = -1;

            // Check for sentence boundary
            emitPosition = FindNaturalBreakPoint(buffer.ToString(), _options.MinChunkLength);
            // A break at position 0 is never used; emitPosition must be positive to split.
            if (emitPosition > 0)
            {
                shouldEmit = true;
            }
            // Check timeout
            else if (bufferTimer.ElapsedMilliseconds >= _options.MaxBufferTimeMs && buffer.Length > 0)
            {
                emitPosition = FindBestBreakPoint(buffer.ToString());
                shouldEmit = emitPosition > 0 || buffer.Length >= _options.MinChunkLength;
                if (shouldEmit && emitPosition <= 0)
                {
                    emitPosition = buffer.Length; // Emit entire buffer
                }
            }
            // Check max length
            else if (buffer.Length >= _options.MaxChunkLength)
            {
                emitPosition = FindBestBreakPoint(buffer.ToString());
                if (emitPosition <= 0)
                {
                    emitPosition = buffer.Length;
                }
                shouldEmit = true;
            }

            if (shouldEmit && emitPosition > 0)
            {
                var textChunk = buffer.ToString(0, emitPosition).Trim();

                if (!string.IsNullOrEmpty(textChunk))
                {
                    chunkQueue.Add((textChunk, chunkIndex++, false), ct);
                }

                // Text after the split stays buffered for the next chunk, and the timer restarts
                // so the timeout counts from this emit.
                var remaining = buffer.ToString(emitPosition, buffer.Length - emitPosition);
                buffer.Clear();
                buffer.Append(remaining);
                bufferTimer.Restart();
            }
        }

        // Emit remaining text
        var finalText = buffer.ToString().Trim();
        if (!string.IsNullOrEmpty(finalText))
        {
            chunkQueue.Add((finalText, chunkIndex, true), ct);
        }
    }

    /// <summary>
    /// Find the first natural sentence boundary in text.
    /// Returns -1 if none found.
    /// </summary>
    internal static int FindNaturalBreakPoint(string text, int minLength)
    {
        if (text.Length < minLength)
            return -1;

        // Starts at minLength - 1 so a break is only found after at least minLength chars; stops
        // one short of the end because each check reads text[i + 1].
        for (int i = minLength - 1; i < text.Length - 1; i++)
        {
            var c = text[i];
            var next = text[i + 1];

            // Period, !, or ? followed by whitespace
            if ((c == '.' || c == '!' || c == '?') && char.IsWhiteSpace(next))
            {
                // Skip abbreviations and numbers
                if (c == '.' && i > 0 && char.IsUpper(text[i - 1]) && (i < 2 || !char.IsLetter(text[i - 2])))
                    continue; // Likely abbreviation like "U.S."

                return i + 1;
            }

            // Paragraph break (two newlines)
            if (c == '\n' && next == '\n')
            {
                // Splits between the two newlines, so the second newline starts the next chunk.
                return i + 1;
            }

            // List item start detection (newline followed by list markers)
            if (c == '\n' && i < text.Length - 2)
            {
                var marker = text[i + 1];
                var afterMarker = text[i + 2];

                // Bullet point (-, *, •) followed by space or tab
                if ((marker == '-' || marker == '*' || marker == '•') && (afterMarker == ' ' || afterMarker == '\t'))
                {
                    return i + 1;
                }

                // Numbered list (1, 2, 3, etc.) followed by . or )
                if (char.IsDigit(marker) && (afterMarker == '.' || afterMarker == ')'))
                {
                    return i + 1; // Synthesize now, before the list item number
                }
            }

            // Colon followed by newline (indicates list or code block follows)
            if (c == ':' && next == '\n')
            {
                return i + 1; // Synthesize text up to and including colon
            }
        }

        return -1;
    }

    /// <summary>
    /// Find the best break point in text, preferring sentence ends, then commas/semicolons.
    /// Returns -1 if none found.
    /// </summary>
    internal static int FindBestBreakPoint(string text)
    {
        if (text.Length < 2)
            return -1;

        // Try to find last sentence end
        int lastSentence = FindLastSentenceEnd(text, '.');
        int lastQuestion = FindLastSentenceEnd(text, '?');
        int lastExclaim = FindLastSentenceEnd(text, '!');

        // Takes the latest sentence end of any kind, keeping as much text as possible in the
        // chunk.
        int best = Math.Max(Math.Max(lastSentence, lastQuestion), lastExclaim);
        if (best > 0)
            return best;

        // Try semicolons and commas
        for (int i = text.Length - 2; i >= 0; i--)
        {
            var c = text[i];
            var next = text[i + 1];

            if (c == ',' || c == ';' || c == ':')
            {
                if (char.IsWhiteSpace(next))
                    return i + 1;
            }
        }

        // Fallback: any whitespace
        for (int i = text.Length - 1; i >= 0; i--)
        {
            // Returns the whitespace index itself, not i + 1; i > 0 keeps an empty leading chunk
            // out.
            if (char.IsWhiteSpace(text[i]) && i > 0)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Find the end position of the last sentence with the given punctuation.
    /// </summary>
    private static int FindLastSentenceEnd(string text, char punctuation)
    {
        // Scans backward from the second-last char so text[i + 1] stays in range; returns the
        // position just after the punctuation.
        for (int i = text.Length - 2; i >= 0; i--)
        {
            if (text[i] == punctuation && char.IsWhiteSpace(text[i + 1]))
            {
                // Check for abbreviation
                if (punctuation == '.' && i > 0 && char.IsUpper(text[i - 1]) &&
                    (i < 2 || !char.IsLetter(text[i - 2])))
                    continue;

                return i + 1;
            }
        }
        return -1;
    }

    /// <summary>
    /// Synthesizes audio chunks from the chunk queue.
    /// </summary>
    private async Task SynthesizeChunksAsync(
        BlockingCollection<(string text, int index, bool isFinal)> chunkQueue,
        ConcurrentQueue<(string text, byte[] audio, int index, bool isFinal)> audioQueue,
        CancellationToken ct)
    {
        // Blocks a pool thread until a chunk is added or the collection is completed; the token
        // ends the wait on stop.
        foreach (var chunk in chunkQueue.GetConsumingEnumerable(ct))
        {
            ct.ThrowIfCancellationRequested();

            _logger.LogDebug("[Speech] Synthesizing chunk {Index}...", chunk.index);
            var audioData = await _tts.SynthesizeToAudioAsync(chunk.text, ct);
            _logger.LogDebug("[Speech] Chunk {Index} synthesized ({Bytes} bytes)", chunk.index, audioData.Length);

            audioQueue.Enqueue((chunk.text, audioData, chunk.index, chunk.isFinal));
        }
    }

    /// <summary>
    /// Plays audio chunks from the queue.
    /// </summary>
    private async Task PlayAudioQueueAsync(
        ConcurrentQueue<(string text, byte[] audio, int index, bool isFinal)> audioQueue,
        Func<bool> isSynthesizerComplete,
        CancellationToken ct)
    {
        int playedCount = 0;
        while (!ct.IsCancellationRequested)
        {
            if (audioQueue.TryDequeue(out var item))
            {
                _logger.LogDebug("[Speech] Playing chunk {Index}...", item.index);
                ChunkStarting?.Invoke(this, new SpeechChunkEventArgs(item.text, item.index, item.isFinal));
                await PlayAudioAsync(item.audio, ct);
                _logger.LogDebug("[Speech] Chunk {Index} playback complete", item.index);
                ChunkCompleted?.Invoke(this, new SpeechChunkEventArgs(item.text, item.index, item.isFinal));
                playedCount++;

                // Stops as soon as the final chunk plays, without waiting for the synthesizer task
                // to report done.
                if (item.isFinal)
                {
                    _logger.LogDebug("[Speech] All chunks played ({Count} total)", playedCount);
                    break;
                }
            }
            else if (isSynthesizerComplete() && audioQueue.IsEmpty)
            {
                break;
            }
            else
            {
                await Task.Delay(10, ct);
            }
        }
    }

    /// <summary>
    /// Plays WAV audio data.
    /// </summary>
    private async Task PlayAudioAsync(byte[] audioData, CancellationToken ct)
    {
        if (_audioPlayer is not null)
        {
            await _audioPlayer.PlayAsync(audioData, ct);
        }
        else
        {
            // With no player, playback is simulated by waiting about as long as the audio would
            // last, so chunk timing and events still follow audio length.
            var duration = EstimateAudioDuration(audioData);
            await Task.Delay(duration, ct);
        }
    }

    /// <summary>
    /// Rough estimate of WAV audio playback time based on file size.
    /// </summary>
    private static int EstimateAudioDuration(byte[] wavData)
    {
        // WAV format: 44 byte header, 22050 Hz sample rate typical, 2 bytes per sample mono
        if (wavData.Length < 44)
            return 100; // Short audio

        try
        {
            // Offset 28 of a standard WAV header holds the byte rate, not the sample rate, which
            // is what the division below needs.
            var byteRate = BitConverter.ToInt32(wavData, 28); // Byte rate (sampleRate * channels * bytesPerSample)
            var dataChunkSize = wavData.Length - 44;
            if (byteRate <= 0)
                return 100; // Minimum delay

            // Duration = data size / byte rate
            return (int)((dataChunkSize / (double)byteRate) * 1000);
        }
        catch
        {
            return 100; // Fallback
        }
    }

    public async Task StopAsync()
    {
        // Read once into a local because the running speak method can null and dispose the field
        // at any moment.
        var cts = _stopCts;
        // Cancelling the linked source stops chunking, synthesis and delays in whichever path is
        // running.
        if (cts is { IsCancellationRequested: false })
        {
            cts.Cancel();
        }

        // Stop streaming audio playback immediately
        _streamingPlayer?.Stop();
        _audioPlayer?.Stop();

        // Give TTS a brief moment to stop, but don't block if speech synthesis is hung
        try
        {
            // Caps the wait on the TTS engine at 500 ms; if it does not stop in that time the
            // timeout is swallowed and stopping carries on.
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
            await _tts.StopSpeakingAsync().WaitAsync(timeoutCts.Token);
        }
        catch (OperationCanceledException)
        {
            // TTS didn't stop gracefully - that's OK, we've already cancelled
        }

        // Also cleared here so IsSpeaking reads false right after StopAsync, before the speak
        // method reaches its finally block.
        _isSpeaking = false;
    }
}
