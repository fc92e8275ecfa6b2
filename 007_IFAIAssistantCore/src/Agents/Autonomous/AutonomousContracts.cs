using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

public enum AuditDecision { Approved, Denied, DeniedAndStopped, AskedUser, UserAnswered, UserMessage, Suspended, Revived, StoppedByUser, HaltedByLoop }

public enum AutonomousAnswerKind { Answered, Stop }

public enum AutonomousPlanStepState { Pending, InProgress, Done }

public enum AutonomousStep { AskingUser, RunningTool, ToolFinished }

public enum ContentProvenance { ModelAuthored, ModelAuthoredAfterExternalContent }

/// <summary>Where a tool call came from; TopLevel is the default outside any scope.</summary>
public enum InvocationOrigin { TopLevel, UserTurn, AgentLoop, Workflow }

public enum PlannerAction { Action, AskUser, Finish }

/// <summary>Who wrote a message posted into a running autonomous run: the user, or something else on their behalf.</summary>
public enum UserInputSource { User, External }

/// <summary>Receives the audit events of autonomous runs.</summary>
public interface IAuditSink
{
    Task EmitAsync(AuditEvent auditEvent, CancellationToken cancellationToken = default);
}

/// <summary>Decides the next step of an autonomous run.</summary>
public interface IAutonomousPlanner
{
    Task<PlannerDecision> PlanNextAsync(string goal, IReadOnlyList<ITool> tools, AgentObservation? lastObservation, AutonomousPlanningContext context, CancellationToken cancellationToken);
}

/// <summary>Checks run options against a host's limits.</summary>
public interface IAutonomousRunOptionsValidator
{
    bool Validate(AutonomousRunOptions options, out string? violationMessage);
}

/// <summary>Host hook that puts a run's question to the user.</summary>
public interface IAutonomousRunObserver
{
    Task<AutonomousAnswer> AskAsync(AutonomousQuestion question, CancellationToken cancellationToken);
}

/// <summary>Host hook for display-only progress.</summary>
public interface IAutonomousStatusHook
{
    void OnStatus(AutonomousStatus status);
}

/// <summary>Host hook that receives the run's plan.</summary>
public interface IAutonomousPlanHook
{
    void OnPlan(AutonomousPlan plan);
}

/// <summary>A tool that writes its own summary of a result for the planner.</summary>
public interface IAutonomousCueSource
{
    string GetCueSummary(object? parameters, ToolResult result);
}
