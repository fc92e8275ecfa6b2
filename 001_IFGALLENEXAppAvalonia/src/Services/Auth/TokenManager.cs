using System.Buffers.Text;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using IF.Auth.Abstractions;
using IF.Auth.Provider.EntraId.Common;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia.Services.Auth;

/// <summary>Interactive sign-in to one cloud through the browser step of the challenge handler.</summary>
public sealed class TokenManager(CloudOptions cloud, IAuthChallengeHandler challengeHandler, ILogger<TokenManager> logger)
{
    /// <summary>Signs in and returns the issuer of the access token.</summary>
    public async Task<string> AuthenticateAsync(CancellationToken cancellationToken = default)
    {
        var provider = new InteractiveCommonTokenProvider(cloud.ClientId, LoopbackRedirectUri(), cloud.Scopes, challengeHandler, cloud.Authority);
        var token = await provider.GetAccessTokenAsync(cancellationToken);
        using var claims = JsonDocument.Parse(Base64Url.DecodeFromChars(token.Split('.')[1]));
        var issuer = claims.RootElement.GetProperty("iss").GetString()!;
        logger.LogInformation("Signed in to {Cloud}; issuer {Issuer}", cloud.Key, issuer);
        return issuer;
    }

    /// <summary>A loopback redirect URI on a free port, where the browser handler listens.</summary>
    private static string LoopbackRedirectUri()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://localhost:{port}/";
    }
}
