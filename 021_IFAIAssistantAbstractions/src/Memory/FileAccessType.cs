namespace IF.AI.Assistant.Abstractions.Memory;

/// <summary>
/// Kind of file access.
/// </summary>
public enum FileAccessType
{
	/// <summary>Read.</summary>
	Read = 0,

	/// <summary>Write.</summary>
	Write = 1,

	/// <summary>List.</summary>
	List = 2,
}
