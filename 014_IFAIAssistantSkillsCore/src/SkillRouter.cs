using System.Text.RegularExpressions;
using IF.AI.Assistant.Skills.Abstractions;

namespace IF.AI.Assistant.Skills.Core;

/// <summary>
/// Routes a prompt to the registered skill whose activation keywords it names most often (ties go
/// to a preferred skill), and within it to the agent the prompt names first, else the skill's first agent.
/// A prompt naming no keyword gets an empty SkillId and no agent, so the backend answers it.
/// </summary>
public sealed class SkillRouter(ISkillAgentRegistry registry) : ISkillRouter, IIntentClassifier
{
    public async Task<SkillRoutingDecision> RouteAsync(
        string prompt, SkillRoutingContext? context = null, CancellationToken cancellationToken = default)
    {
        var skills = registry.GetSkills();
        var preferred = (context ?? SkillRoutingContext.None).PreferredSkillIds;
        var intent = await ClassifyAsync(prompt, skills.OrderBy(s => preferred.Contains(s.Id) ? 0 : 1).ToList(), cancellationToken).ConfigureAwait(false);
        return new SkillRoutingDecision
        {
            SkillId = intent.SkillId,
            AgentId = intent.AgentId,
            Brief = new AgentBrief { Task = prompt },
            Confidence = intent.Confidence,
        };
    }

    public Task<IntentClassification> ClassifyAsync(
        string prompt, IReadOnlyList<ISkill> availableSkills, CancellationToken cancellationToken = default)
    {
        var best = availableSkills
            .Select(s => (Skill: s, Hits: s.ActivationKeywords.Where(k => Find(prompt, k) >= 0).ToList()))
            .Where(m => m.Hits.Count > 0)
            .OrderByDescending(m => m.Hits.Count)
            .FirstOrDefault();
        if (best.Skill is null)
        {
            return Task.FromResult(new IntentClassification { SkillId = string.Empty, Confidence = 0, Rationale = "No skill keyword in the prompt." });
        }

        var agents = registry.GetAgentsBySkill(best.Skill.Id);
        var agent = agents.Where(a => Find(prompt, a.Name) >= 0).MinBy(a => Find(prompt, a.Name)) ?? agents.FirstOrDefault();
        return Task.FromResult(new IntentClassification
        {
            SkillId = best.Skill.Id,
            AgentId = agent?.Id,
            Confidence = best.Hits.Count / (best.Hits.Count + 1.0),
            Rationale = $"Keywords: {string.Join(", ", best.Hits)}",
        });
    }

    /// <summary>Where the prompt names the word as a whole word, or -1.</summary>
    private static int Find(string prompt, string word) =>
        Regex.Match(prompt, $@"\b{Regex.Escape(word)}\b", RegexOptions.IgnoreCase) is { Success: true } m ? m.Index : -1;
}
