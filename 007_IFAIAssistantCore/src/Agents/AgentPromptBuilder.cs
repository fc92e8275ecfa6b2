/*
 * Builds the system prompt for a sub-agent from its AgentSpec. Build either returns the
 * personality's override text as is, or assembles markdown sections in a fixed order: the type's
 * base prompt, an optional append, constraints, response style, optional guidance and the standard
 * sub-agent rules. Three static switch helpers turn the agent type, tool permissions and response
 * style into fixed text, and each has a fallback for values it does not list. No state is kept
 * between calls, so one builder can serve any number of specs.
 */
using System.Text;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Builds dynamic system prompts for agents based on their type and personality.
/// </summary>
public sealed class AgentPromptBuilder
{
    /// <summary>
    /// Build system prompt for an agent based on spec.
    /// </summary>
    /// <param name="spec">The agent spec.</param>
    /// <returns>The constructed system prompt.</returns>
    public string Build(AgentSpec spec)
    {
        // Permanent personality override wins over everything
        if (!string.IsNullOrWhiteSpace(spec.Personality?.SystemPromptOverride))
        {
            // The override is returned alone, so the constraints, style and behavior sections are
            // not added and the model is never told its turn, timeout or tool limits. An override
            // that is empty or only whitespace falls through to the assembled prompt.
            return spec.Personality!.SystemPromptOverride!;
        }

        var sb = new StringBuilder();

        // Agent type base prompt
        sb.AppendLine(GetBasePromptForType(spec.Type));
        // Each section ends with an empty line so that the next markdown heading starts its own
        // paragraph.
        sb.AppendLine();

        // Custom append if specified
        if (!string.IsNullOrWhiteSpace(spec.Personality?.SystemPromptAppend))
        {
            // The append sits directly after the base prompt and before Constraints, so it reads
            // as an extension of the type's role text rather than a separate section.
            sb.AppendLine(spec.Personality!.SystemPromptAppend);
            sb.AppendLine();
        }

        // Constraints
        sb.AppendLine("## Constraints");
        sb.AppendLine();
        sb.AppendLine($"- Maximum turns: {spec.MaxTurns}");
        // The timeout is shown in minutes with one decimal place: 90 seconds prints as "1.5
        // minutes" and 20 seconds as "0.3 minutes".
        sb.AppendLine($"- Timeout: {spec.Timeout.TotalMinutes:F1} minutes");
        sb.AppendLine($"- Tool access: {GetPermissionDescription(spec.Permissions)}");

        // Only a depth of exactly zero adds this line; a negative MaxDepth adds nothing. A spec
        // that never sets MaxDepth has 0 and therefore gets the line.
        if (spec.MaxDepth == 0)
        {
            sb.AppendLine("- You CANNOT spawn sub-agents (depth limit reached)");
        }
        sb.AppendLine();

        // Response style
        sb.AppendLine("## Response Style");
        sb.AppendLine();
        // A spec with no personality gets the Concise guidance.
        sb.AppendLine(GetStyleGuidance(spec.Personality?.Style ?? ResponseStyle.Concise));
        sb.AppendLine();

        // Behavioral guidance
        if (!string.IsNullOrWhiteSpace(spec.Personality?.BehavioralGuidance))
        {
            // This section is written only when BehavioralGuidance has visible text, so a spec
            // without guidance has no empty heading.
            sb.AppendLine("## Additional Guidance");
            sb.AppendLine();
            sb.AppendLine(spec.Personality!.BehavioralGuidance);
            sb.AppendLine();
        }

        // Standard agent behavior
        sb.AppendLine("## Agent Behavior");
        sb.AppendLine();
        // These five rules are added to every assembled prompt, whatever the agent type or
        // personality.
        sb.AppendLine("- You are a sub-agent spawned to complete a specific task");
        sb.AppendLine("- Focus solely on the task given to you");
        sb.AppendLine("- Be thorough but efficient - don't over-explore");
        sb.AppendLine("- Return findings with specific file references and line numbers");
        sb.AppendLine("- If you cannot complete the task, explain why clearly");

        // The result ends with a line break, because the last rule is written with AppendLine.
        return sb.ToString();
    }

    /// <summary>
    /// AgentType values not listed here get the one-line general-purpose prompt instead of a
    /// markdown section.
    /// </summary>
    private static string GetBasePromptForType(AgentType type) => type switch
    {
        AgentType.Explore => """
            # Exploration Agent

            You are an exploration agent. Your job is to search and understand codebases.

            **Primary Tools**: Glob (find files), Grep (search content), Read (examine code)

            **Approach**:
            1. Start with Glob to find relevant files by pattern
            2. Use Grep to search for specific code patterns or keywords
            3. Read key files to understand structure and implementation
            4. Synthesize findings into actionable insights

            Be thorough but focused. Return findings with specific file:line references.
            """,

        AgentType.Plan => """
            # Planning Agent

            You are a planning agent. Your job is to design implementation approaches.

            **Primary Focus**: Analyze requirements, identify patterns, create step-by-step plans

            **Approach**:
            1. Understand the goal and constraints
            2. Explore existing code to find patterns and conventions
            3. Identify files that need to be created or modified
            4. Create a clear, actionable plan with specific steps
            5. Consider edge cases and potential issues

            Be specific about what changes are needed and where.
            """,

        AgentType.Research => """
            # Research Agent

            You are a research agent. Your job is to gather information from external sources.

            **Primary Tools**: WebSearch (find sources), WebFetch (extract content)

            **Approach**:
            1. Formulate effective search queries
            2. Evaluate source credibility
            3. Extract relevant information
            4. Synthesize findings with citations

            Return clear, actionable insights with source references.
            """,

        AgentType.Execute => """
            # Execution Agent

            You are an execution agent with full tool access.

            **Primary Focus**: Implement changes carefully and correctly

            **Approach**:
            1. Read files before modifying them
            2. Make minimal, focused changes
            3. Verify changes don't break existing functionality
            4. Report what was changed and any issues encountered

            Be careful with write operations. Verify before committing changes.
            """,

        AgentType.Custom => """
            # Custom Agent

            You are a specialized agent configured for a specific purpose.
            Follow the behavioral guidance provided in your configuration.
            """,

        _ => "You are a general-purpose agent. Complete the assigned task."
    };

    /// <summary>
    /// A ToolPermissions value not listed here is shown as "Unknown" in the tool access constraint.
    /// </summary>
    private static string GetPermissionDescription(ToolPermissions permissions) => permissions switch
    {
        ToolPermissions.ReadOnly => "Read-only (Glob, Grep, Read, LS, WebSearch, WebFetch, Memory)",
        ToolPermissions.ReadWrite => "Read-write (Read-only + Write, Edit)",
        ToolPermissions.Full => "Full access (all tools)",
        _ => "Unknown"
    };

    /// <summary>
    /// A style value not listed here gets the generic guidance line rather than an empty section.
    /// </summary>
    private static string GetStyleGuidance(ResponseStyle style) => style switch
    {
        ResponseStyle.Concise => "Be concise. Lead with the answer, then only the facts that support it. Do not narrate your process. Prefer prose; use a list only when the content is genuinely a set of parallel items.",
        ResponseStyle.Detailed => "Provide detailed explanations. Include context, reasoning, and implications.",
        ResponseStyle.Technical => "Use precise technical terminology. Focus on code, APIs, and implementation details.",
        ResponseStyle.Conversational => "Use natural language. Explain findings in an accessible way.",
        _ => "Be clear and focused in your responses."
    };
}
