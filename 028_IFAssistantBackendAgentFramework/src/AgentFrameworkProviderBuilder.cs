/*
 * Lets the AgentFramework backend be chosen through BackendRegistry. EnsureRegistered maps the
 * AgentFramework key to a factory that creates this builder around a given AssistantBuilder. The
 * resulting object configures a provider and returns the AssistantBuilder with the built backend
 * attached.
 */
using System;
using IF.Assistant.Abstractions;
using IF.Assistant.Core;

namespace IF.Assistant.Backend.AgentFramework;

public sealed class AgentFrameworkProviderBuilder : IProviderBuilder<AssistantBuilder>
{
    private readonly AssistantBuilder _assistantBuilder;
    /// <summary>
    /// This builder is kept for the life of this instance, so a later WithAzureOpenAI or WithOpenAI
    /// call replaces the earlier provider and builds a new backend.
    /// </summary>
    private readonly AgentFrameworkBackendBuilder _backendBuilder;

    internal AgentFrameworkProviderBuilder(AssistantBuilder assistantBuilder)
    {
        _assistantBuilder = assistantBuilder ?? throw new ArgumentNullException(nameof(assistantBuilder));
        _backendBuilder = new AgentFrameworkBackendBuilder();
    }

    public static void EnsureRegistered()
    {
        // Checking first means repeated calls, including one from every extension method, register
        // the factory only once.
        if (!BackendRegistry.IsRegistered(IF.Assistant.Abstractions.Backend.AgentFramework))
        {
            BackendRegistry.Register(
                IF.Assistant.Abstractions.Backend.AgentFramework,
                builder => new AgentFrameworkProviderBuilder(builder)
            );
        }
    }

    /// <summary>
    /// Returns the AssistantBuilder rather than this builder, so chaining goes back to assistant
    /// configuration.
    /// </summary>
    public AssistantBuilder WithAzureOpenAI(string deploymentName, string endpoint, string apiKey)
    {
        _backendBuilder.WithAzureOpenAI(deploymentName, endpoint, apiKey);
        return _assistantBuilder.WithBackend(_backendBuilder.Build());
    }

    public AssistantBuilder WithOpenAI(string modelId, string apiKey)
    {
        _backendBuilder.WithOpenAI(modelId, apiKey);
        return _assistantBuilder.WithBackend(_backendBuilder.Build());
    }
}
