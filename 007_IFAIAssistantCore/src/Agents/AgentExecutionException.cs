namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Exception thrown when agent execution fails.
/// </summary>
public sealed class AgentExecutionException : Exception
{
    /// <summary>
    /// Gets the aggregated agent results.
    /// </summary>
    public AggregatedAgentResults Results { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentExecutionException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="results">The aggregated results from agent execution.</param>
    public AgentExecutionException(string message, AggregatedAgentResults results) : base(message)
    {
        // Holds every result, both failed and successful, not only the failures.
        Results = results;
    }
}
