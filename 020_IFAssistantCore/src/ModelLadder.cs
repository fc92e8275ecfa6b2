/*
 * Holds up to three assistant backends, one per tier, and resolves a requested tier to the first
 * filled slot, trying Heavy, then Medium, then Light. Heavy and Medium are tried only when the
 * requested tier compares at or above them, so a request can fall back downward but not upward.
 * SetTier, UpdateAll and ClearAll replace slots at runtime. Every read and write after
 * construction goes through one lock, so readers see a consistent trio. The vision lookup uses the
 * same order but also skips backends whose SupportsVision returns false.
 */
using System;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Core;

/// <summary>
/// Manages a ladder of LLM backends for tiered model selection.
/// Provides intelligent fallback when requested tier is unavailable.
/// </summary>
public sealed class ModelLadder : IModelLadder
{
    /// <summary>
    /// A null slot means that tier is disabled, and any mix of null and filled slots is allowed.
    /// </summary>
    private IAssistantBackend? _heavyBackend;
    private IAssistantBackend? _mediumBackend;
    private IAssistantBackend? _lightBackend;
    private readonly object _lock = new();

    /// <summary>
    /// Creates a ModelLadder with optional initial backends.
    /// </summary>
    public ModelLadder(
        IAssistantBackend? heavyBackend = null,
        IAssistantBackend? mediumBackend = null,
        IAssistantBackend? lightBackend = null)
    {
        _heavyBackend = heavyBackend;
        _mediumBackend = mediumBackend;
        _lightBackend = lightBackend;
    }

    public void SetTier(OperationTier tier, IAssistantBackend backend)
    {
        lock (_lock)
        {
            switch (tier)
            {
                case OperationTier.Heavy:
                    _heavyBackend = backend;
                    break;
                case OperationTier.Medium:
                    _mediumBackend = backend;
                    break;
                case OperationTier.Light:
                    _lightBackend = backend;
                    break;
                default:
                    // A tier value outside the three named ones throws rather than being ignored.
                    throw new ArgumentOutOfRangeException(nameof(tier));
            }
        }
    }

    /// <summary>
    /// Replaces all three slots in one locked step, so no reader sees old and new backends mixed.
    /// </summary>
    public void UpdateAll(IAssistantBackend? heavyBackend, IAssistantBackend? mediumBackend, IAssistantBackend? lightBackend)
    {
        lock (_lock)
        {
            _heavyBackend = heavyBackend;
            _mediumBackend = mediumBackend;
            _lightBackend = lightBackend;
        }
    }

    public void ClearAll()
    {
        lock (_lock)
        {
            _heavyBackend = null;
            _mediumBackend = null;
            _lightBackend = null;
        }
    }

    public IAssistantBackend GetBackend(OperationTier requestedTier)
    {
        // This throws whenever no filled slot is reachable from the requested tier. For example, a
        // Light request with only Heavy set throws even though the ladder is not empty.
        if (TryGetBackend(requestedTier, out var backend, out _))
        {
            return backend!;
        }

        throw new InvalidOperationException(
            "No model tiers are currently available. " +
            "The assistant is unavailable - all tiers have been disabled by the client.");
    }

    public bool TryGetBackend(OperationTier requestedTier, out IAssistantBackend? backend, out OperationTier resolvedTier)
    {
        lock (_lock)
        {
            // Fallback order: Heavy → Medium → Light
            if (requestedTier >= OperationTier.Heavy && _heavyBackend != null)
            {
                backend = _heavyBackend;
                resolvedTier = OperationTier.Heavy;
                return true;
            }

            // For example, a Medium request with Heavy and Medium set skips Heavy on the tier test
            // and returns Medium. If Medium were null, it would drop to Light.
            if (requestedTier >= OperationTier.Medium && _mediumBackend != null)
            {
                backend = _mediumBackend;
                resolvedTier = OperationTier.Medium;
                return true;
            }

            // Light is the floor and is tried for every request, whatever tier was asked for.
            if (_lightBackend != null)
            {
                backend = _lightBackend;
                resolvedTier = OperationTier.Light;
                return true;
            }

            // The out values are assigned only because the language requires it; resolvedTier
            // carries no meaning when false is returned.
            backend = null;
            resolvedTier = OperationTier.Light;
            return false;
        }
    }

    public bool IsTierAvailable(OperationTier tier)
    {
        lock (_lock)
        {
            // Reports only the exact slot, without the fallback TryGetBackend applies; unknown
            // tier values report false.
            return tier switch
            {
                OperationTier.Heavy => _heavyBackend != null,
                OperationTier.Medium => _mediumBackend != null,
                OperationTier.Light => _lightBackend != null,
                _ => false
            };
        }
    }

    public bool IsAvailable
    {
        get
        {
            lock (_lock)
            {
                return _heavyBackend != null || _mediumBackend != null || _lightBackend != null;
            }
        }
    }

    public OperationTier? HighestAvailableTier
    {
        get
        {
            lock (_lock)
            {
                // Null only when every slot is empty; otherwise this is the strongest filled tier.
                if (_heavyBackend != null) return OperationTier.Heavy;
                if (_mediumBackend != null) return OperationTier.Medium;
                if (_lightBackend != null) return OperationTier.Light;
                return null;
            }
        }
    }

    public bool TryGetVisionBackend(OperationTier requestedTier, out IAssistantBackend? backend, out OperationTier resolvedTier)
    {
        lock (_lock)
        {
            // Tier-preferred selection with fallback: Heavy → Medium → Light. Each
            // tier is only considered "available" if its backend also reports
            // SupportsVision() == true — so a non-vision primary at Heavy falls
            // through to vision-capable backends at Medium / Light rather than
            // refusing the call outright. Returns false only when no tier in the
            // ladder is currently vision-capable.
            if (requestedTier >= OperationTier.Heavy && _heavyBackend != null && _heavyBackend.SupportsVision())
            {
                backend = _heavyBackend;
                resolvedTier = OperationTier.Heavy;
                return true;
            }

            // SupportsVision runs while _lock is held, so a slow implementation delays every other
            // ladder call until it returns.
            if (requestedTier >= OperationTier.Medium && _mediumBackend != null && _mediumBackend.SupportsVision())
            {
                backend = _mediumBackend;
                resolvedTier = OperationTier.Medium;
                return true;
            }

            if (_lightBackend != null && _lightBackend.SupportsVision())
            {
                backend = _lightBackend;
                resolvedTier = OperationTier.Light;
                return true;
            }

            backend = null;
            resolvedTier = OperationTier.Light;
            return false;
        }
    }
}
