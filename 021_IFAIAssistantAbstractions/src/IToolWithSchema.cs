namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// A tool whose <see cref="ParameterSchema"/> surfaces
/// the schema the model was handed on <c>tools/list</c>.
/// </summary>
public interface IToolWithSchema : ITool
{
	/// <summary>
	/// Raw JSON Schema document the model received for this tool's
	/// parameters. Same string the adapters forward to Ollama /
	/// OpenAI on the <c>tools</c> parameter.
	/// </summary>
	string ParameterSchema { get; }
}
