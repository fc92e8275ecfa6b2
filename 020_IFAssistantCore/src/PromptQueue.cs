using System;
using System.Collections.Concurrent;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Core;

/// <summary>
/// Thread-safe implementation of a prompt queue for deferring user input
/// while an assistant is processing.
/// </summary>
public sealed class PromptQueue : IPromptQueue
{
    private readonly ConcurrentQueue<string> _queue = new();

    /// <inheritdoc />
    public event EventHandler<PromptQueuedEventArgs>? PromptQueued;

    /// <inheritdoc />
    public int Count => _queue.Count;

    /// <inheritdoc />
    public void Enqueue(string prompt)
    {
        // Null, empty and whitespace-only prompts are dropped silently and raise no event.
        if (string.IsNullOrWhiteSpace(prompt))
            return;

        _queue.Enqueue(prompt);
        // QueueCount is read after enqueueing, so it can include items added concurrently by other
        // threads.
        PromptQueued?.Invoke(this, new PromptQueuedEventArgs
        {
            Prompt = prompt,
            QueueCount = _queue.Count
        });
    }

    /// <inheritdoc />
    public bool TryDequeue(out string? prompt)
    {
        return _queue.TryDequeue(out prompt);
    }

    /// <inheritdoc />
    public void Clear()
    {
        // Dequeues one item at a time instead of replacing the queue, so the readonly field stays
        // the same instance.
        while (_queue.TryDequeue(out _))
        {
            // Drain the queue
        }
    }
}
