/*
 * Holds one queued input message as an immutable record, whose four required properties must all
 * be set on creation and serialize to the given JSON keys.
 */
namespace IF.AI.Assistant.Abstractions.Session;

using System;
using System.Text.Json.Serialization;

public record QueuedInputRecord
{
    [JsonPropertyName("ts")]
    public required DateTime Timestamp { get; init; }

    [JsonPropertyName("messageId")]
    public required string MessageId { get; init; }

    [JsonPropertyName("role")]
    public required string Role { get; init; }

    [JsonPropertyName("content")]
    public required string Content { get; init; }
}
