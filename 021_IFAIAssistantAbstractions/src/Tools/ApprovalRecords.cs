namespace IF.AI.Assistant.Abstractions.Tools;

/// <summary>The answer to an approval request.</summary>
public sealed record ApprovalOutcome(ApprovalDecision Decision, bool RememberForSession = false);

/// <summary>A tool call that needs the user's approval, as the approval channel sees it.</summary>
public sealed record ToolInvocationRequest
{
	public string ToolName { get; init; } = string.Empty;

	public string ParameterSummary { get; init; } = string.Empty;

	/// <summary>Gets the complete parameter text, shown only on request. Never holds credentials.</summary>
	public string? FullParameters { get; init; }

	public OperationRisk Risk { get; init; }

	public string? AgentContext { get; init; }
}

/// <summary>An approval request as a presenter shows it.</summary>
public sealed record ApprovalRequest
{
	public Guid CorrelationId { get; init; }

	public string ToolName { get; init; } = string.Empty;

	public string ParameterSummary { get; init; } = string.Empty;

	public string? FullParameters { get; init; }

	public OperationRisk Risk { get; init; }

	public string? AgentContext { get; init; }
}
