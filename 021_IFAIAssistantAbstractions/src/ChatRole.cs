namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Role of a message in a conversation.
/// </summary>
public enum ChatRole
{
	/// <summary>System message → defines assistant behavior.</summary>
	System,

	/// <summary>User message (question or command).</summary>
	User,

	/// <summary>Assistant message (response).</summary>
	Assistant,

	/// <summary>Tool result message.</summary>
	Tool,
}
