namespace IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// Urgency of a directive.
/// </summary>
public enum DirectiveUrgency
{
	/// <summary>Ambient.</summary>
	Ambient = 0,

	/// <summary>Normal.</summary>
	Normal = 1,

	/// <summary>High.</summary>
	High = 2,

	/// <summary>Critical.</summary>
	Critical = 3,
	Routine = 4,
	Comfortable = 5,
	Background = 6,
}
