using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Tests;

/// <summary>
/// A backend the test hands in through WithBackend. Like a real backend it runs the tool rounds
/// itself: it says "thinking ", calls the scripted tools (name + JSON arguments) from the tools it
/// was given, raising the tool events, then answers "echo: {prompt}" or the scripted reply.
/// </summary>
internal sealed class ScriptedBackend : IAssistantBackend
{
    /// <summary>
    /// Case-insensitive matching lets the scripts' camelCase JSON keys bind to the tools' parameter
    /// properties.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    public Queue<(string Tool, string Args)> Calls { get; } = new();
    /// <summary>
    /// One entry per backend call, added before the gate so a blocked call is already visible.
    /// </summary>
    public List<(string Prompt, string? SystemPrompt, IReadOnlyList<ChatMessage> History, IReadOnlyList<ITool> Tools)> Seen { get; } = new();
    /// <summary>
    /// Every tool result in execution order, across all calls.
    /// </summary>
    public List<ToolResult> Results { get; } = new();
    public Func<string, string> Reply { get; set; } = p => "echo: " + p;
    /// <summary>
    /// While set but not completed, every call waits on it; once completed it lets all later calls
    /// through.
    /// </summary>
    public TaskCompletionSource? Gate { get; set; }

    /// <summary>
    /// Returns this so scripts can chain calls.
    /// </summary>
    public ScriptedBackend Then(string tool, string args)
    {
        Calls.Enqueue((tool, args));
        return this;
    }

    public event EventHandler<ToolExecutingEventArgs>? ToolExecuting;
    public event EventHandler<ToolExecutedEventArgs>? ToolExecuted;

    public async Task<AssistantResponse> ProcessAsync(string prompt, IReadOnlyList<ChatMessage> history, string? systemPrompt,
        IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default)
    {
        // The non-streaming answer is the concatenated stream, e.g. "thinking " + "echo: hi".
        var text = new StringBuilder();
        await foreach (var chunk in ProcessStreamingAsync(prompt, history, systemPrompt, tools, conversationId, cancellationToken))
            text.Append(chunk);
        return AssistantResponse.Success(text.ToString(), ResponseSource.LocalBrain);
    }

    /// <summary>
    /// Only the text parts are kept and joined; other content parts are dropped.
    /// </summary>
    public Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, IReadOnlyList<ChatMessage> history, string? systemPrompt,
        IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default) =>
        ProcessAsync(string.Concat(contentParts.OfType<TextContent>().Select(p => p.Text)), history, systemPrompt, tools, conversationId, cancellationToken);

    public async IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, IReadOnlyList<ChatMessage> history, string? systemPrompt,
        IReadOnlyList<ITool> tools, string? conversationId, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        Seen.Add((prompt, systemPrompt, history, tools));
        if (Gate is { } gate) await gate.Task.WaitAsync(cancellationToken);
        yield return "thinking ";
        while (Calls.TryDequeue(out var call))
        {
            // Single throws if the scripted tool was not handed to this call or the name matches
            // more than one tool.
            var tool = tools.Single(t => t.Name == call.Tool);
            var parameters = JsonSerializer.Deserialize(call.Args, tool.ParameterType, Json)!;
            ToolExecuting?.Invoke(this, new ToolExecutingEventArgs(tool.Name, parameters, false));
            var result = await tool.ExecuteAsync(parameters, cancellationToken);
            Results.Add(result);
            ToolExecuted?.Invoke(this, new ToolExecutedEventArgs(new ToolInvocation { ToolName = tool.Name, Parameters = parameters, Result = result }));
            // Checked after each tool, so a cancellation raised during a call stops the round
            // before the next call and before the reply.
            cancellationToken.ThrowIfCancellationRequested();
        }
        yield return Reply(prompt);
    }

    public IAsyncEnumerable<string> ProcessStreamingAsync(IEnumerable<ContentPart> contentParts, IReadOnlyList<ChatMessage> history, string? systemPrompt,
        IReadOnlyList<ITool> tools, string? conversationId, CancellationToken cancellationToken = default) =>
        ProcessStreamingAsync(string.Concat(contentParts.OfType<TextContent>().Select(p => p.Text)), history, systemPrompt, tools, conversationId, cancellationToken);
}
