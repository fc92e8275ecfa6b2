/*
 * Sends one prompt to whichever backend the resolver returns at call time, with empty history and
 * no tools unless some are passed, and returns the response text. The backend and default system
 * prompt resolvers are read on each call, so later changes behind them take effect without
 * rebuilding this object. An input-size estimate is emitted only when both options and a sink
 * resolver were supplied.
 */
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Streaming;

namespace IF.Assistant.Core;

/// <summary>
/// Raw LLM text completion that delegates to the active <see cref="IAssistantBackend"/>.
/// No history, no RAG, no validation against conversation context -- pure prompt-in → text-out.
/// Used by Core services (e.g. BatchSummarizer) that need an LLM hop without needing a full
/// AssistantSession lifecycle.
/// </summary>
internal sealed class BackendRawCompletion : IRawCompletion
{
  /// <summary>
  /// These shared empty lists let every call pass non-null history and tools without allocating.
  /// </summary>
  private static readonly IReadOnlyList<ChatMessage> EmptyHistory = Array.Empty<ChatMessage>();
  private static readonly IReadOnlyList<ITool> EmptyTools = Array.Empty<ITool>();

  private readonly Func<IAssistantBackend> _backendResolver;
  private readonly Func<string> _defaultSystemPrompt;
  private readonly AssistantOptions? _options;
  private readonly Func<int?>? _contextWindowResolver;
  private readonly Func<Action<AssistantStreamFrame>?>? _sinkResolver;

  public BackendRawCompletion(
      Func<IAssistantBackend> backendResolver,
      Func<string> defaultSystemPrompt,
      AssistantOptions? options = null,
      Func<int?>? contextWindowResolver = null,
      Func<Action<AssistantStreamFrame>?>? sinkResolver = null)
  {
    _backendResolver = backendResolver ?? throw new ArgumentNullException(nameof(backendResolver));
    _defaultSystemPrompt = defaultSystemPrompt ?? throw new ArgumentNullException(nameof(defaultSystemPrompt));
    _options = options;
    _contextWindowResolver = contextWindowResolver;
    _sinkResolver = sinkResolver;
  }

  public async Task<string> CompleteAsync(
      string prompt,
      string? systemPromptOverride = null,
      IReadOnlyList<ITool>? tools = null,
      CancellationToken cancellationToken = default)
  {
    if (prompt is null) throw new ArgumentNullException(nameof(prompt));

    // A null backend is turned into an InvalidOperationException here, before ProcessAsync is
    // reached.
    var backend = _backendResolver();
    if (backend is null)
      throw new InvalidOperationException(
        "No active backend available for raw completion (all model tiers exhausted).");

    if (_options is not null && _sinkResolver is not null)
    {
      // Only the prompt text is measured; the system prompt is chosen afterwards and is not part
      // of the estimate.
      InputSizeEstimator.EstimateAndMaybeEmit(
          prompt,
          _options,
          _contextWindowResolver?.Invoke(),
          InputSizeSource.BackendRawCompletion,
          liveSink: null,
          sink: _sinkResolver());
    }

    // An empty-string override is kept as given; only null falls back to the default prompt.
    var systemPrompt = systemPromptOverride ?? _defaultSystemPrompt();
    var response = await backend.ProcessAsync(
        prompt,
        EmptyHistory,
        systemPrompt,
        tools ?? EmptyTools,
        cancellationToken).ConfigureAwait(false);

    // A null response content becomes an empty string, so callers never receive null.
    return response.Content ?? string.Empty;
  }
}
