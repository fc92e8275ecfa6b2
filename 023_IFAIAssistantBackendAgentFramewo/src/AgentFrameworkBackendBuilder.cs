/*
 * Collects a base IChatClient and two pipeline flags, then Build wraps that client in a
 * Microsoft.Extensions.AI pipeline and returns it as an AgentFrameworkBackend. The With methods
 * can be called in any order. Each provider method overwrites the stored client, so the last call
 * wins. Build throws if no provider method ran first.
 */
using System;
using System.ClientModel;
using Azure.AI.OpenAI;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.AI;
using OpenAI;

namespace IF.AI.Assistant.Backend.AgentFramework;

public sealed class AgentFrameworkBackendBuilder
{
	private IChatClient? _baseChatClient;
	/// <summary>
	/// Function invocation is on unless WithFunctionInvocation(false) turns it off, while logging
	/// stays off until WithLogging is called.
	/// </summary>
	private bool _useFunctionInvocation = true;
	private bool _useLogging;

	public AgentFrameworkBackendBuilder WithAzureOpenAI(
		string deploymentName,
		string endpoint,
		string apiKey)
	{
		var client = new AzureOpenAIClient(
			new Uri(endpoint),
			new ApiKeyCredential(apiKey));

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

	public IAssistantBackend Build()
	{
		if (_baseChatClient == null)
		{
			// Build does not pick a default provider, so a missing client stops the build here.
			throw new InvalidOperationException(
				"An LLM provider must be configured. Call WithAzureOpenAI(), WithOpenAI(), or " +
				"WithChatClient() before Build().");
		}

		var builder = new ChatClientBuilder(_baseChatClient);

		// Logging is added before function invocation, so it becomes the outer layer and wraps the
		// function-invocation layer.
		if (_useLogging)
		{
			builder.UseLogging();
		}

		if (_useFunctionInvocation)
		{
			builder.UseFunctionInvocation();
		}

		// The pipeline is built once, and the backend receives the wrapped client rather than
		// _baseChatClient.
		var agentFrameworkChatClient = builder.Build();

		return new AgentFrameworkBackend(agentFrameworkChatClient);
	}
}
