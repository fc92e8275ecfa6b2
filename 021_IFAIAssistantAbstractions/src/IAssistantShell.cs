using IF.AI.Assistant.Abstractions.Session;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// The public contract that shells (console, native-GUI, Zone WebView, lone mic) depend on.
/// Each shell holds an <c>IAssistantShell</c>; switching backends (Echo / Ollama /
/// LlamaSharp / cloud) genuinely affects the shell.
/// </summary>
public interface IAssistantShell : IDisposable
{
	/// <summary>Fires when PSIA starts processing a prompt.</summary>
	event Action? OnProcessing;

	/// <summary>Fires when PSIA finishes processing a prompt. Argument is the response text.</summary>
	event Action<string>? OnProcessed;

	/// <summary>Fires when PSIA encounters an error. Argument is the error message.</summary>
	event Action<string>? OnError;

	/// <summary>Gets the last prompt that was sent to the assistant.</summary>
	string? LastPrompt { get; }

	/// <summary>Gets the conversation history.</summary>
	IReadOnlyList<ChatMessage> History { get; }

	/// <summary>
	/// Processes a user prompt and returns the assistant's response.
	/// </summary>
	Task<string> ProcessAsync(string prompt, CancellationToken cancellationToken = default);

	/// <summary>
	/// Processes a user prompt with streaming responses (token-by-token).
	/// Yields response tokens as they become available.
	/// </summary>
	IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, CancellationToken cancellationToken = default);

	/// <summary>
	/// Clears the current conversation history.
	/// </summary>
	void ClearHistory();

	/// <summary>
	/// Clears history and drops the Gestalt so the next
	/// <see cref="ProcessStreamingAsync"/> mints (or wakes) a fresh
	/// conversation. Honest non-streaming path; the desktop
	/// "Start a New Conversation" intent calls this rather than
	/// <see cref="ClearHistory"/> (which leaves the Gestalt resuming the
	/// old conversation id).
	/// </summary>
	Task NewSessionAsync(CancellationToken ct = default);

	/// <summary>
	/// Removes the last user+assistant message pair from history.
	/// </summary>
	/// <returns>True if messages were removed; false if history was empty.</returns>
	bool UndoLast();

	/// <summary>
	/// On session open resolve our own workspace fingerprint
	/// (via <see cref="IF.AI.Assistant.Abstractions.FileSystem.IUnifiedWorkspaceManager.ListAllAsync"/>),
	/// ask <see cref="ISessionRestoreCoordinator.FindRestorableAsync"/> for the
	/// most-recent live conversation in that workspace, and if found fire
	/// <see cref="ISessionRestoreCoordinator.RestoreAsync"/> so the in-memory
	/// buffer is populated. Returns the coordinator's
	/// <see cref="SessionRestoreResult"/> when a restore was attempted, or
	/// <see langword="null"/> when there was nothing to restore (cold start,
	/// fresh workspace, or the soft-split guard fired).
	///
	/// <para>
	/// <b>Wire only, do not start PSIA.</b> This method does
	/// not eagerly start PSIA. The PSIA is started lazily on the first real
	/// prompt, inside <see cref="ProcessStreamingAsync"/> /
	/// <see cref="ProcessAsync"/>.
	/// </para>
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>
	/// The coordinator's <see cref="SessionRestoreResult"/>, or
	/// <see langword="null"/> if there was no candidate to consider.
	/// </returns>
	Task<SessionRestoreResult?> RestoreSessionAsync(CancellationToken cancellationToken = default);
}
