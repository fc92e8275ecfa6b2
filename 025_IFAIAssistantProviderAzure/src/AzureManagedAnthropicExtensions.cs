using Azure.Identity;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Backend.AgentFramework;
using IF.AI.Assistant.Core;
using Microsoft.Extensions.Configuration;

namespace IF.AI.Assistant.Provider.Azure;

/// <summary>
/// Extension methods for AssistantBuilder, registry, and configuration
/// registration for the Anthropic models hosted on Azure AI Foundry.
/// Call <see cref="EnsureRegistered"/> once at startup (idempotent — safe to
/// call from every <c>WithAzureManagedAnthropic</c> overload).
/// </summary>
public static class AzureManagedAnthropicExtensions
{
    private static readonly object _lock = new();
    private static bool _registered;

    /// <summary>
    /// Registers the type/factory mappings (configuration, builder) and
    /// the Agent Framework backend factory. Idempotent.
    /// </summary>
    public static void EnsureRegistered()
    {
        // The unlocked check lets every later WithAzureManagedAnthropic call return without taking
        // the lock once registration has finished.
        if (_registered) return;

        lock (_lock)
        {
            // Checked again under the lock because another thread may have finished registering
            // while this one waited.
            if (_registered) return;

            // 1. Configuration -> options
            LLMOptionsFactory.Register(
                "AzureManagedAnthropic",
                CreateFromConfiguration);

            // 2. Options -> backend
            AssistantBuilderLLMExtensions.RegisterBackendFactory<AzureManagedAnthropicOptions>(
                CreateBackendFromOptions);

            // 3. AgentFramework backend (no-op if already registered)
            AgentFrameworkProviderBuilder.EnsureRegistered();

            // Set only after all three steps return, so if one of them throws, the next call runs
            // the whole registration again.
            _registered = true;
        }
    }

    /// <summary>
    /// Routes AzureManagedAnthropic options to the AzureManagedAnthropic
    /// provider without requiring explicit EnsureRegistered() calls.
    /// </summary>
    /// <example>
    /// <code>
    /// var assistant = new AssistantBuilder()
    ///     .WithOptions(opts => opts.WithSystemPrompt("You are a helpful assistant"))
    ///     .WithAzureManagedAnthropic(new AzureManagedAnthropicOptions
    ///     {
    ///         ResourceName = "your-resource",
    ///         DeploymentName = "claude-sonnet-4-5", ApiKey = apiKey
    ///     })
    ///     .Build();
    /// </code>
    /// </example>
    public static AssistantBuilder WithAzureManagedAnthropic(
        this AssistantBuilder builder,
        AzureManagedAnthropicOptions options)
    {
        // Registering first means the backend factory for these options exists before the options
        // reach the builder.
        EnsureRegistered();
        return builder.WithLLM(options);
    }

    /// <summary>
    /// Routes AzureManagedAnthropic configuration to the AzureManagedAnthropic
    /// provider without requiring explicit EnsureRegistered() calls.
    /// </summary>
    public static AssistantBuilder WithAzureManagedAnthropic(
        this AssistantBuilder builder,
        string resourceName,
        string deploymentName,
        string apiKey)
    {
        return builder.WithAzureManagedAnthropic(new AzureManagedAnthropicOptions
        {
            ResourceName = resourceName,
            DeploymentName = deploymentName,
            ApiKey = apiKey
        });
    }

    /// <summary>
    /// Missing ResourceName or DeploymentName become empty strings, so Validate reports them, while
    /// ApiKey and BaseUrl stay null.
    /// </summary>
    private static ILLMOptions CreateFromConfiguration(IConfiguration config)
    {
        var options = new AzureManagedAnthropicOptions
        {
            ResourceName = config["ResourceName"] ?? string.Empty,
            DeploymentName = config["DeploymentName"] ?? string.Empty,
            ApiKey = config["ApiKey"],
            BaseUrl = config["BaseUrl"]
        };

        // Absent or unparseable values keep the defaults (2 minutes, 3 retries, version
        // "2023-06-01"), so "90" gives a 90-second timeout.
        if (int.TryParse(config["TimeoutSeconds"], out var timeout))
            options.Timeout = TimeSpan.FromSeconds(timeout);
        if (int.TryParse(config["MaxRetries"], out var retries))
            options.MaxRetries = retries;
        if (!string.IsNullOrEmpty(config["ApiVersion"]))
            options.ApiVersion = config["ApiVersion"]!;
        // Only a value bool.TryParse reads as true, in any casing, turns on the credential; "1" or
        // "yes" does not. A configured ApiKey is kept alongside it.
        if (bool.TryParse(config["UseEntraId"], out var useEntra) && useEntra)
            options.Credential = new DefaultAzureCredential();

        return options;
    }

    private static IAssistantBackend CreateBackendFromOptions(ILLMOptions options)
    {
        if (options is not AzureManagedAnthropicOptions anthropicOptions)
        {
            throw new InvalidOperationException(
                $"Expected AzureManagedAnthropicOptions but got {options.GetType().Name}");
        }

        // This provider has no backend selector and always builds an Agent Framework backend.
        var chatClient = new AzureManagedAnthropicChatClient(anthropicOptions);
        return new AgentFrameworkBackendBuilder()
            .WithChatClient(chatClient)
            .Build();
    }
}
