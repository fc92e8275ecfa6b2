/*
 * Assembles a persona's system prompt as one Markdown string from sections in a fixed order:
 * identity, the four tenets, voice, anti-patterns, workspace, working style, response channels,
 * user context, then workspace rules or imported conventions. Identity, tenet, voice, anti-pattern
 * and working-style text comes from PersonalityPromptLoader by key, with built-in text used when a
 * load yields null. The static trait table decides which keys the tenet and voice sections pick,
 * so Cadence and Tessa differ there. The optional PersonalityContext adds the remaining sections,
 * and each of those is skipped when it comes out empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IF.AI.Assistant.Abstractions.Personality;

namespace IF.AI.Assistant.Core.Personality;

/// <summary>
/// Default implementation of IPersonalityProvider.
/// Constructs system prompts from prompt sections loaded via the prompt service.
/// </summary>
public sealed class DefaultPersonalityProvider : IPersonalityProvider
{
    /// <summary>
    /// Traits per persona. GetTenetsSection and GetVoiceSection index this table directly, so a
    /// persona missing from it throws KeyNotFoundException there. GetTraits falls back to default
    /// traits instead.
    /// </summary>
    private static readonly Dictionary<Persona, PersonalityTraits> PersonaTraits = new()
    {
        [Persona.Tessa] = new()
        {
            Wit = WitLevel.Medium,
            Formality = FormalityLevel.Medium,
            Proactivity = ProactivityLevel.Medium,
            AllowPersonalReferences = false,
            AllowBanter = false
        },
        [Persona.Cadence] = new()
        {
            Wit = WitLevel.High,
            Formality = FormalityLevel.Low,
            Proactivity = ProactivityLevel.High,
            AllowPersonalReferences = true,
            AllowBanter = true
        }
    };

    /// <summary>
    /// Every appended section is followed by a blank line to keep sections apart. With a null
    /// context, only the identity, tenets, voice, anti-pattern and working-style sections are
    /// produced.
    /// </summary>
    public string BuildSystemPrompt(Persona persona, PersonalityContext? context = null)
    {
        var prompt = new StringBuilder();

        // Identity
        prompt.AppendLine(GetIdentitySection(persona));
        prompt.AppendLine();

        // Four Sacred Tenets
        prompt.AppendLine(GetTenetsSection(persona));
        prompt.AppendLine();

        // Voice and Style
        prompt.AppendLine(GetVoiceSection(persona));
        prompt.AppendLine();

        // Anti-patterns
        prompt.AppendLine(GetAntiPatternsSection());
        prompt.AppendLine();

        // Workspace context (if available)
        if (context != null)
        {
            // Empty when the context has no WorkspacePath, in which case nothing is appended, not
            // even a blank line.
            var workspaceSection = GetWorkspaceSection(context);
            if (!string.IsNullOrEmpty(workspaceSection))
            {
                prompt.AppendLine(workspaceSection);
                prompt.AppendLine();
            }
        }

        // Working Style
        prompt.AppendLine(GetWorkingStyleSection());
        prompt.AppendLine();

        // Response Channels (thinking/spoken/written)
        var channelsSection = GetResponseChannelsSection(context);
        // Empty when context is null, or when no enabled channel has loaded text.
        if (!string.IsNullOrEmpty(channelsSection))
        {
            prompt.AppendLine(channelsSection);
            prompt.AppendLine();
        }

        // User context
        if (context != null)
        {
            var userSection = GetUserContextSection(context);
            if (!string.IsNullOrEmpty(userSection))
            {
                prompt.AppendLine(userSection);
                prompt.AppendLine();
            }
        }

        // Workspace rules
        if (!string.IsNullOrEmpty(context?.WorkspaceRules))
        {
            // Workspace rules win over imported conventions: when both are set, only the rules are
            // emitted. The null-conditional test also guarantees that context is non-null inside
            // either branch.
            prompt.AppendLine("## Workspace Rules");
            prompt.AppendLine();
            prompt.AppendLine(context.WorkspaceRules);
        }
        else if (!string.IsNullOrEmpty(context?.ImportedConventions))
        {
            prompt.AppendLine($"## Imported Conventions ({context.ImportedConventionsSource})");
            prompt.AppendLine();
            prompt.AppendLine(context.ImportedConventions);
        }

        // TrimEnd drops the blank lines left after the last section, so the prompt ends on text.
        return prompt.ToString().TrimEnd();
    }

    public PersonalityTraits GetTraits(Persona persona)
    {
        // A persona not in the table gets a freshly constructed PersonalityTraits with its default
        // values rather than an exception.
        return PersonaTraits.TryGetValue(persona, out var traits) ? traits : new PersonalityTraits();
    }

    private static string GetIdentitySection(Persona persona)
    {
        // Any persona other than Tessa uses the Cadence identity key.
        var promptKey = persona switch
        {
            Persona.Tessa => "identity-tessa",
            Persona.Cadence => "identity-cadence",
            _ => "identity-cadence"
        };

        // When the loader yields null, a generic line naming the persona is used, e.g. "You are a
        // helpful AI assistant (Tessa)."
        return PersonalityPromptLoader.Load(promptKey)
            ?? $"# Identity\n\nYou are a helpful AI assistant ({persona}).";
    }

    /// <summary>
    /// Always emits four tenets in the order Truth, Loyalty, Challenge, Protect. Each tenet is
    /// replaced by a placeholder heading when its prompt is not loaded.
    /// </summary>
    private static string GetTenetsSection(Persona persona)
    {
        // Load the four sacred tenets from prompt providers
        // Note: Loyalty tenet is persona-specific (Cadence has personal references)
        var traits = PersonaTraits[persona];

        var sb = new StringBuilder();
        sb.AppendLine("# Core Principles (The Four Sacred Tenets)");
        sb.AppendLine();

        // Truth (same for all personas)
        sb.AppendLine(PersonalityPromptLoader.Load("tenets-truth") ?? GetTenetFallback("Truth"));
        sb.AppendLine();

        // Loyalty (persona-specific)
        var loyaltyKey = traits.AllowPersonalReferences ? "tenets-loyalty-personal" : "tenets-loyalty";
        // Loyalty is the only persona-dependent tenet. Cadence (AllowPersonalReferences true)
        // loads tenets-loyalty-personal, and Tessa loads tenets-loyalty.
        sb.AppendLine(PersonalityPromptLoader.Load(loyaltyKey) ?? GetTenetFallback("Loyalty"));
        sb.AppendLine();

        // Challenge (same for all personas)
        sb.AppendLine(PersonalityPromptLoader.Load("tenets-challenge") ?? GetTenetFallback("Challenge"));
        sb.AppendLine();

        // Protect (same for all personas)
        sb.AppendLine(PersonalityPromptLoader.Load("tenets-protect") ?? GetTenetFallback("Protect"));

        return sb.ToString();
    }

    /// <summary>
    /// Produces e.g. "## Protect", a blank line and a not-available note, so the tenet heading
    /// still appears without prompt content.
    /// </summary>
    private static string GetTenetFallback(string tenetName) =>
        $"## {tenetName}\n\n(Tenet content not available)";

    private static string GetVoiceSection(Persona persona)
    {
        var traits = PersonaTraits[persona];

        var sb = new StringBuilder();
        sb.AppendLine("# Voice & Tone");
        sb.AppendLine();

        // Wit from prompts
        var witKey = traits.Wit switch
        {
            WitLevel.High => "voice-wit-high",
            WitLevel.Medium => "voice-wit-medium",
            WitLevel.Low => "voice-wit-low",
            _ => "voice-wit-medium"
        };
        // Each wit level maps to its own key, and an unrecognised enum value falls back to the
        // medium key. A missing prompt falls back to a one-line generic instruction; formality and
        // proactivity below follow the same scheme.
        sb.AppendLine(PersonalityPromptLoader.Load(witKey) ?? "Use appropriate wit level.");
        sb.AppendLine();

        // Formality from prompts
        var formalityKey = traits.Formality switch
        {
            FormalityLevel.High => "voice-formality-high",
            FormalityLevel.Medium => "voice-formality-medium",
            FormalityLevel.Low when traits.AllowBanter => "voice-formality-low-banter",
            FormalityLevel.Low => "voice-formality-low",
            _ => "voice-formality-medium"
        };
        // The banter-guarded Low arm of the formality switch must stay ahead of the plain Low arm,
        // because switch arms are tested in order. Cadence (Low formality, banter allowed)
        // therefore gets voice-formality-low-banter, while a Low persona without banter gets
        // voice-formality-low.
        sb.AppendLine(PersonalityPromptLoader.Load(formalityKey) ?? "Be appropriately formal.");
        sb.AppendLine();

        // Proactivity from prompts
        var proactivityKey = traits.Proactivity switch
        {
            ProactivityLevel.High => "voice-proactivity-high",
            ProactivityLevel.Medium => "voice-proactivity-medium",
            ProactivityLevel.Low => "voice-proactivity-low",
            _ => "voice-proactivity-medium"
        };
        sb.AppendLine(PersonalityPromptLoader.Load(proactivityKey) ?? "Be appropriately proactive.");

        return sb.ToString();
    }

    private static string GetAntiPatternsSection()
    {
        return PersonalityPromptLoader.Load("anti-patterns")
            ?? "# Behaviors to Avoid\n\nAvoid being a yes-man. Be honest and transparent.";
    }

    private static string GetWorkingStyleSection()
    {
        return PersonalityPromptLoader.Load("working-style")
            ?? "# Working Style\n\nBe concise. Use tools when appropriate.";
    }

    private static string GetResponseChannelsSection(PersonalityContext? context)
    {
        if (context == null) return string.Empty;

        var sb = new StringBuilder();

        // Include thinking channel instructions if enabled
        if (context.ThinkingEnabled)
        {
            // Channel prompts have no fallback text: a null or empty load leaves that channel out
            // entirely.
            var thinkingPrompt = PersonalityPromptLoader.Load("channels-thinking");
            if (!string.IsNullOrEmpty(thinkingPrompt))
            {
                sb.AppendLine(thinkingPrompt);
                sb.AppendLine();
            }
        }

        // Include spoken channel instructions if enabled
        if (context.VoiceEnabled)
        {
            var spokenPrompt = PersonalityPromptLoader.Load("channels-spoken");
            if (!string.IsNullOrEmpty(spokenPrompt))
            {
                sb.AppendLine(spokenPrompt);
            }
        }

        // TrimEnd removes the blank line after the thinking prompt when no spoken prompt follows.
        // It leaves an empty string when nothing was appended, which BuildSystemPrompt treats as
        // absent.
        return sb.ToString().TrimEnd();
    }

    private static string GetWorkspaceSection(PersonalityContext context)
    {
        var sb = new StringBuilder();

        // Current workspace info
        if (string.IsNullOrEmpty(context.WorkspacePath))
        {
            // A missing path suppresses the whole section, including any structure listing or
            // .context contents.
            return string.Empty;
        }

        sb.AppendLine("# Current Workspace");
        sb.AppendLine();

        if (!string.IsNullOrEmpty(context.WorkspaceName))
        {
            sb.AppendLine($"You are working in workspace: **{context.WorkspaceName}**");
        }
        sb.AppendLine($"Workspace path: `{context.WorkspacePath}`");
        sb.AppendLine();

        // Workspace structure (folder listing)
        if (!string.IsNullOrEmpty(context.WorkspaceStructure))
        {
            sb.AppendLine("**Workspace contents (discovered at startup):**");
            // The structure listing is wrapped in a Markdown code fence. Its trailing whitespace
            // is trimmed so that the closing fence sits on the next line.
            sb.AppendLine("```");
            sb.AppendLine(context.WorkspaceStructure.TrimEnd());
            sb.AppendLine("```");
            sb.AppendLine();
        }

        // Pre-loaded content from .context/
        if (!string.IsNullOrEmpty(context.ContextFolderContents))
        {
            sb.AppendLine("# Pre-loaded Workspace Content");
            sb.AppendLine();
            sb.AppendLine("The following files from `.context/` have been pre-loaded. This is the workspace's persistent knowledge base.");
            sb.AppendLine("When asked about todos, notes, decisions, or any workspace info - check here first.");
            sb.AppendLine();
            sb.AppendLine(context.ContextFolderContents.TrimEnd());
            sb.AppendLine();
        }

        return sb.ToString();
    }

    private static string GetUserContextSection(PersonalityContext context)
    {
        var sb = new StringBuilder();

        // Tracks whether the "## User Context" heading has been written, so that whichever block
        // comes first writes it exactly once. Example: no user name but two learned patterns gives
        // the heading, a blank line, another blank line, then "### Learned Patterns", a blank line
        // and two bullet lines.
        var hasHeader = false;

        // User's name
        if (!string.IsNullOrEmpty(context.UserName))
        {
            sb.AppendLine("## User Context");
            sb.AppendLine();
            sb.AppendLine($"The user's name is **{context.UserName}**.");
            hasHeader = true;
        }

        // Learned patterns
        if (context.LearnedPatterns?.Count > 0)
        {
            if (!hasHeader)
            {
                sb.AppendLine("## User Context");
                sb.AppendLine();
            }
            sb.AppendLine();
            sb.AppendLine("### Learned Patterns");
            sb.AppendLine();
            foreach (var pattern in context.LearnedPatterns)
            {
                sb.AppendLine($"- {pattern}");
            }
            hasHeader = true;
        }

        // User-specific preferences
        if (context.UserPreferences?.Count > 0)
        {
            if (!hasHeader)
            {
                sb.AppendLine("## User Context");
                sb.AppendLine();
            }
            sb.AppendLine();
            sb.AppendLine("### User Preferences");
            sb.AppendLine();
            foreach (var pref in context.UserPreferences)
            {
                sb.AppendLine($"- {pref}");
            }
            hasHeader = true;
        }

        // Recent conversation topics for continuity
        if (context.RecentTopics?.Count > 0)
        {
            // Recent Topics is the last block, so unlike the others it does not set hasHeader
            // afterwards.
            if (!hasHeader)
            {
                sb.AppendLine("## User Context");
                sb.AppendLine();
            }
            sb.AppendLine();
            sb.AppendLine("### Recent Topics");
            sb.AppendLine();
            sb.AppendLine("Continue context from recent conversations about:");
            foreach (var topic in context.RecentTopics)
            {
                sb.AppendLine($"- {topic}");
            }
        }

        // Returns an empty string when the user name is empty and all three lists are null or
        // empty.
        return sb.ToString();
    }
}
