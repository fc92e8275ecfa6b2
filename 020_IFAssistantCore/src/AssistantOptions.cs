using IF.Assistant.Abstractions.Context;
using IF.Assistant.Core.Context;

namespace IF.Assistant.Core;

/// <summary>
/// Configuration options for the Assistant.
/// </summary>
public sealed class AssistantOptions
{
  /// <summary>
  /// Maximum conversation history messages to retain.
  /// Default is 20.
  /// </summary>
  public int MaxHistoryMessages { get; set; } = 20;

  /// <summary>
  /// Options for ephemeral context (RAG).
  /// Controls whether assistant-data.json is loaded and injected into prompts.
  /// </summary>
  public EphemeralContextOptions? ContextOptions { get; set; }

  /// <summary>
  /// System prompt to prepend to all conversations.
  /// </summary>
  public string? SystemPrompt { get; set; }

  /// <summary>
  /// Cloud Brain endpoint URL.
  /// </summary>
  public string? CloudBrainEndpoint { get; set; }

  /// <summary>
  /// Cloud Brain API key.
  /// </summary>
  public string? CloudBrainApiKey { get; set; }

  /// <summary>
  /// Enable channel-prefix parsing for UI streams (e.g., [[reply_to_current]]).
  /// Default is false (LLM output passes through unchanged).
  /// </summary>
  public bool ChannelParsingEnabled { get; set; } = false;

  /// <summary>
  /// Cache TTL for local machine context.
  /// Default is 5 minutes to balance performance with freshness.
  /// </summary>
  public TimeSpan CacheTtl { get; set; } = TimeSpan.FromMinutes(5);

  /// <summary>
  /// Triggers that should cause fallthrough from local brain to more capable tier.
  /// The local brain examines each query for these patterns.
  /// </summary>
  public IReadOnlyList<string> FallbackTriggers { get; set; } = new List<string>
  {
      "error rate",
      "latency",
      "what happened",
      "why is",
      "which services",
      "show me",
      "telemetry",
      "logs",
      "traces",
      "metrics"
  };

  /// <summary>
  /// Options for context preservation summarization.
  /// Default summarizes when context reaches 80% of available space.
  /// </summary>
  public ContextPreservationOptions? ContextPreservation { get; set; }

  /// <summary>
  /// Options for workspace auto-detection when running from command line.
  /// </summary>
  public WorkspaceContextOptions? WorkspaceContext { get; set; }

  /// <summary>
  /// Maximum output tokens for LLM responses. Default is 16384.
  /// Prevents truncated responses from tight output caps.
  /// </summary>
  public int MaxOutputTokens { get; set; } = 16384;

  /// <summary>
  /// When true, assistant-data.json is built and pushed to the IF.ecosystem.support.context
  /// RabbitMQ queue on first message. Default is true.
  /// </summary>
  public bool PublishWorkspaceContext { get; set; } = true;

  /// <summary>
  /// Fraction of the model's input window above which an InputSizeEstimate warning is emitted (0.0-1.0).
  /// Default is 0.5.
  /// </summary>
  public double InputSizeEstimateWarningThresholdRatio { get; set; } = 0.5;

  /// <summary>
  /// Minimum token estimate before the percent-of-window threshold applies. Below this, no warning fires even
  /// if the ratio is exceeded (small window guard).
  /// </summary>
  public int InputSizeEstimateWarningThresholdTokens { get; set; } = 32000;
}
