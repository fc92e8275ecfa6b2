using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Tools;
using IF.AI.Assistant.Core.Agents.Autonomous;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Central gate for tool invocations. It decides whether a tool call may proceed and routes the ones
/// that need a human to whichever <see cref="IOperationApproval"/> the application plugged in. Has no
/// UI and no awaiting-a-person timeout of its own; that is the channel's concern.
/// </summary>
public sealed class ToolApprovalManager
{
    private readonly IOperationApproval _approval;
    private readonly ConcurrentDictionary<string, ToolApprovalPolicy> _policies;

    /// <summary>
    /// Lookup is case-insensitive. A name missing from this map is treated as Destructive by
    /// GetRisk and therefore gets AlwaysAsk.
    /// </summary>
    private static readonly Dictionary<string, OperationRisk> DefaultRiskMap = new(StringComparer.OrdinalIgnoreCase)
    {
        // Read-only / safe — these cannot modify state or spawn processes
        ["GetCurrentTime"] = OperationRisk.ReadOnly,
        ["Glob"] = OperationRisk.ReadOnly,
        ["Grep"] = OperationRisk.ReadOnly,
        ["Read"] = OperationRisk.ReadOnly,
        ["LS"] = OperationRisk.ReadOnly,

        // Network (read-only on the local machine; reaches out)
        ["WebSearch"] = OperationRisk.Network,
        ["WebFetch"] = OperationRisk.Network,

        // Mutating — change persisted state; require explicit operator approval
        ["Memory"] = OperationRisk.Mutating,
        ["Workspace"] = OperationRisk.Network, // I/O involved so not strictly ReadOnly
        ["Voice"] = OperationRisk.Network,

        // WebPost reaches an arbitrary external endpoint and sends data there, so unlike WebFetch
        // (a read) it carries mutating impact.
        ["WebPost"] = OperationRisk.Mutating,

        // Conversation and notification tools change what the human sees without changing
        // persisted state.
        ["ShowNotification"] = OperationRisk.Network,
        ["SurfaceInline"] = OperationRisk.Network,
        ["OpenConversation"] = OperationRisk.Network,

        // FocusConversation reorders the operator's own tab strip only. Same tier as
        // OpenConversation and ShowNotification.
        ["FocusConversation"] = OperationRisk.Network,

        // Shell and sub-task tools are the most dangerous; file writes and edits change persisted state.
        ["Bash"] = OperationRisk.Destructive,
        ["Task"] = OperationRisk.Destructive,
        ["Write"] = OperationRisk.Mutating,
        ["Edit"] = OperationRisk.Mutating,

        // git — has both read-only (log/diff/status) and mutating (commit/push/reset) subcommands.
        // Treated as Destructive here because the classification cannot distinguish read from
        // write at the tool-name level alone.
        ["git"] = OperationRisk.Destructive,

        // DevOps platform mutations. Like git, each meta-tool has read subcommands (list, view) and still
        // get this tier: the subcommand is in the parameters, which GetRisk cannot see by name alone.
        ["DevOpsPipeline"] = OperationRisk.Destructive,
        ["DevOpsPullRequest"] = OperationRisk.Destructive,
        ["DevOpsWorkItem"] = OperationRisk.Destructive,

        // StartAutonomousRun spawns a new autonomous run, so it gets the same approval posture as
        // the shell. SpawnTrain only opens a concurrent session, so it stays at Mutating.
        ["StartAutonomousRun"] = OperationRisk.Destructive,

        ["ListTrains"] = OperationRisk.ReadOnly,
        ["SummarizeTrain"] = OperationRisk.ReadOnly,
        ["SpawnTrain"] = OperationRisk.Mutating,
        ["CloseTrain"] = OperationRisk.Mutating,

        ["Feedback"] = OperationRisk.Mutating,
        ["SpeechControl"] = OperationRisk.Mutating,
    };

    /// <summary>
    /// Risk to default policy. This is used only when no override exists and the call is top-level.
    /// A risk value without an entry falls back to AlwaysAsk in GetPolicy.
    /// </summary>
    private static readonly Dictionary<OperationRisk, ToolApprovalPolicy> DefaultPolicyByRisk = new()
    {
        [OperationRisk.ReadOnly] = ToolApprovalPolicy.AutoApprove,
        [OperationRisk.Network] = ToolApprovalPolicy.AutoApprove,
        [OperationRisk.Mutating] = ToolApprovalPolicy.RequireApproval,
        [OperationRisk.Destructive] = ToolApprovalPolicy.AlwaysAsk,
    };

    /// <summary>
    /// These act as case-insensitive sets; the byte value is unused. They last for the manager's
    /// lifetime, until ResetSession is called.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _sessionApproved = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, byte> _sessionDenied = new(StringComparer.OrdinalIgnoreCase);

