namespace IF.AI.Assistant.Core.Features;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Personality;
using IF.AI.Assistant.Core.Context;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

/// <summary>
/// Options for configuring the AI Assistant service.
/// </summary>
public class AssistantServiceOptions
{
    /// <summary>
    /// Path to the workspace directory containing identity files and skills.
    /// </summary>
    public string? WorkspacePath { get; set; }

    /// <summary>
    /// Name of the workspace/agent.
    /// </summary>
    public string? WorkspaceName { get; set; }

    /// <summary>
    /// Optional persona for tone and style. Defaults to Cadence, the friendly one.
    /// </summary>
    public Persona? Persona { get; set; } = IF.AI.Assistant.Abstractions.Personality.Persona.Cadence;

    /// <summary>
    /// Optional fallback endpoint for cloud-brain calls.
    /// </summary>
    public string? CloudBrainEndpoint { get; set; }

    /// <summary>
    /// Optional auth key for cloud-brain calls.
    /// </summary>
    public string? CloudBrainApiKey { get; set; }

    /// <summary>
    /// Substrings that escalate dispatch to <see cref="CloudBrainEndpoint"/>.
    /// </summary>
    public List<string> FallbackTriggers { get; set; } = new();

    /// <summary>
    /// Maximum number of conversation history messages to keep.
    /// </summary>
    public int MaxHistory { get; set; } = 20;

    /// <summary>
    /// Maximum output tokens for chat completions. Default 16384.
    /// </summary>
    public int MaxOutputTokens { get; set; } = 16384;

    /// <summary>
    /// Number of recent history turns that retain inline image content.
    /// Defaults to 1.
    /// </summary>
    public int RetainedHistoryImages { get; set; } = 1;

    /// <summary>
    /// Backend factory function. Receives workspace, returns IAssistantBackend.
    /// </summary>
    public Func<UnifiedWorkspace, IAssistantBackend>? BackendFactory { get; set; }

    /// <summary>
    /// Options for ephemeral host context publishing.
    /// </summary>
    public EphemeralContextOptions? ContextOptions { get; set; }

    /// <summary>
    /// When true, the thinking channel is enabled.
    /// </summary>
    public bool ThinkingChannelEnabled { get; set; }

    /// <summary>
    /// Ambient workspace context options.
    /// </summary>
    public WorkspaceContextOptions? WorkspaceContext { get; set; }

    /// <summary>
    /// When true, the agent is provisioned a localization document in its workspace.
    /// Default false.
    /// </summary>
    public bool EnableLocalizationDocument { get; set; }

    /// <summary>
    /// Cap on tool-call rounds within a single chat turn. Default 10.
    /// </summary>
    public int MaxToolRounds { get; set; } = 10;

    /// <summary>
    /// Publish an ambient workspace context at the start of every chat turn. Default true.
    /// </summary>
    public bool PublishWorkspaceContext { get; set; } = true;
}
