using System;
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Tools;
using IF.AI.Assistant.Abstractions.Trust;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// Captures the full observation context after a tool execution during autonomous pursuit.
/// </summary>
public sealed record AgentObservation
{
    /// <summary>
    /// Name of the tool that was executed in the most recent turn.
    /// </summary>
    [TrustedStringField("tool name comes from the registry, not from tool output")]
    public required string ToolName { get; init; }

    /// <summary>
    /// Risk classification of the most recently executed tool.
    /// </summary>
    public required OperationRisk RiskTier { get; init; }

    /// <summary>
    /// Iteration number for the current autonomous task.
    /// </summary>
    public required int IterationNumber { get; init; }

    /// <summary>
    /// Number of iterations remaining before the task's iteration limit is reached.
    /// </summary>
    public required int RemainingIterations { get; init; }

    /// <summary>
    /// Remaining wall-clock time before the task's timeout elapses.
    /// </summary>
    public required TimeSpan RemainingWallClock { get; init; }

    /// <summary>
    /// Whether the session is currently muted.
    /// </summary>
    public required bool IsMuted { get; init; }

    /// <summary>
    /// Whether the session is currently speaking.
    /// </summary>
    public required bool IsSpeaking { get; init; }

    /// <summary>
    /// Unique session identifier, minted by the host and not derived from tool output.
    /// </summary>
    [TrustedStringField("opaque identifier minted by the host, not derived from tool output")]
    public required string SessionId { get; init; }

    /// <summary>
    /// Human-readable description of the action the tool executed or is about to execute.
    /// </summary>
    public NonceWrappedString? ActionDescription { get; init; }

    /// <summary>
    /// Fine-grained details about the action.
    /// </summary>
    public NonceWrappedString? ActionDetails { get; init; }

    /// <summary>
    /// Summary of the raw tool output.
    /// </summary>
    public NonceWrappedString? ToolOutputSummary { get; init; }

    /// <summary>
    /// Host-computed SHA-256 fingerprint of the action.
    /// </summary>
    [TrustedStringField("host-computed SHA-256 fingerprint, not tool-derived")]
    public required string ActionFingerprint { get; init; }

    /// <summary>
    /// Structured exchanges between the agent and the user.
    /// </summary>
    public IReadOnlyList<AutonomousUserExchange> UserExchanges { get; init; } = Array.Empty<AutonomousUserExchange>();

    /// <summary>
    /// Free-form messages the user sent during the task.
    /// </summary>
    public IReadOnlyList<AutonomousUserMessage> UserMessages { get; init; } = Array.Empty<AutonomousUserMessage>();

    /// <summary>
    /// Number of clarification questions the agent may still ask.
    /// </summary>
    public int RemainingQuestions { get; init; }
}
