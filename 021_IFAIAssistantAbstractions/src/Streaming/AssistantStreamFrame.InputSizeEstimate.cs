using System.Text.Json.Serialization;

namespace IF.AI.Assistant.Abstractions.Streaming;

/// <summary>
/// Informational frame surfacing the local input-size guardrail's computed estimate,
/// the effective threshold in force, and (when known) the upstream context window.
/// </summary>
public sealed record InputSizeEstimateFrame(
    int EstimatedTokens,
    int ThresholdTokens,
    int? ContextWindowTokens,
    InputSizeSource Source,
    string? ToolName = null) : AssistantStreamFrame;
