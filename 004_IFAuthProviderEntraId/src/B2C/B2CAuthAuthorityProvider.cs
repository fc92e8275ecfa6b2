/*
 * Derives a B2C authority from a tenant name and a policy. The name yields both the b2clogin host
 * and the onmicrosoft tenant, and "tfp" and the policy follow them in the path.
 */
namespace IF.Auth.Provider.EntraId.B2C
{
    public class B2CAuthAuthorityProvider
    {
        public string Tenant { get; set; }

        private string AzureAdB2CHostname { get; set; }

        public string ClientId { get; set; }

        public string Policy { get; set; }

        public string[] Scopes { get; set; }

        public string Authority { get; set; }

        public B2CAuthAuthorityProvider(string tenantName, string clientId, string policy, string[] scopes)
        {
            Tenant = $"{tenantName}.onmicrosoft.com";
            AzureAdB2CHostname = $"{tenantName}.b2clogin.com";
            ClientId = clientId;
            Policy = policy;
            Scopes = scopes;
            // Authority is computed only here, so setting Tenant or Policy afterwards leaves it
            // unchanged.
            Authority = $"https://{AzureAdB2CHostname}/tfp/{Tenant}/{Policy}";
        }
    }
}
