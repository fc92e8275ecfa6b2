/*
 * Each AddSkill call queues a skill factory, and on first resolve one registry is built from all
 * of them. A router and an executor that runs the decision's agent are registered alongside.
 */
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace IF.AI.Assistant.Skills.Core;

/// <summary>
/// Registers skills with their agents in one <see cref="SkillAgentRegistry"/>, and the router and
/// executor that send a prompt to a skill's agent.
/// </summary>
public static class SkillsFeature
{
    private sealed record SkillRegistration(Func<IServiceProvider, (ISkill Skill, IReadOnlyList<ISkillAgent> Agents)> Factory);

    public static IServiceCollection AddSkill(
        this IServiceCollection services,
        Func<IServiceProvider, (ISkill Skill, IReadOnlyList<ISkillAgent> Agents)> factory)
    {
        // Each call adds one registration; the TryAdd calls below keep the registry, router and
        // executor registered once, however many skills are added.
        services.AddSingleton(new SkillRegistration(factory));
        services.TryAddSingleton<ISkillAgentRegistry>(sp =>
        {
            var registry = new SkillAgentRegistry();
            // The factories run once, when the registry singleton is first resolved, in
            // registration order.
            foreach (var registration in sp.GetServices<SkillRegistration>())
            {
                var (skill, agents) = registration.Factory(sp);
                registry.Register(skill, agents);
            }
            return registry;
        });
        services.TryAddSingleton<ISkillRouter, SkillRouter>();
        services.TryAddSingleton<SkillExecutorFunc>(sp =>
        {
            var registry = sp.GetRequiredService<ISkillAgentRegistry>();
            // An empty decision from the router has a null AgentId, so it yields a failure result
            // instead of throwing.
            return (decision, cancellationToken) => decision.AgentId is not null && registry.GetAgent(decision.AgentId) is { } agent
                ? agent.ExecuteAsync(decision.Brief, cancellationToken)
                : Task.FromResult(SkillAgentResult.Failure($"No agent '{decision.AgentId}' in skill '{decision.SkillId}'."));
        });
        return services;
    }
}
