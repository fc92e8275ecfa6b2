using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions.Tools;
using IF.Assistant.Core.Agents.Autonomous;

namespace IF.Assistant.Core.Tools
{
    /// <summary>
    /// Manages tool approval decisions before execution.
    /// Checks risk-based policies, session caches, then delegates to IOperationApproval for interactive approval.
    /// </summary>
    public sealed class ToolApprovalManager
    {
        /// <summary>
        /// Known tool risk levels and default approval policies.
        /// </summary>
        private static readonly Dictionary<string, OperationRisk> DefaultRiskMap = new(StringComparer.OrdinalIgnoreCase)
        {
            // Safe tools — time, read-only web
            ["GetCurrentTime"] = OperationRisk.Safe,
            ["Glob"] = OperationRisk.Safe,
            ["Grep"] = OperationRisk.Safe,
            ["Read"] = OperationRisk.Safe,
            ["LS"] = OperationRisk.Safe,
            ["WebSearch"] = OperationRisk.Low,
            ["WebFetch"] = OperationRisk.Low,

            // Moderate — writes to isolated workspace or accesses network
            ["Memory"] = OperationRisk.Moderate,
            ["Workspace"] = OperationRisk.Low,
            ["Voice"] = OperationRisk.Low,

            // System-wide write access
            ["Write"] = OperationRisk.Moderate,
            ["Edit"] = OperationRisk.Moderate,

            // Critical — arbitrary code execution
            ["Bash"] = OperationRisk.Dangerous,

            // Meta — spawns sub-agents
            ["Task"] = OperationRisk.Dangerous
        };

        /// <summary>
        /// Default approval policy per risk level.
        /// </summary>
        private static readonly Dictionary<OperationRisk, ToolApprovalPolicy> DefaultPolicyByRisk = new()
        {
            [OperationRisk.Safe] = ToolApprovalPolicy.Always,
            [OperationRisk.Low] = ToolApprovalPolicy.Always,
            [OperationRisk.Moderate] = ToolApprovalPolicy.FirstTime,
            [OperationRisk.Dangerous] = ToolApprovalPolicy.AlwaysPrompt
        };

        private readonly IOperationApproval _approval;
        private readonly Dictionary<string, ToolApprovalPolicy> _policies;

