namespace IF.Auth.Provider.EntraId.AuthenticationSchemes
{
    /// <summary>
    /// Settings for the multi-tenant endpoint, which accepts both personal and organisational
    /// accounts.
    /// </summary>
    public static class CommonScheme
    {
        public const string TenantName = "common";

        public const string ClientId = "YOUR_COMMON_CLIENT_ID";

        public static readonly string[] Scopes =
        {
            "openid", "profile", "offline_access",
            "api://YOUR_COMMON_CLIENT_ID/member"
        };
    }
}
