using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Backend.Proxy.Tests;

/// <summary>
/// The proxy client with the transport its caller hands in: an HttpClient posting to a small
/// listener in this test that answers the proxy wire format from what was posted.
/// </summary>
public sealed class ProxyChatClientTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly HttpClient _http;
    private int _requests;

    public ProxyChatClientTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(url);
        _listener.Start();
        _ = Task.Run(async () => { while (_listener.IsListening) await Serve(await _listener.GetContextAsync()); });
        _http = new HttpClient { BaseAddress = new Uri(url) };
    }

    public void Dispose()
    {
        _listener.Close();
        _http.Dispose();
    }

    private sealed class HttpTransport(HttpClient http) : IProxyChatTransport
    {
        public Task<HttpResponseMessage> SendChatAsync(ProxyChatRequest request, CancellationToken cancellationToken) =>
            http.PostAsJsonAsync("chat", request, cancellationToken);

        public Task<HttpResponseMessage> SendStreamAsync(ProxyChatRequest request, CancellationToken cancellationToken) =>
            http.SendAsync(new HttpRequestMessage(HttpMethod.Post, "chat/stream") { Content = JsonContent.Create(request) },
                HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }

    // "fail <status>" answers that status; "call <tool> <json>" asks for the first offered tool unless
    // toolChoice is "none"; a tool result is answered from it; anything else is echoed.
    private async Task Serve(HttpListenerContext ctx)
    {
        Interlocked.Increment(ref _requests);
        var req = JsonNode.Parse(ctx.Request.InputStream)!;
        var prompt = (string)req["prompt"]!;
        var res = ctx.Response;
        res.Headers["X-Energy-State"] = "Full";
        if (prompt.StartsWith("fail "))
        {
            res.StatusCode = int.Parse(prompt[5..8]);
            res.Headers["Retry-After"] = "0";
            await res.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(prompt[8..]));
            res.Close();
            return;
        }
        var last = req["history"]?.AsArray().Last();
        var tools = req["clientTools"]?.AsArray();
        var images = req["promptContentParts"]?.AsArray().Count(p => (string?)p!["type"] == "image") ?? 0;
        var reply = new JsonObject { ["status"] = "completed", ["model"] = "proxy-model" };
        if ((string?)last?["role"] == "tool")
            reply["content"] = $"Tool returned: {last["content"]}";
        else if (prompt.StartsWith("call ") && tools?.Count > 0 && req["toolChoice"] is null)
        {
            reply["status"] = "requires_tool_calls";
            reply["pendingToolCalls"] = new JsonArray(new JsonObject
                { ["id"] = "c1", ["name"] = (string)tools[0]!["name"]!, ["arguments"] = prompt[(prompt.IndexOf('{'))..] });
        }
        else
            reply["content"] = $"You said: {prompt}" + (images > 0 ? $" [{images} image(s)]" : "");
        reply["usage"] = new JsonObject { ["promptTokens"] = prompt.Length, ["completionTokens"] = 3, ["totalTokens"] = prompt.Length + 3 };
        var frames = ctx.Request.Url!.AbsolutePath.EndsWith("/stream")
            ? string.Concat(((string)reply["content"]!).Split(' ').Select((w, i) => $"data: {new JsonObject { ["content"] = (i > 0 ? " " : "") + w }.ToJsonString()}\n\n")) + "data: [DONE]\n\n"
            : reply.ToJsonString();
        await res.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(frames));
        res.Close();
    }

    private ProxyChatClient Client() => new(new HttpTransport(_http), "proxy-model");

    [Fact]
    public async Task A_turn_answers_with_token_usage_and_energy_state()
    {
        var response = await Client().SendAsync("hello", [], null, null, null, null);

        Assert.Equal("You said: hello", response!.Content);
        Assert.Equal((5, 3, 8), (response.PromptTokens, response.CompletionTokens, response.TotalTokens));
        Assert.Equal("Full", response.EnergyState);
    }

    [Fact]
    public async Task A_streamed_turn_joins_the_streamed_pieces()
    {
        var response = await Client().SendStreamingAsync("hello there", [new() { Role = "user", Content = "earlier" }], null, null, null, null);

        Assert.Equal("You said: hello there", response!.Content);
    }

    [Fact]
    public async Task A_tool_round_invokes_the_tool_and_answers_from_its_result()
    {
        var client = Client();
        var seen = new List<string>();
        client.ToolInvoking += (name, args) => seen.Add($"{name} {args}");
        var history = new List<ProxyChatMessage>();
        ProxyToolDefinition[] tools = [new() { Name = "echo", ParametersSchema = "{\"type\":\"object\"}" }];

        var response = await client.SendStreamingAsync("call echo {\"text\":\"ping\"}", history, tools,
            (_, args, _) => Task.FromResult("pong"), null, null);

        Assert.Equal("Tool returned: pong", response!.Content);
        Assert.Equal(["echo {\"text\":\"ping\"}"], seen);
        Assert.Equal(["assistant", "tool"], history.Select(m => m.Role));
    }

    [Fact]
    public async Task An_image_goes_out_with_the_prompt()
    {
        var response = await Client().SendAsync("look", [], null, null,
            [ProxyContentPart.FromText("look"), ProxyContentPart.FromImage("iVBORw0K", "image/png")], null);

        Assert.Equal("You said: look [1 image(s)]", response!.Content);
    }

    [Fact]
    public async Task Transient_failures_are_retried_and_others_fail_at_once_with_a_message()
    {
        var client = Client();
        var retries = 0;
        client.Retrying += (_, _) => retries++;

        var unavailable = await Assert.ThrowsAsync<AssistantException>(() => client.SendAsync("fail 503", [], null, null, null, null));
        Assert.Equal((5, 4, BackendFailureReason.Unavailable), (unavailable.Attempts, retries, unavailable.Reason));
        Assert.Contains("tried 5 times", unavailable.Message);

        var requests = _requests;
        var refused = await Assert.ThrowsAsync<AssistantException>(() => client.SendAsync("fail 401", [], null, null, null, null));
        Assert.Equal(requests + 1, _requests);
        Assert.Contains("did not accept this app's credentials", refused.Message);

        var exhausted = await client.SendAsync("fail 403 energy exhausted", [], null, null, null, null);
        Assert.True(exhausted!.IsEnergyExhausted);
    }
}
