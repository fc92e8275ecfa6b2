namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// <see cref="ITool"/> carrying the raw <see cref="Delegate"/> passed to
/// the concrete <see cref="FunctionTool{TParameters}"/> constructor.
/// </summary>
public interface IInvocableTool : ITool
{
	/// <summary>Gets the raw delegate to invoke on execution.</summary>
	Delegate InvokeDelegate { get; }
}
