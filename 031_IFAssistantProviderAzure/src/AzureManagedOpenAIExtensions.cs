using Azure.Core;
using Azure.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.SemanticKernel;
using IF.Assistant.Abstractions;
using IF.Assistant.Backend.AgentFramework;
using IF.Assistant.Backend.SemanticKernel;
using IF.Assistant.Core;
using AssistantBackend = IF.Assistant.Abstractions.Backend;

namespace IF.Assistant.Provider.Azure;

/// <summary>
/// Extension methods for registering the Azure Managed OpenAI provider with AssistantBuilder.
/// </summary>
public static class AzureManagedOpenAIExtensions
{
    /// <summary>
    /// Same one-time, double-checked registration as the Anthropic provider; _registered becomes
    /// true only after every registration below has succeeded.
    /// </summary>
    private static readonly object _lock = new();
    private static bool _registered;

    /// <summary>
    /// Registers the Azure Managed OpenAI provider with <see cref="LLMOptionsFactory"/>
    /// and <see cref="AssistantBuilderLLMExtensions.RegisterBackendFactory{TOptions}"/>.
    /// Call this once at application startup to enable config-driven provider switching.
    /// </summary>
    /// <remarks>
    /// Safe to call multiple times — registration only happens once.
    /// </remarks>
    public static void EnsureRegistered()
    {
        if (_registered) return;
        lock (_lock)
        {
            if (_registered) return;

            // The name "AzureManagedOpenAI" is the key a configuration section uses to select this
            // provider.
            LLMOptionsFactory.Register("AzureManagedOpenAI", CreateFromConfiguration);
            AssistantBuilderLLMExtensions.RegisterBackendFactory<AzureManagedOpenAIOptions>(CreateBackendFromOptions);

            // Ensure built-in SK backend is registered
            if (!BackendRegistry.IsRegistered(AssistantBackend.SemanticKernel))
            {
                // These options can select the Semantic Kernel backend, so it is registered here
                // unless something else has already registered it.
                BackendRegistry.Register(AssistantBackend.SemanticKernel,
                    builder => new SemanticKernelProviderBuilder(builder));
            }

            // AgentFramework is the fallback backend in CreateBackendFromOptions, so it has to be
            // registered as well.
            AgentFrameworkProviderBuilder.EnsureRegistered();

            _registered = true;
        }
    }
    /// <summary>
    /// Configures the assistant to use Azure Managed OpenAI deployment.
    /// </summary>
    /// <param name="builder">The assistant builder.</param>
    /// <param name="options">Managed OpenAI configuration options.</param>
    /// <returns>The builder for chaining.</returns>
    public static AssistantBuilder WithAzureManagedOpenAI(
        this AssistantBuilder builder,
        AzureManagedOpenAIOptions options)
    {
        EnsureRegistered();
        return builder.WithLLM(options);
    }

    /// <summary>
    /// Configures the assistant to use Azure Managed OpenAI deployment with minimal configuration.
    /// </summary>
    /// <param name="builder">The assistant builder.</param>
    /// <param name="endpoint">Azure OpenAI endpoint.</param>
    /// <param name="deploymentName">Deployment name.</param>
    /// <param name="apiKey">API key.</param>
    /// <param name="backend">Backend type to use. Default is AgentFramework.</param>
    /// <returns>The builder for chaining.</returns>
    public static AssistantBuilder WithAzureManagedOpenAI(
        this AssistantBuilder builder,
        string endpoint,
        string deploymentName,
        string apiKey,
        AssistantBackend backend = AssistantBackend.AgentFramework)
    {
        return builder.WithAzureManagedOpenAI(new AzureManagedOpenAIOptions
        {
            Endpoint = endpoint,
            DeploymentName = deploymentName,
            ApiKey = apiKey,
            Backend = backend
        });
    }

    /// <summary>
    /// Factory method for creating <see cref="AzureManagedOpenAIOptions"/> from configuration.
    /// Registered with <see cref="LLMOptionsFactory"/>.
    /// </summary>
    private static ILLMOptions CreateFromConfiguration(IConfiguration config)
    {
        var options = new AzureManagedOpenAIOptions
        {
            Endpoint = config["Endpoint"] ?? string.Empty,
            DeploymentName = config["DeploymentName"] ?? string.Empty,
            ApiKey = config["ApiKey"],
        };

        // Parsing ignores case, so "semantickernel" works; a missing or unknown value leaves
        // Backend at its default.
        if (Enum.TryParse<AssistantBackend>(config["Backend"], ignoreCase: true, out var backend))
            options.Backend = backend;

        // Only a value that parses as true sets Credential; any other value leaves API-key
        // authentication as the only choice.
        if (bool.TryParse(config["UseEntraId"], out var useEntraId) && useEntraId)
            options.Credential = new DefaultAzureCredential();

        return options;
    }

    /// <summary>
    /// Factory method for creating <see cref="IAssistantBackend"/> from <see cref="AzureManagedOpenAIOptions"/>.
    /// Registered with <see cref="AssistantBuilderLLMExtensions.RegisterBackendFactory{TOptions}"/>.
    /// </summary>
    private static IAssistantBackend CreateBackendFromOptions(ILLMOptions options)
    {
        if (options is not AzureManagedOpenAIOptions azureOptions)
        {
            throw new InvalidOperationException(
                $"Expected AzureManagedOpenAIOptions but got {options.GetType().Name}");
        }

        // Only SemanticKernel is handled explicitly; every other Backend value, including the
        // default, goes to the agent framework.
        return azureOptions.Backend switch
        {
            AssistantBackend.SemanticKernel => CreateSemanticKernelBackend(azureOptions),
            _ => CreateAgentFrameworkBackend(azureOptions)
        };
    }

    private static IAssistantBackend CreateAgentFrameworkBackend(AzureManagedOpenAIOptions options)
    {
        // CreateChatClient validates the options itself and uses Credential when it is set,
        // otherwise ApiKey.
        var chatClient = options.CreateChatClient();

        return new AgentFrameworkBackendBuilder()
            .WithChatClient(chatClient)
            .Build();
    }

    private static IAssistantBackend CreateSemanticKernelBackend(AzureManagedOpenAIOptions options)
    {
        // This path passes only ApiKey, so Credential is not used here; with a credential but no
        // key, the key passed here is null.
        var kernelBuilder = Kernel.CreateBuilder()
            .AddAzureOpenAIChatCompletion(
                options.DeploymentName,
                options.Endpoint,
                options.ApiKey);

        var kernel = kernelBuilder.Build();

        return new SemanticKernelBackendBuilder()
            .WithKernel(kernel)
            .Build();
    }
}
