namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Category of context supplied to the system prompt.
/// </summary>
public enum ContextCategory
{
	/// <summary>Behavioral context.</summary>
	Behavioral = 0,

	/// <summary>Situational context.</summary>
	Situational = 1,

	/// <summary>Environmental context.</summary>
	Environmental = 2,
}
