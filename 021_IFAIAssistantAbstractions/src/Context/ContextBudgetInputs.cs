namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>The token counts a context budget is computed from.</summary>
public sealed record ContextBudgetInputs
{
	public int SystemPromptTokens { get; init; }

	public int SummaryTokens { get; init; }

	public int RecentHistoryTokens { get; init; }

	public int ContextStackTokens { get; init; }
}
