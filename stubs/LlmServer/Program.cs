// Stands in for the cloud LLM service the assistant's backends call: the Azure OpenAI chat-completions API
// (POST .../openai/deployments/{name}/chat/completions, also plain .../v1/chat/completions) and the Anthropic
// Messages API on Azure AI Foundry (POST {BaseUrl}/v1/messages). No model runs here; each reply is computed
// from the request, as plain JSON or, with "stream": true, as server-sent events. Any api key is accepted.
// It also answers the assistant service behind the proxy backend (010) in 010's shapes: POST .../proxy/chat
// (one JSON reply, energyState "Full") and POST .../proxy/chat/stream ({"content": …} frames, or the reply as one frame
// for a tool call).
//
// Start: dotnet stubs/LlmServer/bin/Debug/net10.0/LlmServer.dll [port]   (listens on 127.0.0.1, default port 5199)
//
// Rules, in order:
//   1. The last messages are tool results   -> text "Tool <name> returned: <result>" (one line per result).
//   2. The last user message contains "call <tool> {json args}" (args optional, default {}), the request offers
//      that tool (tool_choice not "none"; a name matches exactly or as the suffix after '-' or '_', so
//      "call read" finds "Tools-read") and the args are a JSON object -> that one tool call.
//   3. Otherwise -> text "You said: <last user text>" (plus " [n image(s)]" when the message carries images).
// Usage counts about one token per four characters of the request's messages and of the reply.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var port = args.Select(a => int.TryParse(a, out var n) ? n : 0).FirstOrDefault(n => n > 0, 5199);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"LLM stand-in listening on http://127.0.0.1:{port}/");
while (true)
{
    var ctx = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(ctx));
}

