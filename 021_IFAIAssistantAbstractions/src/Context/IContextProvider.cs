namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Supplies a piece of context for the system prompt.
/// </summary>
public interface IContextProvider
{
	/// <summary>Key identifying this provider.</summary>
	string Key { get; }

	/// <summary>Category of the supplied context.</summary>
	ContextCategory Category { get; }

	/// <summary>Ordering priority.</summary>
	int Priority { get; }

	/// <summary>Returns the current context text.</summary>
	string GetContext();

	/// <summary>True when the context changed since the last reset.</summary>
	bool HasChanged { get; }

	/// <summary>Resets change tracking.</summary>
	void ResetChangeTracking();
}
