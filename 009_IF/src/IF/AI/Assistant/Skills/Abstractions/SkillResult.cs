/*
 * Reports an agent run either as a success with output and an optional artifact path, or as a
 * failure with an error message. Timing and count metrics can be attached to either.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public sealed class SkillAgentResult
{
    public required bool IsSuccess { get; init; }

    public string? Output { get; init; }

    public string? ArtifactPath { get; init; }

    public string? Error { get; init; }

    public AgentExecutionMetrics? Metrics { get; init; }

    /// <summary>
    /// Each factory sets only the fields for its outcome, so Output stays null on failure and Error
    /// stays null on success.
    /// </summary>
    public static SkillAgentResult Success(string output, string? artifactPath = null) =>
        new() { IsSuccess = true, Output = output, ArtifactPath = artifactPath };

    public static SkillAgentResult Failure(string error) =>
        new() { IsSuccess = false, Error = error };
}

public sealed class AgentExecutionMetrics
{
    public TimeSpan Duration { get; init; }

    public int TurnCount { get; init; }

    public int ToolInvocationCount { get; init; }
}
