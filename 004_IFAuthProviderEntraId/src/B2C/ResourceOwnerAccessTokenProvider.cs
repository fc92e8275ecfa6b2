/*
 * Signs in to a B2C authority with a username and password, then leaves later tokens to the base
 * class's silent acquire.
 */
using Microsoft.Identity.Client;

using System.Threading;
using System.Threading.Tasks;

namespace IF.Auth.Provider.EntraId.B2C
{
    public class ResourceOwnerAccessTokenProvider : AccessTokenProvider
    {
        /// <summary>
        /// UserName and Password are read only when LoginAsync runs, which happens when the cache
        /// has no account, so they must be set before that first GetAccessTokenAsync call.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        public ResourceOwnerAccessTokenProvider(string clientId, string authority, string[] scopes)
        {
            Application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithB2CAuthority(authority)
                .Build();
            Scopes = scopes;
        }

        protected override async Task<string> LoginAsync(CancellationToken cancellationToken = default)
        {
            return (await Application
                    .AcquireTokenByUsernamePassword(Scopes, UserName, Password)
                    .ExecuteAsync(cancellationToken)
                ).IdToken;
        }
    }
}
