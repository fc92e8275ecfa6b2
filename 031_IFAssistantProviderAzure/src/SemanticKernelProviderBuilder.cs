using IF.Assistant.Abstractions;
using Microsoft.SemanticKernel;
using IF.Assistant.Backend.SemanticKernel;
using IF.Assistant.Core;

namespace IF.Assistant.Provider.Azure;

/// <summary>
/// Provider-specific builder for the Semantic Kernel backend.
/// Provides a fluent API for configuring Azure OpenAI and OpenAI models.
/// </summary>
public sealed class SemanticKernelProviderBuilder : IProviderBuilder<AssistantBuilder>
{
    private readonly AssistantBuilder _assistantBuilder;

    /// <summary>
    /// Internal, so instances come from the BackendRegistry registration in
    /// AzureManagedOpenAIExtensions.EnsureRegistered.
    /// </summary>
    internal SemanticKernelProviderBuilder(AssistantBuilder assistantBuilder)
    {
        _assistantBuilder = assistantBuilder ?? throw new ArgumentNullException(nameof(assistantBuilder));
    }

    /// <summary>
    /// Configures the assistant to use Azure OpenAI.
    /// </summary>
    /// <param name="deploymentName">Deployment name.</param>
    /// <param name="endpoint">Azure OpenAI endpoint.</param>
    /// <param name="apiKey">API key.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithAzureOpenAI(
        string deploymentName,
        string endpoint,
        string apiKey)
    {
        // A new kernel and backend are built on every call; the result replaces the builder's
        // backend through WithBackend.
        var kernelBuilder = Kernel.CreateBuilder()
            .AddAzureOpenAIChatCompletion(deploymentName, endpoint, apiKey);

        var kernel = kernelBuilder.Build();
        var assistantBackend = new SemanticKernelBackendBuilder()
            .WithKernel(kernel)
            .Build();

        return _assistantBuilder.WithBackend(assistantBackend);
    }

    /// <summary>
    /// Configures the assistant to use OpenAI.
    /// </summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="apiKey">API key.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithOpenAI(
        string modelId,
        string apiKey)
    {
        // This talks to OpenAI directly, not Azure, so no endpoint is needed, only a model id and
        // key.
        var kernelBuilder = Kernel.CreateBuilder()
            .AddOpenAIChatCompletion(modelId, apiKey);

        var kernel = kernelBuilder.Build();
        var assistantBackend = new SemanticKernelBackendBuilder()
            .WithKernel(kernel)
            .Build();

        return _assistantBuilder.WithBackend(assistantBackend);
    }
}
