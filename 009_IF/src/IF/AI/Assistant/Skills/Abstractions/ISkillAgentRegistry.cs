/*
 * Looks up executable agents and skills by id; single lookups are nullable, so callers must handle
 * an unknown id.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public interface ISkillAgentRegistry
{
    ISkillAgent? GetAgent(string agentId);

    IReadOnlyList<ISkillAgent> GetAgentsBySkill(string skillId);

    IReadOnlyList<ISkill> GetSkills();

    ISkill? GetSkill(string skillId);

    bool HasAgent(string agentId);
}
