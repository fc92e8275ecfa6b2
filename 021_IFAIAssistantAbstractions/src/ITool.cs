namespace IF.AI.Assistant.Abstractions;

/// <summary>Represents a tool that can be called by the AI assistant. Tools enable AI to interact with the external world, access real-time data, and perform actions. OS-agnostic interface.</summary>
public interface ITool
{
	/// <summary>Gets the unique name of this tool. Used by AI to identify and invoke the tool. Should be descriptive and follow PascalCase convention.</summary>
	string Name { get; }

	/// <summary>Gets a description of what this tool does and when to use it. This description is provided to the AI to help it decide when to call this tool.</summary>
	string Description { get; }

	/// <summary>Gets the type of the parameter object for this tool.</summary>
	Type ParameterType { get; }

	/// <summary>Executes the tool with the provided parameters.</summary>
	/// <param name="parameters">The parameters object (must match ParameterType).</param>
	/// <param name="cancellationToken">Cancellation token for the operation.</param>
	/// <returns>A task that completes with the tool result.</returns>
	Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default);
}
