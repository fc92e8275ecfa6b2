using System;
using System.Collections.Generic;

namespace IF.AI.Assistant.Backend.Proxy;

/// <summary>Request to send to the chat backend.</summary>
public sealed class ProxyChatRequest
{
    [System.Text.Json.Serialization.JsonPropertyName("prompt")]
    public string Prompt { get; init; } = "";

    /// <summary>Optional multimodal content blocks (text + images) for the current prompt.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("promptContentParts")]
    public IReadOnlyList<ProxyContentPart>? PromptContentParts { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("history")]
    public IReadOnlyList<ProxyChatMessage>? History { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("clientTools")]
    public IReadOnlyList<ProxyToolDefinition>? ClientTools { get; init; }

    /// <summary>
    /// None of maxTokens, temperature or metadata is set by
    /// ProxyChatClient.BuildRequest.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("maxTokens")]
    public int? MaxTokens { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("temperature")]
    public double? Temperature { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("sessionId")]
    public string? SessionId { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("metadata")]
    public IDictionary<string, string>? Metadata { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("runId")]
    public string? RunId { get; init; }

    /// <summary>"none" forbids tool calls; null leaves the choice to the model.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("toolChoice")]
    public string? ToolChoice { get; init; }
}

/// <summary>A single message in a chat conversation (user, assistant, or tool result).</summary>
public sealed class ProxyChatMessage
{
    [System.Text.Json.Serialization.JsonPropertyName("role")]
    public string Role { get; init; } = "user";

    [System.Text.Json.Serialization.JsonPropertyName("content")]
    public string Content { get; init; } = "";

    /// <summary>Optional multimodal content blocks (text + images) for this message.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("contentParts")]
    public IReadOnlyList<ProxyContentPart>? ContentParts { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("toolCallId")]
    public string? ToolCallId { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("toolCalls")]
    public IReadOnlyList<ProxyToolCall>? ToolCalls { get; init; }
}

/// <summary>A tool call requested by the LLM.</summary>
public sealed class ProxyToolCall
{
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public string Id { get; init; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; init; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("arguments")]
    public string Arguments { get; init; } = "{}";
}

/// <summary>Definition of a tool exposed to or received from the LLM.</summary>
public sealed class ProxyToolDefinition
{
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; init; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; init; } = "";

    /// <summary>
    /// The schema is carried as a JSON string, not a nested object.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("parametersSchema")]
    public string ParametersSchema { get; init; } = "{}";
}

/// <summary>Response from a chat request.</summary>
public sealed class ProxyChatResponse
{
    /// <summary>
    /// Holds the answer text, or the friendly message when IsEnergyExhausted or IsForbidden is set.
    /// </summary>
    public string? Content { get; init; }
    public string? Model { get; init; }
    public int PromptTokens { get; init; }
    public int CompletionTokens { get; init; }
    public int TotalTokens { get; init; }
    public bool IsEnergyExhausted { get; init; }
    public bool IsForbidden { get; init; }
    public string? EnergyState { get; init; }
    public DateTimeOffset? EnergyResetsAt { get; init; }
}

/// <summary>Internal model for parsing the response JSON.</summary>
internal sealed class ParsedChatResponse
{
    public string? Status { get; set; }
    public string? Content { get; set; }
    public string? Model { get; set; }
    public List<ProxyToolCall>? PendingToolCalls { get; set; }
    public int PromptTokens { get; set; }
    public int CompletionTokens { get; set; }
    public int TotalTokens { get; set; }
    public string? EnergyState { get; set; }
    public DateTimeOffset? EnergyResetsAt { get; set; }
}

/// <summary>
/// A single content block in a multimodal message.
/// Type is "text" for text blocks, "image" for image blocks.
/// </summary>
public sealed class ProxyContentPart
{
    /// <summary>"text" or "image"</summary>
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string Type { get; init; } = "text";

    [System.Text.Json.Serialization.JsonPropertyName("text")]
    public string? Text { get; init; }

    /// <summary>Base64-encoded image data (for image type).</summary>
    [System.Text.Json.Serialization.JsonPropertyName("imageBase64")]
    public string? ImageBase64 { get; init; }

    /// <summary>MIME type (for image type).</summary>
    [System.Text.Json.Serialization.JsonPropertyName("mediaType")]
    public string? MediaType { get; init; }

    public static ProxyContentPart FromText(string text) => new()
    {
        Type = "text",
        Text = text
    };

    public static ProxyContentPart FromImage(string base64Data, string mediaType) => new()
    {
        Type = "image",
        ImageBase64 = base64Data,
        MediaType = mediaType
    };
}
