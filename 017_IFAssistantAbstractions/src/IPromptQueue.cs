namespace IF.Assistant.Abstractions;

/// <summary>
/// Behavioral contract for prompt queuing used by prompt-queueing assistant implementations.
/// </summary>
public interface IPromptQueue
{
    /// <summary>Event raised when a prompt is enqueued.</summary>
    public event EventHandler<PromptQueuedEventArgs>? PromptQueued;

    /// <summary>Gets the number of prompts currently in the queue.</summary>
    public int Count { get; }

    /// <summary>Adds a prompt to the end of the queue.</summary>
    public void Enqueue(string prompt);

    /// <summary>Attempts to remove and return the prompt at the beginning of the queue.</summary>
    public bool TryDequeue(out string? prompt);

    /// <summary>Removes all prompts from the queue.</summary>
    public void Clear();
}
