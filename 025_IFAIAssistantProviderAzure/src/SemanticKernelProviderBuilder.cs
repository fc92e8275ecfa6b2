using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Backend.SemanticKernel;
using IF.AI.Assistant.Core;
using Microsoft.SemanticKernel;

namespace IF.AI.Assistant.Provider.Azure;

/// <summary>
/// Builder for configuring Semantic Kernel as the backend provider for AI agents.
/// </summary>
public sealed class SemanticKernelProviderBuilder : IProviderBuilder<AssistantBuilder>
{
    private readonly AssistantBuilder _assistantBuilder;

    internal SemanticKernelProviderBuilder(AssistantBuilder assistantBuilder)
    {
        // A null builder fails at construction instead of on the first provider call.
        _assistantBuilder = assistantBuilder ?? throw new ArgumentNullException(nameof(assistantBuilder));
    }

    /// <summary>
    /// Configures Azure OpenAI as the AI provider through Semantic Kernel.
    /// </summary>
    public AssistantBuilder WithAzureOpenAI(string deploymentName, string endpoint, string apiKey)
    {
        // Every call builds a new kernel. The arguments go to Semantic Kernel unchecked, so empty
        // or null values fail there rather than here.
        var kernel = Kernel.CreateBuilder()
            .AddAzureOpenAIChatCompletion(deploymentName, endpoint, apiKey)
            .Build();

        var backend = new SemanticKernelBackendBuilder()
            .WithKernel(kernel)
            .Build();

        // Returns the same assistant builder that was passed in, so setup can keep chaining on it.
        // Calling this again replaces nothing here; what a second backend does is up to that
        // builder.
        return _assistantBuilder.WithBackend(backend);
    }

    /// <summary>
    /// Configures OpenAI as the AI provider through Semantic Kernel.
    /// </summary>
    public AssistantBuilder WithOpenAI(string modelId, string apiKey)
    {
        var kernel = Kernel.CreateBuilder()
            .AddOpenAIChatCompletion(modelId, apiKey)
            .Build();

        var backend = new SemanticKernelBackendBuilder()
            .WithKernel(kernel)
            .Build();

        return _assistantBuilder.WithBackend(backend);
    }
}
