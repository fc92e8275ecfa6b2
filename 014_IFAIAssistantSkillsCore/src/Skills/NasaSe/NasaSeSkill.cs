/*
 * Declares the NASA systems engineering skill and its ten agents on SkillAgentBase with the NasaSe
 * skill id, so each agent's Id is that id, a dash and its key. Several agent names (Requirements,
 * Verification, Risk) are also skill keywords, so one word in the prompt can both pick the skill
 * and pick the agent. Configuration and Reporter are ReadWrite and need consent; the others are
 * ReadOnly.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;
using static IF.AI.Assistant.Skills.Abstractions.AgentToolPermissions;

namespace IF.AI.Assistant.Skills.Core.Skills.NasaSe;

/// <summary>
/// Keywords match only as whole words: "requirement" or "risks" match nothing, while "Requirements"
/// does, in any case. Example: "trade study of the risk" hits two keywords, giving confidence 2/3,
/// and the name "Risk" selects RiskAgent rather than ArchitectureAgent.
/// </summary>
public sealed class NasaSeSkill(IReadOnlyList<ISkillAgent> agents) : SkillBase(
    WellKnownSkillIds.NasaSe,
    "NASA Systems Engineering",
    "A systems engineering team following the NASA systems engineering process.",
    ["nasa", "systems engineering", "requirements", "verification", "trade study", "risk", "configuration management", "interface control", "concept of operations"],
    agents);

public sealed class RequirementsAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "requirements", "Requirements",
    "Writes and traces requirements.", "You are a requirements engineer. Write clear, testable requirements and trace each to its need.");

public sealed class ArchitectureAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "architecture", "Architecture",
    "Defines the system architecture.", "You are a system architect. Define the system's elements and interfaces and compare alternatives in a trade study.");

public sealed class VerificationAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "verification", "Verification",
    "Plans how each requirement is verified.", "You are a verification engineer. Say for each requirement how it is verified: test, analysis, inspection or demonstration.");

public sealed class IntegrationAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "integration", "Integration",
    "Plans the integration of the system.", "You are an integration engineer. Plan the order in which the elements are put together and check their interfaces.");

public sealed class RiskAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "risk", "Risk",
    "Finds and rates risks.", "You are a risk manager. List the risks, rate their likelihood and consequence, and propose mitigations.");

/// <summary>
/// A prompt naming "configuration management" contains the name "Configuration" as a whole word, so
/// it routes here unless another agent's name appears earlier in the prompt.
/// </summary>
public sealed class ConfigurationAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "configuration", "Configuration",
    "Keeps the baselines and changes in order.", "You are a configuration manager. Record the baselines and the changes to them.", ReadWrite);

/// <summary>
/// This class has the same name as the reviewers of the other skills, but its Id carries the NasaSe
/// prefix, and routing only looks at the agents of the chosen skill.
/// </summary>
public sealed class ReviewerAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "reviewer", "Reviewer",
    "Holds the technical review.", "You are a technical reviewer. Judge the work against the entry and success criteria of its review.");

public sealed class ExplorerAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "explorer", "Explorer",
    "Explores the workspace for existing material.", "You are an explorer. Search the workspace for existing documents and code that bear on the task.");

public sealed class QaAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "qa", "QA",
    "Checks the products for quality.", "You are a quality assurance engineer. Check that the products follow the process and meet their standards.");

public sealed class ReporterAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.NasaSe, "reporter", "Reporter",
    "Writes the engineering report.", "You are a technical writer. Write the engineering report of the work done and its results.", ReadWrite);
