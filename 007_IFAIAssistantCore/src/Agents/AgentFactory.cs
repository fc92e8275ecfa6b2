namespace IF.AI.Assistant.Core.Agents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using IF.AI.Assistant.Abstractions;
    using IF.AI.Assistant.Core.Context;
    using IF.AI.Assistant.Core.Tools;
    using IF.AI.Assistant.Abstractions.FileSystem;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;
    using AbstractionsOperationTier = IF.AI.Assistant.Abstractions.OperationTier;

    /// <summary>
    /// Factory for creating agent instances from specifications.
    /// Implements Claude Code-style agent spawning.
    /// </summary>
    public sealed class AgentFactory : IAgentFactory
    {
        private readonly AgentFactoryOptions _options;
        private readonly ToolPermissionFilter _permissionFilter;
        private readonly ToolApprovalManager? _approvalManager;
        private readonly AgentPromptBuilder _promptBuilder;
        private readonly ILogger<Agent> _agentLogger;
        private readonly ILogger<AgentFactory> _logger;
        private int _agentCounter;

        /// <summary>
        /// Maximum allowed prompt length (matches Claude Code's limit).
        /// </summary>
        public const int MaxPromptLength = 128000;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentFactory"/> class.
        /// </summary>
        /// <param name="options">Factory configuration options.</param>
        /// <param name="permissionFilter">Optional permission filter (created if not specified).</param>
        /// <param name="approvalManager">Optional approval manager for RequireApproval enforcement.</param>
        /// <param name="promptBuilder">Optional prompt builder (created if not injected).</param>
        /// <param name="agentLogger">Optional logger for agent instances.</param>
        /// <param name="logger">Optional logger for factory operations.</param>
        public AgentFactory(
            AgentFactoryOptions options,
            ToolPermissionFilter? permissionFilter = null,
            ToolApprovalManager? approvalManager = null,
            AgentPromptBuilder? promptBuilder = null,
            ILogger<Agent>? agentLogger = null,
            ILogger<AgentFactory>? logger = null)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _permissionFilter = permissionFilter ?? new ToolPermissionFilter();
            _approvalManager = approvalManager;
            _promptBuilder = promptBuilder ?? new AgentPromptBuilder();
            _agentLogger = agentLogger ?? NullLogger<Agent>.Instance;
            _logger = logger ?? NullLogger<AgentFactory>.Instance;

            // Validate options
            ValidateOptions();
        }

        /// <inheritdoc/>
        public IAgent CreateAgent(AgentSpec spec)
        {
            if (spec == null)
            {
                throw new ArgumentNullException(nameof(spec));
            }

            // Defense-in-depth: Enforce prompt length limit (Claude Code uses 128k)
            if (spec.Prompt.Length > MaxPromptLength)
            {
                _logger.LogWarning(
                    "Agent prompt exceeds maximum length: {Actual} > {Max}. Truncating.",
                    spec.Prompt.Length,
                    MaxPromptLength);
                // The spec is copied rather than changed in place, so the caller's instance keeps
                // its full prompt. Any property added to AgentSpec must also be copied here, or an
                // over-long prompt silently drops it. Substring keeps exactly the first 128000
                // UTF-16 code units and can split a surrogate pair.
                spec = new AgentSpec
                {
                    Description = spec.Description,
                    Prompt = spec.Prompt.Substring(0, MaxPromptLength),
                    Type = spec.Type,
                    Personality = spec.Personality,
                    ModelTier = spec.ModelTier,
                    ExplicitModel = spec.ExplicitModel,
                    RunInBackground = spec.RunInBackground,
                    Timeout = spec.Timeout,
                    MaxTurns = spec.MaxTurns,
                    Permissions = spec.Permissions,
                    MaxDepth = spec.MaxDepth,
                };
            }

            // Generate unique agent ID
            var agentId = GenerateAgentId(spec);

            // Get backend for model tier
            var backend = GetBackendForTier(spec.ModelTier);

            // Ambient-aware sub-agent tool scoping.
            //
            // When the AsyncLocal AmbientWorkspaceContext is set and a
            // UnifiedWorkspaceManager is wired, swap the process-wide file/shell
            // tools for workspace-bound replacements BEFORE the permission filter
            // so the agent's allow-lists apply to the scoped instance. With no
            // workspace manager / no ambient context this is a no-op and the
            // existing global _options.AvailableTools flow is preserved.
            var workspace = PathRedactingTool.AmbientWorkspace;
            // The rebinding happens only when both an ambient workspace and a workspace manager
            // are present; otherwise the shared tool list is used as is. This runs before
            // permission filtering so that allow-lists judge the scoped tools.
            var baseTools = (workspace != null && _options.WorkspaceManager != null)
                ? ScopedFileTools.Bind(
                    _options.AvailableTools,
                    _options.WorkspaceManager,
                    workspace,
                    _options.WorkspaceContextOptions,
                    _options.LoggerFactory)
                : _options.AvailableTools;

            // Filter tools based on permissions and depth
            var filteredTools = _permissionFilter.Filter(
                baseTools,
                spec.Permissions,
                excludeTaskTool: spec.MaxDepth == 0);

            // This label is both the approval context key and the fallback identity, so an empty
            // description gives "sub-agent:" plus the agent type.
            var agentContext = string.IsNullOrEmpty(spec.Description)
                ? $"sub-agent:{spec.Type}"
                : spec.Description;

            // Enforce sandbox and approval policy at the tool invocation boundary.
            // sub-agents share the parent workspace context via WorkspaceContextManager, so
            // the context key is the orchestrator description / agent type.
            // Order (outermost → innermost): ApprovalGuardedTool → PermissionGuardedTool → tool.
            // Approval pauses on oversized shell commands and MCP mutations; permission guard
            // second-guards shell write-target detection for commands the sandbox does not flag.
            var toolsAfterPermissions = filteredTools
                .Select(t =>
                {
                    // The approval wrapper is applied first and then enclosed by the permission
                    // wrapper, so the permission guard ends up outermost and runs before the
                    // approval check. Swapping these two lines reverses the order of the checks.
                    ITool wrapped = t;
                    // With no approval manager, tools get only the permission guard and never
                    // pause for approval.
                    if (_approvalManager != null)
                    {
                        wrapped = ApprovalGuardedTool.Create(wrapped, _approvalManager, agentContext);
                    }
                    wrapped = PermissionGuardedTool.Create(wrapped, spec.Permissions, _permissionFilter);
                    return wrapped;
                })
                .ToList();

            // Redact cross-subtree absolute paths from the
            // final tool error strings for write-mode sub-agents so the LLM never
            // sees a sibling workspace's path. Read sub-agents keep their paths.
            var resolvedTools = PathRedactingTool.WrapAll(
                toolsAfterPermissions,
                workspace,
                PathRedactingTool.AmbientRedactsPaths);

            // Build the system prompt
            var prompt = _promptBuilder.Build(spec);

            _logger.LogDebug(
                "Creating agent {AgentId}: Type={Type}, Tier={Tier}, Tools={ToolCount}",
                agentId,
                spec.Type,
                spec.ModelTier,
                resolvedTools.Count);

            // The agent receives the spec after any truncation, so its Prompt property matches the
            // length enforced above.
            return new Agent(
                agentId,
                spec,
                backend,
                resolvedTools,
                prompt,
                _agentLogger);
        }

        /// <inheritdoc/>
        public IReadOnlyDictionary<ModelTier, string> GetAvailableModels()
        {
            var models = new Dictionary<ModelTier, string>();

            // Prefer model ladder info when available
            if (_options.ModelLadder != null)
            {
                // The ladder only labels tiers it reports as available; tiers it cannot serve fall
                // through to the per-tier backend checks below.
                if (_options.ModelLadder.IsTierAvailable(AbstractionsOperationTier.Fast))
                {
                    models[ModelTier.Fast] = "Fast tier available (via model ladder)";
                }

                if (_options.ModelLadder.IsTierAvailable(AbstractionsOperationTier.Standard))
                {
                    models[ModelTier.Standard] = "Standard tier available (via model ladder)";
                }

                if (_options.ModelLadder.IsTierAvailable(AbstractionsOperationTier.Advanced))
                {
                    models[ModelTier.Advanced] = "Advanced tier available (via model ladder)";
                }
            }

            // Always check legacy backend options too (may be set alongside ladder)
            if (_options.FastBackend != null && !models.ContainsKey(ModelTier.Fast))
            {
                models[ModelTier.Fast] = "Fast tier available";
            }

            if (_options.StandardBackend != null && !models.ContainsKey(ModelTier.Standard))
            {
                models[ModelTier.Standard] = "Standard tier available";
            }

            if (_options.AdvancedBackend != null && !models.ContainsKey(ModelTier.Advanced))
            {
                models[ModelTier.Advanced] = "Advanced tier available";
            }

            // DefaultBackend is reported as a single Standard entry only when nothing else was
            // found, even though it serves every tier.
            if (_options.DefaultBackend != null && models.Count == 0)
            {
                models[ModelTier.Standard] = "Default backend (single tier)";
            }

            return models;
        }

        private string GenerateAgentId(AgentSpec spec)
        {
            // Interlocked keeps the counter unique across threads sharing this factory. D4 pads to
            // at least four digits, so 7 becomes "0007", while 12345 stays "12345".
            var counter = Interlocked.Increment(ref _agentCounter);
            // Substring(0, 3) throws if an agent type's name is shorter than three characters. A
            // type named "Explore" gives the prefix "exp", so an id looks like "exp-0007-a1b2c3".
            var prefix = spec.Type.ToString().ToLowerInvariant().Substring(0, 3);
            // The six hex characters from a new Guid keep ids from different factory instances
            // apart when their counters overlap.
            return $"{prefix}-{counter:D4}-{Guid.NewGuid().ToString("N").Substring(0, 6)}";
        }

        private IAssistantBackend GetBackendForTier(ModelTier tier)
        {
            // Prefer ModelLadder when available
            if (_options.ModelLadder != null)
            {
                AbstractionsOperationTier targetTier = MapModelTierToOperationTier(tier);
                // The resolved tier may differ from the requested one; it is logged so a fallback
                // shows up. If the ladder cannot serve the tier, the legacy backends are tried.
                if (_options.ModelLadder.TryGetBackend(targetTier, out IAssistantBackend laddered, out AbstractionsOperationTier resolved))
                {
                    _logger.LogDebug(
                        "Agent backend: requested={Requested}, resolved={Resolved}",
                        tier,
                        resolved);
                    return laddered;
                }
            }

            // Fall back to legacy per-tier backends
            IAssistantBackend? backend = tier switch
            {
                ModelTier.Fast => _options.FastBackend ?? _options.DefaultBackend,
                ModelTier.Standard => _options.StandardBackend ?? _options.DefaultBackend,
                ModelTier.Advanced => _options.AdvancedBackend ?? _options.DefaultBackend,
                _ => _options.DefaultBackend,
            };

            // This can still throw at creation time even though validation passed, for example
            // when only an unavailable ladder tier or only other tiers are configured.
            return backend ?? throw new InvalidOperationException(
                $"No backend available for model tier '{tier}'. " +
                $"Configure a {tier} backend or DefaultBackend in AgentFactoryOptions.");
        }

        private static AbstractionsOperationTier MapModelTierToOperationTier(ModelTier tier)
        {
            // Unknown tiers map to Standard, matching the legacy fallback below.
            return tier switch
            {
                ModelTier.Fast => AbstractionsOperationTier.Fast,
                ModelTier.Standard => AbstractionsOperationTier.Standard,
                ModelTier.Advanced => AbstractionsOperationTier.Advanced,
                _ => AbstractionsOperationTier.Standard,
            };
        }

        private void ValidateOptions()
        {
            // A ladder counts only when it reports itself available, so a configured but
            // unavailable ladder with no other backend fails construction.
            var hasAnyBackend = _options.FastBackend != null
                || _options.StandardBackend != null
                || _options.AdvancedBackend != null
                || _options.DefaultBackend != null
                || (_options.ModelLadder != null && _options.ModelLadder.IsAvailable);

            if (!hasAnyBackend)
            {
                throw new InvalidOperationException(
                    "At least one backend must be configured in AgentFactoryOptions. " +
                    "Set DefaultBackend for single-model setup, configure tier-specific backends, " +
                    "or set ModelLadder.");
            }
        }
    }
}
