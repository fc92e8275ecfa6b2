/*
 * Tests the Azure-hosted OpenAI and Anthropic backends as reached from "LLM" configuration,
 * answering against the LlmStandIn server. Assistant() registers both providers, turns key pairs
 * into an in-memory "LLM" section and builds an assistant with the echo tool from it. The tests
 * check plain answers, a tool call, token usage and streaming.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core;
using IF.AI.Assistant.Tests;
using Microsoft.Extensions.Configuration;

namespace IF.AI.Assistant.Provider.Azure.Tests;

/// <summary>The backends as the program reaches them: from the LLM settings, against the LLM stand-in.</summary>
public class AzureProviderTests
{
    private static IAssistant Assistant(params (string Key, string Value)[] settings)
    {
        // Both providers are registered before WithLLM resolves the "Provider" setting.
        AzureManagedOpenAIExtensions.EnsureRegistered();
        AzureManagedAnthropicExtensions.EnsureRegistered();
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>("LLM:" + s.Key, s.Value)))
            .Build();
        return new AssistantBuilder().WithLLM(config.GetSection("LLM")).AddTool(new EchoTool()).Build();
    }

    private static IAssistant Anthropic() => Assistant(("Provider", "AzureManagedAnthropic"),
        ("BaseUrl", LlmStandIn.BaseUrl + "anthropic/"), ("DeploymentName", "claude-stand-in"), ("ApiKey", "key"), ("ApiVersion", "2023-06-01"));

    [Theory]
    [InlineData("SemanticKernel", "Tools-echo")]
    [InlineData("AgentFramework", "echo")]
    public async Task The_configured_Azure_OpenAI_backend_answers_and_runs_tools(string backend, string toolName)
    {
        var assistant = Assistant(("Provider", "AzureManagedOpenAI"), ("Endpoint", LlmStandIn.BaseUrl),
            ("DeploymentName", "stand-in"), ("ApiKey", "key"), ("Backend", backend));

        Assert.Equal("You said: hello", (await assistant.ProcessAsync("hello")).Content);
        Assert.Equal($"Tool {toolName} returned: pong-ping", (await assistant.ProcessAsync("call echo {\"text\":\"ping\"}")).Content);
    }

    [Fact]
    public async Task Anthropic_on_Azure_answers_a_turn_with_token_usage()
    {
        var response = await Anthropic().ProcessAsync("hello");

        Assert.Equal("You said: hello", response.Content);
        // Both token counts must be filled from the response.
        Assert.True(response.PromptTokens > 0 && response.ResponseTokens > 0);
    }

    [Fact]
    public async Task Anthropic_on_Azure_streams_a_turn()
    {
        var pieces = new List<string>();
        await foreach (var piece in Anthropic().ProcessStreamingAsync("hello there"))
            pieces.Add(piece);

        Assert.Equal("You said: hello there", string.Concat(pieces));
    }
}