static async Task Handle(HttpListenerContext ctx)
{
    var res = ctx.Response;
    try
    {
        var path = ctx.Request.Url!.AbsolutePath.TrimEnd('/');
        var anthropic = path.EndsWith("/v1/messages");
        var proxy = Regex.IsMatch(path, "/proxy/chat(/stream)?$");
        if (ctx.Request.HttpMethod != "POST" || !(anthropic || proxy || path.EndsWith("/chat/completions")))
        {
            await Send(res, 404, new JsonObject { ["error"] = new JsonObject { ["message"] = $"No route {ctx.Request.HttpMethod} {path}" } });
            return;
        }
        var req = JsonNode.Parse(ctx.Request.InputStream)!.AsObject();
        if (proxy) req = FromProxy(req, path.EndsWith("/stream"));
        var model = Regex.Match(path, "/deployments/([^/]+)/") is { Success: true } d ? d.Groups[1].Value : (string?)req["model"] ?? "stand-in";
        var messages = req["messages"]!.AsArray();
        var (text, tool, toolArgs) = Answer(req, messages, anthropic);
        var usageIn = Math.Max(1, messages.ToJsonString().Length / 4);
        var usageOut = Math.Max(1, ((text ?? tool + toolArgs)!.Length) / 4);
        var stream = (bool?)req["stream"] == true;
        var id = Guid.NewGuid().ToString("N");
        if (proxy)
        {
            var reply = new JsonObject
            {
                ["status"] = text != null ? "completed" : "requires_tool_calls", ["content"] = text, ["model"] = model, ["energyState"] = "Full",
                ["usage"] = new JsonObject { ["promptTokens"] = usageIn, ["completionTokens"] = usageOut, ["totalTokens"] = usageIn + usageOut },
            };
            if (tool != null) reply["pendingToolCalls"] = new JsonArray(new JsonObject { ["id"] = "call_" + id, ["name"] = tool, ["arguments"] = toolArgs });
            if (!stream)
            {
                await Send(res, 200, reply);
                return;
            }
            var frames = text != null ? Pieces(text).Select(piece => new JsonObject { ["content"] = piece }) : [reply];
            await SendEvents(res, frames.Select(f => $"data: {f.ToJsonString()}\n\n").Append("data: [DONE]\n\n"));
            return;
        }
        if (anthropic)
        {
            JsonObject block = text != null
                ? new() { ["type"] = "text", ["text"] = text }
                : new() { ["type"] = "tool_use", ["id"] = "toolu_" + id, ["name"] = tool, ["input"] = JsonNode.Parse(toolArgs) };
            var stop = text != null ? "end_turn" : "tool_use";
            var msg = new JsonObject { ["id"] = "msg_" + id, ["type"] = "message", ["role"] = "assistant", ["model"] = model, ["stop_sequence"] = null };
            if (!stream)
            {
                msg["content"] = new JsonArray(block);
                msg["stop_reason"] = stop;
                msg["usage"] = new JsonObject { ["input_tokens"] = usageIn, ["output_tokens"] = usageOut };
                await Send(res, 200, msg);
                return;
            }
            msg["content"] = new JsonArray();
            msg["stop_reason"] = null;
            msg["usage"] = new JsonObject { ["input_tokens"] = usageIn, ["output_tokens"] = 0 };
            var events = new List<JsonObject> { new() { ["type"] = "message_start", ["message"] = msg } };
            var start = block.DeepClone().AsObject();
            if (text != null) start["text"] = ""; else start["input"] = new JsonObject();
            events.Add(new() { ["type"] = "content_block_start", ["index"] = 0, ["content_block"] = start });
            foreach (var piece in text != null ? Pieces(text) : [toolArgs])
                events.Add(new() { ["type"] = "content_block_delta", ["index"] = 0, ["delta"] = text != null
                    ? new JsonObject { ["type"] = "text_delta", ["text"] = piece }
                    : new JsonObject { ["type"] = "input_json_delta", ["partial_json"] = piece } });
            events.Add(new() { ["type"] = "content_block_stop", ["index"] = 0 });
            events.Add(new() { ["type"] = "message_delta", ["delta"] = new JsonObject { ["stop_reason"] = stop, ["stop_sequence"] = null },
                ["usage"] = new JsonObject { ["output_tokens"] = usageOut } });
            events.Add(new() { ["type"] = "message_stop" });
            await SendEvents(res, events.Select(e => $"event: {e["type"]}\ndata: {e.ToJsonString()}\n\n"));
            return;
        }
        var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var usage = new JsonObject { ["prompt_tokens"] = usageIn, ["completion_tokens"] = usageOut, ["total_tokens"] = usageIn + usageOut };
        var finish = text != null ? "stop" : "tool_calls";
        JsonObject Call(bool whole) => new()
        {
            ["index"] = 0, ["id"] = "call_" + id, ["type"] = "function",
            ["function"] = new JsonObject { ["name"] = tool, ["arguments"] = whole ? toolArgs : "" },
        };
        JsonObject Body(string kind, JsonArray choices) => new()
        {
            ["id"] = "chatcmpl-" + id, ["object"] = kind, ["created"] = created, ["model"] = model, ["choices"] = choices,
        };
        if (!stream)
        {
            var message = new JsonObject { ["role"] = "assistant", ["content"] = text };
            if (tool != null) message["tool_calls"] = new JsonArray(Call(true));
            var body = Body("chat.completion", new JsonArray(new JsonObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = finish }));
            body["usage"] = usage;
            await Send(res, 200, body);
            return;
        }
        JsonObject Chunk(JsonObject delta, string? reason = null) =>
            Body("chat.completion.chunk", new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = reason }));
        var chunks = new List<JsonObject>();
        if (text != null)
        {
            chunks.Add(Chunk(new() { ["role"] = "assistant", ["content"] = "" }));
            chunks.AddRange(Pieces(text).Select(piece => Chunk(new() { ["content"] = piece })));
        }
        else
        {
            chunks.Add(Chunk(new() { ["role"] = "assistant", ["tool_calls"] = new JsonArray(Call(false)) }));
            chunks.Add(Chunk(new() { ["tool_calls"] = new JsonArray(new JsonObject { ["index"] = 0, ["function"] = new JsonObject { ["arguments"] = toolArgs } }) }));
        }
        chunks.Add(Chunk(new(), finish));
        if ((bool?)req["stream_options"]?["include_usage"] == true)
        {
            var last = Body("chat.completion.chunk", new JsonArray());
            last["usage"] = usage;
            chunks.Add(last);
        }
        await SendEvents(res, chunks.Select(c => $"data: {c.ToJsonString()}\n\n").Append("data: [DONE]\n\n"));
    }
    catch (Exception ex)
    {
        try { await Send(res, 400, new JsonObject { ["error"] = new JsonObject { ["message"] = ex.Message } }); } catch { }
    }
}

