using System;
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core.Agents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// Resolves an <see cref="AutonomousAgent"/> from DI's shared services, taking the
/// per-agent specific values (<see cref="AgentSpec"/>, goal, tools, approver identity)
/// as arguments.
/// </summary>
public sealed class AutonomousAgentFactory
{
    private readonly IServiceProvider _services;

    /// <summary>
    /// Creates the factory.
    /// </summary>
    public AutonomousAgentFactory(IServiceProvider services)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
    }

    /// <summary>
    /// Builds an <see cref="AutonomousAgent"/> with the given per-agent values — the
    /// same inputs the agent takes directly — resolved on top of DI's shared services.
    /// </summary>
    /// <param name="id">Stable agent identifier.</param>
    /// <param name="spec">The agent's spec.</param>
    /// <param name="goal">The task the agent is to accomplish.</param>
    /// <param name="tools">The tools available to the agent.</param>
    /// <param name="approverIdentity">
    /// The identity of the party gating this agent's privilege grants, if the caller can
    /// name it; <see langword="null"/> means unidentified.
    /// </param>
    /// <param name="options">The run options; <see langword="null"/> uses the registered default.</param>
    public AutonomousAgent Create(
        string id,
        AgentSpec spec,
        string goal,
        IReadOnlyList<ITool> tools,
        string? approverIdentity,
        AutonomousRunOptions? options = null)
    {
        // The planner is looked up at each Create call, not in the constructor, so the factory
        // itself resolves even before a planner is registered and the failure surfaces only when
        // an agent is built.
        var planner = _services.GetService(typeof(IAutonomousPlanner)) as IAutonomousPlanner
            ?? throw new InvalidOperationException(
                $"No {nameof(IAutonomousPlanner)} registered. Register a planner (e.g. "
                + $"{nameof(BackendBackedAutonomousPlanner)}) before resolving {nameof(AutonomousAgentFactory)}.");

        // Options, audit sink and planner are mandatory; the validator, logger, observer and hooks
        // use GetService and pass null when absent, so the agent receives null for each of them.
        return new AutonomousAgent(
            id,
            spec,
            goal,
            tools,
            planner,
            options ?? _services.GetRequiredService<AutonomousRunOptions>(),
            _services.GetRequiredService<IAuditSink>(),
            approverIdentity,
            _services.GetService(typeof(IAutonomousRunOptionsValidator)) as IAutonomousRunOptionsValidator,
            _services.GetService(typeof(ILogger<AutonomousAgent>)) as ILogger<AutonomousAgent>,
            _services.GetService(typeof(IAutonomousRunObserver)) as IAutonomousRunObserver,
            _services.GetService(typeof(IAutonomousStatusHook)) as IAutonomousStatusHook,
            _services.GetService(typeof(IAutonomousPlanHook)) as IAutonomousPlanHook);
    }
}
