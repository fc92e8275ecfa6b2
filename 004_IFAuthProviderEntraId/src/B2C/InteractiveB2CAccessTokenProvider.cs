/*
 * Signs a user in interactively against a B2C authority, then lets the base class fetch access
 * tokens silently. The first constructor routes the login through an IAuthChallengeHandler. The
 * other two give MSAL a parent window or activity from handleFactory, with either the default
 * redirect URI or a given one.
 */
using IF.Auth.Abstractions;

using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.Auth.Provider.EntraId.B2C
{
    public class InteractiveB2CAccessTokenProvider : AccessTokenProvider
    {
        private readonly ICustomWebUi _customWebUi;

        /// <summary>
        /// Set only by the constructors that leave _customWebUi null, and invoked at each
        /// interactive login rather than at construction.
        /// </summary>
        private readonly Func<object> _handleFactory;

        public InteractiveB2CAccessTokenProvider(string clientId, string authority, string redirectUri,
            string[] scopes, IAuthChallengeHandler challengeHandler)
        {
            Application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithB2CAuthority(authority)
                .WithRedirectUri(redirectUri)
                .Build();
            Scopes = scopes;
            _customWebUi = new AuthChallengeHandlerAdapter(challengeHandler);
        }

        public InteractiveB2CAccessTokenProvider(string clientId, string authority, string[] scopes,
            Func<object> handleFactory)
        {
            Application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithB2CAuthority(authority)
                .WithDefaultRedirectUri()
                .Build();
            Scopes = scopes;
            _handleFactory = handleFactory;
        }

        public InteractiveB2CAccessTokenProvider(string clientId, string authority, string redirectUrl,
            string[] scopes, Func<object> handleFactory)
        {
            Application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithB2CAuthority(authority)
                .WithRedirectUri(redirectUrl)
                .Build();
            Scopes = scopes;
            _handleFactory = handleFactory;
        }

        /// <summary>
        /// Chooses the UI by which field is set: the custom web UI when a challenge handler was
        /// supplied, otherwise the parent window or activity from the factory. GetAccessTokenAsync
        /// ignores the returned ID token and relies only on the account MSAL caches.
        /// </summary>
        protected override async Task<string> LoginAsync(CancellationToken cancellationToken = default)
        {
            var tokenRequest = Application.AcquireTokenInteractive(Scopes);

            if (_customWebUi != null)
                tokenRequest = tokenRequest.WithCustomWebUi(_customWebUi);
            else
                tokenRequest = tokenRequest.WithParentActivityOrWindow(_handleFactory.Invoke());

            return (await tokenRequest
                        .ExecuteAsync(cancellationToken)
                    ).IdToken;
        }
    }
}
