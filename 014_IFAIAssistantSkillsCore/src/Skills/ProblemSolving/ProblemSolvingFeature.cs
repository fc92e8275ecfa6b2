/*
 * Registers the problem-solving skill through a delegate that resolves an agent factory from the
 * service provider and builds nine agents that all share that factory.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Skills.Core.Skills.ProblemSolving;

public static class ProblemSolvingFeature
{
    public static IServiceCollection AddProblemSolvingSkill(this IServiceCollection services)
    {
        SkillsFeature.AddSkill(services, sp =>
        {
            // GetRequiredService throws if no IAgentFactory is registered in the same container.
            var agentFactory = sp.GetRequiredService<IAgentFactory>();

            ISkillAgent[] agents =
            [
                new ResearcherAgent(agentFactory),
                new AnalystAgent(agentFactory),
                new ArchitectAgent(agentFactory),
                new CriticAgent(agentFactory),
                new ValidatorAgent(agentFactory),
                new SynthesizerAgent(agentFactory),
                new ReviewerAgent(agentFactory),
                new InvestigatorAgent(agentFactory),
                new ReporterAgent(agentFactory)
            ];

            // The skill and the returned tuple hold the same array instance, so they share one set
            // of agents.
            return (new ProblemSolvingSkill(agents), agents);
        });

        return services;
    }
}
