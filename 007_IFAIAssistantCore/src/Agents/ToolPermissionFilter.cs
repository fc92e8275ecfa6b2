using System;
using System.Collections.Generic;
using System.Linq;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// The ONE tier assignment for tool-enabled agents. Takes the full tool registry the host already
/// built and sorts it into the three graduated tiers.
///
/// Tiers are cumulative (<see cref="ToolPermissions"/>): ReadOnly ⊂ ReadWrite ⊂ Full. The lists:
/// <list type="bullet">
///   <item><description><see cref="ReadOnlyTools"/> — tools that only read. Any tool not in the
///   ReadOnly or ReadWrite lists requires Full.</description></item>
///   <item><description><see cref="FullAccessTools"/> — arbitrary process execution, nested
///   agents, and external state changes (pushing code, mutating DevOps).
///   <see cref="ReadOnlyAllowedActions"/> limits the ReadOnly tools that also have mutating
///   actions to their inert actions.</description></item>
///   <item><description><see cref="NeverReadOnlyTools"/> — tools a host may not admit at ReadOnly.</description></item>
/// </list>
/// </summary>
public sealed class ToolPermissionFilter
{
    /// <summary>
    /// Tools every tier includes.
    /// </summary>
    private static readonly HashSet<string> ReadOnlyTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "Glob", "Grep", "Read",
        "LS",
        "WebSearch", "WebFetch",
        "Memory",
        "GetCurrentTime", "Workspace",
    };

    /// <summary>
    /// At ReadOnly, actions that are allowed on otherwise-mutating tools when the action argument
    /// is one of the listed values. Any other <c>Workspace</c> or <c>Memory</c> action is denied.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> ReadOnlyAllowedActions =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Workspace"] = new(StringComparer.OrdinalIgnoreCase) { "list", "list-all", "all", "current" },
            ["Memory"] = new(StringComparer.OrdinalIgnoreCase)
            {
                "recall", "search", "find", "list", "all", "status", "where", "current", "audit", "export",
            },
        };

    /// <summary>
    /// ReadWrite adds only these tools on top of the ReadOnly tier.
    /// </summary>
    private static readonly HashSet<string> ReadWriteTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "Write", "Edit",
    };

    /// <summary>
    /// Task sits here, but Filter and IsAllowed still drop it by default, so even Full never spawns
    /// nested agents.
    /// </summary>
    private static readonly HashSet<string> FullAccessTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "Bash",
        "Task",
        "WebPost",
        "git",
        "DevOpsPipeline", "DevOpsPullRequest", "DevOpsWorkItem",
    };

    /// <summary>
    /// Tools a host may not add to the ReadOnly tier; the constructor rejects them.
    /// </summary>
    private static readonly HashSet<string> NeverReadOnlyTools = new(StringComparer.OrdinalIgnoreCase)
    {
        "SpawnTrain",
        "CloseTrain", "ListTrains", "SummarizeTrain",
        "OpenConversation", "FocusConversation", "SurfaceInline", "ShowNotification", "SpeechControl", "Voice", "Feedback",
        "Skills",
    };

    /// <summary>
    /// Host additions sit apart from the static sets so that one filter instance never changes the
    /// lists another instance sees.
    /// </summary>
    private readonly HashSet<string> _hostFullAccessTools;
    private readonly HashSet<string> _hostReadOnlyTools;

    public ToolPermissionFilter()
        : this(additionalFullAccessTools: null)
    {
    }

    /// <summary>
    /// <paramref name="additionalFullAccessTools"/> names tools the host owns as Full, without
    /// this library having to know the host exists.
    /// </summary>
    public ToolPermissionFilter(IEnumerable<string>? additionalFullAccessTools)
        : this(additionalFullAccessTools, additionalReadOnlyTools: null)
    {
    }

    /// <summary>
    /// <paramref name="additionalReadOnlyTools"/> names HOST tools admitted at the ReadOnly tier.
    /// A name here must be one this library has not classified itself — a name in the built-in
    /// ReadWrite, Full or never-ReadOnly sets throws <see cref="ArgumentException"/>.
    /// </summary>
    public ToolPermissionFilter(
        IEnumerable<string>? additionalFullAccessTools,
        IEnumerable<string>? additionalReadOnlyTools)
    {
        // Null input gives an empty set, and blank names are dropped; matching ignores case, like
        // the built-in sets.
        _hostFullAccessTools = ToNameSet(additionalFullAccessTools);
        _hostReadOnlyTools = ToNameSet(additionalReadOnlyTools);

        // Only the ReadOnly additions are checked; host Full additions may repeat any name, since
        // they cannot lower a tool's tier.
        var invalid = _hostReadOnlyTools
            .Where(name => ReadWriteTools.Contains(name) || FullAccessTools.Contains(name) || NeverReadOnlyTools.Contains(name))
            .ToList();
        if (invalid.Count > 0)
        {
            throw new ArgumentException(
                $"These library tools do not only read and cannot be admitted at ReadOnly: {string.Join(", ", invalid)}.",
                nameof(additionalReadOnlyTools));
        }
    }

    private static HashSet<string> ToNameSet(IEnumerable<string>? names) =>
        new((names ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n)),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Host ReadOnly names count as ReadOnly everywhere, including in Filter, IsAllowed and
    /// GetMinimumPermissionFor.
    /// </summary>
    private bool IsInReadOnlyTier(string toolName) =>
        ReadOnlyTools.Contains(toolName) || _hostReadOnlyTools.Contains(toolName);

    /// <summary>
    /// Full admits only names listed somewhere; an unknown name is refused even at Full.
    /// </summary>
    private bool IsInFullTier(string toolName) =>
        IsInReadOnlyTier(toolName)
        || ReadWriteTools.Contains(toolName)
        || FullAccessTools.Contains(toolName)
        || _hostFullAccessTools.Contains(toolName);

    /// <summary>
    /// Get the filtered set of tools for a given permission level.
    ///
    /// The agent tool allowlist for this permission tier. Higher permissions
    /// include all tools from lower ones.
    /// </summary>
    public IReadOnlyList<ITool> Filter(IEnumerable<ITool> allTools, ToolPermissions permissions, bool excludeTaskTool = true)
    {
        // Materialized once, so the input sequence is enumerated only a single time.
        var tools = allTools.ToList();

        // Task is excluded only at Full, because the lower tiers never contain it anyway.
        return permissions switch
        {
            ToolPermissions.ReadOnly => tools.Where(t => IsInReadOnlyTier(t.Name)).ToList(),
            ToolPermissions.ReadWrite => tools.Where(t => IsInReadOnlyTier(t.Name) || ReadWriteTools.Contains(t.Name)).ToList(),
            ToolPermissions.Full => tools
                .Where(t => IsInFullTier(t.Name) && (!excludeTaskTool || !t.Name.Equals("Task", StringComparison.OrdinalIgnoreCase)))
                .ToList(),
            _ => throw new ArgumentOutOfRangeException(nameof(permissions), permissions, "Unknown permission level"),
        };
    }

    /// <param name="toolName">Name of a tool some agent received.</param>
    /// <returns>
    /// The lowest tier at which <paramref name="toolName"/> appears; a tool in neither the
    /// ReadOnly nor the ReadWrite tier requires Full.
    /// </returns>
    public ToolPermissions GetMinimumPermissionFor(string toolName)
    {
        // The order matters: a host ReadOnly name is reported as ReadOnly before the ReadWrite set
        // is checked.
        if (IsInReadOnlyTier(toolName)) return ToolPermissions.ReadOnly;
        if (ReadWriteTools.Contains(toolName)) return ToolPermissions.ReadWrite;
        // Unknown names are reported as needing Full, although IsAllowed refuses them even at
        // Full.
        return ToolPermissions.Full;
    }

    /// <summary>
    /// Enforcement twin of <see cref="Filter"/>: is this tool, by name, inside the tier?
    /// <see cref="PermissionGuardedTool"/> relies on this at execution time and refuses the call
    /// when it says no.
    /// <para>
    /// <paramref name="excludeTaskTool"/> is a STRUCTURAL exclusion, not a tier exclusion:
    /// nested agents are never spawned regardless of permission level.
    /// </para>
    /// </summary>
    public bool IsAllowed(string toolName, ToolPermissions permissions, bool excludeTaskTool = true)
    {
        // Checked before the tier lookup so Task is refused at every level unless the caller opts
        // out.
        if (excludeTaskTool && toolName.Equals("Task", StringComparison.OrdinalIgnoreCase)) return false;

        return permissions switch
        {
            ToolPermissions.ReadOnly => IsInReadOnlyTier(toolName),
            ToolPermissions.ReadWrite => IsInReadOnlyTier(toolName) || ReadWriteTools.Contains(toolName),
            ToolPermissions.Full => IsInFullTier(toolName),
            _ => false,
        };
    }

    /// <summary>
    /// At ReadOnly, a tool with a list of allowed read actions is blocked unless the call's
    /// <c>Action</c> argument is one of them. A missing action counts as mutating.
    /// </summary>
    public bool IsReadOnlyMutationBlocked(string toolName, object? parameters, out string? action)
    {
        action = null;
        // A tool without a list of allowed actions is never blocked here; only the tier check
        // applies to it.
        if (!ReadOnlyAllowedActions.TryGetValue(toolName, out var allowed)) return false;
        action = ExtractAction(parameters);
        // A null, empty, or non-string Action is treated as mutating and blocked.
        if (string.IsNullOrEmpty(action)) return true; // no action -> mutating (conservative)
        return !allowed.Contains(action);
    }

    private static string? ExtractAction(object? parameters)
    {
        if (parameters is null) return null;
        // Reads only a public instance property named exactly "Action"; the name match is
        // case-sensitive, and a parameter type without it yields null.
        var prop = parameters.GetType().GetProperty("Action",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        return prop?.GetValue(parameters) as string;
    }
}
