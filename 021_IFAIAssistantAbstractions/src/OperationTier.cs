namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Cost/quality tiers a Gestalt can route an operation to.
///
/// The Gestalt is a Silicon Intelligence consumer: it decides which call
/// shape it needs (chat, classification, planning, code-gen) and the
/// runtime layer routes to whichever tier in the ladder is appropriate
/// for that operation. Higher tiers are more models-cost; lower tiers
/// run on shared, cheaper models or in-process services.
/// </summary>
public enum OperationTier
{
	/// <summary>
	/// Camelid tier — auto-configures on all platforms. Classification,
	/// intent routing, summarisation. Embedded LlamaSharp in-process when
	/// available, zero-network Ollama local otherwise. Free.
	/// </summary>
	Light,

	/// <summary>
	/// Llama tier — auto-configures on all platforms. Conversational chat,
	/// multi-step reasoning, orchestration. Embedded LlamaSharp or
	/// zero-network Ollama local. Free.
	/// </summary>
	Medium,

	/// <summary>
	/// Lion tier — OPERATOR-ONLY, never auto-provision. Quality code-gen,
	/// architecture, planning, sustained multi-turn reasoning. Requires an
	/// explicit cloud provider (Anthropic, OpenAI, Foundry) with an
	/// implied subscription. All routing falls through gracefully when
	/// this tier is unconfigured.
	/// </summary>
	Heavy,

	/// <summary>The agents' names for the ladder tiers, and the default chat tier.</summary>
	Fast = Light,
	Standard = Medium,
	Advanced = Heavy,
	Local = Medium,
}
