using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Backend.Proxy;

/// <summary>
/// Sends chat requests to the chat backend.
/// </summary>
public interface IProxyChatTransport
{
    /// <summary>Non-streaming chat request. Returns the response for caller to consume.</summary>
    Task<HttpResponseMessage> SendChatAsync(ProxyChatRequest request, CancellationToken cancellationToken);

    /// <summary>Streaming chat request. Returns the streaming response for caller to consume.</summary>
    Task<HttpResponseMessage> SendStreamAsync(ProxyChatRequest request, CancellationToken cancellationToken);
}
