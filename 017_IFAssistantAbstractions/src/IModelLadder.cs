using IF.Assistant.Abstractions.Models;

namespace IF.Assistant.Abstractions;

/// <summary>
/// Abstraction for tier-aware backend selection. Callers ask for the best
/// backend for an operation tier; the ladder cascades down when needed.
/// </summary>
public interface IModelLadder
{
    /// <summary>
    /// Get a backend for the requested tier, cascading down if the requested
    /// tier is unavailable.
    /// Returns null if nothing in the ladder can serve the request.
    /// </summary>
    IAssistantBackend? GetBackend(OperationTier requestedTier);

    /// <summary>
    /// Preferred API — caller learns which tier was actually used.
    /// Cascade-down may land on a lower tier than requested.
    /// </summary>
    bool TryGetBackend(
        OperationTier requestedTier,
        out IAssistantBackend? backend,
        out OperationTier resolvedTier);

    /// <summary>
    /// Check whether a specific tier is available right now.
    /// </summary>
    bool IsTierAvailable(OperationTier tier);

    /// <summary>
    /// True if we have AT LEAST one backend we could serve with.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Best tier the ladder can currently serve.
    /// Null if nothing is available.
    /// </summary>
    OperationTier? HighestAvailableTier { get; }

    /// <summary>
    /// Vision backend accessor. Cascades down the ladder like TryGetBackend
    /// and returns the resolved tier so the caller can see which tier was used.
    /// </summary>
    bool TryGetVisionBackend(
        OperationTier requestedTier,
        out IAssistantBackend? backend,
        out OperationTier resolvedTier);
}
