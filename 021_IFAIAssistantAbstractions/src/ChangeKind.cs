namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Describes the kind of change the watcher saw on a path under
/// <c>~/.if-assistant/</c>.
/// </summary>
public enum ChangeKind
{
	/// <summary>File or directory was created.</summary>
	Created,

	/// <summary>File content or attributes were modified.</summary>
	Modified,

	/// <summary>File or directory was deleted.</summary>
	Deleted,
}
