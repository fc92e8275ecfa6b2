namespace IF.AI.Assistant.Abstractions.Directives;

/// <summary>How the shell answered a directive.</summary>
public sealed record DirectiveOutcome(DirectiveOutcomeKind Kind, string? Reason = null)
{
	public static DirectiveOutcome Honored() => new(DirectiveOutcomeKind.Honored);

	public static DirectiveOutcome Refused(string reason) => new(DirectiveOutcomeKind.Refused, reason);
}

/// <summary>The actions offered with a surfaced notification.</summary>
public sealed record SurfacingActions(IReadOnlyList<SurfacingAction> Actions);

public sealed record SurfacingAction(string Label, SurfacingSemanticKind Kind = SurfacingSemanticKind.Custom);
