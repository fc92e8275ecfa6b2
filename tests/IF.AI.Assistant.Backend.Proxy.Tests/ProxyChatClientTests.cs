/*
 * Drives ProxyChatClient through two transports. HttpTransport posts each request as JSON to the
 * local server's proxy routes; FailingTransport answers locally with one fixed status, counts
 * requests and sets a zero Retry-After. Each test builds its own client and transport, so no state
 * is shared. The failure test pins the retry count, the failure reasons, the user-facing messages,
 * and the rule that a 403 reading "energy exhausted" comes back as a response flagged
 * IsEnergyExhausted instead of an exception.
 */
using System.Net;
using System.Net.Http.Json;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Tests;

namespace IF.AI.Assistant.Backend.Proxy.Tests;

/// <summary>
/// The proxy client with the transport its caller hands in: an HttpClient posting to the LLM stand-in's
/// proxy routes, which answer the proxy wire format from what was posted.
/// </summary>
public sealed class ProxyChatClientTests
{
    private sealed class HttpTransport(HttpClient http) : IProxyChatTransport
    {
        /// <summary>
        /// "chat" is relative, so it resolves against the client's BaseAddress and becomes
        /// .../proxy/chat.
        /// </summary>
        public Task<HttpResponseMessage> SendChatAsync(ProxyChatRequest request, CancellationToken cancellationToken) =>
            http.PostAsJsonAsync("chat", request, cancellationToken);

        /// <summary>
        /// ResponseHeadersRead returns as soon as the headers arrive, so the client can read the
        /// body as a stream.
        /// </summary>
        public Task<HttpResponseMessage> SendStreamAsync(ProxyChatRequest request, CancellationToken cancellationToken) =>
            http.SendAsync(new HttpRequestMessage(HttpMethod.Post, "chat/stream") { Content = JsonContent.Create(request) },
                HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }

    // The stand-in does not fail on demand, so the failure test's transport answers every request with one status.
    private sealed class FailingTransport(HttpStatusCode status, string body = "") : IProxyChatTransport
    {
        public int Requests { get; private set; }

        public Task<HttpResponseMessage> SendChatAsync(ProxyChatRequest request, CancellationToken cancellationToken)
        {
            Requests++;
            var response = new HttpResponseMessage(status) { Content = new StringContent(body) };
            // A client that waits for Retry-After retries at once, which keeps the five attempts
            // quick.
            response.Headers.RetryAfter = new(TimeSpan.Zero);
            return Task.FromResult(response);
        }

        /// <summary>
        /// Streaming requests fail exactly as plain ones do.
        /// </summary>
        public Task<HttpResponseMessage> SendStreamAsync(ProxyChatRequest request, CancellationToken cancellationToken) =>
            SendChatAsync(request, cancellationToken);
    }

    private static ProxyChatClient Client() =>
        new(new HttpTransport(new HttpClient { BaseAddress = new Uri(LlmStandIn.BaseUrl + "proxy/") }), "proxy-model");

    [Fact]
    public async Task A_turn_answers_with_token_usage_and_energy_state()
    {
        var response = await Client().SendAsync("hello", [], null, null, null, null);

        Assert.Equal("You said: hello", response!.Content);
        Assert.True(response.PromptTokens > 0 && response.CompletionTokens > 0);
        // The total token count must equal prompt plus completion tokens.
        Assert.Equal(response.PromptTokens + response.CompletionTokens, response.TotalTokens);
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

        // The callback answers "pong" whatever the arguments. The client appends the assistant's
        // tool call and the tool's reply to the history list it was given.
        var response = await client.SendStreamingAsync("call echo {\"text\":\"ping\"}", history, tools,
            (_, args, _) => Task.FromResult("pong"), null, null);

        Assert.Equal("Tool echo returned: pong", response!.Content);
        Assert.Equal(["echo {\"text\":\"ping\"}"], seen);
        Assert.Equal(["assistant", "tool"], history.Select(m => m.Role));
    }

    [Fact]
    public async Task An_image_goes_out_with_the_prompt()
    {
        // The image goes out as a content part next to the text part, and the server counts it in
        // its answer.
        var response = await Client().SendAsync("look", [], null, null,
            [ProxyContentPart.FromText("look"), ProxyContentPart.FromImage("iVBORw0K", "image/png")], null);

        Assert.Equal("You said: look [1 image(s)]", response!.Content);
    }

    [Fact]
    public async Task Transient_failures_are_retried_and_others_fail_at_once_with_a_message()
    {
        var retries = 0;
        var unavailable = new ProxyChatClient(new FailingTransport(HttpStatusCode.ServiceUnavailable), "proxy-model");
        unavailable.Retrying += (_, _) => retries++;
        var failure = await Assert.ThrowsAsync<AssistantException>(() => unavailable.SendAsync("hello", [], null, null, null, null));
        // Five attempts mean one first try plus four retries, and Retrying fires once per retry.
        Assert.Equal((5, 4, BackendFailureReason.Unavailable), (failure.Attempts, retries, failure.Reason));
        Assert.Contains("tried 5 times", failure.Message);

        var unauthorized = new FailingTransport(HttpStatusCode.Unauthorized);
        var refused = await Assert.ThrowsAsync<AssistantException>(() => new ProxyChatClient(unauthorized, "proxy-model").SendAsync("hello", [], null, null, null, null));
        // A 401 is not retried: the transport sees exactly one request.
        Assert.Equal(1, unauthorized.Requests);
        Assert.Contains("did not accept this app's credentials", refused.Message);

        // The 403 with "energy exhausted" returns a flagged response from both SendAsync and
        // SendStreamingAsync instead of throwing.
        var exhausted = await new ProxyChatClient(new FailingTransport(HttpStatusCode.Forbidden, "energy exhausted"), "proxy-model")
            .SendAsync("hello", [], null, null, null, null);
        Assert.True(exhausted!.IsEnergyExhausted);
        var streamedExhausted = await new ProxyChatClient(new FailingTransport(HttpStatusCode.Forbidden, "energy exhausted"), "proxy-model")
            .SendStreamingAsync("hello", [], null, null, null, null);
        Assert.True(streamedExhausted!.IsEnergyExhausted);
    }
}
