/*
 * Buffers prompts in a ConcurrentQueue and raises PromptQueued after each accepted Enqueue;
 * consumers drain the queue with TryDequeue.
 */
using System;
using System.Collections.Concurrent;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Thread-safe implementation of <see cref="IPromptQueue"/>.
/// </summary>
public sealed class PromptQueue : IPromptQueue
{
	private readonly ConcurrentQueue<string> _queue = new();

	public event EventHandler<PromptQueuedEventArgs>? PromptQueued;

	public int Count => this._queue.Count;

	public void Enqueue(string prompt)
	{
		// Null, empty or whitespace-only prompts are dropped without raising the event.
		if (string.IsNullOrWhiteSpace(prompt)) return;

		this._queue.Enqueue(prompt);
		// QueueCount is read after the enqueue, so concurrent callers can change it first; the
		// handler runs on the enqueuing thread.
		this.PromptQueued?.Invoke(this, new PromptQueuedEventArgs
		{
			Prompt = prompt,
			QueueCount = this._queue.Count
		});
	}

	public bool TryDequeue(out string? prompt)
	{
		return this._queue.TryDequeue(out prompt);
	}

	public void Clear()
	{
		while (this._queue.TryDequeue(out _)) { }
	}
}
