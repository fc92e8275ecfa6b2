namespace IF.Assistant.Abstractions;

/// <summary>
/// Fluent chain for selecting the LLM provider.
/// </summary>
/// <typeparam name="TAssistantBuilder">Concrete builder type to return for chaining.</typeparam>
public interface IProviderBuilder<TAssistantBuilder>
{
    /// <summary>Configure Azure OpenAI backend.</summary>
    /// <param name="deploymentName">Azure OpenAI deployment name (serves as ModelId).</param>
    /// <param name="endpoint">Azure OpenAI endpoint URI.</param>
    /// <param name="apiKey">Azure OpenAI API key.</param>
    TAssistantBuilder WithAzureOpenAI(string deploymentName, string endpoint, string apiKey);

    /// <summary>Configure OpenAI backend.</summary>
    /// <param name="modelId">OpenAI model ID (e.g., "gpt-4o").</param>
    /// <param name="apiKey">OpenAI API key.</param>
    TAssistantBuilder WithOpenAI(string modelId, string apiKey);
}
