using System.Runtime.CompilerServices;
using Anthropic.Exceptions;
using Anthropic.Foundry;
using Microsoft.Extensions.AI;

namespace IF.AI.Assistant.Provider.Azure;

/// <summary>
/// Chat client for the Anthropic models on Azure AI Foundry: the Anthropic Messages API at
/// <see cref="AzureManagedAnthropicOptions.GetEndpointUrl"/>, spoken by the Anthropic SDK's Foundry client.
/// Service errors surface as <see cref="AzureManagedAnthropicException"/>.
/// </summary>
public sealed class AzureManagedAnthropicChatClient : DelegatingChatClient
{
	public AzureManagedAnthropicChatClient(AzureManagedAnthropicOptions options)
		: base(Create(options))
	{
	}

	private static IChatClient Create(AzureManagedAnthropicOptions options)
	{
		options.Validate();
		// As with the OpenAI options, a set Credential wins over the ApiKey.
		IAnthropicFoundryCredentials credentials = options.Credential is not null
			? new AnthropicFoundryIdentityTokenCredentials(options.Credential, options.ResourceName)
			: new AnthropicFoundryApiKeyCredentials(options.ApiKey!, options.ResourceName);
		var client = new AnthropicFoundryClient(credentials)
		{
			BaseUrl = options.GetEndpointUrl(),
			Timeout = options.Timeout,
			MaxRetries = options.MaxRetries,
			Handlers = [new ApiVersionHandler(options.ApiVersion)],
		};
		return client.AsIChatClient(options.DeploymentName);
	}

	public override async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
	{
		try
		{
			return await base.GetResponseAsync(messages, options, cancellationToken).ConfigureAwait(false);
		}
		catch (AnthropicApiException ex)
		{
			throw new AzureManagedAnthropicException(ex.Message, ex.StatusCode);
		}
	}

	public override async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
	{
		await using var updates = base.GetStreamingResponseAsync(messages, options, cancellationToken).GetAsyncEnumerator(cancellationToken);
		while (true)
		{
			try
			{
				if (!await updates.MoveNextAsync().ConfigureAwait(false))
					yield break;
			}
			catch (AnthropicApiException ex)
			{
				throw new AzureManagedAnthropicException(ex.Message, ex.StatusCode);
			}
			yield return updates.Current;
		}
	}

	/// <summary>Sends the options' API version as the <c>anthropic-version</c> header.</summary>
	private sealed class ApiVersionHandler(string apiVersion) : DelegatingHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			request.Headers.Remove("anthropic-version");
			request.Headers.Add("anthropic-version", apiVersion);
			return base.SendAsync(request, cancellationToken);
		}
	}
}