// 010's request as a chat-completions one: its history, then the prompt (and its parts) as the user message before
// the tool round the history ends with, and its client tools and tool choice.
static JsonObject FromProxy(JsonObject req, bool stream)
{
    var messages = new JsonArray();
    foreach (var m in req["history"]?.AsArray() ?? [])
        messages.Add(new JsonObject
        {
            ["role"] = m!["role"]?.DeepClone(), ["content"] = (m["contentParts"] ?? m["content"])?.DeepClone(), ["tool_call_id"] = m["toolCallId"]?.DeepClone(),
            ["tool_calls"] = new JsonArray([.. (m["toolCalls"]?.AsArray() ?? []).Select(c => new JsonObject
                { ["id"] = c!["id"]?.DeepClone(), ["function"] = new JsonObject { ["name"] = c["name"]?.DeepClone() } })]),
        });
    var at = messages.Count;
    while (at > 0 && ((string?)messages[at - 1]!["role"] == "tool" || messages[at - 1]!["tool_calls"]!.AsArray().Count > 0)) at--;
    messages.Insert(at, new JsonObject { ["role"] = "user", ["content"] = (req["promptContentParts"] ?? req["prompt"])?.DeepClone() });
    return new JsonObject
    {
        ["messages"] = messages, ["stream"] = stream, ["tool_choice"] = req["toolChoice"]?.DeepClone(),
        ["tools"] = new JsonArray([.. (req["clientTools"]?.AsArray() ?? []).Select(t => new JsonObject { ["function"] = new JsonObject { ["name"] = t!["name"]?.DeepClone() } })]),
    };
}

// Walks the conversation once: a tool result is pending until a message of another kind follows it.
static (string? Text, string? Tool, string Args) Answer(JsonObject req, JsonArray messages, bool anthropic)
{
    var names = new Dictionary<string, string>();
    var results = new List<string>();
    string userText = "";
    var images = 0;
    foreach (var m in messages.OfType<JsonObject>())
    {
        var role = (string?)m["role"];
        var blocks = m["content"] as JsonArray ?? [];
        foreach (var c in m["tool_calls"]?.AsArray() ?? [])
            names[(string)c!["id"]!] = (string)c["function"]!["name"]!;
        foreach (var b in blocks.Where(b => (string?)b?["type"] == "tool_use"))
            names[(string)b!["id"]!] = (string)b["name"]!;
        var found = role == "tool"
            ? [((string?)m["tool_call_id"] ?? "", Text(m["content"], out _))]
            : blocks.Where(b => (string?)b?["type"] == "tool_result").Select(b => ((string?)b!["tool_use_id"] ?? "", Text(b["content"], out _))).ToList();
        if (found.Count == 0) results.Clear();
        results.AddRange(found.Select(r => $"Tool {names.GetValueOrDefault(r.Item1, "?")} returned: {r.Item2}"));
        if (role == "user" && found.Count == 0) userText = Text(m["content"], out images);
    }
    if (results.Count > 0) return (string.Join("\n", results), null, "");
    var offered = (anthropic ? (string?)req["tool_choice"]?["type"] : req["tool_choice"]?.ToString()) == "none"
        ? []
        : (req["tools"]?.AsArray() ?? []).Select(t => (string?)(anthropic ? t!["name"] : t!["function"]?["name"])).OfType<string>().ToList();
    var ask = Regex.Match(userText, @"\bcall\s+([\w.\-]+)\s*(\{.*\})?", RegexOptions.Singleline);
    var tool = ask.Success ? offered.FirstOrDefault(n => n.Equals(ask.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
        || n.EndsWith("-" + ask.Groups[1].Value, StringComparison.OrdinalIgnoreCase) || n.EndsWith("_" + ask.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : null;
    var toolArgs = ask.Groups[2].Success ? ask.Groups[2].Value : "{}";
    if (tool != null)
    {
        try { if (JsonNode.Parse(toolArgs) is JsonObject) return (null, tool, toolArgs); } catch (System.Text.Json.JsonException) { }
    }
    return ("You said: " + userText + (images > 0 ? $" [{images} image(s)]" : ""), null, "");
}

// Message content is a string or a list of parts (OpenAI: text/image_url; Anthropic: text/image/...).
static string Text(JsonNode? content, out int images)
{
    images = 0;
    if (content is not JsonArray parts) return content?.ToString() ?? "";
    images = parts.Count(p => (string?)p?["type"] is "image_url" or "image");
    return string.Concat(parts.Select(p => p?["text"] is JsonValue t ? (string?)t : null));
}

static IEnumerable<string> Pieces(string text) => Regex.Split(text, @"(?<=\s)").Where(p => p.Length > 0);

static async Task Send(HttpListenerResponse res, int status, JsonNode body)
{
    var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
    res.StatusCode = status;
    res.ContentType = "application/json";
    res.ContentLength64 = bytes.Length;
    await res.OutputStream.WriteAsync(bytes);
    res.Close();
}

static async Task SendEvents(HttpListenerResponse res, IEnumerable<string> frames)
{
    res.ContentType = "text/event-stream";
    res.SendChunked = true;
    foreach (var frame in frames)
    {
        await res.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(frame));
        await res.OutputStream.FlushAsync();
    }
    res.Close();
}
