/*
 * Extension methods that attach an AgentFramework backend to an AssistantBuilder in one call. Each
 * method registers the provider, configures a new AgentFrameworkBackendBuilder with one LLM
 * source, builds it with that builder's defaults (function invocation on, logging off) and hands
 * the backend to WithBackend.
 */
using Microsoft.Extensions.AI;
using IF.Assistant.Abstractions;
using IF.Assistant.Core;

namespace IF.Assistant.Backend.AgentFramework;

public static class AgentFrameworkAssistantBuilderExtensions
{
    public static AssistantBuilder WithAzureOpenAIAgentFramework(this AssistantBuilder builder,
        string deploymentName, string endpoint, string apiKey)
    {
        // Registration runs before the backend is built so the AgentFramework entry is in
        // BackendRegistry even when the backend is attached directly rather than through the
        // registry.
        AgentFrameworkProviderBuilder.EnsureRegistered();
        
        var backend = new AgentFrameworkBackendBuilder()
            .WithAzureOpenAI(deploymentName, endpoint, apiKey)
            .Build();
            
        return builder.WithBackend(backend);
    }

    public static AssistantBuilder WithOpenAIAgentFramework(this AssistantBuilder builder,
        string modelId, string apiKey)
    {
        AgentFrameworkProviderBuilder.EnsureRegistered();
        
        var backend = new AgentFrameworkBackendBuilder()
            .WithOpenAI(modelId, apiKey)
            .Build();
            
        return builder.WithBackend(backend);
    }

    /// <summary>
    /// A null chatClient is rejected by WithChatClient with ArgumentNullException before any
    /// backend is built.
    /// </summary>
    public static AssistantBuilder WithAgentFramework(this AssistantBuilder builder, IChatClient chatClient)
    {
        AgentFrameworkProviderBuilder.EnsureRegistered();
        
        var backend = new AgentFrameworkBackendBuilder()
            .WithChatClient(chatClient)
            .Build();
            
        return builder.WithBackend(backend);
    }
}
