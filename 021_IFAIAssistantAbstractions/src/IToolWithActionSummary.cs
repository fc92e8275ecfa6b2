using IF.AI.Assistant.Abstractions.Activity;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Opt-in capability: tools that implement this can return an AssistantAction
/// for the activity feed without needing to reconstruct from ToolResult.Data.
/// </summary>
public interface IToolWithActionSummary : ITool
{
	/// <summary>
	/// Returns an action summary derived from the executed parameters and result.
	/// Implementations should be tolerant of a null result (tool was still executing
	/// when the executed-event fired — rare but possible in cancelled conversations).
	/// </summary>
	AssistantAction? GetActionSummary(object parameters, ToolResult? result);
}
