using Azure.Core;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Provider.Azure;

/// <summary>
/// Configuration options for the Anthropic API via Azure AI Foundry (Managed Anthropic).
/// </summary>
public sealed class AzureManagedAnthropicOptions : ILLMOptions
{
    /// <summary>
    /// Gets or sets the Azure AI Foundry resource name.
    /// Used to construct the endpoint URL: {ResourceName}.services.ai.azure.com
    /// </summary>
    public string ResourceName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the deployment name for the Anthropic model.
    /// This is the deployment name configured in your Azure AI Foundry resource.
    /// </summary>
    public string DeploymentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the API key for authentication.
    /// If null, uses Credential for Azure AD authentication.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Gets or sets the Azure credential for Azure AD authentication.
    /// </summary>
    public TokenCredential? Credential { get; set; }

    /// <summary>
    /// Gets or sets the base URL for the API endpoint.
    /// Should be in format: https://{resource-name}.services.ai.azure.com/anthropic
    /// If not specified, constructs from ResourceName.
    /// </summary>
    public string? BaseUrl { get; set; }

    /// <summary>
    /// Gets or sets the API version to use for requests.
    /// </summary>
    public string ApiVersion { get; set; } = "2023-06-01";

    /// <summary>
    /// Gets or sets the request timeout.
    /// Default is 2 minutes.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Gets or sets the maximum number of retry attempts for transient errors.
    /// Default is 3 retries.
    /// </summary>
    public int MaxRetries { get; set; } = 3;

    /// <inheritdoc/>
    public void Validate()
    {
        // Either one is enough, because GetEndpointUrl prefers BaseUrl and only builds the URL
        // from ResourceName when BaseUrl is empty.
        if (string.IsNullOrEmpty(ResourceName) && string.IsNullOrEmpty(BaseUrl))
            throw new InvalidOperationException("ResourceName or BaseUrl is required for AzureManagedAnthropicOptions.");

        if (string.IsNullOrEmpty(DeploymentName))
            throw new InvalidOperationException("DeploymentName is required for AzureManagedAnthropicOptions.");

        // Either an API key or a credential satisfies this check; this method does not choose
        // between them when both are set.
        if (string.IsNullOrEmpty(ApiKey) && Credential == null)
            throw new InvalidOperationException("ApiKey or Credential is required for AzureManagedAnthropicOptions.");
    }

    /// <summary>
    /// Gets the effective endpoint URL for the Anthropic API.
    /// </summary>
    public string GetEndpointUrl()
    {
        if (!string.IsNullOrEmpty(BaseUrl))
            return BaseUrl.TrimEnd('/');

        // Construct from resource name
        return $"https://{ResourceName}.services.ai.azure.com/anthropic";
    }
}
