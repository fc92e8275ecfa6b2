namespace IF.AI.Assistant.Abstractions;

/// <summary>Interface for async prompt queue: host enqueues, bridge dequeues.</summary>
public interface IPromptQueue
{
	/// <summary>Event fired when a new prompt is queued by the host.</summary>
	event EventHandler<PromptQueuedEventArgs>? PromptQueued;

	/// <summary>Gets the number of prompts currently in the queue.</summary>
	int Count { get; }

	/// <summary>Enqueues a prompt for processing by the bridge.</summary>
	void Enqueue(string prompt);

	/// <summary>Attempts to dequeue the next prompt without blocking.</summary>
	bool TryDequeue(out string? prompt);

	/// <summary>Clears all pending prompts from the queue.</summary>
	void Clear();
}
