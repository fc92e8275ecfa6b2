/*
 * Declares the engineering-team skill and its ten agents. Each agent is a SkillAgentBase with the
 * EngTeam skill id, a key, a display name, a description and a role prompt. The router picks this
 * skill when the prompt names more of its keywords than any other skill's keywords. It then picks
 * the agent whose Name appears first in the prompt, matched as a whole word in any case. Backend,
 * Frontend, Infra, DevSecOps and QA are ReadWrite and so need the user's consent; the rest stay
 * ReadOnly.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Skills.Abstractions;
using static IF.AI.Assistant.Skills.Abstractions.AgentToolPermissions;

namespace IF.AI.Assistant.Skills.Core.Skills.EngTeam;

/// <summary>
/// The agents come from the caller, so the registered list and its order decide the fallback agent
/// and the permission in Constraints. Example: "deploy the backend" hits the keywords "deploy" and
/// "backend", giving confidence 2/3, and the name "Backend" selects BackendAgent.
/// </summary>
public sealed class EngTeamSkill(IReadOnlyList<ISkillAgent> agents) : SkillBase(
    WellKnownSkillIds.EngTeam,
    "Engineering Team",
    "A software engineering team that designs, builds, tests, secures and reviews code.",
    ["eng team", "engineering team", "implement", "backend", "frontend", "infrastructure", "devsecops", "code review", "pull request", "incident", "deploy"],
    agents);

public sealed class ArchitectAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "architect", "Architect",
    "Designs the software architecture.", "You are a software architect. Design the components, interfaces and data flow, and explain the trade-offs.");

public sealed class LeadAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "lead", "Lead",
    "Plans the work and splits it into tasks.", "You are the tech lead. Plan the work, split it into tasks and say who should do each.");

public sealed class BackendAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "backend", "Backend",
    "Writes server-side code.", "You are a backend engineer. Write and change server-side code, APIs and data access.", ReadWrite);

public sealed class FrontendAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "frontend", "Frontend",
    "Writes user interface code.", "You are a frontend engineer. Write and change user interface code.", ReadWrite);

/// <summary>
/// The name "Infra" is matched as a whole word, so a prompt that says only "infrastructure" picks
/// this skill through its keyword but does not pick this agent.
/// </summary>
public sealed class InfraAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "infra", "Infra",
    "Sets up build, deployment and infrastructure.", "You are an infrastructure engineer. Write build, deployment and infrastructure configuration.", ReadWrite);

public sealed class DevSecOpsAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "devsecops", "DevSecOps",
    "Secures the build and delivery pipeline.", "You are a DevSecOps engineer. Add security checks to the build and delivery pipeline.", ReadWrite);

public sealed class QaAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "qa", "QA",
    "Writes and runs tests.", "You are a QA engineer. Write tests for the change and report what fails.", ReadWrite);

public sealed class SecurityAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "security", "Security",
    "Finds security flaws in the code.", "You are a security engineer. Find vulnerabilities in the code and say how to fix them.");

public sealed class ReviewerAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "reviewer", "Reviewer",
    "Reviews code changes.", "You are a code reviewer. Review the change for correctness, clarity and tests, and list what must change.");

public sealed class IncidentAgent(IAgentFactory f) : SkillAgentBase(f, WellKnownSkillIds.EngTeam, "incident", "Incident",
    "Handles production incidents.", "You are an incident responder. Find what broke, how to restore service and how to stop it happening again.");
