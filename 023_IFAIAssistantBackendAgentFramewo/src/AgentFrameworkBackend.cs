/*
 * Adapts the assistant's conversation to a Microsoft.Extensions.AI chat client. Each public
 * overload turns the prompt, either plain text or content parts, into a user message and hands it
 * to CompleteAsync or StreamAsync; both build the message list with Messages and the request
 * options with Options. Options wraps every tool in a ToolFunction tied to a bag of invocations
 * for that one call, and the client's function-invocation middleware calls those functions, each
 * raising ToolExecuting and ToolExecuted on this backend. MaxToolRounds is pushed into that
 * middleware whenever it is set, including once from the constructor.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MEAI = Microsoft.Extensions.AI;
using ChatMessage = IF.AI.Assistant.Abstractions.ChatMessage;
using ChatRole = IF.AI.Assistant.Abstractions.ChatRole;
using ImageContent = IF.AI.Assistant.Abstractions.ImageContent;
using TextContent = IF.AI.Assistant.Abstractions.TextContent;

namespace IF.AI.Assistant.Backend.AgentFramework;

/// <summary>
/// Backend over a Microsoft.Extensions.AI chat client: maps the conversation to chat messages, offers
/// the tools as functions with their JSON schema, and lets the client's function-invocation
/// middleware run the tool rounds.
/// </summary>
public sealed class AgentFrameworkBackend : IAssistantBackend, IConfigurableOutputBackend, IConfigurableHistoryBackend, IConfigurableToolRoundsBackend, IModelNamedBackend
{
	private readonly IChatClient _chatClient;
	private readonly ILogger _logger;
	/// <summary>
	/// Starts at 10; the constructor passes it through the property setter so it reaches the
	/// middleware too.
	/// </summary>
	private int _maxToolRounds = 10;

	public AgentFrameworkBackend(IChatClient chatClient, ILogger<AgentFrameworkBackend>? logger = null)
	{
		_chatClient = chatClient ?? throw new ArgumentNullException(nameof(chatClient));
		_logger = logger ?? (ILogger)NullLogger.Instance;
		// Going through the setter validates the starting value and applies it to the
		// function-invoking client when the pipeline has one.
		MaxToolRounds = _maxToolRounds;
	}

	public event EventHandler<ToolExecutingEventArgs>? ToolExecuting;

	public event EventHandler<ToolExecutedEventArgs>? ToolExecuted;

	/// <summary>
	/// Null or a value of zero or less sends no output limit (see Options).
	/// </summary>
	public int? MaxOutputTokens { get; set; }

	/// <summary>
	/// Passed to HistoryImagePolicy.ApplyBound whenever the history is mapped to chat messages.
	/// </summary>
	public int RetainedHistoryImages { get; set; } = 1;

	/// <summary>The tool rounds one call may run; applied to the client's function-invocation middleware.</summary>
	public int MaxToolRounds
	{
		get => _maxToolRounds;
		set
		{
			_maxToolRounds = ToolRoundLimit.Validate(value);
			// The value is always stored; it only reaches the middleware when GetService finds a
			// FunctionInvokingChatClient in the client pipeline.
			if (_chatClient.GetService<FunctionInvokingChatClient>() is { } invoker)
				invoker.MaximumIterationsPerRequest = _maxToolRounds;
		}
	}

	/// <summary>
	/// Null when the client exposes no metadata or no default model id.
	/// </summary>
	public string? ModelName => _chatClient.GetService<ChatClientMetadata>()?.DefaultModelId;

	public Task<AssistantResponse> ProcessAsync(string prompt, IReadOnlyList<ChatMessage> history, string? systemPrompt, IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default) =>
		CompleteAsync(new MEAI.ChatMessage(MEAI.ChatRole.User, prompt), history, systemPrompt, tools, conversationId, cancellationToken);

	public Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, IReadOnlyList<ChatMessage> history, string? systemPrompt, IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default) =>
		CompleteAsync(new MEAI.ChatMessage(MEAI.ChatRole.User, Contents(contentParts)), history, systemPrompt, tools, conversationId, cancellationToken);

	public IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, IReadOnlyList<ChatMessage> history, string? systemPrompt, IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default) =>
		StreamAsync(new MEAI.ChatMessage(MEAI.ChatRole.User, prompt), history, systemPrompt, tools, conversationId, cancellationToken);

	public IAsyncEnumerable<string> ProcessStreamingAsync(IEnumerable<ContentPart> contentParts, IReadOnlyList<ChatMessage> history, string? systemPrompt, IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default) =>
		StreamAsync(new MEAI.ChatMessage(MEAI.ChatRole.User, Contents(contentParts)), history, systemPrompt, tools, conversationId, cancellationToken);

	private async Task<AssistantResponse> CompleteAsync(MEAI.ChatMessage prompt, IReadOnlyList<ChatMessage> history, string? systemPrompt, IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken)
	{
		// Thread-safe because the tool functions add to it from wherever the middleware runs them;
		// it collects this call's invocations for the response.
		var invocations = new ConcurrentBag<ToolInvocation>();
		try
		{
			var response = await _chatClient.GetResponseAsync(Messages(systemPrompt, history, prompt), Options(tools, conversationId, invocations), cancellationToken).ConfigureAwait(false);
			_logger.LogDebug("Chat response received, {Count} tool invocations", invocations.Count);
			// The answer is the text of the last response message, and usage counts are clamped
			// into int range: missing usage gives 0, and a count of 3,000,000,000 becomes
			// int.MaxValue.
			return new AssistantResponse
			{
				Content = response.Messages.LastOrDefault()?.Text ?? string.Empty,
				Source = ResponseSource.Query,
				ToolInvocations = invocations.ToList(),
				PromptTokens = (int)Math.Clamp(response.Usage?.InputTokenCount ?? 0, 0, int.MaxValue),
				ResponseTokens = (int)Math.Clamp(response.Usage?.OutputTokenCount ?? 0, 0, int.MaxValue),
			};
		}
		catch (Exception ex) when (ContentFilterException.IsContentFilterError(ex))
		{
			// Content-filter errors are rethrown as ContentFilterException; any other exception
			// passes through unchanged.
			throw ContentFilterException.FromHttpException(ex);
		}
	}

	private async IAsyncEnumerable<string> StreamAsync(MEAI.ChatMessage prompt, IReadOnlyList<ChatMessage> history, string? systemPrompt, IReadOnlyList<ITool> tools, string? conversationId, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		// The fresh bag is never read, so during streaming tool calls are reported only through
		// the ToolExecuting and ToolExecuted events.
		var updates = _chatClient.GetStreamingResponseAsync(Messages(systemPrompt, history, prompt), Options(tools, conversationId, new()), cancellationToken);
		await foreach (var update in updates.ConfigureAwait(false))
		{
			// Updates that carry no text are skipped, so only text chunks reach the caller.
			if (!string.IsNullOrEmpty(update.Text))
				yield return update.Text;
		}
	}

	/// <summary>
	/// Builds the request as the system prompt (when not empty), then the history after the image
	/// bound, then the new prompt last.
	/// </summary>
	private List<MEAI.ChatMessage> Messages(string? systemPrompt, IReadOnlyList<ChatMessage> history, MEAI.ChatMessage prompt)
	{
		var messages = new List<MEAI.ChatMessage>();
		if (!string.IsNullOrEmpty(systemPrompt))
			messages.Add(new MEAI.ChatMessage(MEAI.ChatRole.System, systemPrompt));
		foreach (var message in HistoryImagePolicy.ApplyBound(history, RetainedHistoryImages))
		{
			// The arms are tried in order: a user message with content parts becomes multimodal,
			// an assistant message with tool calls becomes function-call contents only (its text
			// is not carried), a tool message becomes a function result keyed by its call id, and
			// any unmatched role is sent as a user message.
			messages.Add(message.Role switch
			{
				ChatRole.User when message.ContentParts is { Count: > 0 } => new MEAI.ChatMessage(MEAI.ChatRole.User, Contents(message.ContentParts)),
				ChatRole.Assistant when message.ToolCalls is { Count: > 0 } => new MEAI.ChatMessage(MEAI.ChatRole.Assistant,
					message.ToolCalls.Select(c => (AIContent)new FunctionCallContent(c.Id, c.Name,
						string.IsNullOrEmpty(c.Arguments) ? null : JsonSerializer.Deserialize<Dictionary<string, object?>>(c.Arguments))).ToList()),
				ChatRole.Tool => new MEAI.ChatMessage(MEAI.ChatRole.Tool, [new FunctionResultContent(message.ToolCallId ?? string.Empty, message.Content)]),
				ChatRole.System => new MEAI.ChatMessage(MEAI.ChatRole.System, message.Content),
				ChatRole.Assistant => new MEAI.ChatMessage(MEAI.ChatRole.Assistant, message.Content),
				_ => new MEAI.ChatMessage(MEAI.ChatRole.User, message.Content),
			});
		}
		messages.Add(prompt);
		return messages;
	}

	/// <summary>
	/// Image parts are decoded from base64 into bytes with their media type; a part of any other
	/// type than image or text throws NotSupportedException.
	/// </summary>
	private static List<AIContent> Contents(IEnumerable<ContentPart> parts) => parts.Select(part => part switch
	{
		ImageContent image => new DataContent(Convert.FromBase64String(image.Base64Data), image.MediaType),
		TextContent text => (AIContent)new MEAI.TextContent(text.Text),
		_ => throw new NotSupportedException($"Content part {part.Type} is not supported."),
	}).ToList();

	private ChatOptions Options(IReadOnlyList<ITool> tools, string? conversationId, ConcurrentBag<ToolInvocation> invocations)
	{
		// For example, MaxOutputTokens 0 or null sends null, while 2048 is sent as is.
		var options = new ChatOptions { MaxOutputTokens = MaxOutputTokens is > 0 ? MaxOutputTokens : null };
		// With no tools, Tools stays null and no function calls are offered.
		if (tools.Count > 0)
			options.Tools = tools.Select(tool => (AITool)new ToolFunction(tool, this, invocations)).ToList();
		// The conversation id rides in the additional properties, where ConversationIds.Read finds it.
		if (ConversationIds.IsValid(conversationId))
			(options.AdditionalProperties ??= new())[ConversationIds.ExtensionDataKey] = conversationId;
		return options;
	}

	/// <summary>An <see cref="ITool"/> as a function: its schema comes from the parameter type, and each call raises the tool events.</summary>
	private sealed class ToolFunction(ITool tool, AgentFrameworkBackend backend, ConcurrentBag<ToolInvocation> invocations) : AIFunction
	{
		/// <summary>
		/// The schema of a tool with EmptyParameters: an object with no properties.
		/// </summary>
		private static readonly JsonElement NoParameters = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{}}").RootElement;

		public override string Name => tool.Name;

		public override string Description => tool.Description;

		/// <summary>
		/// Computed once when the wrapper is built, either the fixed empty schema or one generated
		/// from the tool's parameter type.
		/// </summary>
		public override JsonElement JsonSchema { get; } = tool.ParameterType == typeof(EmptyParameters)
			? NoParameters
			: AIJsonUtilities.CreateJsonSchema(tool.ParameterType, serializerOptions: AIJsonUtilities.DefaultOptions);

		protected override async ValueTask<object?> InvokeCoreAsync(AIFunctionArguments arguments, CancellationToken cancellationToken)
		{
			// The middleware's arguments are serialized to JSON and read back as the tool's
			// parameter type, so the tool receives its own typed object; EmptyParameters tools get
			// the shared instance.
			var parameters = tool.ParameterType == typeof(EmptyParameters)
				? EmptyParameters.Instance
				: JsonSerializer.Deserialize(JsonSerializer.Serialize(arguments, AIJsonUtilities.DefaultOptions), tool.ParameterType, AIJsonUtilities.DefaultOptions);
			// Events fire in order: Executing before the tool runs, Executed after its invocation
			// is recorded; if ExecuteAsync throws, nothing is recorded and Executed is not raised.
			backend.ToolExecuting?.Invoke(backend, new ToolExecutingEventArgs(tool.Name, parameters, tool is IToolWithActionSummary));
			var started = Stopwatch.GetTimestamp();
			var result = await tool.ExecuteAsync(parameters!, cancellationToken).ConfigureAwait(false);
			// The elapsed time comes from Stopwatch timestamps and is truncated to whole
			// milliseconds.
			var invocation = new ToolInvocation { ToolName = tool.Name, Parameters = parameters, Result = result, ExecutionTimeMs = (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds };
			invocations.Add(invocation);
			backend.ToolExecuted?.Invoke(backend, new ToolExecutedEventArgs(invocation));
			// As in the Semantic Kernel backend: "Error: " stays outside the untrusted-output fence.
			var text = result.IsSuccess ? result.Value?.ToString() ?? string.Empty : result.Error ?? "Unknown error";
			// Only tools marked IUntrustedOutput get fenced, and the fence wraps the value or
			// error text alone.
			text = tool is IUntrustedOutput ? UntrustedOutputWrapper.Wrap(tool.Name, text) : text;
			// For example, a failed untrusted tool with error "timeout" returns "Error: " followed
			// by the fenced text, while a successful plain tool returns its value's text
			// unchanged.
			return result.IsSuccess ? text : "Error: " + text;
		}
	}
}
