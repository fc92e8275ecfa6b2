/*
 * Per-AssistantBuilder provider object that the registry factory creates, holding its own
 * AgentFrameworkBackendBuilder. Each With method sets the LLM provider and builds the backend at
 * once. It then returns the AssistantBuilder with that backend attached, so chaining continues on
 * the assistant builder.
 */
using System;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core;

namespace IF.AI.Assistant.Backend.AgentFramework;

public sealed class AgentFrameworkProviderBuilder : IProviderBuilder<AssistantBuilder>
{
	private readonly AssistantBuilder _assistantBuilder;
	private readonly AgentFrameworkBackendBuilder _backendBuilder;

	internal AgentFrameworkProviderBuilder(AssistantBuilder assistantBuilder)
	{
		// A null assistantBuilder is rejected here, so later With calls always have a target.
		_assistantBuilder = assistantBuilder ?? throw new ArgumentNullException(nameof(assistantBuilder));
		_backendBuilder = new AgentFrameworkBackendBuilder();
	}

	public static void EnsureRegistered()
	{
		if (!BackendRegistry.IsRegistered(Abstractions.Backend.AgentFramework))
		{
			// The factory gets the AssistantBuilder and wraps it in a new provider builder, so
			// each lookup gets a fresh backend builder.
			BackendRegistry.Register(Abstractions.Backend.AgentFramework, b => new AgentFrameworkProviderBuilder(b));
		}
	}

	public AssistantBuilder WithAzureOpenAI(string deploymentName, string endpoint, string apiKey)
	{
		_backendBuilder.WithAzureOpenAI(deploymentName, endpoint, apiKey);
		// Build uses the default flags here: function invocation on, logging off.
		var backend = _backendBuilder.Build();
		return _assistantBuilder.WithBackend(backend);
	}

	public AssistantBuilder WithOpenAI(string modelId, string apiKey)
	{
		_backendBuilder.WithOpenAI(modelId, apiKey);
		var backend = _backendBuilder.Build();
		return _assistantBuilder.WithBackend(backend);
	}
}
