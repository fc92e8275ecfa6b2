using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Result from agent execution.
/// </summary>
public sealed class AgentResult
{
    /// <summary>
    /// Unique identifier for the agent that produced this result.
    /// </summary>
    public required string AgentId { get; init; }

    /// <summary>
    /// The agent specification that was executed.
    /// </summary>
    public required AgentSpec Spec { get; init; }

    /// <summary>
    /// Current status of the agent.
    /// </summary>
    public AgentStatus Status { get; init; }

    /// <summary>
    /// Generated text content from the agent.
    /// </summary>
    public string Content { get; init; } = "";

    /// <summary>
    /// List of tools invoked during agent execution.
    /// </summary>
    public IReadOnlyList<ToolInvocation> ToolInvocations { get; init; } = Array.Empty<ToolInvocation>();

    /// <summary>
    /// Error message if agent failed.
    /// </summary>
    public string? Error { get; init; }

    /// <summary>
    /// Total execution time in milliseconds.
    /// </summary>
    public long ExecutionTimeMs { get; init; }

    /// <summary>
    /// Output file path for background agents.
    /// </summary>
    public string? OutputFile { get; init; }

    /// <summary>
    /// Prompt (input) tokens reported by backends for this execution.
    /// </summary>
    public int PromptTokens { get; init; }

    /// <summary>
    /// Response (output) tokens reported by backends for this execution.
    /// </summary>
    public int ResponseTokens { get; init; }

    /// <summary>
    /// Total tokens (PromptTokens + ResponseTokens).
    /// </summary>
    public int TotalTokens => PromptTokens + ResponseTokens;

    /// <summary>
    /// Creates a successful agent result.
    /// </summary>
    public static AgentResult Success(
        string agentId,
        AgentSpec spec,
        string content,
        IReadOnlyList<ToolInvocation>? toolInvocations = null,
        long executionTimeMs = 0,
        int promptTokens = 0,
        int responseTokens = 0) => new()
    {
        AgentId = agentId,
        Spec = spec,
        Status = AgentStatus.Completed,
        Content = content,
        ToolInvocations = toolInvocations ?? Array.Empty<ToolInvocation>(),
        ExecutionTimeMs = executionTimeMs,
        PromptTokens = promptTokens,
        ResponseTokens = responseTokens
    };

    /// <summary>
    /// Creates a failed agent result.
    /// </summary>
    public static AgentResult Failed(string agentId, AgentSpec spec, string error) => new()
    {
        AgentId = agentId,
        Spec = spec,
        Status = AgentStatus.Failed,
        Error = error
    };

    /// <summary>
    /// Creates a running agent result (for background agents).
    /// </summary>
    public static AgentResult Running(string agentId, AgentSpec spec, string? outputFile = null) => new()
    {
        AgentId = agentId,
        Spec = spec,
        Status = AgentStatus.Running,
        OutputFile = outputFile
    };

    /// <summary>
    /// Creates a timed out agent result.
    /// </summary>
    public static AgentResult TimedOut(string agentId, AgentSpec spec) => new()
    {
        AgentId = agentId,
        Spec = spec,
        Status = AgentStatus.TimedOut,
        Error = $"Agent timed out after {spec.Timeout.TotalMinutes} minutes"
    };

    /// <summary>
    /// Creates a suspended agent result: the agent is waiting for the user.
    /// Content carries what it had said (e.g. a clarifying question).
    /// </summary>
    public static AgentResult Suspended(
        string agentId,
        AgentSpec spec,
        string content,
        long executionTimeMs = 0) => new()
    {
        AgentId = agentId,
        Spec = spec,
        Status = AgentStatus.Suspended,
        Content = content,
        Error = "Suspended: waiting for the user.",
        ExecutionTimeMs = executionTimeMs
    };

    /// <summary>
    /// Creates a cancelled agent result, distinct from a crash (Failed) or a
    /// wall-clock timeout.
    /// </summary>
    public static AgentResult Cancelled(string agentId, AgentSpec spec) => new()
    {
        AgentId = agentId,
        Spec = spec,
        Status = AgentStatus.Cancelled
    };
}
