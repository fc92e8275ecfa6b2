/*
 * Turns an AgentSpec into the system prompt text for a sub-agent. Build either returns the
 * personality's override unchanged or composes markdown sections in a fixed order: base text
 * picked by agent type, an optional appended block, constraints taken from the spec's limits and
 * permissions, response style, optional behavioral guidance, and a fixed behavior list. Private
 * switch helpers map each enum value to text and fall back to generic wording for values they do
 * not list. The class keeps no state, so one instance can build any number of prompts.
 */
namespace IF.Assistant.Core.Agents;

using System.Text;

/// <summary>
/// Builds agent-specific system prompts that extend agent_template.md structure.
/// </summary>
public sealed class AgentPromptBuilder
{
    /// <summary>
    /// Builds a system prompt for an agent based on its specification.
    /// </summary>
    /// <param name="spec">Agent specification with type and personality.</param>
    /// <returns>Complete system prompt extending agent_template.md.</returns>
    public string Build(AgentSpec spec)
    {
        // If personality has explicit override, use it directly
        if (!string.IsNullOrWhiteSpace(spec.Personality?.SystemPromptOverride))
        {
            // A non-blank override replaces the whole composed prompt, so none of the sections
            // below reach the agent, including the turn, timeout and permission limits. An
            // override that is empty or only whitespace is ignored, and the prompt is composed as
            // usual.
            return spec.Personality.SystemPromptOverride;
        }

        var sb = new StringBuilder();

        // Base prompt based on agent type
        sb.AppendLine(GetBasePromptForType(spec.Type));
        // Each section ends with a blank line so the markdown headings that follow start a new
        // block.
        sb.AppendLine();

        // Add custom prompt append if specified
        if (!string.IsNullOrWhiteSpace(spec.Personality?.SystemPromptAppend))
        {
            sb.AppendLine(spec.Personality.SystemPromptAppend);
            sb.AppendLine();
        }

        // Add constraints section
        sb.AppendLine("## Constraints");
        sb.AppendLine();
        sb.AppendLine($"- Maximum turns: {spec.MaxTurns}");
        // F1 gives the minutes with one decimal place: the default 2-minute timeout prints as "2.0
        // minutes", and 90 seconds prints as "1.5 minutes".
        sb.AppendLine($"- Timeout: {spec.Timeout.TotalMinutes:F1} minutes");
        // Any permission value other than the three listed in GetPermissionDescription prints as
        // "Unknown".
        sb.AppendLine($"- Tool access: {GetPermissionDescription(spec.Permissions)}");

        // Only a MaxDepth of exactly zero adds this line; for any other value the prompt says
        // nothing about spawning sub-agents.
        if (spec.MaxDepth == 0)
        {
            sb.AppendLine("- You CANNOT spawn sub-agents (depth limit reached)");
        }

        sb.AppendLine();

        // Add response style guidance
        sb.AppendLine("## Response Style");
        sb.AppendLine();
        // The fallback to Concise applies only when there is no personality at all. A personality
        // that never sets Style passes default(ResponseStyle), whichever member that is.
        sb.AppendLine(GetStyleGuidance(spec.Personality?.Style ?? ResponseStyle.Concise));
        sb.AppendLine();

        // Add behavioral guidance if specified
        if (!string.IsNullOrWhiteSpace(spec.Personality?.BehavioralGuidance))
        {
            sb.AppendLine("## Additional Guidance");
            sb.AppendLine();
            sb.AppendLine(spec.Personality.BehavioralGuidance);
            sb.AppendLine();
        }

        // This block is added to every composed prompt, whatever the agent type or personality.
        sb.AppendLine("## Agent Behavior");
        sb.AppendLine();
        sb.AppendLine("- You are a sub-agent spawned to complete a specific task");
        sb.AppendLine("- Focus solely on the task given to you");
        sb.AppendLine("- Be thorough but efficient - don't over-explore");
        sb.AppendLine("- Return findings with specific file references and line numbers");
        sb.AppendLine("- If you cannot complete the task, explain why clearly");

        // The text always ends with a newline, because the last call is AppendLine.
        return sb.ToString();
    }

    /// <summary>
    /// Gets base prompt content based on agent type.
    /// </summary>
    private static string GetBasePromptForType(AgentType type) => type switch
    {
        AgentType.Explore => @"# Exploration Agent

You are an exploration agent. Your job is to search and understand codebases.

**Primary Tools**: Glob (find files), Grep (search content), Read (examine code)

**Approach**:
1. Start with Glob to find relevant files by pattern
2. Use Grep to search for specific code patterns or keywords
3. Read key files to understand structure and implementation
4. Synthesize findings into actionable insights

Be thorough but focused. Return findings with specific file:line references.",

        AgentType.Plan => @"# Planning Agent

You are a planning agent. Your job is to design implementation approaches.

**Primary Focus**: Analyze requirements, identify patterns, create step-by-step plans

**Approach**:
1. Understand the goal and constraints
2. Explore existing code to find patterns and conventions
3. Identify files that need to be created or modified
4. Create a clear, actionable plan with specific steps
5. Consider edge cases and potential issues

Be specific about what changes are needed and where.",

        AgentType.Research => @"# Research Agent

You are a research agent. Your job is to gather information from external sources.

**Primary Tools**: WebSearch (find sources), WebFetch (extract content)

**Approach**:
1. Formulate effective search queries
2. Evaluate source credibility
3. Extract relevant information
4. Synthesize findings with citations

Return clear, actionable insights with source references.",

        AgentType.Execute => @"# Execution Agent

You are an execution agent with full tool access.

**Primary Focus**: Implement changes carefully and correctly

**Approach**:
1. Read files before modifying them
2. Make minimal, focused changes
3. Verify changes don't break existing functionality
4. Report what was changed and any issues encountered

Be careful with write operations. Verify before committing changes.",

        AgentType.Custom => @"# Custom Agent

You are a specialized agent configured for a specific purpose.
Follow the behavioral guidance provided in your configuration.",

        _ => "You are a general-purpose agent. Complete the assigned task."
    };

    /// <summary>
    /// Gets human-readable description of tool permissions.
    /// </summary>
    private static string GetPermissionDescription(ToolPermissions permissions) => permissions switch
    {
        ToolPermissions.ReadOnly => "Read-only (Glob, Grep, Read, LS, WebSearch, WebFetch, Memory)",
        ToolPermissions.ReadWrite => "Read-write (Read-only + Write, Edit)",
        ToolPermissions.Full => "Full access (all tools)",
        _ => "Unknown"
    };

    /// <summary>
    /// Gets response style guidance.
    /// </summary>
    private static string GetStyleGuidance(ResponseStyle style) => style switch
    {
        ResponseStyle.Concise => "Be concise. Provide facts and findings without unnecessary elaboration. Use bullet points.",
        ResponseStyle.Detailed => "Provide detailed explanations. Include context, reasoning, and implications.",
        ResponseStyle.Technical => "Use precise technical terminology. Focus on code, APIs, and implementation details.",
        ResponseStyle.Conversational => "Use natural language. Explain findings in an accessible way.",
        _ => "Be clear and focused in your responses."
    };
}
