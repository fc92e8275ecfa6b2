using System.Collections.Generic;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// One step of an autonomous run's plan.
/// </summary>
public sealed record AutonomousPlanStep(string Text, AutonomousPlanStepState State);

/// <summary>
/// An optional plan emitted by the model during an autonomous run.
/// </summary>
public sealed record AutonomousPlan(
    string RunId,
    int Iteration,
    IReadOnlyList<AutonomousPlanStep> Steps,
    ContentProvenance Provenance);
