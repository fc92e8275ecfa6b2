using Azure.Core;

namespace IF.AI.Assistant.Provider.Azure;

/// <summary>
/// Configuration options for the Anthropic models hosted on Azure AI Foundry
/// (Claude). Reaches the endpoint at
/// <c>https://{ResourceName}.services.ai.azure.com/anthropic</c>.
/// </summary>
public sealed class AzureManagedAnthropicOptions : IF.AI.Assistant.Abstractions.ILLMOptions
{
    /// <summary>
    /// Gets or sets the Azure AI Foundry resource name (the prefix of
    /// <c>{ResourceName}.services.ai.azure.com</c>). Either ResourceName or
    /// <see cref="BaseUrl"/> must be set; BaseUrl wins if both are present.
    /// </summary>
    /// <example>
    /// <code>
    /// options.ResourceName = "your-resource";
    /// </code>
    /// </example>
    public string ResourceName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Anthropic model deployment name within the Foundry
    /// resource (e.g., "claude-sonnet-4-5").
    /// </summary>
    public string DeploymentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the API key for the Foundry resource.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Gets or sets the Azure AD credential for EntraID authentication.
    /// </summary>
    public TokenCredential? Credential { get; set; }

    /// <summary>
    /// Gets or sets the API version.
    /// </summary>
    /// <example>
    /// <code>
    /// options.ApiVersion = "2023-06-01";
    /// </code>
    /// </example>
    public string ApiVersion { get; set; } = "2023-06-01";

    /// <summary>Gets or sets the request timeout for the API call.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);

    /// <summary>Gets or sets the maximum number of retries for transient failures.</summary>
    public int MaxRetries { get; set; } = 3;

    /// <summary>
    /// Optional base URL override (e.g., for sovereign clouds or air-gapped
    /// deployments). When set, ResourceName is ignored for URL construction.
    /// </summary>
    public string? BaseUrl { get; set; }

    /// <summary>
    /// Validates these options.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown if required values are missing.</exception>
    public void Validate()
    {
        if (string.IsNullOrEmpty(ResourceName) && string.IsNullOrEmpty(BaseUrl))
            throw new InvalidOperationException(
                "ResourceName or BaseUrl is required for AzureManagedAnthropicOptions.");
        if (string.IsNullOrEmpty(DeploymentName))
            throw new InvalidOperationException(
                "DeploymentName is required for AzureManagedAnthropicOptions.");
        // Either form of sign-in is enough. Both may be set, and this check does not choose
        // between them.
        if (string.IsNullOrEmpty(ApiKey) && Credential is null)
            throw new InvalidOperationException(
                "ApiKey or Credential is required for AzureManagedAnthropicOptions.");
    }

    /// <summary>
    /// Returns the base URL for the Anthropic Foundry endpoint. A set
    /// <see cref="BaseUrl"/> is returned without its trailing slash; otherwise
    /// <c>https://{ResourceName}.services.ai.azure.com/anthropic</c>.
    /// </summary>
    public string GetEndpointUrl()
        => !string.IsNullOrEmpty(BaseUrl)
            ? BaseUrl!.TrimEnd('/')
            : $"https://{ResourceName}.services.ai.azure.com/anthropic";
}
