/*
 * Signs a user in interactively through the multi-tenant flow, then lets the base class fetch
 * access tokens silently. Unlike the B2C version, it sets no B2C authority. Only the
 * challenge-handler constructor can swap in another authority, and the other two give MSAL a
 * parent window or activity from handleFactory.
 */
using IF.Auth.Abstractions;

using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.Auth.Provider.EntraId.Common
{
    public class InteractiveCommonTokenProvider : AccessTokenProvider
    {
        private readonly ICustomWebUi _customWebUi;

        /// <summary>
        /// Null whenever a challenge handler was supplied. LoginAsync checks _customWebUi first, so
        /// the factory is called only when that field is null.
        /// </summary>
        private readonly Func<object> _handleFactory;

        /// <summary>
        /// An authority (e.g. "https://127.0.0.1:5443/common") replaces the library's default one and
        /// skips instance discovery; null keeps the default.
        /// </summary>
        public InteractiveCommonTokenProvider(string clientId, string redirectUri, string[] scopes,
            IAuthChallengeHandler challengeHandler, string authority = null)
        {
            var builder = PublicClientApplicationBuilder
                .Create(clientId)
                .WithRedirectUri(redirectUri);
            if (authority != null)
                builder = builder.WithAuthority(authority).WithInstanceDiscovery(false);
            Application = builder.Build();
            Scopes = scopes;
            _customWebUi = new AuthChallengeHandlerAdapter(challengeHandler);
        }

        public InteractiveCommonTokenProvider(string clientId, string[] scopes, Func<object> handleFactory)
        {
            Application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithDefaultRedirectUri()
                .Build();
            Scopes = scopes;
            _handleFactory = handleFactory;
        }

        public InteractiveCommonTokenProvider(string clientId, string redirectUrl, string[] scopes,
            Func<object> handleFactory)
        {
            Application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithRedirectUri(redirectUrl)
                .Build();
            Scopes = scopes;
            _handleFactory = handleFactory;
        }

        /// <summary>
        /// Uses the custom web UI when the challenge-handler constructor ran, otherwise a parent
        /// window or activity obtained from the factory at login time. The caller ignores the
        /// returned ID token; what matters is the account MSAL stores in its cache.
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
