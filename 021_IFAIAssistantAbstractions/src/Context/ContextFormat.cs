namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Output format for rendered context.
/// </summary>
public enum ContextFormat
{
	/// <summary>Markdown.</summary>
	Markdown = 0,

	/// <summary>XML.</summary>
	Xml = 1,

	/// <summary>Plain text.</summary>
	Plain = 2,
}
