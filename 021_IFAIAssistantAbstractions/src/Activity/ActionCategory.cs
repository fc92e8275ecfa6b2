namespace IF.AI.Assistant.Abstractions.Activity;

/// <summary>
/// Category of an <see cref="AssistantAction"/>.
/// </summary>
public enum ActionCategory
{
	/// <summary>Searching.</summary>
	Search = 0,

	/// <summary>Reading.</summary>
	Read = 1,

	/// <summary>Writing.</summary>
	Write = 2,

	/// <summary>Calculating.</summary>
	Calculate = 3,

	/// <summary>Storing a memory.</summary>
	Remember = 4,

	/// <summary>Recalling a memory.</summary>
	Recall = 5,

	/// <summary>Planning.</summary>
	Plan = 6,

	/// <summary>Creating.</summary>
	Create = 7,

	/// <summary>Updating.</summary>
	Update = 8,

	/// <summary>Deleting.</summary>
	Delete = 9,

	/// <summary>External call.</summary>
	External = 10,

	/// <summary>DevOps operation.</summary>
	DevOps = 11,

	/// <summary>Time-related operation.</summary>
	Time = 12,

	/// <summary>Voice operation.</summary>
	Voice = 13,
	Edit,
	FileModified,
	FileRead,
	FileSystem,
	FileWrite,
	SearchedContent,
	Task,
}
