using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Streaming;

namespace IF.AI.Assistant.Core;

/// <summary>
/// <see cref="IRawCompletion"/> backed by the active <see cref="IAssistantBackend"/>.
/// </summary>
/// <remarks>
/// <para>
/// The backend is resolved per call rather than captured once. The router can swap the
/// active model after <c>AssistantHost.Initialize</c> (the logic-core switches to its
/// fast tier inside a Roslyn request), and a captured instance would ignore that.
/// </para>
/// <para>
/// This is a single-pass completion: it does not run the tool-execution loop even when
/// <c>tools</c> is supplied, because tool declarations are the caller's
/// concern (the logic-core grammar declares its tools in its own system prompt). Tools
/// are still passed through so a backend that understands them can offer them.
/// </para>
/// </remarks>
internal sealed class BackendRawCompletion : IRawCompletion
{
    /// <summary>
    /// Shared empty lists, so each call passes a non-null history and tool list without allocating.
    /// </summary>
    private static readonly IReadOnlyList<ChatMessage> EmptyHistory = Array.Empty<ChatMessage>();
    private static readonly IReadOnlyList<ITool> EmptyTools = Array.Empty<ITool>();

    private readonly Func<IAssistantBackend?> _backendResolver;
    private readonly Func<string> _defaultSystemPrompt;
    private readonly AssistantOptions? _options;
    private readonly Func<int?>? _contextWindowResolver;
    private readonly Func<Action<AssistantStreamFrame>?>? _sinkResolver;

    public BackendRawCompletion(
        Func<IAssistantBackend?> backendResolver,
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
        if (prompt == null)
        {
            throw new ArgumentNullException(nameof(prompt));
        }

        // Resolved on every call, so a model swap by the router takes effect on the next
        // completion.
        var backend = _backendResolver();
        if (backend == null)
        {
            // Surface this distinctly: a null backend is the "all tiers exhausted" signal
            // the caller fail-closes on.
            throw new InvalidOperationException("No active backend available for raw completion (all model tiers exhausted).");
        }

        // The one path that reaches here without a built IPrompt — Roslyn's
        // fast-tier grammar sends RawPrompt = prompt through the host, which builds no
        // IPrompt at all (a grammar-formatted string, not a user question). This is
        // the only point where that string is exactly what will be sent, so this is
        // the one place the in-band size can be measured.
        //
        // Skipped when no options or no sink were wired.
        if (_options is not null && _sinkResolver is not null)
        {
            // Measured on the exact prompt text before the system prompt is added, and only when
            // both options and a sink resolver exist; the context window may be null when no
            // resolver was given.
            InputSizeEstimator.EstimateAndMaybeEmit(
                prompt, _options, _contextWindowResolver?.Invoke(), InputSizeSource.RawCompletion, toolName: null,
                sink: _sinkResolver());
        }

        // An explicit override, even an empty string, replaces the default; only null falls back
        // to the resolver.
        var systemPrompt = systemPromptOverride ?? _defaultSystemPrompt();

        // History is always empty: every call is a one-shot prompt with no prior turns, and no
        // further argument is supplied in the fifth position.
        var response = await backend.ProcessAsync(
            prompt,
            EmptyHistory,
            systemPrompt,
            tools ?? EmptyTools,
            null,
            cancellationToken).ConfigureAwait(false);

        // A response with null content becomes an empty string so callers never see null.
        return response.Content ?? string.Empty;
    }

}
