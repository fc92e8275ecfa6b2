/*
 * Defines the cases every backend must pass against the local LLM server, which answers "You said:
 * ..." and calls a tool when the prompt reads "call <name> <json>". A derived class supplies
 * Backend(), which is called afresh in each test, and the tool name the server reports back.
 */
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Tests;

/// <summary>The jobs every backend does against the LLM stand-in; <paramref name="toolName"/> is the name the tool goes out under.</summary>
public abstract class BackendTests(string toolName)
{
    /// <summary>
    /// Earlier turns are sent with each prompt; the answers must still echo only the new prompt.
    /// </summary>
    private static readonly IReadOnlyList<ChatMessage> History = [ChatMessage.User("earlier"), ChatMessage.Assistant("You said: earlier")];

    protected abstract IAssistantBackend Backend();

    [Fact]
    public async Task A_turn_answers_with_token_usage()
    {
        var response = await Backend().ProcessAsync("hello", History, "Be brief.", [], null);

        Assert.Equal("You said: hello", response.Content);
        Assert.True(response.PromptTokens > 0 && response.ResponseTokens > 0);
    }

    [Fact]
    public async Task A_streamed_turn_yields_the_answer_in_pieces()
    {
        var pieces = new List<string>();
        // More than one piece shows the answer really streamed and did not arrive whole.
        await foreach (var piece in Backend().ProcessStreamingAsync("hello there", History, "", [], null))
            pieces.Add(piece);

        Assert.True(pieces.Count > 1);
        Assert.Equal("You said: hello there", string.Concat(pieces));
    }

    [Fact]
    public async Task A_tool_round_runs_the_tool_and_answers_from_its_result()
    {
        var backend = Backend();
        var events = new List<string>();
        backend.ToolExecuting += (_, e) => events.Add("executing " + e.ToolName);
        backend.ToolExecuted += (_, e) => events.Add("executed " + e.Invocation.Result!.Value);

        var response = await backend.ProcessAsync("call echo {\"text\":\"ping\"}", [], "", [new EchoTool()], null);

        // The reply uses the tool name as it went out on the wire, which differs per backend,
        // while the ToolExecuting event reports the plain "echo".
        Assert.Equal($"Tool {toolName} returned: pong-ping", response.Content);
        Assert.Equal(["executing echo", "executed pong-ping"], events);
        Assert.Single(response.ToolInvocations);
    }

    [Fact]
    public async Task An_image_goes_out_with_the_prompt()
    {
        var image = new ImageContent(Convert.ToBase64String([137, 80, 78, 71]), "image/png");

        var response = await Backend().ProcessAsync([new TextContent("look"), image], History, "", [], null);

        Assert.Equal("You said: look [1 image(s)]", response.Content);
    }
}
