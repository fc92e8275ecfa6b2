using System.Text;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Aggregated results from multiple agent executions.
/// </summary>
public sealed class AggregatedAgentResults
{
    /// <summary>
    /// Individual results from each agent.
    /// </summary>
    public required IReadOnlyList<AgentResult> Results { get; init; }

    /// <summary>
    /// Number of agents that completed successfully.
    /// </summary>
    public int SuccessCount => Results.Count(r => r.Status == AgentStatus.Completed);

    /// <summary>
    /// Number of agents that failed.
    /// </summary>
    public int FailureCount => Results.Count(r => r.Status == AgentStatus.Failed);

    /// <summary>
    /// Whether all agents succeeded.
    /// </summary>
    public bool AllSucceeded => Results.All(r => r.Status == AgentStatus.Completed);

    /// <summary>
    /// Total prompt tokens across all agents.
    /// </summary>
    public int TotalPromptTokens => Results.Sum(r => r.PromptTokens);

    /// <summary>
    /// Total response tokens across all agents.
    /// </summary>
    public int TotalResponseTokens => Results.Sum(r => r.ResponseTokens);

    /// <summary>
    /// Total tokens across all agents.
    /// </summary>
    public int TotalTokens => TotalPromptTokens + TotalResponseTokens;

    /// <summary>
    /// Total execution time across all agents.
    /// </summary>
    public long TotalExecutionTimeMs => Results.Sum(r => r.ExecutionTimeMs);

    /// <summary>
    /// Format aggregated results as prompt context for the orchestrating model.
    /// </summary>
    public string ToPromptContext()
    {
        var sb = new StringBuilder();
        // AppendLine after "\n" adds a blank line below the heading.
        sb.AppendLine("## Agent Results\n");

        foreach (var result in Results)
        {
            sb.AppendLine($"### {result.Spec.Description}");
            sb.AppendLine($"**Status**: {result.Status}");
            // Shows the tier that was asked for in the spec, which may not be the model actually
            // used when ExplicitModel was set.
            sb.AppendLine($"**Model**: {result.Spec.ModelTier}");

            // Cancelled and Suspended results show only their status and model. Their content and
            // error are left out.
            if (result.Status == AgentStatus.Completed)
            {
                sb.AppendLine(result.Content);
            }
            else if (result.Status == AgentStatus.Failed)
            {
                sb.AppendLine($"**Error**: {result.Error}");
            }
            else if (result.Status == AgentStatus.TimedOut)
            {
                sb.AppendLine($"**Timed out** after {result.Spec.Timeout.TotalMinutes} minutes");
            }

            sb.AppendLine();
        }

        return sb.ToString();
    }
}
