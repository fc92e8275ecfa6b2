namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Resolves an <see cref="OperationTier"/> to a concrete
/// <see cref="IAssistantBackend"/> when one is configured. The host injects
/// this into the Gestalt; the Gestalt picks the tier per-operation
/// (cheapest fitting for the work).
///
/// Implementations track which tiers are populated and fall back to the
/// next-highest available tier when the requested one is missing — see
/// <c>ModelLadder</c> in the SemanticKernel adapter.
/// </summary>
public interface IModelLadder
{
	/// <summary>
	/// Backend for the requested tier, falling back to the next-highest
	/// available lower tier when the requested one is not configured.
	/// </summary>
	/// <param name="requestedTier">The tier the caller wants.</param>
	/// <returns>The highest available backend at or below the requested tier.</returns>
	/// <exception cref="InvalidOperationException">No tier in the ladder is configured.</exception>
	IAssistantBackend GetBackend(OperationTier requestedTier);

	/// <summary>
	/// Try-pattern resolve. Returns false (without throwing) when no tier at
	/// or below the requested one is configured. Useful for consumers like
	/// <c>IModelLadderLanguageBackend</c> that need to degrade gracefully.
	/// </summary>
	/// <param name="requestedTier">The tier the caller wants.</param>
	/// <param name="backend">Resolved backend, or null when none available.</param>
	/// <param name="resolvedTier">The tier actually used (may be lower than requested); meaningful only when the method returns true.</param>
	bool TryGetBackend(OperationTier requestedTier, out IAssistantBackend? backend, out OperationTier resolvedTier);

	/// <summary>
	/// True when the requested tier is explicitly configured (not via fallback).
	/// </summary>
	bool IsTierAvailable(OperationTier tier);

	/// <summary>
	/// True when at least one tier resolved to a real backend. False when
	/// every slot fell through to the fail-closed stub — used by the splash
	/// banner to print "(no model configured)" instead of a stale name.
	/// </summary>
	bool IsAvailable { get; }

	/// <summary>
	/// Highest tier currently resolved to a real backend. Null when none
	/// are configured. Useful for splash banner: the model name shown is
	/// the one that would actually be used for the most general operation.
	/// </summary>
	OperationTier? HighestAvailableTier { get; }

	/// <summary>
	/// Returns the backend that would actually serve a ProcessImageAsync
	/// call at the requested tier, resolved through the downward
	/// fallback chain (cheap-model delegation).
	///
	/// The two chains fail independently: a medium slot that doesn't
	/// support vision still resolves for text routing, but
	/// <c>ProcessImageAsync</c> consults a parallel
	/// vision-only chain so the placement gate, the
	/// leading-vision-anchor rule, and the static image prompt all check
	/// against (and target) the actually-substitutable backend.
	///
	/// Returns false when no slot at or below the requested tier is
	/// both resolvable and vision-capable; in that case callers should
	/// clear their substitution state and disable any UI hint that
	/// depends on it.
	/// </summary>
	bool TryGetVisionBackend(OperationTier requestedTier, out IAssistantBackend? backend, out OperationTier resolvedTier);
}
