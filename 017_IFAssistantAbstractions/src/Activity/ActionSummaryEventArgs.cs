namespace IF.Assistant.Abstractions.Activity;

/// <summary>
/// Event args for action summary events.
/// </summary>
public class ActionSummaryEventArgs : EventArgs
{
    /// <summary>
    /// Both members are required, so every initialiser must set Action and ToolName.
    /// </summary>
    public required AssistantAction Action { get; init; }
    public required string ToolName { get; init; }
}
