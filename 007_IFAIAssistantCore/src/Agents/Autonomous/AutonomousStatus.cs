using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// A transient, display-only progress notification for an autonomous run — e.g.
/// <c>Thinking... (2/5)</c>.
/// </summary>
public sealed record AutonomousStatus(
    string RunId,
    int Iteration,
    int MaxIterations,
    AutonomousStep Step,
    string? ToolName,
    bool? ToolSucceeded,
    string? Text,
    ContentProvenance Provenance);
