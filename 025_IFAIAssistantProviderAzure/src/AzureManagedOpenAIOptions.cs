using Azure.AI.OpenAI;
using Azure.Core;
using Microsoft.Extensions.AI;
using AssistantBackend = IF.AI.Assistant.Abstractions.Backend;

namespace IF.AI.Assistant.Provider.Azure;

/// <summary>
/// Configuration options for Azure managed OpenAI service.
/// </summary>
public sealed class AzureManagedOpenAIOptions : IF.AI.Assistant.Abstractions.ILLMOptions
{
    /// <summary>
    /// Gets or sets the backend used to host this provider.
    /// </summary>
    public AssistantBackend Backend { get; set; }
    /// <summary>
    /// Gets or sets the Azure OpenAI endpoint URL.
    /// </summary>
    public string Endpoint { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the model deployment name in Azure.
    /// </summary>
    public string DeploymentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the API key for Azure OpenAI authentication.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Gets or sets the Azure AD credential for EntraID authentication.
    /// When set, it is used instead of the ApiKey.
    /// </summary>
    public TokenCredential? Credential { get; set; }

    /// <summary>
    /// Validates these options.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">Thrown if required values are missing.</exception>
    public void Validate()
    {
        if (string.IsNullOrEmpty(Endpoint))
        {
            throw new System.InvalidOperationException(
                "Endpoint is required for AzureManagedOpenAIOptions.");
        }

        if (string.IsNullOrEmpty(DeploymentName))
        {
            throw new System.InvalidOperationException(
                "DeploymentName is required for AzureManagedOpenAIOptions.");
        }

        if (string.IsNullOrEmpty(ApiKey) && Credential is null)
        {
            throw new System.InvalidOperationException(
                "ApiKey or Credential is required for AzureManagedOpenAIOptions.");
        }
    }

    /// <summary>
    /// Creates a chat client for this provider.
    /// </summary>
    /// <returns>IChatClient instance for Azure OpenAI.</returns>
    /// <exception cref="System.InvalidOperationException">Thrown if not properly initialized.</exception>
    public IChatClient CreateChatClient()
    {
        // Runs first so the Uri below never gets an empty Endpoint; a relative or malformed one
        // still throws UriFormatException.
        Validate();

        AzureOpenAIClient client;
        // A set Credential wins, and any ApiKey is then ignored.
        if (Credential is not null)
        {
            client = new AzureOpenAIClient(
                new Uri(Endpoint),
                Credential);
        }
        else
        {
            // Validate ensures ApiKey is non-empty whenever Credential is null, which is why the
            // null-forgiving operator holds here.
            client = new AzureOpenAIClient(
                new Uri(Endpoint),
                new System.ClientModel.ApiKeyCredential(ApiKey!));
        }

        // AsIChatClient adapts the deployment's chat client to the Microsoft.Extensions.AI
        // interface that the Agent Framework builder takes.
        return client.GetChatClient(DeploymentName).AsIChatClient();
    }
}
