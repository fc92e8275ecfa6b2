namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// A scoped execution context that runs prompts with additional context.
/// </summary>
public interface IContextScope : IAsyncDisposable
{
	/// <summary>Scope identifier.</summary>
	string Id { get; }

	/// <summary>Context key of this scope.</summary>
	string? Key { get; }

	/// <summary>True once the scope has been disposed.</summary>
	bool IsDisposed { get; }

	/// <summary>Processes input within this scope.</summary>
	Task<AssistantResponse> ProcessAsync(string input, CancellationToken cancellationToken = default);

	/// <summary>Processes multimodal content within this scope.</summary>
	Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default);

	/// <summary>Processes input with streaming tokens within this scope.</summary>
	IAsyncEnumerable<string> ProcessStreamingAsync(string input, CancellationToken cancellationToken = default);

	/// <summary>Adds context to the scope.</summary>
	IContextScope WithContext(string context);

	/// <summary>Adds keyed context to the scope.</summary>
	IContextScope WithContext(string key, string context);

	/// <summary>Adds context of the given category to the scope.</summary>
	IContextScope WithContext(ContextCategory category, string context);

	/// <summary>Adds keyed context of the given category to the scope.</summary>
	IContextScope WithContext(ContextCategory category, string key, string context);

	/// <summary>Adds behavioral context.</summary>
	IContextScope WithBehavior(string context);

	/// <summary>Adds situational context.</summary>
	IContextScope WithSituation(string context);

	/// <summary>Adds environmental context.</summary>
	IContextScope WithEnvironment(string context);
}
