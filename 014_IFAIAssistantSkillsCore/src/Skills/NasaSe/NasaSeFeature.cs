using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Skills.Core.Skills.NasaSe
{
    /// <summary>
    /// Feature module for NASA Systems Engineering team skill
    /// Registers the NASA SE team with all 10 specialist agents
    /// </summary>
    public static class NasaSeFeature
    {
        /// <summary>
        /// Adds the NASA Systems Engineering team skill to the service collection
        /// Registers all 10 specialist agents and the team skill command
        /// </summary>
        /// <param name="services">Service collection</param>
        /// <returns>Service collection for chaining</returns>
        public static IServiceCollection AddNasaSeSkill(this IServiceCollection services)
        {
            // Register the skill using the extension method's factory overload
            services.AddSkill(sp =>
            {
                // Resolved inside the factory lambda, so the agent factory is looked up only when
                // the skill itself is built, not at registration time.
                var agentFactory = sp.GetRequiredService<IAgentFactory>();

                // Register all 10 specialist agents for NASA SE process
                var agents = new ISkillAgent[]
                {
                    new RequirementsAgent(agentFactory),
                    new ArchitectureAgent(agentFactory),
                    new VerificationAgent(agentFactory),
                    new IntegrationAgent(agentFactory),
                    new RiskAgent(agentFactory),
                    new ConfigurationAgent(agentFactory),
                    new ReviewerAgent(agentFactory),
                    new ExplorerAgent(agentFactory),
                    new QaAgent(agentFactory),
                    new ReporterAgent(agentFactory)
                };

                // Return skill + agents
                return (
                    Skill: new NasaSeSkill(agents),
                    Agents: agents
                );
            });

            // The skill and its agents are created lazily by AddSkill; calling this method only
            // queues the factory, so registration order against IAgentFactory does not matter.
            return services;
        }
    }
}
