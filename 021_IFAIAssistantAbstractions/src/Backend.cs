namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Specifies the backend implementation to use.
/// </summary>
public enum Backend
{
	/// <summary>
	/// Microsoft Semantic Kernel backend (default).
	/// </summary>
	SemanticKernel = 0,

	/// <summary>
	/// Microsoft Agent Framework backend (preview).
	/// </summary>
	AgentFramework = 1,
}
