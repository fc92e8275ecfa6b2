namespace IF.Assistant.Core.Agents.Workflow;

/// <summary>
/// Exception thrown when a workflow graph is structurally invalid — e.g., contains cycles,
/// referenced nodes that do not exist, or router nodes with fewer than two branches.
/// </summary>
public sealed class InvalidWorkflowException : InvalidOperationException
{
    /// <summary>
    /// Initializes a new instance with the specified descriptive message.
    /// </summary>
    /// <param name="message">A description of the structural validation failure.</param>
    public InvalidWorkflowException(string message)
        : base(message)
    {
    }
}
