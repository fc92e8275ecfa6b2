namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Applies and clears context.
/// </summary>
public interface IContextApplicator
{
	/// <summary>Applies the context.</summary>
	void Apply();

	/// <summary>Clears the context.</summary>
	void Clear();
}
