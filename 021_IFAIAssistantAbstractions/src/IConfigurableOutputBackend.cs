namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Marker contract for backends that accept a per-call output-token-cap policy
/// from the host. Implemented by the SK and Agent Framework adapters.
/// </summary>
public interface IConfigurableOutputBackend
{
	/// <summary>
	/// Operator-supplied ceiling on completion tokens. Set by the bridge
	/// via this contract when the operator chooses an explicit non-Default
	/// <c>MaxOutputTokenMode</c>. The SK adapter forwards the value as
	/// <c>OpenAIPromptExecutionSettings.MaxTokens</c> on streaming and
	/// non-streaming paths; the AF adapter forwards it as
	/// <c>AgentRunOptions.MaxOutputTokens</c> on its respective calls. Null
	/// means "no explicit cap; trust the provider/agent default" — the
	/// adapter then omits the per-call setting entirely so the operator
	/// sees byte-for-byte the same payload as before.
	///
	/// Adapters never invent caps; they apply whatever the host wires here.
	/// </summary>
	int? MaxOutputTokens { get; set; }
}