    public ToolApprovalManager(
        IOperationApproval approval,
        Dictionary<string, ToolApprovalPolicy>? policyOverrides = null)
    {
        _approval = approval ?? throw new ArgumentNullException(nameof(approval));

        // Overrides are copied into a new dictionary, so later changes to the caller's dictionary
        // have no effect.
        _policies = BuildCaseInsensitivePolicies(policyOverrides);
    }

    /// <summary>
    /// Returns whether the tool name has an entry in the default risk map.
    /// </summary>
    /// <param name="toolName">Name of the tool.</param>
    /// <returns>True when a default risk is declared for the tool.</returns>
    internal static bool HasDefaultRisk(string toolName)
    {
        return DefaultRiskMap.ContainsKey(toolName);
    }

    private static ConcurrentDictionary<string, ToolApprovalPolicy> BuildCaseInsensitivePolicies(
        Dictionary<string, ToolApprovalPolicy>? policyOverrides)
    {
        // The override dictionary passed in may use any comparer. Copying it rebuilds the keys
        // under OrdinalIgnoreCase.
        var caseInsensitive = new Dictionary<string, ToolApprovalPolicy>(StringComparer.OrdinalIgnoreCase);
        if (policyOverrides is null)
        {
            return new ConcurrentDictionary<string, ToolApprovalPolicy>(caseInsensitive, StringComparer.OrdinalIgnoreCase);
        }

        // Keys that differ only by case would collapse into one entry under the case-insensitive
        // comparer, and which one wins would depend on enumeration order. Collect them and reject.
        var byLower = new Dictionary<string, string>(StringComparer.Ordinal);
        List<string>? conflicts = null;
        foreach (var entry in policyOverrides)
        {
            // Keys are grouped by their invariant lower-case form. For example, "Bash" and "bash"
            // both become "bash" and are reported as one conflict. All conflicts are collected
            // first, so a single exception lists every pair.
            var lower = entry.Key.ToLowerInvariant();
            if (byLower.TryGetValue(lower, out var firstKey))
            {
                (conflicts ??= new List<string>()).Add($"'{firstKey}' and '{entry.Key}'");
                continue;
            }

            byLower[lower] = entry.Key;
            caseInsensitive[entry.Key] = entry.Value;
        }

        if (conflicts is not null)
        {
            throw new ArgumentException(
                "policyOverrides contains keys that differ only by case, which this manager's case-insensitive " +
                "lookup treats as the same tool: " + string.Join("; ", conflicts) +
                ". Use exactly one casing per tool name.",
                nameof(policyOverrides));
        }

        return new ConcurrentDictionary<string, ToolApprovalPolicy>(caseInsensitive, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks whether a tool invocation is approved.
    /// </summary>
    /// <param name="toolName">Name of the tool being invoked.</param>
    /// <param name="parameterSummary">Short summary of the parameters (for the approval UI).</param>
    /// <param name="agentContext">Name of the agent requesting the invocation, or null if from the top-level loop.</param>
    /// <param name="fullParameters">The complete parameter text, for the deliberate click-to-view in the approval UI. Null when unavailable. Never put credentials here.</param>
    /// <param name="cancellationToken">Token to cancel the approval request.</param>
    /// <returns>The outcome of the approval check.</returns>
    public async Task<ApprovalDecision> CheckApprovalAsync(
        string toolName,
        string parameterSummary,
        string? agentContext = null,
        string? fullParameters = null,
        CancellationToken cancellationToken = default)
    {
        // The origin is read once and used both for the cache lookup and for deciding whether to
        // remember the outcome below, so both steps see the same origin.
        var invocationOrigin = InvocationContext.Current;

        var policy = GetPolicy(toolName);

        // AlwaysAsk has no case here, so it falls through to the approval channel on every call
        // and never consults the session caches.
        switch (policy)
        {
            case ToolApprovalPolicy.AutoApprove:
                return ApprovalDecision.Approve;

            case ToolApprovalPolicy.AutoDeny:
                return ApprovalDecision.Deny;

            case ToolApprovalPolicy.RequireApproval:
                // If the invocation comes from the top-level loop and there is no per-agent
                // override in play, honour the session-approved / session-denied caches.
                if (invocationOrigin == InvocationOrigin.TopLevel && agentContext is null)
                {
                    // Approved is checked before denied. ResetSession clears both caches, so a
                    // tool should not be in both at once.
                    if (_sessionApproved.ContainsKey(toolName))
                    {
                        return ApprovalDecision.Approve;
                    }

                    if (_sessionDenied.ContainsKey(toolName))
                    {
                        return ApprovalDecision.Deny;
                    }
                }

                break;
        }

        // The metadata tells an approval UI what the person is looking at, including the risk that
        // produced this request.
        var request = new ToolInvocationRequest
        {
            ToolName = toolName,
            ParameterSummary = parameterSummary,
            FullParameters = fullParameters,
            Risk = GetRisk(toolName),
            AgentContext = agentContext,
        };

        // Cancellation and any exception from the channel propagate to the caller. In that case
        // nothing is cached.
        var outcome = await _approval.RequestApprovalAsync(request, cancellationToken);

        // Remember the decision for the rest of the session when the presenter asked for it and the
        // call came from the top-level loop.
        if (outcome.RememberForSession && invocationOrigin == InvocationOrigin.TopLevel && agentContext is null)
        {
            if (outcome.Decision == ApprovalDecision.Approve)
            {
                // The caches use OrdinalIgnoreCase, so approving "Bash" also covers "bash".
                _sessionApproved.TryAdd(toolName, 0);
            }
            else if (outcome.Decision == ApprovalDecision.Deny)
            {
                _sessionDenied.TryAdd(toolName, 0);
            }
        }

        return outcome.Decision;
    }

    /// <summary>
    /// The names of all tools in the default risk map with the highest risk tier, sorted
    /// case-insensitively. Used to tell an ungated host which tools run without approval.
    /// </summary>
    internal static IReadOnlyList<string> HighRiskToolNames { get; } = DefaultRiskMap
        .Where(kv => kv.Value == OperationRisk.Destructive)
        .Select(kv => kv.Key)
        .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// Returns the approval policy in effect for a tool name, taking the current invocation context
    /// and any overrides into account.
    /// </summary>
    /// <param name="toolName">Name of the tool.</param>
    /// <returns>The effective approval policy.</returns>
    public ToolApprovalPolicy GetPolicy(string toolName)
    {
        var invocationOrigin = InvocationContext.Current;

        // Explicit deny: a caller can pin a policy to AutoDeny for a specific tool and the manager
        // honours it from every origin. The lookup is case-insensitive, so an override for "bash"
        // also denies "Bash".
        if (_policies.TryGetValue(toolName, out var pinnedPolicy) &&
            pinnedPolicy == ToolApprovalPolicy.AutoDeny)
        {
            return ToolApprovalPolicy.AutoDeny;
        }

        // Well-known tools that must always be approved.
        if (string.Equals(toolName, "StartAutonomousRun", StringComparison.OrdinalIgnoreCase))
        {
            return ToolApprovalPolicy.AlwaysAsk;
        }

        // Calls made from an agent loop or a workflow always go to the approval channel.
        if (invocationOrigin == InvocationOrigin.AgentLoop)
        {
            return ToolApprovalPolicy.AlwaysAsk;
        }

        if (invocationOrigin == InvocationOrigin.Workflow)
        {
            return ToolApprovalPolicy.AlwaysAsk;
        }

        // A custom policy supplied at construction time.
        if (_policies.TryGetValue(toolName, out var customPolicy))
        {
            return customPolicy;
        }

        // Otherwise derive from the tool's declared risk.
        var risk = GetRisk(toolName);
        if (!DefaultPolicyByRisk.TryGetValue(risk, out var p))
        {
            return ToolApprovalPolicy.AlwaysAsk;
        }

        return p;
    }

    /// <summary>
    /// Returns the risk classification for a tool name. Defaults to OperationRisk.Destructive for
    /// unknown names (fail-safe).
    /// </summary>
    /// <param name="toolName">Name of the tool.</param>
    /// <returns>The tool's declared risk, or Destructive for unknown tools.</returns>
    public OperationRisk GetRisk(string toolName)
    {
        if (!DefaultRiskMap.TryGetValue(toolName, out var risk))
        {
            return OperationRisk.Destructive;
        }

        return risk;
    }

    /// <summary>
    /// Sets an explicit policy for a tool name. Call from the host channel (CLI prompt, Control API,
    /// host application) when the user expresses a per-session preference.
    /// </summary>
    /// <param name="toolName">Name of the tool.</param>
    /// <param name="policy">The new approval policy.</param>
    public void SetPolicy(string toolName, ToolApprovalPolicy policy)
    {
        // The key comparison is case-insensitive, so this replaces an existing entry of any
        // casing. Setting AutoDeny here blocks the tool from every origin.
        _policies[toolName] = policy;
    }

    /// <summary>
    /// Resets the per-session approval and denial caches. Call when the user requests a reset.
    /// </summary>
    public void ResetSession()
    {
        // Overrides set through SetPolicy are not cleared here. They remain in effect after a
        // reset.
        _sessionApproved.Clear();
        _sessionDenied.Clear();
    }
}
