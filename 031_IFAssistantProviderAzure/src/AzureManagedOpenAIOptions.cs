using Azure.Core;
using Azure.AI.OpenAI;
using Microsoft.Extensions.AI;
using IF.Assistant.Abstractions;
using AssistantBackend = IF.Assistant.Abstractions.Backend;

namespace IF.Assistant.Provider.Azure;

/// <summary>
/// Configuration options for Azure OpenAI deployment.
/// </summary>
public sealed class AzureManagedOpenAIOptions : ILLMOptions
{
    /// <summary>
    /// Gets or sets the Azure OpenAI endpoint.
    /// </summary>
    public string Endpoint { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Azure OpenAI deployment name.
    /// </summary>
    public string DeploymentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the backend type to use for this deployment.
    /// </summary>
    public AssistantBackend Backend { get; set; }

    /// <summary>
    /// Gets or sets the API key for authentication.
    /// If null, uses Credential for Azure AD authentication.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Gets or sets the Azure credential for Azure AD authentication.
    /// Only supported for AzureManagedOpenAI backends through Microsoft.Extensions.AI.
    /// </summary>
    public TokenCredential? Credential { get; set; }

    /// <inheritdoc/>
    public void Validate()
    {
        // All three checks run before a client is built; CreateChatClient calls this first, so a
        // bad option fails here rather than inside the Azure client.
        if (string.IsNullOrEmpty(Endpoint))
            throw new InvalidOperationException("Endpoint is required for AzureManagedOpenAIOptions.");

        if (string.IsNullOrEmpty(DeploymentName))
            throw new InvalidOperationException("DeploymentName is required for AzureManagedOpenAIOptions.");

        // Either credential is enough to pass; when both are set, CreateChatClient uses Credential
        // and ignores ApiKey.
        if (string.IsNullOrEmpty(ApiKey) && Credential == null)
            throw new InvalidOperationException("ApiKey or Credential is required for AzureManagedOpenAIOptions.");
    }

    /// <summary>
    /// Creates an Azure OpenAI IChatClient from these options.
    /// </summary>
    /// <returns>Configured IChatClient.</returns>
    public IChatClient CreateChatClient()
    {
        Validate();

        // Credential wins over ApiKey; on the key branch Validate has already ensured ApiKey is
        // not empty, which justifies the null-forgiving operator.
        var azureClient = Credential != null
            ? new AzureOpenAIClient(
                new Uri(Endpoint),
                Credential)
            : new AzureOpenAIClient(
                new Uri(Endpoint),
                new System.ClientModel.ApiKeyCredential(ApiKey!));

        // The deployment name is the model identifier the Azure client sends its chat requests to.
        return azureClient.GetChatClient(DeploymentName).AsIChatClient();
    }
}
