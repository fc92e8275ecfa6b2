using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Services;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Backend.SemanticKernel;

/// <summary>
/// Backend implementation using Microsoft Semantic Kernel.
/// </summary>
public sealed class SemanticKernelBackend : IAssistantBackend, IVisionCapableBackend, IConfigurableOutputBackend, IConfigurableHistoryBackend, IConfigurableToolRoundsBackend, IModelNamedBackend
{
    /// <summary>
    /// JSON serializer options for tool argument deserialization.
    /// Uses camelCase naming policy and case-insensitive property matching
    /// to correctly map tool parameter properties from LLM-generated JSON.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true)
        }
    };

    private readonly Kernel _kernel;
    private readonly IChatCompletionService _chatCompletion;
    private readonly ILogger<SemanticKernelBackend> _logger;
    private int _maxToolRounds;

    /// <summary>
    /// Event raised when a tool is about to be invoked.
    /// </summary>
    public event EventHandler<ToolExecutingEventArgs>? ToolExecuting;

    /// <summary>
    /// Event raised when a tool has finished execution.
    /// </summary>
    public event EventHandler<ToolExecutedEventArgs>? ToolExecuted;

    /// <summary>
    /// Whether this backend supports vision (image input).
    /// Defaults to true for backward compatibility.
    /// </summary>
    public bool SupportsVision { get; set; } = true;

    /// <summary>
    /// Cap on the tokens the model may generate per completion, forwarded
    /// to providers as <c>max_tokens</c>. Null lets the model decide.
    /// </summary>
    public int? MaxOutputTokens { get; set; }

    /// <summary>
    /// Formats a tool result for the model: the error text behind the plain
    /// "Error: " prefix on failure, and the result text otherwise, each
    /// untrusted-wrapped when the tool's output is untrusted.
    /// </summary>
    internal static string FormatToolResult(ITool tool, ToolResult result)
    {
        // On failure the result is always returned with the "Error: " prefix. For an untrusted
        // tool the prefix stays outside the wrapper, and only the error text is wrapped.
        if (!result.IsSuccess)
        {
            string error = result.Error ?? "Unknown error";
            return tool is IUntrustedOutput
                ? "Error: " + UntrustedOutputWrapper.Wrap(tool.Name, error)
                : "Error: " + error;
        }

        // A null value becomes an empty string, so the model always receives a string.
        string content = result.Value?.ToString() ?? string.Empty;
        return tool is IUntrustedOutput
            ? UntrustedOutputWrapper.Wrap(tool.Name, content)
            : content;
    }

    /// <inheritdoc />
    public int RetainedHistoryImages { get; set; } = 1;

    /// <inheritdoc />
    public int MaxToolRounds
    {
        get => _maxToolRounds;
        // Every assignment passes through ToolRoundLimit.Validate, so the stored budget is always
        // a validated value.
        set => _maxToolRounds = ToolRoundLimit.Validate(value);
    }

    /// <inheritdoc />
    public string ModelName => _chatCompletion.GetModelId();

    /// <summary>
    /// Caps tool rounds by observation. When the budgeted rounds are spent, the model
    /// is asked once for its final answer with tool calls forbidden
    /// (FunctionChoiceBehavior.None), and the tool activity left in the history is
    /// completed so every remaining call has a result.
    /// </summary>
    private sealed class ToolRoundLimiter : IAutoFunctionInvocationFilter
    {
        private readonly int _maxRounds;

        /// <summary>
        /// What the denied tool call observes in place of real tool output.
        /// </summary>
        internal const string Refusal = "Tool calls are not allowed now. Answer the user with what you have.";

        // The real result of each call from the last budgeted round, used to
        // complete the history before the final answer is requested.
        private readonly Dictionary<string, object?> _lastRound = new Dictionary<string, object?>(StringComparer.Ordinal);

        /// <summary>
        /// The budget is captured once per request. Changing MaxToolRounds later does not affect a
        /// limiter that is already running.
        /// </summary>
        public ToolRoundLimiter(int maxRounds) => _maxRounds = maxRounds;

        public bool Reached { get; private set; }

        public async Task OnAutoFunctionInvocationAsync(
            AutoFunctionInvocationContext context,
            Func<AutoFunctionInvocationContext, Task> next)
        {
            // A single model response can request several tool calls. This is true only for the
            // final call of that batch, and termination is decided there so that the earlier calls
            // in the batch still run or get a result.
            bool last = context.FunctionSequenceIndex == context.FunctionCount - 1;

            // Once the budget is spent, any further call is answered with the refusal text instead
            // of being run. Termination waits for the last call of the batch, so every call in it
            // still gets a result.
            if (Reached)
            {
                // Returning without calling next means the tool never executes for this call.
                context.Result = new FunctionResult(context.Function, Refusal);
                context.Terminate = last;
                return;
            }

            // The tool runs before the round check, so every call within the budget produces its
            // real result.
            await next(context).ConfigureAwait(false);

            // Only the last budgeted round is recorded.
            if (context.RequestSequenceIndex + 1 < _maxRounds) return;

            string? callId = context.ToolCallId;
            // Results are keyed by tool call id. A call without an id is not recorded, so
            // CompleteHistory will later remove it.
            if (callId is not null) _lastRound[callId] = context.Result.GetValue<object>();
            // Terminating after the last call of the final budgeted round stops the automatic loop
            // without requesting another round. Reached then tells the caller to run the forced
            // final round.
            if (last)
            {
                // Stop within the original budget instead of forcing one past it.
                context.Terminate = true;
                Reached = true;
            }
        }

        /// <summary>
        /// Completes the history after the round budget is spent: each call without a
        /// result gets its recorded result from the last budgeted round, calls with no
        /// recorded result are removed, and an assistant message emptied by that
        /// removal is removed with it.
        /// </summary>
        public void CompleteHistory(ChatHistory chatHistory)
        {
            // These are the ids that already have a result anywhere in the history. Only calls
            // outside this set need completing, and ordinal comparison matches ids exactly.
            var answered = new HashSet<string>(
                chatHistory
                    .SelectMany(m => m.Items)
                    .OfType<FunctionResultContent>()
                    .Select(r => r.CallId)
                    .Where(id => id is not null)!,
                StringComparer.Ordinal);

            // The loop index is adjusted inside the body, because messages are inserted after i
            // and removed at i.
            for (int i = 0; i < chatHistory.Count; i++)
            {
                ChatMessageContent message = chatHistory[i];
                var calls = message.Items
                    .OfType<FunctionCallContent>()
                    .Where(c => c.Id is null || !answered.Contains(c.Id))
                    .ToList();
                if (calls.Count == 0) continue;

                // Calls with a recorded result are answered; the rest are removed.
                var resolved = calls.Where(c => c.Id is not null && _lastRound.ContainsKey(c.Id)).ToList();
                // Every call left here has neither a result in the history nor a recorded result.
                // Keeping one would leave a call without an answer in the request.
                foreach (FunctionCallContent unresolved in calls.Except(resolved)) message.Items.Remove(unresolved);

                if (resolved.Count > 0)
                {
                    // Each result carries the function and plugin name of the call it answers.
                    var reply = new ChatMessageContent(AuthorRole.Tool, content: null);
                    foreach (FunctionCallContent rc in resolved)
                        reply.Items.Add(new FunctionResultContent(rc.FunctionName, rc.PluginName, rc.Id, _lastRound[rc.Id!]));
                    // The tool message is placed directly after the assistant message whose calls
                    // it answers. The next line skips past it so it is not scanned as a
                    // call-bearing message.
                    chatHistory.Insert(i + 1, reply);
                    i++;
                }
                else if (message.Items.Count == 0)
                {
                    // The post-decrement keeps i on the element that now occupies this slot after
                    // removal, so the next iteration does not skip it.
                    chatHistory.RemoveAt(i--);
                }
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of <see cref="SemanticKernelBackend"/> using dependency injection.
    /// </summary>
    /// <param name="kernel">The Semantic Kernel instance.</param>
    /// <param name="logger">Optional logger.</param>
    public SemanticKernelBackend(
        Kernel kernel,
        ILogger<SemanticKernelBackend>? logger = null)
    {
        _kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
        _chatCompletion = kernel.GetRequiredService<IChatCompletionService>();
        _logger = logger ?? NullLogger<SemanticKernelBackend>.Instance;
    }

    /// <summary>
    /// Processes a user prompt with conversation history and available tools.
    /// </summary>
    public async Task<AssistantResponse> ProcessAsync(
        string prompt,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        string? conversationId,
        CancellationToken cancellationToken = default)
    {
        // Thread-safe capture of tool invocations
        var capturedInvocations = new System.Collections.Concurrent.ConcurrentBag<ToolInvocation>();

        // Build chat history (System + User + Assistant + Tool messages)
        var chatHistory = BuildChatHistory(systemPrompt, history, RetainedHistoryImages);
        // The new prompt is added after the history, so it is the last message the model sees.
        chatHistory.AddUserMessage(prompt);

        // Create kernel with tools
        var kernel = CreateKernelWithTools(tools, capturedInvocations);
        var chatService = kernel.GetRequiredService<IChatCompletionService>();
        // The limiter is registered on the per-request kernel. This kernel is a clone whenever
        // tools exist, so each request gets its own limiter and round state.
        var limiter = AddToolRoundLimiter(kernel, tools);

        // Configure execution settings for automatic tool invocation
        var settings = CreateExecutionSettings(tools, conversationId);

        _logger.LogDebug(
            "Making chat request with {ToolCount} tools, {PluginCount} plugins, FunctionChoiceBehavior={Behavior}",
            tools.Count,
            kernel.Plugins.Count,
            settings.FunctionChoiceBehavior?.GetType().Name ?? "null");

        try
        {
            // CompleteAsync can issue a second request. A content-filter error from either request
            // is translated by the catch below.
            var response = await CompleteAsync(chatService, chatHistory, settings, kernel, limiter, cancellationToken);

            _logger.LogDebug(
                "Chat response received, captured {InvocationCount} tool invocations",
                capturedInvocations.Count);

            // Token usage is read only from the returned message. When the forced final round
            // runs, that is the final round's metadata.
            var (promptTokens, responseTokens) = ExtractTokenUsage(response.Metadata);

            return new AssistantResponse
            {
                Content = response.Content ?? string.Empty,
                Source = ResponseSource.Query,
                ToolInvocations = capturedInvocations.ToList(),
                PromptTokens = promptTokens,
                ResponseTokens = responseTokens
            };
        }
        catch (Exception ex) when (ContentFilterException.IsContentFilterError(ex))
        {
            // Only errors recognised as content-filter errors are translated. Every other
            // exception propagates unchanged.
            throw ContentFilterException.FromHttpException(ex);
        }
    }

    /// <summary>
    /// Processes a user prompt with multimodal content (text and/or images) and conversation history.
    /// </summary>
    public async Task<AssistantResponse> ProcessAsync(
        IEnumerable<ContentPart> contentParts,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        string? conversationId,
        CancellationToken cancellationToken = default)
    {
        var capturedInvocations = new System.Collections.Concurrent.ConcurrentBag<ToolInvocation>();

        var chatHistory = BuildChatHistory(systemPrompt, history, RetainedHistoryImages);

        // Add multimodal user message (text + image parts)
        AddMultimodalUserMessage(chatHistory, contentParts);

        var kernel = CreateKernelWithTools(tools, capturedInvocations);
        var chatService = kernel.GetRequiredService<IChatCompletionService>();
        var limiter = AddToolRoundLimiter(kernel, tools);
        var settings = CreateExecutionSettings(tools, conversationId);

        try
        {
            var response = await CompleteAsync(chatService, chatHistory, settings, kernel, limiter, cancellationToken);

            var (promptTokens, responseTokens) = ExtractTokenUsage(response.Metadata);

            return new AssistantResponse
            {
                Content = response.Content ?? string.Empty,
                Source = ResponseSource.Query,
                ToolInvocations = capturedInvocations.ToList(),
                PromptTokens = promptTokens,
                ResponseTokens = responseTokens
            };
        }
        catch (Exception ex) when (ContentFilterException.IsContentFilterError(ex))
        {
            throw ContentFilterException.FromHttpException(ex);
        }
    }

    /// <summary>
    /// Processes a user prompt with streaming response.
    /// </summary>
    public IAsyncEnumerable<string> ProcessStreamingAsync(
        string prompt,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        string? conversationId,
        CancellationToken cancellationToken = default)
    {
        // A non-async wrapper returns the iterator directly, with cancellation bound through
        // EnumeratorCancellation in the core method.
        return ProcessStreamingCoreAsync(prompt, history, systemPrompt, tools, conversationId, cancellationToken);
    }

    private async IAsyncEnumerable<string> ProcessStreamingCoreAsync(
        string prompt,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        string? conversationId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Thread-safe capture of tool invocations
        var capturedInvocations = new System.Collections.Concurrent.ConcurrentBag<ToolInvocation>();

        // Build chat history
        var chatHistory = BuildChatHistory(systemPrompt, history, RetainedHistoryImages);
        chatHistory.AddUserMessage(prompt);

        // Create kernel with tools
        var kernel = CreateKernelWithTools(tools, capturedInvocations);
        var chatService = kernel.GetRequiredService<IChatCompletionService>();
        var limiter = AddToolRoundLimiter(kernel, tools);

        // Configure automatic function invocation
        var settings = CreateExecutionSettings(tools, conversationId);

        // The token is passed both to StreamAsync and to GetAsyncEnumerator.
        // EnumeratorCancellation combines them, so either one can cancel.
        await using var enumerator = StreamAsync(chatService, chatHistory, settings, kernel, limiter, cancellationToken)
            .GetAsyncEnumerator(cancellationToken);

        while (true)
        {
            bool hasNext;
            // The try covers only MoveNextAsync, because a yield cannot appear inside a try that
            // has a catch clause. Content-filter errors are still translated per chunk.
            try
            {
                hasNext = await enumerator.MoveNextAsync();
            }
            catch (Exception ex) when (ContentFilterException.IsContentFilterError(ex))
            {
                throw ContentFilterException.FromHttpException(ex);
            }

            if (!hasNext) break;

            var chunk = enumerator.Current;
            // Empty chunks, such as metadata-only updates, are skipped so the caller receives only
            // text.
            if (!string.IsNullOrEmpty(chunk.Content))
            {
                yield return chunk.Content;
            }
        }
    }

    /// <summary>
    /// Processes a user prompt with multimodal content and streaming response.
    /// </summary>
    public IAsyncEnumerable<string> ProcessStreamingAsync(
        IEnumerable<ContentPart> contentParts,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        string? conversationId,
        CancellationToken cancellationToken = default)
    {
        return ProcessStreamingCoreAsync(contentParts, history, systemPrompt, tools, conversationId, cancellationToken);
    }

    private async IAsyncEnumerable<string> ProcessStreamingCoreAsync(
        IEnumerable<ContentPart> contentParts,
        IReadOnlyList<ChatMessage> history,
        string systemPrompt,
        IReadOnlyList<ITool> tools,
        string? conversationId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var capturedInvocations = new System.Collections.Concurrent.ConcurrentBag<ToolInvocation>();

        var chatHistory = BuildChatHistory(systemPrompt, history, RetainedHistoryImages);

        // Add multimodal user message
        AddMultimodalUserMessage(chatHistory, contentParts);

        var kernel = CreateKernelWithTools(tools, capturedInvocations);
        var chatService = kernel.GetRequiredService<IChatCompletionService>();
        var limiter = AddToolRoundLimiter(kernel, tools);
        var settings = CreateExecutionSettings(tools, conversationId);

        await using var enumerator = StreamAsync(chatService, chatHistory, settings, kernel, limiter, cancellationToken)
            .GetAsyncEnumerator(cancellationToken);

        while (true)
        {
            bool hasNext;
            try
            {
                hasNext = await enumerator.MoveNextAsync();
            }
            catch (Exception ex) when (ContentFilterException.IsContentFilterError(ex))
            {
                throw ContentFilterException.FromHttpException(ex);
            }

            if (!hasNext) break;

            var chunk = enumerator.Current;
            if (!string.IsNullOrEmpty(chunk.Content))
            {
                yield return chunk.Content;
            }
        }
    }

    private static void AddMultimodalUserMessage(ChatHistory chatHistory, IEnumerable<ContentPart> contentParts)
    {
        var items = new ChatMessageContentItemCollection();

        foreach (var part in contentParts)
        {
            switch (part)
            {
                case IF.AI.Assistant.Abstractions.TextContent textContent:
                    items.Add(new Microsoft.SemanticKernel.TextContent(textContent.Text));
                    break;
                case IF.AI.Assistant.Abstractions.ImageContent imageContent:
                    // FromBase64String throws a FormatException when the data is not valid base64,
                    // and that exception propagates to the caller.
                    var bytes = System.Convert.FromBase64String(imageContent.Base64Data);
                    items.Add(new Microsoft.SemanticKernel.ImageContent(bytes, imageContent.MediaType));
                    break;
            }
        }

        // All parts go into one user message, so the text and images the model sees stay in their
        // original order.
        chatHistory.Add(new ChatMessageContent(AuthorRole.User, items));
    }

    /// <summary>
    /// Builds a ChatHistory collection from the system prompt and conversation history.
    /// </summary>
    private static ChatHistory BuildChatHistory(
        string systemPrompt,
        IReadOnlyList<ChatMessage> history,
        int maxHistoryImages)
    {
        var chatHistory = new ChatHistory();

        // Add system message if provided
        if (!string.IsNullOrEmpty(systemPrompt))
        {
            chatHistory.AddSystemMessage(systemPrompt);
        }

        // The image bound is applied before conversion, so older images beyond the retained count
        // are not sent to the model.
        history = HistoryImagePolicy.ApplyBound(history, maxHistoryImages);

        // Add conversation history in order
        foreach (var message in history)
        {
            switch (message.Role)
            {
                case ChatRole.User:
                    // A user message with content parts is rebuilt as multimodal content, and its
                    // plain Content is not used.
                    if (message.ContentParts is { Count: > 0 })
                    {
                        AddMultimodalUserMessage(chatHistory, message.ContentParts);
                    }
                    else
                    {
                        chatHistory.AddUserMessage(message.Content);
                    }
                    break;
                case ChatRole.Assistant:
                    // Assistant tool calls are rebuilt with their ids so that the following Tool
                    // messages, which carry the same ToolCallId, match them.
                    if (message.ToolCalls is { Count: > 0 })
                    {
                        var assistantWithCalls = new ChatMessageContent(AuthorRole.Assistant, content: null);
                        foreach (var tc in message.ToolCalls)
                        {
                            assistantWithCalls.Items.Add(new FunctionCallContent(
                                functionName: tc.Name,
                                id: tc.Id,
                                arguments: DeserializeArguments(tc.Arguments)));
                        }
                        chatHistory.Add(assistantWithCalls);
                    }
                    else
                    {
                        chatHistory.AddAssistantMessage(message.Content);
                    }
                    break;
                case ChatRole.System:
                    chatHistory.AddSystemMessage(message.Content);
                    break;
                case ChatRole.Tool:
                    var toolMsg = new ChatMessageContent(AuthorRole.Tool, content: null);
                    // The function and plugin names are unknown here, so only the call id links
                    // this result to its call.
                    toolMsg.Items.Add(new FunctionResultContent(
                        functionName: null,
                        pluginName: null,
                        callId: message.ToolCallId,
                        result: message.Content));
                    chatHistory.Add(toolMsg);
                    break;
            }
        }

        return chatHistory;
    }

    /// <summary>
    /// Deserializes a JSON string of tool arguments into a <see cref="KernelArguments"/> dictionary.
    /// </summary>
    private static KernelArguments? DeserializeArguments(string? json)
    {
        // Null or empty arguments produce null. Malformed JSON throws a JsonException from
        // Deserialize.
        if (string.IsNullOrEmpty(json)) return null;

        var dict = JsonSerializer.Deserialize<Dictionary<string, object?>>(json);
        return dict is not null ? new KernelArguments(dict) : null;
    }

    /// <summary>
    /// Creates PromptExecutionSettings configured for automatic tool invocation.
    /// Uses FunctionChoiceBehavior.Auto when tools are available.
    /// </summary>
    private PromptExecutionSettings CreateExecutionSettings(IReadOnlyList<ITool> tools, string? conversationId)
    {
        var settings = new PromptExecutionSettings
        {
            FunctionChoiceBehavior = tools.Count > 0
                ? FunctionChoiceBehavior.Auto(autoInvoke: true)
                : null
        };

        // Only positive caps are sent. Null, 0 or a negative value leaves max_tokens out entirely.
        if (MaxOutputTokens is > 0)
        {
            // Both this block and the next one create ExtensionData only when it is missing, so
            // either key can be added alone or both together.
            settings.ExtensionData ??= new Dictionary<string, object>();
            settings.ExtensionData["max_tokens"] = MaxOutputTokens.Value;
        }

        // Tell the provider which conversation this request belongs to, so it can
        // correlate the requests of one conversation for its own scheduling. Ids
        // are validated first: this is on the wire, and an invalid id is omitted.
        if (ConversationIds.IsValid(conversationId))
        {
            settings.ExtensionData ??= new Dictionary<string, object>();
            settings.ExtensionData["conversation_id"] = conversationId;
        }

        return settings;
    }

    /// <summary>
    /// Registers a <see cref="ToolRoundLimiter"/> on the kernel when any tool is available.
    /// </summary>
    private ToolRoundLimiter? AddToolRoundLimiter(Kernel kernel, IReadOnlyList<ITool> tools)
    {
        // No tools means no possible tool calls, so no limiter is needed and the caller checks for
        // null.
        if (tools.Count == 0) return null;

        var limiter = new ToolRoundLimiter(_maxToolRounds);
        kernel.AutoFunctionInvocationFilters.Add(limiter);
        return limiter;
    }

    /// <summary>
    /// Obtains the final chat message, forcing one last round with tool calls
    /// forbidden when the round budget is spent.
    /// </summary>
    private async Task<ChatMessageContent> CompleteAsync(
        IChatCompletionService chatService,
        ChatHistory chatHistory,
        PromptExecutionSettings settings,
        Kernel kernel,
        ToolRoundLimiter? limiter,
        CancellationToken cancellationToken)
    {
        var response = await chatService.GetChatMessageContentAsync(chatHistory, settings, kernel, cancellationToken);

        // This is the common path. Without tools there is no limiter, and when the budget is not
        // spent the first response is already the answer.
        if (limiter is null || !limiter.Reached) return response;

        LogToolLimitReached();
        // The history must be completed before the second request, because a call left without a
        // result in the history would be sent with the forced final request.
        limiter.CompleteHistory(chatHistory);

        // The model is asked once more with the same history and with tool calls forbidden. The
        // result is the final answer and no further round follows.
        var final = await chatService.GetChatMessageContentAsync(
            chatHistory,
            FinalSettings(settings),
            kernel,
            cancellationToken);

        // A forced round that still returns a tool message is reported as an
        // empty assistant answer instead.
        return final.Role == AuthorRole.Tool
            ? new ChatMessageContent(AuthorRole.Assistant, string.Empty)
            : final;
    }

    /// <summary>
    /// Iterates the response stream, forcing one last round with tool calls forbidden
    /// when the round budget is spent (see <see cref="CompleteAsync"/>).
    /// </summary>
    private async IAsyncEnumerable<StreamingChatMessageContent> StreamAsync(
        IChatCompletionService chatService,
        ChatHistory chatHistory,
        PromptExecutionSettings settings,
        Kernel kernel,
        ToolRoundLimiter? limiter,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var response = chatService.GetStreamingChatMessageContentsAsync(
            chatHistory, settings, kernel, cancellationToken);

        await foreach (var chunk in response)
        {
            // Tool-role chunks carry function results rather than answer text, so they are never
            // passed to the caller.
            if (chunk.Role == AuthorRole.Tool) continue;
            yield return chunk;
        }

        // The history can only be completed after the first stream has been fully drained, because
        // the limiter sets Reached while that stream is being enumerated.
        if (limiter is null || !limiter.Reached) yield break;

        LogToolLimitReached();
        limiter.CompleteHistory(chatHistory);

        response = chatService.GetStreamingChatMessageContentsAsync(
            chatHistory, FinalSettings(settings), kernel, cancellationToken);

        await foreach (var chunk in response)
        {
            if (chunk.Role == AuthorRole.Tool) continue;
            yield return chunk;
        }
    }

    private void LogToolLimitReached() =>
        _logger.LogInformation(
            "Tool round limit ({MaxToolRounds}) reached; asking for the answer with tool calls forbidden",
            _maxToolRounds);

    /// <summary>
    /// Copies a request's settings with tool calls forbidden for the forced final
    /// round; everything else — service and model selection, extension data such
    /// as the conversation id and output caps — is carried over.
    /// </summary>
    private static PromptExecutionSettings FinalSettings(PromptExecutionSettings settings) => new()
    {
        ServiceId = settings.ServiceId,
        ModelId = settings.ModelId,
        ExtensionData = settings.ExtensionData,
        FunctionChoiceBehavior = FunctionChoiceBehavior.None()
    };

    /// <summary>
    /// Creates a kernel clone with the provided tools registered as functions.
    /// Captures tool invocations via the provided ConcurrentBag.
    /// </summary>
    private Kernel CreateKernelWithTools(
        IReadOnlyList<ITool> tools,
        System.Collections.Concurrent.ConcurrentBag<ToolInvocation> invocations)
    {
        // Without tools the shared kernel is used directly, and no plugin or filter is added to
        // it.
        if (tools.Count == 0)
            return _kernel;

        // Clone the kernel and add tools as plugins
        var kernel = _kernel.Clone();

        // Create kernel plugins from tools
        var plugin = CreateToolPlugin(tools, invocations);
        kernel.Plugins.Add(plugin);

        return kernel;
    }

    /// <summary>
    /// Creates a KernelPlugin from a collection of tools.
    /// </summary>
    private KernelPlugin CreateToolPlugin(
        IReadOnlyList<ITool> tools,
        System.Collections.Concurrent.ConcurrentBag<ToolInvocation> invocations)
    {
        var functions = new List<KernelFunction>();

        foreach (var tool in tools)
        {
            var function = CreateKernelFunction(tool, invocations);
            functions.Add(function);
            _logger.LogDebug(
                "Registered tool: {ToolName} with {ParamCount} parameters",
                tool.Name,
                function.Metadata.Parameters.Count);

            // Log parameter details
            foreach (var param in function.Metadata.Parameters)
            {
                _logger.LogDebug(
                    "  {ToolName} param: {ParamName} type={ParamType} required={IsRequired} desc={Description}",
                    tool.Name,
                    param.Name,
                    param.ParameterType?.Name ?? "unknown",
                    param.IsRequired,
                    param.Description?.Substring(0, Math.Min(50, param.Description?.Length ?? 0)));
            }
        }

        // All tools are registered together under one plugin, "Tools".
        return KernelPluginFactory.CreateFromFunctions("Tools", functions);
    }

    /// <summary>
    /// Creates a KernelFunction from an ITool instance.
    /// </summary>
    private KernelFunction CreateKernelFunction(ITool tool, System.Collections.Concurrent.ConcurrentBag<ToolInvocation> invocations)
    {
        // Get the tool's parameter type
        var toolType = tool.ParameterType;
        // EmptyParameters marks a tool that takes no arguments. Such a tool gets no parameter
        // metadata and receives the singleton instance.
        var isEmptyParams = toolType == typeof(EmptyParameters);

        // Build parameter metadata for SK
        var parameterMetadata = BuildParameterMetadata(toolType);

        _logger.LogDebug(
            "Building KernelFunction for {ToolName} with {ParamCount} parameters",
            tool.Name,
            parameterMetadata.Count);

        // Log each parameter for debugging
        foreach (var param in parameterMetadata)
        {
            _logger.LogDebug(
                "  {ToolName} KernelParameterMetadata: {ParamName} type={Type} required={Required}",
                tool.Name,
                param.Name,
                param.ParameterType?.Name ?? "null",
                param.IsRequired);
        }

        // Create the method delegate that SK will invoke
        var function = CreateDynamicKernelFunction(tool, toolType, isEmptyParams, parameterMetadata, _logger, invocations);

        _logger.LogDebug(
            "Created KernelFunction {FuncName} with {MetaParamCount} metadata params",
            function.Name,
            function.Metadata.Parameters.Count);

        // Log back to verify
        foreach (var param in function.Metadata.Parameters)
        {
            _logger.LogDebug(
                "  {FuncName} metadata param: {ParamName}",
                function.Name,
                param.Name);
        }

        return function;
    }

    /// <summary>
    /// Creates a KernelFunction dynamically based on a tool's parameter type.
    /// </summary>
    private KernelFunction CreateDynamicKernelFunction(
        ITool tool,
        Type parameterType,
        bool isEmptyParams,
        List<KernelParameterMetadata> parameterMetadata,
        ILogger logger,
        System.Collections.Concurrent.ConcurrentBag<ToolInvocation> invocations)
    {
        // Create the method delegate - non-nullable return
        Func<KernelArguments, CancellationToken, Task<string>> invokeToolWithArguments = new ToolInvocationWrapper(
            tool, parameterType, isEmptyParams, logger, this, invocations).InvokeToolWithArgumentsAsync;

        // The parameters are passed explicitly, so the model sees the tool's own properties rather
        // than the delegate's KernelArguments and CancellationToken.
        return KernelFunctionFactory.CreateFromMethod(
            method: invokeToolWithArguments,
            functionName: tool.Name,
            description: tool.Description,
            parameters: parameterMetadata,
            returnParameter: null);
    }

    /// <summary>
    /// Builds parameter metadata from a tool's parameter type for Semantic Kernel.
    /// A parameter is required when its type is a non-nullable value type, when its
    /// property carries a RequiredAttribute, or when its description mentions "required".
    /// </summary>
    private static List<KernelParameterMetadata> BuildParameterMetadata(Type parameterType)
    {
        var metadata = new List<KernelParameterMetadata>();

        // A null type or EmptyParameters produces an empty list, so the function is declared with
        // no parameters.
        if (parameterType == null || parameterType == typeof(EmptyParameters))
        {
            return metadata;
        }

        // Get all public properties that can be read
        var properties = parameterType.GetProperties(
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        foreach (var prop in properties)
        {
            // Both JsonIgnore properties and write-only properties are left out of what the model
            // is offered.
            if (!prop.CanRead) continue;

            // Skip properties marked with JsonIgnore
            if (prop.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>() != null)
                continue;

            // Get the parameter name from JsonPropertyName attribute or convert to camelCase
            var jsonAttr = prop.GetCustomAttribute<System.Text.Json.Serialization.JsonPropertyNameAttribute>();
            // An explicit JsonPropertyName wins. Otherwise the name is camelCased to match the
            // JsonOptions naming policy used for binding.
            var paramName = jsonAttr?.Name ?? ToCamelCase(prop.Name);

            // Get description from attribute or create a default
            var descAttr = prop.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            // A property without a Description still gets a generic one, so description is never
            // null below.
            var description = descAttr?.Description ?? $"The {paramName} parameter";

            var requiredAttr = prop.GetCustomAttribute<System.ComponentModel.DataAnnotations.RequiredAttribute>();

            var mentionsRequired = description.IndexOf("required", StringComparison.OrdinalIgnoreCase) >= 0;
            // Any one of the three conditions marks the parameter as required. For example, an int
            // property is always required, while a string property is required only with the
            // attribute or the word in its description.
            var isRequired = !IsNullable(prop.PropertyType) | (requiredAttr != null) | mentionsRequired;

            metadata.Add(new KernelParameterMetadata(paramName)
            {
                Description = description,
                ParameterType = prop.PropertyType,
                IsRequired = isRequired,
            });
        }

        return metadata;
    }

    /// <summary>
    /// Determines if a type is nullable (any reference type, or a nullable value type).
    /// </summary>
    private static bool IsNullable(Type type)
    {
        if (!type.IsValueType)
            return true;

        return Nullable.GetUnderlyingType(type) != null;
    }

    /// <summary>
    /// Converts a PascalCase string to camelCase.
    /// </summary>
    private static string ToCamelCase(string str)
    {
        // An empty string, or one whose first character is not uppercase, is returned unchanged.
        if (string.IsNullOrEmpty(str) || !char.IsUpper(str[0]))
            return str;

        return char.ToLowerInvariant(str[0]) + str.Substring(1);
    }

    /// <summary>
    /// Extracts arguments from KernelArguments using JSON serialization.
    /// </summary>
    private static Dictionary<string, object?> ExtractArgumentsViaJsonSerialization(
        KernelArguments args,
        string toolName,
        ILogger logger)
    {
        // Keys compare case-insensitively, so "Query" and "query" are treated as the same
        // argument.
        var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

        try
        {
            // Serialize KernelArguments to JSON
            var json = JsonSerializer.Serialize(args, JsonOptions);
            logger.LogDebug("Serialized KernelArguments to JSON: {Json}", json);

            // An empty serialization yields an empty dictionary without attempting to deserialize.
            if (!string.IsNullOrEmpty(json) && json != "{}" && json != "null")
            {
                var deserialized = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json, JsonOptions);

                if (deserialized != null)
                {
                    foreach (var kvp in deserialized)
                    {
                        // Numbers that fit an int become int, and all others become double. Arrays
                        // and objects stay as JsonElement for later binding.
                        result[kvp.Key] = kvp.Value.ValueKind switch
                        {
                            JsonValueKind.String => kvp.Value.GetString(),
                            JsonValueKind.Number => kvp.Value.TryGetInt32(out var i) ? i : kvp.Value.GetDouble(),
                            JsonValueKind.True => true,
                            JsonValueKind.False => false,
                            JsonValueKind.Null => null,
                            _ => kvp.Value
                        };
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and yields the partial or empty result. The tool call
            // continues rather than throwing.
            logger.LogWarning(ex, "Failed to extract arguments via JSON serialization for tool {ToolName}", toolName);
        }

        return result;
    }

    /// <summary>
    /// Wrapper class to capture tool context for lambda closures.
    /// </summary>
    private sealed class ToolInvocationWrapper
    {
        private readonly ITool _tool;
        private readonly Type _parameterType;
        private readonly bool _isEmptyParams;
        private readonly ILogger _logger;
        private readonly SemanticKernelBackend _backend;
        private readonly System.Collections.Concurrent.ConcurrentBag<ToolInvocation> _invocations;

        public ToolInvocationWrapper(
            ITool tool,
            Type parameterType,
            bool isEmptyParams,
            ILogger logger,
            SemanticKernelBackend backend,
            System.Collections.Concurrent.ConcurrentBag<ToolInvocation> capturedInvocations)
        {
            _tool = tool;
            _parameterType = parameterType;
            _isEmptyParams = isEmptyParams;
            _logger = logger;
            _backend = backend;
            _invocations = capturedInvocations;
        }

        public async Task<string> InvokeToolWithArgumentsAsync(KernelArguments args, CancellationToken ct)
        {
            try
            {
                // Starting from an empty dictionary means the arguments are never null below, even
                // when args is null.
                var arguments = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                if (args != null)
                {
                    arguments = ExtractArgumentsViaJsonSerialization(args, _tool.Name, _logger);
                }
                else
                {
                    _logger.LogDebug("InvokeToolAsync called for {ToolName}, args is NULL", _tool.Name);
                }

                _logger.LogDebug(
                    "After extraction: {ToolName} has {ArgCount} arguments: [{Keys}]",
                    _tool.Name,
                    arguments.Count,
                    string.Join(", ", arguments.Keys));

                // Deserialize arguments into the tool's parameter type, or detect missing parameters
                object? toolParams = null;
                // An empty-parameter tool ignores any arguments the model sent.
                if (_isEmptyParams)
                {
                    // Tool declares EmptyParameters as its parameter type — singleton, no boxing concerns.
                    toolParams = EmptyParameters.Instance;
                }
                else if (arguments.Count > 0)
                {
                    toolParams = DeserializeArguments(arguments, _parameterType, _logger);
                }
                else
                {
                    // Tool EXPECTS parameters but LLM sent none - create default instance and log warning
                    _logger.LogWarning(
                        "Tool {ToolName} expects {ParamType} but LLM sent NO ARGUMENTS! Creating default instance",
                        _tool.Name,
                        _parameterType.Name);

                    try
                    {
                        // This throws for a type without a public parameterless constructor. The
                        // catch then passes null to the tool.
                        toolParams = Activator.CreateInstance(_parameterType);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to create default instance of {ParamType}", _parameterType.Name);
                        toolParams = null;
                    }
                }

                // Create tool invocation record and raise event
                var isSummarizable = _tool is IToolWithActionSummary;
                // ToolExecuting is raised before the tool runs and ToolExecuted after, so
                // subscribers see the two as a start/end pair.
                _backend.OnToolExecuting(new ToolExecutingEventArgs(_tool.Name, toolParams, isSummarizable));

                var startTime = DateTime.UtcNow;
                var result = await _tool.ExecuteAsync(toolParams, ct);
                // The elapsed time is wall-clock milliseconds, truncated toward zero.
                var executionTime = (long)(DateTime.UtcNow - startTime).TotalMilliseconds;

                var invocation = new ToolInvocation
                {
                    ToolName = _tool.Name,
                    Parameters = toolParams,
                    Result = result,
                    ExecutionTimeMs = executionTime
                };

                // Invocations are recorded before ToolExecuted is raised. The bag allows
                // concurrent calls from one request to add entries.
                _invocations.Add(invocation);
                _backend.OnToolExecuted(new ToolExecutedEventArgs(invocation));

                // Return the tool result as a plain string, wrapped when the tool's output is untrusted.
                return FormatToolResult(_tool, result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Tool {ToolName} invocation failed", _tool.Name);
                // Any exception, including one thrown by an event handler, becomes an error string
                // for the model instead of failing the request.
                return $"Error: Tool invocation failed - {ex.Message}";
            }
        }
    }

    /// <summary>
    /// Deserializes JSON arguments to the target parameter type using case-insensitive property matching.
    /// </summary>
    private static object? DeserializeArguments(
        IDictionary<string, object?> args,
        Type parameterType,
        ILogger logger)
    {
        logger.LogDebug("DeserializeArguments: type={ParamType}, args.Count={ArgCount}", parameterType.Name, args.Count);
        foreach (var kvp in args)
        {
            logger.LogDebug("  arg[{ArgKey}] = {ArgValue} ({ArgType})",
                kvp.Key, kvp.Value, kvp.Value?.GetType().Name ?? "null");
        }

        try
        {
            // Convert arguments dictionary to JSON, filtering out null parameter values
            var dictToSerialize = new Dictionary<string, object?>();
            foreach (var kvp in args)
            {
                // Null values are dropped so that the target type's defaults apply rather than
                // explicit nulls.
                if (kvp.Value != null)
                {
                    dictToSerialize[kvp.Key] = kvp.Value;
                }
            }

            var json = JsonSerializer.Serialize(dictToSerialize, JsonOptions);
            logger.LogDebug("Serialized args to JSON: {Json}", json);

            // JsonOptions matches camelCase and any-case names and reads enums as strings or
            // integers.
            var result = JsonSerializer.Deserialize(json, parameterType, JsonOptions);
            logger.LogDebug("Deserialized to {ResultType}", result?.GetType().Name ?? "null");

            // If deserialization returned null (not an exception), try manual property binding
            if (result == null)
            {
                logger.LogDebug("JSON deserialization returned null, trying manual property binding");
                // Manual binding receives the original arguments, including null values, which it
                // then skips.
                return CreateInstanceFromArguments(args, parameterType, logger);
            }

            return result;
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "JSON deserialization failed for {ParamType}, trying manual property binding", parameterType.Name);
            // Fall through to manual property binding
            return CreateInstanceFromArguments(args, parameterType, logger);
        }
    }

    /// <summary>
    /// Creates an instance of the target type and populates properties from the arguments dictionary.
    /// This is used when JSON deserialization fails or returns null.
    /// </summary>
    private static object? CreateInstanceFromArguments(
        IDictionary<string, object?> args,
        Type parameterType,
        ILogger logger)
    {
        try
        {
            var instance = Activator.CreateInstance(parameterType);
            if (instance == null)
            {
                logger.LogDebug("Failed to create instance of {ParamType}", parameterType.Name);
                return null;
            }

            // Map arguments to properties (case-insensitive, supports both exact name and JsonPropertyName)
            foreach (var kvp in args)
            {
                // Try exact match first (case-insensitive)
                var prop = parameterType.GetProperty(kvp.Key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                    ?? parameterType.GetProperty(kvp.Key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);

                if (prop == null)
                {
                    // Try matching by JsonPropertyName attribute
                    foreach (var p in parameterType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    {
                        var jsonAttr = p.GetCustomAttribute<System.Text.Json.Serialization.JsonPropertyNameAttribute>();
                        if (jsonAttr?.Name?.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase) ?? false)
                        {
                            prop = p;
                            break;
                        }
                    }
                }

                // Read-only properties and null values are skipped. A property that fails to
                // convert keeps its default.
                if (prop != null && prop.CanWrite && kvp.Value != null)
                {
                    try
                    {
                        // Convert value to property type
                        var convertedValue = ConvertValue(kvp.Value, prop.PropertyType);
                        prop.SetValue(instance, convertedValue);
                        logger.LogDebug("Set {ParamType}.{PropName} = {Value}", parameterType.Name, prop.Name, convertedValue);
                    }
                    catch (Exception ex)
                    {
                        logger.LogDebug(ex, "Failed to set {ParamType}.{PropName}", parameterType.Name, prop.Name);
                    }
                }
                else
                {
                    if (prop == null)
                    {
                        logger.LogDebug("No property found for key '{Key}' in {ParamType}", kvp.Key, parameterType.Name);
                    }
                }
            }

            return instance;
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Exception creating {ParamType}", parameterType.Name);
            return null;
        }
    }

    /// <summary>
    /// Converts a value to the target type, handling JsonElement and other common cases.
    /// </summary>
    private static object? ConvertValue(object value, Type targetType)
    {
        // A value that already has the target type is returned as is.
        if (value.GetType() == targetType)
            return value;

        var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;

        // Handle JsonElement
        if (value is JsonElement jsonElement)
        {
            try
            {
                // The element is deserialized to the declared type, so nullable types are
                // preserved, and JsonOptions also applies here.
                return JsonSerializer.Deserialize(jsonElement.GetRawText(), targetType, JsonOptions);
            }
            catch
            {
                // Fall through to manual conversion
                value = jsonElement.ValueKind switch
                {
                    JsonValueKind.String => jsonElement.GetString() ?? "",
                    JsonValueKind.Number => jsonElement.TryGetInt32(out var i) ? i : jsonElement.GetDouble(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    _ => value
                };
            }
        }

        // Handle string to enum
        if (underlyingType.IsEnum && value is string stringValue)
        {
            try
            {
                // Parsing ignores case, so "Low" and "low" map to the same member. An unknown name
                // falls through to the next conversion.
                return Enum.Parse(underlyingType, stringValue, ignoreCase: true);
            }
            catch
            {
                // Fall through
            }
        }

        // Handle string to bool
        if (underlyingType == typeof(bool) && value is string boolString)
        {
            if (bool.TryParse(boolString, out var boolResult))
                return boolResult;
            if (boolString.Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;
            if (boolString.Equals("false", StringComparison.OrdinalIgnoreCase))
                return false;
        }

        // Handle string to int
        if ((underlyingType == typeof(int) || underlyingType == typeof(int?)) && value is string intString)
        {
            if (int.TryParse(intString, out var intResult))
                return intResult;
        }

        // Generic conversion
        try
        {
            // ChangeType uses the underlying type, so a target of int? receives an int. On failure
            // the unconverted value is returned, and SetValue may then reject it.
            return Convert.ChangeType(value, underlyingType);
        }
        catch
        {
            return value;
        }
    }

    /// <summary>
    /// Extracts token usage from SK ChatMessageContent metadata.
    /// Returns (promptTokens, responseTokens) or (0, 0) if not available.
    /// </summary>
    private static (int PromptTokens, int ResponseTokens) ExtractTokenUsage(
        IReadOnlyDictionary<string, object?>? metadata)
    {
        if (metadata == null) return (0, 0);

        try
        {
            // A missing or null "Usage" entry means usage was not reported, which is given as (0,
            // 0).
            if (!metadata.TryGetValue("Usage", out var usageObj) || usageObj == null)
                return (0, 0);

            var type = usageObj.GetType();

            // The usage object differs between providers and between streamed and
            // non-streamed results; probe each spelling of both counters.
            var inputProp = type.GetProperty("InputTokenCount")
                ?? type.GetProperty("PromptTokens")
                ?? type.GetProperty("InputTokens");
            var outputProp = type.GetProperty("OutputTokenCount")
                ?? type.GetProperty("CompletionTokens")
                ?? type.GetProperty("OutputTokens");

            var prompt = ClampTokenValue(inputProp, usageObj);
            var response = ClampTokenValue(outputProp, usageObj);

            return (prompt, response);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceWarning(
                "SemanticKernelBackend.ExtractTokenUsage: failed to read provider usage metadata (" +
                ex.GetType().Name + "); treating as not reported.");
            return (0, 0);
        }
    }

    /// <summary>
    /// Reads a usage property and clamps it to a non-negative int.
    /// </summary>
    private static int ClampTokenValue(System.Reflection.PropertyInfo? property, object usageObj)
    {
        if (property is null) return 0;
        try
        {
            var raw = property.GetValue(usageObj);
            if (raw is null) return 0;
            // Converting through long accepts any integral counter type before the clamp.
            long value = System.Convert.ToInt64(raw, System.Globalization.CultureInfo.InvariantCulture);
            // Clamps to 0..int.MaxValue so a negative or oversized count never reaches the
            // response. For example, 3000000000 becomes 2147483647 and -5 becomes 0.
            return value <= 0 ? 0 : value > int.MaxValue ? int.MaxValue : (int)value;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Raises the ToolExecuting event.
    /// </summary>
    private void OnToolExecuting(ToolExecutingEventArgs e)
    {
        // The event is read once into a local through the null-conditional call, so an unsubscribe
        // between the check and the call cannot cause a null reference.
        ToolExecuting?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the ToolExecuted event.
    /// </summary>
    private void OnToolExecuted(ToolExecutedEventArgs e)
    {
        ToolExecuted?.Invoke(this, e);
    }
}
