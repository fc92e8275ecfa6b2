namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// Per-run context for the autonomous loop. The round-zero decomposition pass
/// runs only when <see cref="WantsPlan"/> is set by the caller.
/// <see cref="Default"/> is the safe setting: no extra pass.
/// </summary>
public sealed record AutonomousPlanningContext(bool WantsPlan)
{
    /// <summary>Singleton default — no round-zero plan, no extra pass.</summary>
    public static AutonomousPlanningContext Default { get; } = new(false);
}
