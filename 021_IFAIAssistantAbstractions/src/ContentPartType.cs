namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Type of content part in multimodal messages.
/// </summary>
public enum ContentPartType
{
	/// <summary>Text content.</summary>
	Text,

	/// <summary>Image content (base64 encoded or URL).</summary>
	Image,
}
