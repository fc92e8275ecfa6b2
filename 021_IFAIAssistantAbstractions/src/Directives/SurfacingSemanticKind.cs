namespace IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// Meaning of a surfacing action.
/// </summary>
public enum SurfacingSemanticKind
{
	/// <summary>View.</summary>
	View = 0,

	/// <summary>Dismiss.</summary>
	Dismiss = 1,

	/// <summary>Open.</summary>
	Open = 2,

	/// <summary>Navigate.</summary>
	Navigate = 3,

	/// <summary>Custom.</summary>
	Custom = 4,
}
