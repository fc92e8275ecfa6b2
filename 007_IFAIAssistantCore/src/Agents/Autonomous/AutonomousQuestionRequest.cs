using System.Collections.Generic;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// What the planner asks the user when the task is underdetermined: a
/// question text plus the suggested options.
/// </summary>
public sealed record AutonomousQuestionRequest(
    string Text,
    IReadOnlyList<string> Options);
