/*
 * Collects one base IChatClient from Azure OpenAI, OpenAI or a caller-supplied client, and then
 * wraps it in a Microsoft.Extensions.AI middleware pipeline. The pipeline can include logging and
 * automatic function invocation. Setters return the same builder for chaining, and Build then
 * produces the IAssistantBackend.
 */
using System;
using System.ClientModel;
using Azure.AI.OpenAI;
using Microsoft.Extensions.AI;
using IF.Assistant.Abstractions;
using OpenAI;

namespace IF.Assistant.Backend.AgentFramework;

public sealed class AgentFrameworkBackendBuilder
{
    /// <summary>
    /// Only the most recent WithAzureOpenAI, WithOpenAI or WithChatClient call counts, because each
    /// one overwrites this field.
    /// </summary>
    private IChatClient? _baseChatClient;
    /// <summary>
    /// Function invocation is on by default, so tool calls the model requests are executed unless
    /// WithFunctionInvocation(false) is called.
    /// </summary>
    private bool _useFunctionInvocation = true;
    private bool _useLogging;

    public AgentFrameworkBackendBuilder WithAzureOpenAI(string deploymentName, string endpoint, string apiKey)
    {
        var client = new AzureOpenAIClient(new Uri(endpoint), new ApiKeyCredential(apiKey));
        // AsIChatClient adapts the SDK's ChatClient to the provider-neutral IChatClient that the
        // pipeline below expects.
        _baseChatClient = client.GetChatClient(deploymentName).AsIChatClient();
        return this;
    }

    public AgentFrameworkBackendBuilder WithOpenAI(string modelId, string apiKey)
    {
        var client = new OpenAIClient(new ApiKeyCredential(apiKey));
        _baseChatClient = client.GetChatClient(modelId).AsIChatClient();
        return this;
    }

    public AgentFrameworkBackendBuilder WithChatClient(IChatClient chatClient)
    {
        _baseChatClient = chatClient ?? throw new ArgumentNullException(nameof(chatClient));
        return this;
    }

    public AgentFrameworkBackendBuilder WithFunctionInvocation(bool enabled = true)
    {
        _useFunctionInvocation = enabled;
        return this;
    }

    public AgentFrameworkBackendBuilder WithLogging(bool enabled = true)
    {
        _useLogging = enabled;
        return this;
    }

    /// <summary>
    /// Build can be called repeatedly; each call wraps the same base client in a fresh pipeline
    /// using the current flags.
    /// </summary>
    public IAssistantBackend Build()
    {
        if (_baseChatClient is null)
        {
            throw new InvalidOperationException(
                "An LLM provider must be configured. Call WithAzureOpenAI(), WithOpenAI(), or WithChatClient() before Build()."
            );
        }

        // Middleware added first becomes the outer layer, so with both flags set, logging wraps
        // the function-invocation layer.
        var builder = new ChatClientBuilder(_baseChatClient);

        if (_useLogging)
        {
            builder.UseLogging();
        }

        if (_useFunctionInvocation)
        {
            builder.UseFunctionInvocation();
        }

        var client = builder.Build();
        return new AgentFrameworkBackend(client, null);
    }
}
