/*
 * Turns a sub-agent request (task text plus SubAgentOptions) into an AgentSpec, then either hands
 * it to the orchestrator to run in the background or builds an agent through the factory and
 * awaits it inline. The spec's agent type, model tier, permissions, short description and depth
 * all come from fixed static mappings in this class, not from injected configuration. An inline
 * run's AgentResult is mapped back to a SubAgentResult. A background run returns only an ID and an
 * output file name, so callers must collect the content later through other means.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Core.Tools;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Bridges <see cref="SubAgentTool"/> to the agent orchestration system.
/// Translates SubAgentOptions to AgentSpec and routes to appropriate execution path.
/// </summary>
public sealed class SubAgentRunner : ISubAgentRunner
{
    private readonly IAgentFactory _factory;
    private readonly IAgentOrchestrator _orchestrator;
    private readonly ILogger<SubAgentRunner> _logger;

    public SubAgentRunner(
        IAgentFactory factory,
        IAgentOrchestrator orchestrator,
        ILogger<SubAgentRunner>? logger = null)
    {
        // Factory and orchestrator are required. The logger is optional and falls back to
        // NullLogger, so the logging calls never need a null check.
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _orchestrator = orchestrator ?? throw new ArgumentNullException(nameof(orchestrator));
        _logger = logger ?? NullLogger<SubAgentRunner>.Instance;
    }

    /// <summary>
    /// Run a sub-agent with the given task and options.
    /// Foreground agents execute synchronously and return results.
    /// Background agents are queued and return immediately with an ID.
    /// </summary>
    public async Task<SubAgentResult> RunAsync(
        string task,
        SubAgentOptions options,
        CancellationToken cancellationToken = default)
    {
        // Create AgentSpec from options
        var spec = MapToAgentSpec(task, options);

        _logger.LogDebug(
            "SubAgent: Type={Type}, ModelTier={ModelTier}, Background={Background}",
            options.Type, spec.ModelTier, options.RunInBackground);

        // The background path never touches the factory; the orchestrator receives the spec. The
        // returned result has no Result text, only the ID, a Running status and a file name built
        // from the ID.
        if (options.RunInBackground)
        {
            // Background: spawn and return immediately with ID
            var agentId = await _orchestrator.SpawnBackgroundAsync(spec, cancellationToken);

            return new SubAgentResult
            {
                AgentId = agentId,
                Status = SubAgentStatus.Running,
                OutputFile = GetOutputFileHint(agentId)
            };
        }

        // Foreground: create agent and run inline
        var agent = _factory.CreateAgent(spec);
        // The inline run is awaited here, and cancellation flows into the agent run itself.
        var result = await agent.RunAsync(cancellationToken: cancellationToken);

        return MapToSubAgentResult(result);
    }

    private static AgentSpec MapToAgentSpec(string task, SubAgentOptions options)
    {
        var agentType = MapSubAgentType(options.Type);

        // MaxDepth is one less than the caller's value and floored at zero. For example, 2 becomes
        // 1, and 0 stays 0 rather than going to -1.
        return new AgentSpec
        {
            Description = GetShortDescription(task, options.Type),
            Prompt = task,
            Type = agentType,
            ModelTier = GetModelTierForType(agentType),
            RunInBackground = options.RunInBackground,
            Timeout = options.Timeout,
            MaxTurns = options.MaxTurns,
            Permissions = GetPermissionsForType(agentType),
            MaxDepth = Math.Max(0, options.MaxDepth - 1), // Reduce depth for sub-agent
            Personality = new AgentPersonality
            {
                Style = ResponseStyle.Concise // Sub-agents should be concise
            }
        };
    }

    /// <summary>
    /// GeneralPurpose becomes Custom. Any unlisted value falls back to Explore.
    /// </summary>
    private static AgentType MapSubAgentType(global::IF.AI.Assistant.Core.Tools.SubAgentType type) => type switch
    {
        global::IF.AI.Assistant.Core.Tools.SubAgentType.Explore => AgentType.Explore,
        global::IF.AI.Assistant.Core.Tools.SubAgentType.Plan => AgentType.Plan,
        global::IF.AI.Assistant.Core.Tools.SubAgentType.Research => AgentType.Research,
        global::IF.AI.Assistant.Core.Tools.SubAgentType.GeneralPurpose => AgentType.Custom,
        _ => AgentType.Explore
    };

    /// <summary>
    /// Custom has no arm of its own, so it reaches the default and gets Standard.
    /// </summary>
    private static ModelTier GetModelTierForType(AgentType type) => type switch
    {
        AgentType.Explore => ModelTier.Fast,
        AgentType.Research => ModelTier.Standard,
        AgentType.Plan => ModelTier.Advanced,
        AgentType.Execute => ModelTier.Advanced,
        _ => ModelTier.Standard
    };

    /// <summary>
    /// Only Execute gets ReadWrite. Every other type, including Custom, gets ReadOnly.
    /// </summary>
    private static ToolPermissions GetPermissionsForType(AgentType type) => type switch
    {
        AgentType.Explore => ToolPermissions.ReadOnly,
        AgentType.Plan => ToolPermissions.ReadOnly,
        AgentType.Research => ToolPermissions.ReadOnly,
        AgentType.Execute => ToolPermissions.ReadWrite,
        _ => ToolPermissions.ReadOnly
    };

    private static string GetShortDescription(string task, global::IF.AI.Assistant.Core.Tools.SubAgentType type)
    {
        // Only the space character splits words, and runs of spaces collapse. Tabs and newlines
        // stay inside a word. For example, "find all usages of Foo in repo" with Explore gives
        // "Explore: find all usages of Foo...". An empty task gives "Explore: ".
        var words = task.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var shortTask = string.Join(" ", words.Take(5));
        if (words.Length > 5) shortTask += "...";
        return $"{type}: {shortTask}";
    }

    private static string GetOutputFileHint(string agentId)
    {
        // This is a bare file name with no directory. For example, ID "abc" gives "agent-abc.txt".
        return $"agent-{agentId}.txt";
    }

    private static SubAgentResult MapToSubAgentResult(AgentResult result)
    {
        // Content is returned only for Completed. Any other status yields the error text, or
        // "Agent failed" when the error is null.
        return new SubAgentResult
        {
            AgentId = result.AgentId,
            Result = result.Status == AgentStatus.Completed ? result.Content : (result.Error ?? "Agent failed"),
            Status = MapAgentStatus(result.Status),
            OutputFile = result.OutputFile
        };
    }

    /// <summary>
    /// Pending is reported as Running, and TimedOut is folded into Failed.
    /// </summary>
    private static SubAgentStatus MapAgentStatus(AgentStatus status) => status switch
    {
        AgentStatus.Pending => SubAgentStatus.Running,
        AgentStatus.Running => SubAgentStatus.Running,
        AgentStatus.Completed => SubAgentStatus.Completed,
        AgentStatus.Failed => SubAgentStatus.Failed,
        AgentStatus.Cancelled => SubAgentStatus.Cancelled,
        AgentStatus.TimedOut => SubAgentStatus.Failed,
        _ => SubAgentStatus.Failed
    };
}
