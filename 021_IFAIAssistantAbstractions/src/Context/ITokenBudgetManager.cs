namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Splits the context window into a token budget.
/// </summary>
public interface ITokenBudgetManager
{
	/// <summary>Total size of the context window in tokens.</summary>
	int TotalContextWindow { get; }

	/// <summary>Computes the budget for the given inputs.</summary>
	ContextBudget ComputeBudget(ContextBudgetInputs inputs);
}
