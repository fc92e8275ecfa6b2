using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Backend.SemanticKernel;
using IF.AI.Assistant.Backend.AgentFramework;
using IF.AI.Assistant.Core;
using Microsoft.Extensions.Configuration;
using Azure.Identity;
using Microsoft.SemanticKernel;
using AssistantBackend = IF.AI.Assistant.Abstractions.Backend;

namespace IF.AI.Assistant.Provider.Azure;

/// <summary>
/// Extension methods for AssistantBuilder, registry, and configuration registration.
/// </summary>
public static class AzureManagedOpenAIExtensions
{
    private static readonly object _lock = new();
    private static bool _registered;

    /// <summary>
    /// Registers the type/factory mappings (configuration, builder) and the
    /// SemanticKernel backend factory. Idempotent — safe to call from
    /// <see cref="WithAzureManagedOpenAI(AssistantBuilder, AzureManagedOpenAIOptions)"/>
    /// every invocation.
    /// </summary>
    public static void EnsureRegistered()
    {
        // Same pattern as the Anthropic registration: once the first run succeeds, later calls
        // return without locking.
        if (_registered) return;

        lock (_lock)
        {
            // Repeated inside the lock so that several threads calling at the same time register
            // only once.
            if (_registered) return;

            // 1. Configuration -> options (ensures AssistantBuilder.WithConfiguration works)
            LLMOptionsFactory.Register(
                "AzureManagedOpenAI",
                CreateFromConfiguration);

            // 2. Options -> backend
            AssistantBuilderLLMExtensions.RegisterBackendFactory<AzureManagedOpenAIOptions>(
                CreateBackendFromOptions);

            // 3. SemanticKernel backend registration
            if (!BackendRegistry.IsRegistered(AssistantBackend.SemanticKernel))
                BackendRegistry.Register(AssistantBackend.SemanticKernel,
                    builder => new SemanticKernelProviderBuilder(builder));

            // 4. AgentFramework backend registration
            AgentFrameworkProviderBuilder.EnsureRegistered();

            // Reached only when all four steps succeed, so a throw leaves the flag false and the
            // next call tries again.
            _registered = true;
        }
    }

    /// <summary>
    /// Routes LLM options to the Azure managed OpenAI provider without requiring
    /// explicit EnsureRegistered() calls in every application.
    /// </summary>
    /// <param name="builder">The AssistantBuilder to configure.</param>
    /// <param name="options">The Azure managed OpenAI configuration options.</param>
    /// <returns>The configured AssistantBuilder for chaining.</returns>
    /// <example>
    /// <code>
    /// var assistant = new AssistantBuilder()
    ///     .WithOptions(opts => opts.WithSystemPrompt("You are a helpful assistant"))
    ///     .WithAzureManagedOpenAI(new AzureManagedOpenAIOptions
    ///     {
    ///         Endpoint = "https://your-resource.openai.azure.com/",
    ///         DeploymentName = "gpt-4", ApiKey = "your-key"
    ///     })
    ///     .Build();
    /// </code>
    /// </example>
    public static AssistantBuilder WithAzureManagedOpenAI(
        this AssistantBuilder builder,
        AzureManagedOpenAIOptions options)
    {
        // Registering first means the backend factory for these options exists before the options
        // reach the builder.
        EnsureRegistered();
        return builder.WithLLM(options);
    }

    /// <summary>
    /// Routes Azure managed OpenAI configuration to the provider without requiring
    /// explicit EnsureRegistered() calls in every application.
    /// </summary>
    /// <param name="builder">The AssistantBuilder to configure.</param>
    /// <param name="endpoint">The Azure OpenAI endpoint URL.</param>
    /// <param name="deploymentName">The model deployment name.</param>
    /// <param name="apiKey">The API key.</param>
    /// <param name="backend">The backend selector. Defaults to the AgentFramework backend.</param>
    /// <returns>The configured AssistantBuilder for chaining.</returns>
    public static AssistantBuilder WithAzureManagedOpenAI(
        this AssistantBuilder builder,
        string endpoint,
        string deploymentName,
        string apiKey,
        AssistantBackend backend = AssistantBackend.AgentFramework)
    {
        // Routed through the options overload so registration happens in one place. This overload
        // defaults to AgentFramework, while a bare options object keeps the enum's default Backend
        // value.
        return builder.WithAzureManagedOpenAI(new AzureManagedOpenAIOptions
        {
            Endpoint = endpoint,
            DeploymentName = deploymentName,
            ApiKey = apiKey,
            Backend = backend
        });
    }

    private static ILLMOptions CreateFromConfiguration(IConfiguration config)
    {
        var options = new AzureManagedOpenAIOptions
        {
            Endpoint = config["Endpoint"] ?? string.Empty,
            DeploymentName = config["DeploymentName"] ?? string.Empty,
            ApiKey = config["ApiKey"]
        };
        // The match ignores case, so "semantickernel" selects SemanticKernel. A missing or
        // unparseable value leaves Backend unchanged.
        if (Enum.TryParse<AssistantBackend>(config["Backend"], true, out var backend))
            options.Backend = backend;
        // Only a value bool.TryParse reads as true turns on the credential, and ApiKey is kept
        // either way.
        if (bool.TryParse(config["UseEntraId"], out var useEntra) && useEntra)
            options.Credential = new DefaultAzureCredential();
        return options;
    }

    private static Abstractions.IAssistantBackend CreateBackendFromOptions(ILLMOptions options)
    {
        // Each factory is registered for one options type, so any other type here means the wrong
        // factory was reached.
        if (options is not AzureManagedOpenAIOptions azureOptions)
        {
            throw new InvalidOperationException(
                $"Expected AzureManagedOpenAIOptions but got {options.GetType().Name}");
        }

        // Any value other than SemanticKernel, including numeric values that Enum.TryParse
        // accepted, builds the Agent Framework backend.
        return azureOptions.Backend == AssistantBackend.SemanticKernel
            ? CreateSemanticKernelBackend(azureOptions)
            : CreateAgentFrameworkBackend(azureOptions);
    }

    private static Abstractions.IAssistantBackend CreateAgentFrameworkBackend(AzureManagedOpenAIOptions options)
    {
        // CreateChatClient validates first, so missing settings throw here while the backend is
        // being built.
        var chatClient = options.CreateChatClient();

        return new AgentFrameworkBackendBuilder()
            .WithChatClient(chatClient)
            .Build();
    }

    private static Abstractions.IAssistantBackend CreateSemanticKernelBackend(AzureManagedOpenAIOptions options)
    {
#pragma warning disable SKEXP0010
        // As in the Agent Framework branch, a set Credential is used instead of the ApiKey.
        var kernelBuilder = Kernel.CreateBuilder();
        var kernel = (options.Credential is not null
                ? kernelBuilder.AddAzureOpenAIChatCompletion(options.DeploymentName, options.Endpoint, options.Credential)
                : kernelBuilder.AddAzureOpenAIChatCompletion(
                    options.DeploymentName,
                    options.Endpoint,
                    options.ApiKey))
            .Build();
#pragma warning restore SKEXP0010

        return new SemanticKernelBackendBuilder()
            .WithKernel(kernel)
            .Build();
    }
}