        // Session-level approval cache: tool names approved this session
        private readonly ConcurrentDictionary<string, byte> _sessionApproved = new(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, byte> _sessionDenied = new(StringComparer.OrdinalIgnoreCase);

        public ToolApprovalManager(
            IOperationApproval approval,
            Dictionary<string, ToolApprovalPolicy>? policyOverrides = null)
        {
            _approval = approval ?? throw new ArgumentNullException(nameof(approval));
            // A caller's dictionary is kept by reference. Its comparer decides case sensitivity,
            // and SetPolicy writes into it.
            _policies = policyOverrides ?? new Dictionary<string, ToolApprovalPolicy>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check whether a tool invocation should be approved.
        /// Returns immediately for auto-approved or auto-denied tools.
        /// Delegates to IOperationApproval for interactive approval when needed.
        /// </summary>
        public async Task<ApprovalDecision> CheckApprovalAsync(
            string toolName,
            string parameterSummary,
            string? agentContext = null,
            string? fullParameters = null,
            CancellationToken cancellationToken = default)
        {
            // Origin is read once here and again inside GetPolicy. Both reads must agree for the
            // cache checks below to match the policy chosen.
            var origin = InvocationContext.Current;

            var policy = GetPolicy(toolName);

            switch (policy)
            {
                case ToolApprovalPolicy.Always:
                    return ApprovalDecision.Approved;

                case ToolApprovalPolicy.Never:
                    return ApprovalDecision.Denied;

                // Without a cached decision from a user call, FirstTime behaves like AlwaysPrompt.
                // Non-user origins never get here, because GetPolicy gives them AlwaysPrompt.
                case ToolApprovalPolicy.FirstTime:
                    // Check session cache (only for user-initiated)
                    if (origin == InvocationOrigin.User)
                    {
                        // Approval is checked before denial, so if a tool ever appears in both
                        // caches, the approval wins.
                        if (_sessionApproved.ContainsKey(toolName))
                            return ApprovalDecision.Approved;

                        if (_sessionDenied.ContainsKey(toolName))
                            return ApprovalDecision.Denied;
                    }
                    // Fall through to request approval
                    break;

                case ToolApprovalPolicy.AlwaysPrompt:
                    // Skip cache, always ask
                    break;
            }

            // Request approval via IOperationApproval
            var request = new ToolInvocationRequest
            {
                ToolName = toolName,
                ParameterSummary = parameterSummary,
                FullParameters = fullParameters,
                Risk = GetRisk(toolName),
                AgentContext = agentContext
            };

            // Only user-initiated calls with RememberForSession are cached, and a Timeout is never
            // cached, so an unanswered prompt is asked again next time. Agent-loop and workflow
            // decisions never reach the session caches.
            var outcome = await _approval.RequestApprovalAsync(request, cancellationToken);

            // Cache session decision (only for user-initiated)
            if (outcome.RememberForSession && origin == InvocationOrigin.User &&
                outcome.Decision != ApprovalDecision.Timeout)
            {
                if (outcome.Decision == ApprovalDecision.Approved)
                    _sessionApproved.TryAdd(toolName, 0);
                else if (outcome.Decision == ApprovalDecision.Denied)
                    _sessionDenied.TryAdd(toolName, 0);
            }

            return outcome.Decision;
        }

        /// <summary>
        /// Get the approval policy for a tool.
        /// </summary>
        public ToolApprovalPolicy GetPolicy(string toolName)
        {
            // Origin is checked before user overrides, so agent-loop and workflow calls always
            // prompt, even for tools set to Always or Never.
            var origin = InvocationContext.Current;

            // Agent loop invocations always require a prompt
            if (origin == InvocationOrigin.AgentLoop)
                return ToolApprovalPolicy.AlwaysPrompt;

            // Cron / specialist trigger / job-queue invocations get the same policy as the agent loop.
            if (origin == InvocationOrigin.Workflow)
                return ToolApprovalPolicy.AlwaysPrompt;

            // Check user overrides first
            if (_policies.TryGetValue(toolName, out var policy))
                return policy;

            // Fall back to default by risk level; risk levels without a default always prompt
            var risk = GetRisk(toolName);
            // Every risk in the map has a default today. The fallback keeps any new risk level
            // prompting.
            return DefaultPolicyByRisk.TryGetValue(risk, out var defaultPolicy)
                ? defaultPolicy
                : ToolApprovalPolicy.AlwaysPrompt;
        }

        /// <summary>
        /// Get the risk level for a tool. Unknown tools default to Dangerous.
        /// </summary>
        public OperationRisk GetRisk(string toolName)
        {
            // Lookup is case-insensitive on the exact tool name. Any name not in the map is
            // Dangerous, which maps to AlwaysPrompt.
            return DefaultRiskMap.TryGetValue(toolName, out var risk)
                ? risk
                : OperationRisk.Dangerous;
        }

        /// <summary>
        /// Set a custom policy override for a tool at runtime.
        /// </summary>
        public void SetPolicy(string toolName, ToolApprovalPolicy policy)
        {
            // Takes effect on the next GetPolicy call for user-origin calls only. It does not
            // clear an existing session decision for the tool.
            _policies[toolName] = policy;
        }

        /// <summary>
        /// Clear the session approval cache (e.g. for new conversation).
        /// </summary>
        public void ResetSession()
        {
            // Both caches are cleared together, so earlier denials are forgotten along with
            // earlier approvals.
            _sessionApproved.Clear();
            _sessionDenied.Clear();
        }
    }
}
