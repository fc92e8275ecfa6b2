/*
 * Extension methods that let an AssistantBuilder use the agent-framework backend in one call. Each
 * method registers the provider, builds an IAssistantBackend through AgentFrameworkBackendBuilder
 * from one chat-client source, and attaches it with WithBackend. The backend gets the builder's
 * defaults: function invocation on, logging off.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core;
using Microsoft.Extensions.AI;

namespace IF.AI.Assistant.Backend.AgentFramework;

public static class AgentFrameworkAssistantBuilderExtensions
{
	public static AssistantBuilder WithAzureOpenAIAgentFramework(
		this AssistantBuilder builder,
		string deploymentName,
		string endpoint,
		string apiKey)
	{
		// Registration comes first so the registry knows this backend kind; repeated calls are
		// harmless because EnsureRegistered checks IsRegistered before registering.
		AgentFrameworkProviderBuilder.EnsureRegistered();
		var backendBuilder = new AgentFrameworkBackendBuilder();
		IAssistantBackend backend = backendBuilder
			.WithAzureOpenAI(deploymentName, endpoint, apiKey)
			.Build();
		return builder.WithBackend(backend);
	}

	public static AssistantBuilder WithOpenAIAgentFramework(
		this AssistantBuilder builder,
		string modelId,
		string apiKey)
	{
		AgentFrameworkProviderBuilder.EnsureRegistered();
		IAssistantBackend backend = new AgentFrameworkBackendBuilder()
			.WithOpenAI(modelId, apiKey)
			.Build();
		return builder.WithBackend(backend);
	}

	public static AssistantBuilder WithAgentFramework(
		this AssistantBuilder builder,
		IChatClient chatClient)
	{
		// A null chatClient makes WithChatClient throw ArgumentNullException before Build or
		// WithBackend runs.
		AgentFrameworkProviderBuilder.EnsureRegistered();
		IAssistantBackend backend = new AgentFrameworkBackendBuilder()
			.WithChatClient(chatClient)
			.Build();
		return builder.WithBackend(backend);
	}
}
