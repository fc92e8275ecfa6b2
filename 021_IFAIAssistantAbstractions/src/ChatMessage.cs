namespace IF.AI.Assistant.Abstractions;

/// <summary>One message of a conversation history.</summary>
public sealed record ChatMessage
{
	public ChatRole Role { get; init; }

	public string Content { get; init; } = string.Empty;

	/// <summary>Gets the multimodal parts (text and images) of a user message, if any.</summary>
	public IReadOnlyList<ContentPart>? ContentParts { get; init; }

	/// <summary>Gets the tool calls an assistant message requested, if any.</summary>
	public IReadOnlyList<ToolCall>? ToolCalls { get; init; }

	/// <summary>Gets the id of the call a tool message answers.</summary>
	public string? ToolCallId { get; init; }

	public static ChatMessage User(string content) => new() { Role = ChatRole.User, Content = content };

	public static ChatMessage Assistant(string content) => new() { Role = ChatRole.Assistant, Content = content };

	public static ChatMessage System(string content) => new() { Role = ChatRole.System, Content = content };
}

/// <summary>A tool call requested by the model; Arguments is the JSON argument object.</summary>
public sealed record ToolCall(string Id, string Name, string? Arguments);

/// <summary>One part of a multimodal message.</summary>
public abstract record ContentPart
{
	public abstract ContentPartType Type { get; }
}

public sealed record TextContent(string Text) : ContentPart
{
	public override ContentPartType Type => ContentPartType.Text;
}

public sealed record ImageContent(string Base64Data, string MediaType) : ContentPart
{
	public override ContentPartType Type => ContentPartType.Image;

	/// <summary>Reads an image file, taking the media type from its extension.</summary>
	public static async Task<ImageContent> FromFileAsync(string path, CancellationToken cancellationToken = default)
	{
		var bytes = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
		var mediaType = Path.GetExtension(path).ToLowerInvariant() switch
		{
			".jpg" or ".jpeg" => "image/jpeg",
			".gif" => "image/gif",
			".webp" => "image/webp",
			".bmp" => "image/bmp",
			_ => "image/png",
		};
		return new ImageContent(Convert.ToBase64String(bytes), mediaType);
	}
}
