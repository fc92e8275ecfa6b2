namespace IF.AI.Assistant.Abstractions;

/// <summary>Represents a tool with strongly-typed parameters. Tools enable AI to interact with the external world, access real-time data, and perform actions. This is an OS-agnostic interface that can be implemented for any platform.</summary>
/// <typeparam name="TParameters">The type of parameters this tool accepts.</typeparam>
public interface ITool<TParameters> : ITool
	where TParameters : class, new()
{
	/// <summary>Executes the tool with strongly-typed parameters.</summary>
	/// <param name="parameters">The typed parameters for this tool.</param>
	/// <param name="cancellationToken">Cancellation token for the operation.</param>
	/// <returns>A task that completes with the tool result.</returns>
	Task<ToolResult> ExecuteAsync(TParameters parameters, CancellationToken cancellationToken = default);
}
