/*
 * Registers an engineering team skill through a factory that takes the agent factory from the
 * service provider, builds ten specialist agents with it, and gives the same agent array both to
 * the skill and back to the registration.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Skills.Core.Skills.EngTeam
{
    /// <summary>
    /// Feature module for engineering team skill
    /// </summary>
    public static class EngTeamFeature
    {
        /// <summary>
        /// Adds the engineering team skill to the service collection
        /// </summary>
        /// <param name="services">Service collection</param>
        /// <returns>Service collection for chaining</returns>
        public static IServiceCollection AddEngTeamSkill(this IServiceCollection services)
        {
            services.AddSkill(sp =>
            {
                // GetRequiredService throws if no IAgentFactory is registered, so that service
                // must be available when this factory runs.
                var agentFactory = sp.GetRequiredService<IAgentFactory>();

                var agents = new ISkillAgent[]
                {
                    new ArchitectAgent(agentFactory),
                    new LeadAgent(agentFactory),
                    new BackendAgent(agentFactory),
                    new FrontendAgent(agentFactory),
                    new InfraAgent(agentFactory),
                    new DevSecOpsAgent(agentFactory),
                    new QaAgent(agentFactory),
                    new SecurityAgent(agentFactory),
                    new ReviewerAgent(agentFactory),
                    new IncidentAgent(agentFactory)
                };

                // Both tuple elements point to one array instance, so the skill and the registered
                // agent list hold the same agents.
                return (
                    Skill: new EngTeamSkill(agents),
                    Agents: agents
                );
            });

            return services;
        }
    }
}
