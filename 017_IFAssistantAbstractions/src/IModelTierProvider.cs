using IF.Assistant.Abstractions.Models;

namespace IF.Assistant.Abstractions;

/// <summary>
/// Provides energy state and model tier information for the current call stack.
/// </summary>
public interface IModelTierProvider
{
    /// <summary>
    /// Raised when the energy state changes.
    /// </summary>
    event EventHandler<EnergyState>? EnergyStateChanged;

    /// <summary>
    /// Current energy state, or null if unknown.
    /// </summary>
    EnergyState? CurrentEnergyState { get; }

    /// <summary>
    /// Current request's service tier, or null if unknown.
    /// </summary>
    ServiceTier? CurrentServiceTier { get; }

    /// <summary>
    /// Whether the current request is tagged as rested-tier.
    /// </summary>
    bool? IsRested { get; }
}
