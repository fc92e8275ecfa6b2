namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Contract for building assistant instances with specific providers.
/// Each mind adapter provides extension methods for its own provider registrations.
/// </summary>
/// <typeparam name="TAssistantBuilder">The calling builder type — allows a shared provider config method to return the correct builder type.</typeparam>
public interface IProviderBuilder<TAssistantBuilder>
{
	/// <summary>Configures the assistant to use Azure OpenAI.</summary>
	TAssistantBuilder WithAzureOpenAI(string deploymentName, string endpoint, string apiKey);

	/// <summary>Configures the assistant to use OpenAI directly.</summary>
	TAssistantBuilder WithOpenAI(string modelId, string apiKey);
}
