using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Abstractions;

/// <summary>Internal builder contract for constructing an <see cref="IAssistant"/>. Not public API — use the fluent extension methods on this interface instead.</summary>
public interface IAssistantBuilder
{
	/// <summary>Adds a single tool to the builder.</summary>
	IAssistantBuilder AddTool(ITool tool);

	/// <summary>Adds multiple tools to the builder.</summary>
	IAssistantBuilder AddTools(IEnumerable<ITool> tools);

	/// <summary>Current builder state (read-only access for extension methods).</summary>
	AssistantBuilderState State { get; }
}
