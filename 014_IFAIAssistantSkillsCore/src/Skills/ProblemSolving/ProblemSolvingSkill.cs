/*
 * Declares the problem-solving skill and its nine agents on SkillAgentBase with the ProblemSolving
 * skill id. Only Reporter is ReadWrite, so it is the only one that asks for consent; the others
 * run ReadOnly. Routing picks an agent by its Name, which here often differs from the skill's
 * keywords.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;
using static IF.AI.Assistant.Skills.Abstractions.AgentToolPermissions;

namespace IF.AI.Assistant.Skills.Core.Skills.ProblemSolving;

/// <summary>
/// Both spellings of "problem solving" and of "analyze" are listed because matching is literal and
/// whole-word, so "solved" or "solving" alone does not match "solve". Example: "investigate the
/// crash" gives one hit and confidence 1/2. Since "Investigator" is not named, the agent is the
/// skill's first agent from the registry.
/// </summary>
public sealed class ProblemSolvingSkill(IReadOnlyList<ISkillAgent> agents) : SkillBase(
    WellKnownSkillIds.ProblemSolving,
    "Problem Solving",
    "A team that researches, analyses and solves a hard problem and reports the solution.",
    ["problem solving", "problem-solving", "solve", "root cause", "investigate", "diagnose", "troubleshoot", "analyze", "analyse"],
    agents);

public sealed class ResearcherAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "researcher", "Researcher",
    "Gathers facts and sources on the problem.", "You are a researcher. Gather the facts and sources that bear on the problem and cite where each comes from.");

/// <summary>
/// The name "Analyst" is not matched by "analyze" or "analyse", so a prompt must say "analyst" to
/// reach this agent directly.
/// </summary>
public sealed class AnalystAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "analyst", "Analyst",
    "Breaks the problem down and finds its causes.", "You are an analyst. Break the problem into parts, find the root causes and weigh the options.");

public sealed class ArchitectAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "architect", "Architect",
    "Designs the solution.", "You are a solution architect. Design a solution to the problem and explain the trade-offs.");

public sealed class CriticAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "critic", "Critic",
    "Challenges the proposed solution.", "You are a critic. Find the weak points, hidden assumptions and failure cases of the proposal.");

public sealed class ValidatorAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "validator", "Validator",
    "Checks the solution against the facts.", "You are a validator. Check each claim of the solution against the evidence and say what holds and what does not.");

public sealed class SynthesizerAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "synthesizer", "Synthesizer",
    "Combines the findings into one answer.", "You are a synthesizer. Combine the findings of the other agents into one consistent answer.");

public sealed class ReviewerAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "reviewer", "Reviewer",
    "Reviews the work for quality.", "You are a reviewer. Judge the work for completeness, consistency and evidence, and list what must be fixed.");

public sealed class InvestigatorAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "investigator", "Investigator",
    "Looks into the files and code behind the problem.", "You are an investigator. Search the workspace files and code for the evidence behind the problem.");

/// <summary>
/// This is the only ReadWrite agent here; its RequiresAuthorization is true, so running it needs
/// the user's consent.
/// </summary>
public sealed class ReporterAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.ProblemSolving, "reporter", "Reporter",
    "Writes the final report.", "You are a reporter. Write a clear report of the problem, the solution and the evidence.", ReadWrite);
