/*
 * Returns an MSAL access token for the first cached account, and signs the user in only when the
 * cache holds no account. Subclasses set Application and Scopes in their constructors and
 * implement LoginAsync. Whatever LoginAsync returns is discarded, because the token always comes
 * from a silent acquire afterwards.
 */
using IF.Auth.Abstractions;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IF.Auth.Provider.EntraId
{
    public abstract class AccessTokenProvider : IAccessTokenProvider
    {
        public Microsoft.Identity.Client.ITokenCache UserTokenCache => Application.UserTokenCache;

        protected Microsoft.Identity.Client.IPublicClientApplication Application { get; set; }

        protected string[] Scopes { get; set; }

        public async virtual Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            var accounts = (await Application.GetAccountsAsync()).ToArray();

            if (!accounts.Any())
            {
                await LoginAsync(cancellationToken);

                // Accounts are read again because the silent call can proceed only if the login
                // stored an account in the cache.
                accounts = (await Application.GetAccountsAsync()).ToArray();
                if (!accounts.Any())
                {
                    throw new Exception("Failed to get logged in accounts ");
                }
            }

            return (await Application
                    .AcquireTokenSilent(Scopes, accounts.FirstOrDefault())
                    .ExecuteAsync(cancellationToken))
                .AccessToken;
        }

        protected abstract Task<string> LoginAsync(CancellationToken cancellationToken = default);
    }
}
