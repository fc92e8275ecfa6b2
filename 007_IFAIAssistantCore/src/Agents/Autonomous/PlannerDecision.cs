using System;
using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// The planner's reasoning output for one round. Pure data — the loop orchestrator acts
/// on it. The factory methods (<see cref="Action"/> / <see cref="Finish"/> / <see cref="Ask"/>)
/// make sure an action carries its tool name and a finish carries its final answer.
/// </summary>
public sealed record PlannerDecision
{
    /// <summary>What the planner wants done this round.</summary>
    public required PlannerAction Kind { get; init; }

    /// <summary>
    /// The namespaced tool to run — set when <see cref="Kind"/> is
    /// <see cref="PlannerAction.Action"/>.
    /// </summary>
    public string? ToolName { get; init; }

    /// <summary>Model-proposed parameters for <see cref="ToolName"/>; null for an action with no parameters.</summary>
    public object? ToolParameters { get; init; }

    /// <summary>The answer text — set when <see cref="Kind"/> is <see cref="PlannerAction.Finish"/>.</summary>
    public string? FinalAnswer { get; init; }

    /// <summary>
    /// The question to put to the user — set when <see cref="Kind"/> is
    /// <see cref="PlannerAction.AskUser"/>.
    /// </summary>
    public AutonomousQuestionRequest? Question { get; init; }

    /// <summary>Run status text.</summary>
    public string? Status { get; init; }

    /// <summary>Extracted plan steps on the round-zero pass; null otherwise.</summary>
    public IReadOnlyList<AutonomousPlanStep>? Plan { get; init; }

    /// <summary>Factory: an action decision.</summary>
    public static PlannerDecision Action(string toolName, object? parameters) =>
        new()
        {
            Kind = PlannerAction.Action,
            ToolName = toolName,
            ToolParameters = parameters,
        };

    /// <summary>Factory: a finishing decision carrying the answer text.</summary>
    public static PlannerDecision Finish(string finalAnswer) =>
        new()
        {
            Kind = PlannerAction.Finish,
            FinalAnswer = finalAnswer,
        };

    /// <summary>Factory: an ask-the-user decision.</summary>
    public static PlannerDecision Ask(
        string question,
        IReadOnlyList<string>? options = null) =>
        new()
        {
            Kind = PlannerAction.AskUser,
            Question = new AutonomousQuestionRequest(question, options ?? Array.Empty<string>()),
        };
}
