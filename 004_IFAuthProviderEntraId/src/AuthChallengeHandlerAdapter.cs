/*
 * Bridges MSAL's custom web UI hook to an IAuthChallengeHandler. MSAL hands over the authorization
 * and redirect URIs, and the URI the handler returns, which carries the authorization response,
 * goes straight back to MSAL.
 */
using IF.Auth.Abstractions;

using Microsoft.Identity.Client.Extensibility;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.Auth.Provider.EntraId
{
    internal class AuthChallengeHandlerAdapter : ICustomWebUi
    {
        private readonly IAuthChallengeHandler _handler;

        public AuthChallengeHandlerAdapter(IAuthChallengeHandler handler) => _handler = handler;

        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri,
            CancellationToken cancellationToken) =>
            _handler.HandleChallengeAsync(authorizationUri, redirectUri, cancellationToken);
    }
}
