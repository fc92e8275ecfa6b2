using Azure.Core;
using Azure.Identity;
using IF.Assistant.Abstractions;
using IF.Assistant.Backend.AgentFramework;
using IF.Assistant.Core;
using Microsoft.Extensions.Configuration;

namespace IF.Assistant.Provider.Azure;

/// <summary>
/// Extension methods for registering the Azure Managed Anthropic provider with <see cref="AssistantBuilder"/>.
/// </summary>
public static class AzureManagedAnthropicExtensions
{
    /// <summary>
    /// Guards the one-time registration below; _registered is set only after every registration
    /// call has succeeded, so a throw leaves it false and the next call retries.
    /// </summary>
    private static readonly object _lock = new();
    private static bool _registered;

    /// <summary>
    /// Registers the Azure Managed Anthropic provider with <see cref="LLMOptionsFactory"/>
    /// and <see cref="AssistantBuilderLLMExtensions.RegisterBackendFactory{TOptions}"/>.
    /// Call this once at application startup to enable config-driven provider switching.
    /// </summary>
    /// <remarks>
    /// Safe to call multiple times — registration only happens once.
    /// </remarks>
    public static void EnsureRegistered()
    {
        // Fast path without taking the lock; the second check inside the lock stops two threads
        // that both saw false from registering twice.
        if (_registered) return;
        lock (_lock)
        {
            if (_registered) return;

            LLMOptionsFactory.Register("AzureManagedAnthropic", CreateFromConfiguration);
            AssistantBuilderLLMExtensions.RegisterBackendFactory<AzureManagedAnthropicOptions>(CreateBackendFromOptions);
            // The Anthropic backend is always built on the agent framework, so that backend must
            // be registered whenever this provider is.
            AgentFrameworkProviderBuilder.EnsureRegistered();

            _registered = true;
        }
    }

    /// <summary>
    /// Configures the assistant to use the Anthropic API via Azure AI Foundry.
    /// </summary>
    /// <param name="builder">The assistant builder.</param>
    /// <param name="options">Anthropic-via-Azure configuration options.</param>
    /// <returns>The builder for chaining.</returns>
    public static AssistantBuilder WithAzureManagedAnthropic(
        this AssistantBuilder builder,
        AzureManagedAnthropicOptions options)
    {
        // Registration runs before WithLLM so the backend factory for these options exists even
        // when the caller never called EnsureRegistered.
        EnsureRegistered();
        return builder.WithLLM(options);
    }

    /// <summary>
    /// Configures the assistant to use the Anthropic API via Azure AI Foundry with minimal configuration.
    /// </summary>
    /// <param name="builder">The assistant builder.</param>
    /// <param name="resourceName">Azure AI Foundry resource name.</param>
    /// <param name="deploymentName">Model deployment name.</param>
    /// <param name="apiKey">API key.</param>
    /// <returns>The builder for chaining.</returns>
    public static AssistantBuilder WithAzureManagedAnthropic(
        this AssistantBuilder builder,
        string resourceName,
        string deploymentName,
        string? apiKey)
    {
        return builder.WithAzureManagedAnthropic(new AzureManagedAnthropicOptions
        {
            ResourceName = resourceName,
            DeploymentName = deploymentName,
            ApiKey = apiKey
        });
    }

    /// <summary>
    /// Factory method for creating <see cref="AzureManagedAnthropicOptions"/> from configuration.
    /// Registered with <see cref="LLMOptionsFactory"/>.
    /// </summary>
    private static ILLMOptions CreateFromConfiguration(IConfiguration config)
    {
        // Missing ResourceName or DeploymentName become empty strings rather than null, so
        // Validate reports them instead of a null reference failing later.
        var options = new AzureManagedAnthropicOptions
        {
            ResourceName = config["ResourceName"] ?? string.Empty,
            DeploymentName = config["DeploymentName"] ?? string.Empty,
            ApiKey = config["ApiKey"],
            BaseUrl = config["BaseUrl"],
        };

        // A missing or non-numeric value keeps the two-minute default; a number is read as whole
        // seconds, so "90" gives 1 minute 30 seconds.
        if (int.TryParse(config["TimeoutSeconds"], out var timeout))
            options.Timeout = TimeSpan.FromSeconds(timeout);

        // A missing or unparsable value keeps the default of 3.
        if (int.TryParse(config["MaxRetries"], out var retries))
            options.MaxRetries = retries;

        // Only a non-empty value replaces the default version, so an empty setting cannot blank it
        // out.
        if (!string.IsNullOrEmpty(config["ApiVersion"]))
            options.ApiVersion = config["ApiVersion"]!;

        // Only a value that parses as true switches on the signed-in identity; "false", an empty
        // value or an invalid one leaves Credential null, so an ApiKey is then needed.
        if (bool.TryParse(config["UseEntraId"], out var useEntraId) && useEntraId)
            options.Credential = new DefaultAzureCredential();

        return options;
    }

    /// <summary>
    /// Factory method for creating <see cref="IAssistantBackend"/> from <see cref="AzureManagedAnthropicOptions"/>.
    /// Registered with <see cref="AssistantBuilderLLMExtensions.RegisterBackendFactory{TOptions}"/>.
    /// </summary>
    private static IAssistantBackend CreateBackendFromOptions(ILLMOptions options)
    {
        // The factory is registered for this options type, but the delegate takes the general
        // interface, so any other type is rejected with its type name.
        if (options is not AzureManagedAnthropicOptions anthropicOptions)
        {
            throw new InvalidOperationException(
                $"Expected AzureManagedAnthropicOptions but got {options.GetType().Name}");
        }

        var chatClient = new AzureManagedAnthropicChatClient(anthropicOptions);

        return new AgentFrameworkBackendBuilder()
            .WithChatClient(chatClient)
            .Build();
    }
}
