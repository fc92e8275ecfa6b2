namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Base contract for all LLM provider options.
/// Each provider implements a dedicated options type that owns its own settings and validation.
/// </summary>
public interface ILLMOptions
{
	/// <summary>
	/// Validates the options. Throws <see cref="InvalidOperationException"/> if invalid.
	/// </summary>
	void Validate();
}
