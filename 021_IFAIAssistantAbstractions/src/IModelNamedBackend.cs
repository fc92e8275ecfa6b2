namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Exposes the provider/deployment identifier a backend was configured against,
/// so host UIs can surface "Using X" without type-switching on concrete adapter
/// classes. Implemented uniformly across the in-tree SK and AF backends.
/// </summary>
public interface IModelNamedBackend
{
	/// <summary>
	/// Human-readable model identifier — Ollama model tag, Azure deployment
	/// name, OpenAI model id, or similar. May be null when not configured.
	/// </summary>
	string? ModelName { get; }
}
