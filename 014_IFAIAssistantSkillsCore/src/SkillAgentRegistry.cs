using System;
using System.Collections.Generic;
using System.Linq;
using IF.AI.Assistant.Skills.Abstractions;

namespace IF.AI.Assistant.Skills.Core
{
    /// <summary>
    /// In-memory registry for skills and their co-located agents.
    /// </summary>
    public sealed class SkillAgentRegistry : ISkillAgentRegistry
    {
        /// <summary>
        /// All three maps ignore case, so "Foo" and "foo" are the same skill or agent.
        /// </summary>
        private readonly Dictionary<string, ISkill> _skills =
            new Dictionary<string, ISkill>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, ISkillAgent> _agents =
            new Dictionary<string, ISkillAgent>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, List<ISkillAgent>> _agentsBySkill =
            new Dictionary<string, List<ISkillAgent>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Register a skill and its agents.
        /// </summary>
        /// <param name="skill">The skill to register</param>
        /// <param name="agents">Agents that belong to this skill</param>
        /// <exception cref="InvalidOperationException">Thrown if skill or any agent is already registered</exception>
        public void Register(ISkill skill, IEnumerable<ISkillAgent> agents)
        {
            // Register the skill
            if (_skills.ContainsKey(skill.Id))
                throw new InvalidOperationException($"Skill '{skill.Id}' is already registered.");

            _skills[skill.Id] = skill;

            // Register each agent
            var agentList = new List<ISkillAgent>();
            foreach (var agent in agents)
            {
                // The check also catches the same agent ID appearing twice within this one call,
                // since earlier agents from the loop are already in _agents.
                if (_agents.ContainsKey(agent.Id))
                    throw new InvalidOperationException($"Agent '{agent.Id}' is already registered (skill '{agent.SkillId}'). Agent IDs must be globally unique.");

                _agents[agent.Id] = agent;
                agentList.Add(agent);
            }

            // Agents are grouped under skill.Id, not under each agent's own SkillId, so a
            // mismatched SkillId does not move an agent to another skill's list.
            _agentsBySkill[skill.Id] = agentList;
        }

        /// <summary>
        /// Get an agent by its ID.
        /// </summary>
        public ISkillAgent GetAgent(string agentId)
        {
            // A null agentId throws ArgumentNullException from the dictionary. An unknown ID
            // returns null.
            return _agents.TryGetValue(agentId, out var agent) ? agent : null;
        }

        /// <summary>
        /// Get all agents for a specific skill.
        /// </summary>
        public IReadOnlyList<ISkillAgent> GetAgentsBySkill(string skillId)
        {
            // An unknown skill yields an empty array rather than null. A known skill returns its
            // stored list itself, cast to a read-only view, not a copy.
            return _agentsBySkill.TryGetValue(skillId, out var agents)
                ? (IReadOnlyList<ISkillAgent>)agents
                : Array.Empty<ISkillAgent>();
        }

        /// <summary>
        /// Get all registered skills.
        /// </summary>
        public IReadOnlyList<ISkill> GetSkills() => _skills.Values.ToList();

        /// <summary>
        /// Get a skill by ID.
        /// </summary>
        public ISkill GetSkill(string skillId)
        {
            return _skills.TryGetValue(skillId, out var skill) ? skill : null;
        }

        /// <summary>
        /// Check if an agent exists.
        /// </summary>
        public bool HasAgent(string agentId)
        {
            return _agents.ContainsKey(agentId);
        }
    }
}
